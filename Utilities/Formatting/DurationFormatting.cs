using System;

namespace Utilities.Formatting
{
    /// <summary>
    /// Writes durations for the logs.
    /// </summary>
    public static class DurationFormatting
    {
        /// <summary>
        /// Hours, minutes and seconds, with the days in front when there are any: "0:04:12", "2.03:00:05".
        /// </summary>
        public static string ToFormattedString(this TimeSpan duration)
        {
            return duration.Days > 0 ? duration.ToString(@"d\.hh\:mm\:ss") : string.Format("{0}:{1:mm\\:ss}", (int)duration.TotalHours, duration);
        }
    }
}
