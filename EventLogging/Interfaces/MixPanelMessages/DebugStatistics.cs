/*
 * Carries a free-form debug event made of a type, a message and an array of values.
 */
using System;
using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class DebugStatistics : MessageBase
  {
    [MixpanelName("Type")]
    public string Type { get; set; }
    [MixpanelName("Message")]
    public string Message { get; set; }
    [MixpanelName("Values")]
    public string[] Values { get; set; }
  }
}
