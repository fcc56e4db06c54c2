using System;
using System.ComponentModel;

namespace Utilities.Enums
{
    /// <summary>
    /// Enum helpers shared by the parts.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// The text of the member's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;

            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
