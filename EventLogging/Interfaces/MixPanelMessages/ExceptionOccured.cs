/*
 * Reports an exception as a Mixpanel event, carrying its message, a numeric error code and the
 * stack trace text.
 */
using System;
using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class ExceptionOccured : MessageBase
  {
    [MixpanelName("Error Message")]
    public string ErrorMessage { get; set; }
    [MixpanelName("Error Number")]
    public Int32 ErrorNumber { get; set; }
    [MixpanelName("Stack Trace")]
    public String StackTrace { get; set; }
  }
}
