using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  /// <summary>
  /// Sent when a disk goes away. Its names carry the "DiskRemoved_" prefix, as those of DiskAdded carry
  /// theirs.
  /// </summary>
  class DiskRemoved : MessageBase
  {
    [MixpanelName("DiskRemoved_title")]
    public string Title { get; set; }

    [MixpanelName("DiskRemoved_rootFilePath")]
    public string RootFilePath { get; set; }
  }
}
