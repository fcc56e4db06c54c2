using System.Collections.Generic;

namespace Utilities.Dictionary
{
    /// <summary>
    /// Dictionary helpers shared by the parts.
    /// </summary>
    public static class DictionaryHelper
    {
        /// <summary>
        /// A new dictionary with the entries of both; where a key is in both, the value of the
        /// right one wins. Neither dictionary is changed.
        /// </summary>
        public static Dictionary<TKey, TValue> MergeLeft<TKey, TValue>(this Dictionary<TKey, TValue> left, Dictionary<TKey, TValue> right)
        {
            var merged = new Dictionary<TKey, TValue>(left, left.Comparer);
            foreach (var entry in right)
            {
                merged[entry.Key] = entry.Value;
            }
            return merged;
        }
    }
}
