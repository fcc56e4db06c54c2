using System.Linq;

namespace Utilities.Collection
{
    /// <summary>
    /// Collection helpers shared by the parts.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// True when the value equals one of the given values.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }
}
