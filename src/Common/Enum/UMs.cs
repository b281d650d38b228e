using System;
using System.Reflection;

namespace Common.Enum
{
    /// <summary>
    /// Unit of measure of an item, stored as int in Items.UM. Each member says through
    /// UMsDescriptorAttribute whether it is a weight and whether the scales weigh it.
    /// </summary>
    public enum UMs
    {
        [UMsDescriptor(false, false, false)]
        NA = 0,
        [UMsDescriptor(false, false, false)]
        Pezzi = 1,
        [UMsDescriptor(false, false, false)]
        NUMERO = 2,
        [UMsDescriptor(true, true, false)]
        Kilogrammo = 3,
        [UMsDescriptor(true, true, false)]
        Kg = Kilogrammo,
        [UMsDescriptor(true, true, false)]
        grammo = 4,
        [UMsDescriptor(true, true, false)]
        Etto = 5,
        [UMsDescriptor(false, false, true)]
        Litro = 6,
        [UMsDescriptor(false, false, true)]
        centilitro = 7,
        [UMsDescriptor(false, false, true)]
        Millilitro = 8,
        [UMsDescriptor(false, false, false)]
        Bottiglia = 9,
        [UMsDescriptor(false, false, false)]
        Confezione = 10,
        [UMsDescriptor(false, false, false)]
        Bicchiere = 11
    }

    /// <summary>
    /// Describes a unit of measure: IsWeight for units of mass, IsBalanceWeight for units the
    /// scales weigh, IsVolume for units of capacity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UMsDescriptorAttribute : Attribute
    {
        public UMsDescriptorAttribute(bool isWeight, bool isBalanceWeight, bool isVolume)
        {
            IsWeight = isWeight;
            IsBalanceWeight = isBalanceWeight;
            IsVolume = isVolume;
        }

        public bool IsWeight { get; }

        public bool IsBalanceWeight { get; }

        public bool IsVolume { get; }
    }

    public static class EnumHelper
    {
        private static readonly UMsDescriptorAttribute none = new UMsDescriptorAttribute(false, false, false);

        /// <summary>
        /// The descriptor of a unit of measure. A number with no named member is described as
        /// neither a weight nor weighed.
        /// </summary>
        public static UMsDescriptorAttribute GetUMsAttribute(this UMs um)
        {
            FieldInfo field = typeof(UMs).GetField(System.Enum.GetName(typeof(UMs), um) ?? "");
            UMsDescriptorAttribute attribute = field == null ? null : field.GetCustomAttribute<UMsDescriptorAttribute>();
            return attribute ?? none;
        }
    }
}
