/*
 * Reports a verify-and-repair run on a destination as a Mixpanel event payload. Eight numbered
 * counters and a failure description are reported as "1 - ..." through "8 - ...". Start time,
 * completion time and final state have internal setters. ConvertState maps raw state strings to
 * the labels stored in State.
 */
using System;
using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class DestinationVerifyAndRepair : MessageBase
  {


    [MixpanelName("1 - Amount of Files")]
    public int AmountOfFiles { get; set; }
    [MixpanelName("2 - Amount of Unchecked Files")]
    public int AmountOfUncheckedFiles { get; set; }
    [MixpanelName("3 - Amount of Verified Files")]
    public int AmountOfVerifiedFiles { get; set; }
    [MixpanelName("4 - Amount of Missing Files")]
    public int AmountOfMissingFiles { get; set; }
    [MixpanelName("5 - Amount of Failed Verification")]
    public int AmountOfFailedVerification { get; set; }
    [MixpanelName("6 - Amount of Repaired Files")]
    public int AmountOfRepairedFiles { get; set; }
    [MixpanelName("7 - Amount of Not Repaired Files")]
    public int AmountOfNotRepairedFiles { get; set; }
    [MixpanelName("8 - Failed Verification Description")]
    public string FailedVerificationDescription { get; set; }
    [MixpanelName("Started At")]
    public DateTime StartedAt { get; internal set; }
    [MixpanelName("Completed At")]
    public DateTime CompletedAt { get; internal set; }
    [MixpanelName("Final State")]
    public string State { get; internal set; }


    /// <summary>
    /// The input is upper-cased with the invariant culture, so matching ignores case: "succeeded"
    /// gives "Success", and both "canceling" and "CANCELED" give "Canceled". Any unmatched string
    /// returns the default label, and a null argument throws.
    /// </summary>
    internal static string ConvertState(string verificationAndRepairInformationState)
    {
      switch (verificationAndRepairInformationState.ToUpperInvariant())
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

        default:
          return "unknow state";
      }
    }
  }
}
