using System;
using System.Diagnostics;
using log4net;

namespace Utilities.Browser
{
    /// <summary>
    /// Opens addresses outside the program.
    /// </summary>
    public static class BrowserHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(typeof(BrowserHelper));

        /// <summary>
        /// Opens the address with the program the system has for it, usually the default browser. A
        /// failure is only logged.
        /// </summary>
        public static void OpenInDefaultBrowser(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Could not open {url}: {ex.Message}");
            }
        }
    }
}
