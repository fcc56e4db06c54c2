/*
 * Provides the build type and session start for the event classes derived from MessageBase. The
 * session start is kept in one static field, so the first read of Creation on any message fixes
 * the time that every later message reports.
 */
using System;
using System.Diagnostics;
using Mixpanel;

namespace EventLogging.Interfaces.MixPanelMessages
{
  enum BuildType
  {
    Debug = 0,
    Release = 1
  }

  abstract class MessageBase
  {
    static DateTime? m_InitialCreation;

    protected MessageBase()
    {
      Build = BuildType.Release.ToString();
    }

    [MixpanelName("Build Type")]
    public string Build { get; private set; }

    [MixpanelName("Session Start Date")]
    public DateTime Creation
    {
      get
      {
        if (!m_InitialCreation.HasValue)
        {
          m_InitialCreation = DateTime.Now;
        }

        return m_InitialCreation.Value;
      }
    }
  }
}
