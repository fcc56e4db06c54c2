/*
 * Reports which integration was triggered, as a single string.
 */
using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class Integrations : MessageBase
  {
    [MixpanelName("Triggered")]
    public string Triggered { get; set; }
  }
}
