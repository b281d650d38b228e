using System;

namespace Common.Helper.Extention
{
    /// <summary>
    /// Turns stored integer codes into enum values. ToEnum gives the enum's default for null;
    /// ToEnumOrNull keeps null. A number with no named member still converts.
    /// </summary>
    public static class IntExtender
    {
        public static T ToEnum<T>(this int value) where T : struct, System.Enum
        {
            return (T)System.Enum.ToObject(typeof(T), value);
        }

        public static T ToEnum<T>(this int? value) where T : struct, System.Enum
        {
            return value.HasValue ? (T)System.Enum.ToObject(typeof(T), value.Value) : default(T);
        }

        public static T? ToEnumOrNull<T>(this int? value) where T : struct, System.Enum
        {
            return value.HasValue ? (T)System.Enum.ToObject(typeof(T), value.Value) : (T?)null;
        }

        public static T ToEnum<T>(this long value) where T : struct, System.Enum
        {
            return (T)System.Enum.ToObject(typeof(T), value);
        }

    }
}
