// Stand-in: the Windows 10 toast needs the Windows Runtime notification API, which this build does
// not reference. The notification is written to the log instead.
using System;
using System.Reflection;
using log4net;
using Utilities.OperatingSystem;

namespace RalvaRel.Utilities.Notification
{
    /// <summary>
    /// Tells the user that a transfer has finished.
    /// </summary>
    public static class NotificationHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void SendNotification(OSVersion osVersion, string applicationName, string title, string text, Uri logo)
        {
            m_Logger.Info($"{applicationName}: {title} - {text}");
        }
    }
}
