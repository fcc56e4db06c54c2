using System;

namespace Utilities.Formatting
{
    /// <summary>
    /// Writes sizes the way users see them.
    /// </summary>
    public static class ByteFormatting
    {
        private static readonly string[] m_Units = { "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// The size as Explorer shows it: bytes below 1 KB, otherwise the largest unit of 1024 that
        /// keeps the number at 1 or more, cut (not rounded) to three significant digits:
        /// "532 bytes", "1.50 KB", "12.3 MB", "931 GB".
        /// </summary>
        public static string FormatAsExplorerFileSize(this long bytes)
        {
            if (bytes < 1024)
            {
                return bytes + " bytes";
            }

            double size = bytes;
            int unit = -1;
            while (size >= 1024 && unit < m_Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            int decimals = size < 10 ? 2 : size < 100 ? 1 : 0;
            double factor = Math.Pow(10, decimals);
            return (Math.Floor(size * factor) / factor).ToString("F" + decimals) + " " + m_Units[unit];
        }
    }
}
