using System;
using System.ComponentModel;
using System.Reflection;

namespace TALDANIX.Check.Common.Helpers
{
    public static class EnumHelper<T> where T : struct, Enum
    {
        /// <summary>
        /// Returns the value's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(T value)
        {
            var field = typeof(T).GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
