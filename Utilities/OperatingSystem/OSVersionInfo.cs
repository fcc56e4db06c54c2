using Microsoft.Win32;
using System;

namespace Utilities.OperatingSystem
{
    /// <summary>
    /// Reads the Windows version from the registry, which, unlike Environment.OSVersion, is not capped by the application manifest.
    /// </summary>
    public static class OSVersionInfo
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// UNKNOWN when the version cannot be read, as on any system other than Windows.
        /// </summary>
        public static OSVersion GetOSVersion()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return OSVersion.UNKNOWN;
            }

            try
            {
                if (Registry.GetValue(CurrentVersionKey, "CurrentMajorVersionNumber", null) is int major && major >= 10)
                {
                    return OSVersion.Windows_10;
                }

                switch (Registry.GetValue(CurrentVersionKey, "CurrentVersion", null) as string)
                {
                    case "6.1":
                        return OSVersion.Windows_7;
                    case "6.2":
                        return OSVersion.Windows_8;
                    case "6.3":
                        return OSVersion.Windows_8_1;
                }
            }
            catch
            {
            }

            return OSVersion.UNKNOWN;
        }

        /// <summary>
        /// The Windows build number, or 0 when it cannot be read.
        /// </summary>
        public static int GetOSVersionBuild()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return 0;
            }

            try
            {
                return int.TryParse(Registry.GetValue(CurrentVersionKey, "CurrentBuildNumber", null) as string, out int build) ? build : 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
