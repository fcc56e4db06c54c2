using System;
using System.Linq;

namespace FenleNex.Win.SharedDependencies.MHL.Ignore
{
    /// <summary>
    /// Leaves out every path that has a folder or file name equal to the pattern, ignoring case.
    /// For example "ascmhl" matches "D:\Card\ascmhl\0001.mhl" but not "D:\Card\ascmhl2\a.mov".
    /// Both '\' and '/' separate names.
    /// </summary>
    public class IgnoreAny : IIgnorePattern
    {
        private static readonly char[] Separators = new[] { '\\', '/' };

        public string Pattern { get; }

        public IgnoreAny(string pattern)
        {
            Pattern = pattern;
        }

        public bool Matches(string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(Pattern))
                return false;

            return path.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                .Any(name => name.Equals(Pattern, StringComparison.OrdinalIgnoreCase));
        }
    }
}
