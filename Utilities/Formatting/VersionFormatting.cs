using System;

namespace Utilities.Formatting
{
    /// <summary>
    /// Writes versions the way they are shown to users: "20.3", "20.2.1".
    /// </summary>
    public static class VersionFormatting
    {
        /// <summary>
        /// Major.Minor, with the build number when it is not zero or when full is asked. The result parses back with new Version(...).
        /// </summary>
        public static string ToFriendlyString(this Version version, bool full = false)
        {
            if (version == null)
            {
                return string.Empty;
            }

            if (full || version.Build > 0)
            {
                return string.Format("{0}.{1}.{2}", version.Major, version.Minor, Math.Max(version.Build, 0));
            }

            return string.Format("{0}.{1}", version.Major, version.Minor);
        }
    }
}
