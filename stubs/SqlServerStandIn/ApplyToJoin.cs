// Part of the stand-in for Microsoft SQL Server: rewrites the APPLY queries that SQLite cannot run.
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// SQLite has no APPLY, which EF6 emits for several nested Include paths (SQL Server runs
    /// them). An apply whose right side is a UNION ALL (or one branch) of projections over
    /// filters that tie each row to the outer row by one equality is the same as a join on that
    /// equality: the key is added as a column of every branch and the apply becomes a LEFT (OUTER
    /// APPLY) or INNER (CROSS APPLY) join. Any other apply is left as it is.
    /// </summary>
    sealed class ApplyToJoin : IDbCommandTreeInterceptor
    {
        const string KeyColumn = "StandInApplyKey";

        public void TreeCreated(DbCommandTreeInterceptionContext interceptionContext)
        {
            var tree = interceptionContext.Result as DbQueryCommandTree;
            if (tree == null || tree.DataSpace != DataSpace.SSpace)
            {
                return;
            }
            var query = tree.Query.Accept(new Rewriter());
            if (!ReferenceEquals(query, tree.Query))
            {
                interceptionContext.Result = new DbQueryCommandTree(tree.MetadataWorkspace, tree.DataSpace, query, true, tree.UseDatabaseNullSemantics);
            }
        }

        sealed class Rewriter : DefaultExpressionVisitor
        {
            public override DbExpression Visit(DbApplyExpression expression)
            {
                var visited = (DbApplyExpression)base.Visit(expression);
                var outer = visited.Input.VariableName;
                var branches = new List<DbExpression>();
                Flatten(visited.Apply.Expression, branches);
                string outerPath = null;
                DbExpression outerKey = null;
                var rewritten = new List<DbExpression>();
                foreach (var branch in branches)
                {
                    var project = branch as DbProjectExpression;
                    var filter = project == null ? null : project.Input.Expression as DbFilterExpression;
                    var row = project == null ? null : project.Projection as DbNewInstanceExpression;
                    if (filter == null || row == null || !(row.ResultType.EdmType is RowType)
                        || Uses(filter.Input.Expression, outer) || Uses(project.Projection, outer))
                    {
                        return visited;
                    }
                    var conjuncts = new List<DbExpression>();
                    Conjuncts(filter.Predicate, conjuncts);
                    DbExpression innerKey = null;
                    var rest = new List<DbExpression>();
                    foreach (var conjunct in conjuncts)
                    {
                        var comparison = conjunct as DbComparisonExpression;
                        if (innerKey == null && comparison != null && comparison.ExpressionKind == DbExpressionKind.Equals
                            && Uses(comparison.Left, outer) != Uses(comparison.Right, outer))
                        {
                            var outerSide = Uses(comparison.Left, outer) ? comparison.Left : comparison.Right;
                            var path = Path(outerSide, outer);
                            if (path == null || (outerPath != null && path != outerPath))
                            {
                                return visited;
                            }
                            outerPath = path;
                            outerKey = outerSide;
                            innerKey = ReferenceEquals(outerSide, comparison.Left) ? comparison.Right : comparison.Left;
                        }
                        else if (Uses(conjunct, outer))
                        {
                            return visited;
                        }
                        else
                        {
                            rest.Add(conjunct);
                        }
                    }
                    if (innerKey == null)
                    {
                        return visited;
                    }
                    var predicate = rest.Count == 0 ? DbExpressionBuilder.True : rest.Aggregate((a, b) => a.And(b));
                    var binding = filter.Input.Filter(predicate).BindAs(project.Input.VariableName);
                    var key = innerKey.Accept(new Renamer(filter.Input.VariableName, binding.Variable));
                    var columns = ((RowType)row.ResultType.EdmType).Properties.Select((p, i) => new KeyValuePair<string, DbExpression>(p.Name, row.Arguments[i])).ToList();
                    // Each rewritten branch gains a StandInApplyKey column besides the ones it
                    // projected, so the right side of the join carries one column more than the
                    // APPLY would return on SQL Server.
                    columns.Add(new KeyValuePair<string, DbExpression>(KeyColumn, key));
                    rewritten.Add(binding.Project(DbExpressionBuilder.NewRow(columns)));
                }
                var right = rewritten.Aggregate((a, b) => a.UnionAll(b)).BindAs(visited.Apply.VariableName);
                var condition = outerKey.Equal(right.Variable.Property(KeyColumn));
                return visited.ExpressionKind == DbExpressionKind.OuterApply
                    ? (DbExpression)DbExpressionBuilder.LeftOuterJoin(visited.Input, right, condition)
                    : DbExpressionBuilder.InnerJoin(visited.Input, right, condition);
            }

            static void Flatten(DbExpression expression, List<DbExpression> branches)
            {
                var union = expression as DbUnionAllExpression;
                if (union == null)
                {
                    branches.Add(expression);
                    return;
                }
                Flatten(union.Left, branches);
                Flatten(union.Right, branches);
            }

            static void Conjuncts(DbExpression expression, List<DbExpression> conjuncts)
            {
                var and = expression as DbAndExpression;
                if (and == null)
                {
                    conjuncts.Add(expression);
                    return;
                }
                Conjuncts(and.Left, conjuncts);
                Conjuncts(and.Right, conjuncts);
            }

            /// <summary>The property path ("Outer.ID") of a key read straight from the outer row, or null.</summary>
            static string Path(DbExpression expression, string outer)
            {
                var property = expression as DbPropertyExpression;
                if (property != null)
                {
                    var instance = Path(property.Instance, outer);
                    return instance == null ? null : instance + "." + property.Property.Name;
                }
                var variable = expression as DbVariableReferenceExpression;
                return variable != null && variable.VariableName == outer ? outer : null;
            }

            static bool Uses(DbExpression expression, string variable)
            {
                var finder = new VariableFinder(variable);
                expression.Accept(finder);
                return finder.Found;
            }
        }

        sealed class VariableFinder : BasicExpressionVisitor
        {
            readonly string name;

            public VariableFinder(string name)
            {
                this.name = name;
            }

            public bool Found { get; private set; }

            public override void Visit(DbVariableReferenceExpression expression)
            {
                Found |= expression.VariableName == name;
            }
        }

        sealed class Renamer : DefaultExpressionVisitor
        {
            readonly string from;
            readonly DbVariableReferenceExpression to;

            public Renamer(string from, DbVariableReferenceExpression to)
            {
                this.from = from;
                this.to = to;
            }

            public override DbExpression Visit(DbVariableReferenceExpression expression)
            {
                return expression.VariableName == from ? to : base.Visit(expression);
            }
        }
    }
}
