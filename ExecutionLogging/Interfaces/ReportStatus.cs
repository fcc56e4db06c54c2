using System.ComponentModel;

namespace ExecutionLogging.Interfaces
{
    /// <summary>
    /// The outcome of a transfer to one destination. The transfer log prints the Description.
    /// </summary>
    public enum ReportStatus
    {
        [Description("None")]
        NONE,
        [Description("Completed")]
        SUCCESS,
        [Description("Completed (limited)")]
        SUCCESS_LIMITED,
        [Description("Completed with warnings")]
        WARNINGS,
        [Description("Failed")]
        FAILED,
        [Description("Canceled")]
        CANCELED
    }
}
