/*
 * Holds a report's clip, frame, duration and size totals.
 */
using System.Collections.Generic;

namespace MediaEngine.Interfaces
{
    public interface IReportSummary
    {
		long ClipCount { get; set; }

        /// <summary>
        /// As a HashSet, each clip type is kept once.
        /// </summary>
        HashSet<string> ClipTypes { get; }
        
        long Frames { get; set; }

		double Duration { get; set; }

		long Size { get; set; }
    }
}
