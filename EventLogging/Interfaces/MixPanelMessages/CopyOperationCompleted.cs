/*
 * Describes a finished copy operation as a Mixpanel event payload, where each MixpanelName
 * attribute gives the name a property is reported under and MessageBase adds the build type and
 * session start. ConvertState turns a raw copy state string into a short label that can be stored
 * in State.
 */
using System;
using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class CopyOperationCompleted : MessageBase
  {
    [MixpanelName("Completed At")]
    public DateTime CompletedAt { get; set; }
    [MixpanelName("Bytes Copied")]
    public Int64 BytesCopied { get; set; }
    [MixpanelName("Bytes Skipped")]
    public Int64 BytesSkipped { get; set; }
    [MixpanelName("Destination Model Name")]
    public string DestinationModelName { get; set; }
    [MixpanelName("Destination Protocol Name")]
    public string DestinationProtocolName { get; set; }
    [MixpanelName("Destination FS")]
    public string DestinationFileSystem { get; set; }
    [MixpanelName("File Amount")]
    public int FileAmount { get; set; }
    [MixpanelName("Files Skipped")]
    public int FilesSkipped { get; set; }
    [MixpanelName("File Extensions")]
    public string FileExtensions { get; set; }
    [MixpanelName("Started At")]
    public DateTime StartedAt { get; set; }
    [MixpanelName("State")]
    public string State { get; set; }
    /// <summary>
    /// The source fields and the failure, timing and progress values below have internal setters,
    /// so only code in the same assembly can fill them.
    /// </summary>
    [MixpanelName("Source Model Name")]
    public string SourceModelName { get; internal set; }
    [MixpanelName("Source Protocol Name")]
    public string SourceProtocolName { get; internal set; }
    [MixpanelName("Source FS")]
    public string SourceFileSystem { get; internal set; }
    [MixpanelName("Failed Files")]
    public string FailedFiles { get; internal set; }
    [MixpanelName("Seconds Remaining")]
    public double SecondsRemaining { get; internal set; }
    [MixpanelName("Verified Progress")]
    public decimal VerifiedProgress { get; internal set; }
    [MixpanelName("Organize Values")]
    public string OrganizeValues { get; set; }


    /// <summary>
    /// Matching ignores case because the input is first upper-cased with the invariant culture, so
    /// "paused" becomes "PAUSED" and maps to "Copying". Several raw states share one label: QUEUED
    /// and STARTED both give "Waiting". A null argument throws at the ToUpperInvariant call.
    /// </summary>
    internal static string ConvertState(string copyInformationState)
    {
      switch (copyInformationState.ToUpperInvariant())
      {
        case "INDEXING":
          return "Preparing";
        case "QUEUED":
        case "STARTED":
          return "Waiting";
        case "PROCESSING":
        case "PAUSED":
          return "Copying";
        case "CANCELING":
        case "CANCELED":
          return "Canceled";
        case "FAILED":
          return "Failed";
        case "SUCCEEDED":
          return "Success";
        case "COMPLETED_WITH_WARNINGS":
          return "Warnings";

        // Any other string, including an empty one, falls through to this fixed label.
        default:
          return "unknow state";
      }
    }
  }
}
