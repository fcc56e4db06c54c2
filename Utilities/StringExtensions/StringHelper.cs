using System.Collections.Generic;
using System.Linq;

namespace Utilities.StringExtensions
{
    /// <summary>
    /// String helpers shared by the parts.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// A copy of the string that shares no reference with it; null stays null.
        /// </summary>
        public static string SafeStringCopy(this string value)
        {
            return value == null ? null : new string(value.ToCharArray());
        }

        /// <summary>
        /// True when the string ends with one of the endings.
        /// </summary>
        public static bool EndsWithAny(this string value, System.StringComparison comparisonType, params string[] endings)
        {
            return System.Array.Exists(endings, ending => value.EndsWith(ending, comparisonType));
        }

        /// <summary>
        /// True when any of the strings is null or empty.
        /// </summary>
        public static bool AnyIsNullOrEmpty(this IEnumerable<string> values)
        {
            return values.Any(string.IsNullOrEmpty);
        }
    }
}
