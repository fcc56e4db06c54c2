/*
 * Carries a download week and a download reference string alongside the base event fields.
 */
namespace EventLogging.Interfaces.MixPanelMessages
{
  class OpenMessage : MessageBase
  {
    public string DownloadWeek { get; set; }

    public string DownloadReference { get; set; }

  }
}
