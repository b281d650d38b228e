// Part of the stand-in for Z.EntityFramework.Plus IncludeOptimized: the included paths, merged
// into a tree of navigations, each with the filter its path gave it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EfExtensions
{
    /// <summary>
    /// Merges include paths, given as lambdas, into a tree of IncludeNodes and builds each node's
    /// filtered navigation as an expression. Add runs a path through Parse, which reads property
    /// accesses as steps, the body of a nested Select as deeper steps and any other Enumerable call
    /// as a filter on the step before it. It then merges the steps by navigation name, and a later
    /// filtered path replaces a node's earlier filters. Apply chains a node's filters onto its
    /// parent's property; on a reference it yields null when the filter fails. BindRoot copies the
    /// tree and swaps the path parameter for a constant root entity.
    /// </summary>
    internal sealed class IncludeNode
    {
        public PropertyInfo Navigation;
        public List<MethodCallExpression> Filter = new List<MethodCallExpression>();
        public List<IncludeNode> Children = new List<IncludeNode>();

        /// <summary>
        /// The parameter of the include path when the filter reads the root entity through it
        /// (x => x.Lines.Select(l => l.Item.Stocks.Where(s => s.WarehouseId == x.Warehouse))), else null.
        /// </summary>
        public ParameterExpression Root;

        public bool IsCollection
        {
            get { return ChildType != Navigation.PropertyType; }
        }

        public Type ChildType
        {
            get
            {
                var type = Navigation.PropertyType;
                if (type != typeof(string) && type.IsGenericType)
                {
                    var enumerable = type.GetInterfaces().Concat(new[] { type })
                        .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                    if (enumerable != null)
                    {
                        return enumerable.GetGenericArguments()[0];
                    }
                }
                return type;
            }
        }

        /// <summary>
        /// The navigation of the given parent expression with this node's filter applied.
        /// </summary>
        public Expression Apply(Expression parent)
        {
            Expression current = Expression.Property(parent, Navigation);
            foreach (var filter in Filter)
            {
                // A first-level filter reads the root entity as the parent row itself.
                var call = Root == null ? filter : (MethodCallExpression)new ParameterReplacer(Root, parent).Visit(filter);
                if (!IsCollection)
                {
                    // A Where on a reference keeps the related row only when it matches.
                    var predicate = (LambdaExpression)call.Arguments[1];
                    var test = new ParameterReplacer(predicate.Parameters[0], current).Visit(predicate.Body);
                    current = Expression.Condition(test, current, Expression.Constant(null, current.Type));
                    continue;
                }
                var method = call.Method;
                var arguments = new List<Expression> { current };
                arguments.AddRange(call.Arguments.Skip(1));
                current = Expression.Call(method, arguments);
            }
            return current;
        }

        public IncludeNode Clone()
        {
            var copy = new IncludeNode();
            copy.Navigation = Navigation;
            copy.Filter = new List<MethodCallExpression>(Filter);
            copy.Root = Root;
            copy.Children = Children.Select(c => c.Clone()).ToList();
            return copy;
        }
    }

    internal sealed class ParameterReplacer : ExpressionVisitor
    {
        readonly ParameterExpression parameter;
        readonly Expression replacement;

        public ParameterReplacer(ParameterExpression parameter, Expression replacement)
        {
            this.parameter = parameter;
            this.replacement = replacement;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            return node == parameter ? replacement : base.VisitParameter(node);
        }
    }

    internal sealed class IncludeTree
    {
        public List<IncludeNode> Roots = new List<IncludeNode>();

        public IncludeTree Clone()
        {
            var copy = new IncludeTree();
            copy.Roots = Roots.Select(r => r.Clone()).ToList();
            return copy;
        }

        public void Add(LambdaExpression path)
        {
            var steps = Parse(path.Body, path.Parameters[0]);
            var level = Roots;
            foreach (var step in steps)
            {
                var node = level.FirstOrDefault(n => n.Navigation.Name == step.Navigation.Name);
                if (node == null)
                {
                    node = new IncludeNode { Navigation = step.Navigation };
                    level.Add(node);
                }
                if (step.Filter.Count > 0)
                {
                    node.Filter = step.Filter;
                    node.Root = step.Filter.Any(f => Uses(f, path.Parameters[0])) ? path.Parameters[0] : null;
                }
                level = node.Children;
            }
        }

        public bool UsesRoot
        {
            get { return Roots.SelectMany(r => Nodes(r.Children)).Any(n => n.Root != null); }
        }

        /// <summary>
        /// A copy whose filters below the first level read the given root entity's values in place
        /// of the path parameter.
        /// </summary>
        public IncludeTree BindRoot(object root)
        {
            var copy = Clone();
            foreach (var node in copy.Roots.SelectMany(r => Nodes(r.Children)).Where(n => n.Root != null))
            {
                var value = Expression.Constant(root, node.Root.Type);
                node.Filter = node.Filter.Select(f => (MethodCallExpression)new ParameterReplacer(node.Root, value).Visit(f)).ToList();
                node.Root = null;
            }
            return copy;
        }

        static IEnumerable<IncludeNode> Nodes(List<IncludeNode> level)
        {
            return level.SelectMany(n => new[] { n }.Concat(Nodes(n.Children)));
        }

        static bool Uses(Expression expression, ParameterExpression parameter)
        {
            var found = false;
            new ParameterFinder(parameter, () => found = true).Visit(expression);
            return found;
        }

        sealed class ParameterFinder : ExpressionVisitor
        {
            readonly ParameterExpression parameter;
            readonly Action found;

            public ParameterFinder(ParameterExpression parameter, Action found)
            {
                this.parameter = parameter;
                this.found = found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node == parameter)
                {
                    found();
                }
                return node;
            }
        }

        static List<IncludeNode> Parse(Expression expression, ParameterExpression root)
        {
            while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.TypeAs)
            {
                expression = ((UnaryExpression)expression).Operand;
            }
            if (expression == root)
            {
                return new List<IncludeNode>();
            }
            var member = expression as MemberExpression;
            if (member != null && member.Member is PropertyInfo)
            {
                var steps = Parse(member.Expression, root);
                steps.Add(new IncludeNode { Navigation = (PropertyInfo)member.Member });
                return steps;
            }
            var call = expression as MethodCallExpression;
            if (call != null && call.Method.DeclaringType == typeof(Enumerable) && call.Arguments.Count > 0)
            {
                var steps = Parse(call.Arguments[0], root);
                if (steps.Count == 0)
                {
                    throw new NotSupportedException("An include path must start with a navigation: " + expression);
                }
                if (call.Method.Name == "Select")
                {
                    var selector = (LambdaExpression)call.Arguments[1];
                    steps.AddRange(Parse(selector.Body, selector.Parameters[0]));
                }
                else
                {
                    steps[steps.Count - 1].Filter.Add(call);
                }
                return steps;
            }
            throw new NotSupportedException("Unsupported include path: " + expression);
        }
    }
}
