using System.Collections.Generic;
using System.Linq;

namespace FenleNex.Win.SharedDependencies.MHL.Ignore
{
    public static class IgnorePatternExtensions
    {
        /// <summary>
        /// True when no pattern matches the path. A null pattern list lets every path pass.
        /// </summary>
        public static bool PassesIgnorePatterns(this string path, IReadOnlyList<IIgnorePattern> ignorePatterns)
        {
            return ignorePatterns == null || !ignorePatterns.Any(pattern => pattern.Matches(path));
        }
    }
}
