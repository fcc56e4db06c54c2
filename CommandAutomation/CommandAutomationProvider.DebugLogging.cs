using BrateNix;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace CommandAutomation
{
    public partial class CommandAutomationProvider
    {
        #region Methods

        /// <summary>
        /// Switches debug logging on: the DebugLoggingEnabled setting keeps the log file at level All
        /// from the next start (the App's log set-up reads it), and the running log file appender
        /// gets level All at once.
        /// </summary>
        private void SetDebugLoggingEnabled()
        {
            m_Logger.Info("Enabling debug logging");
            m_CallbackLogger.Info("Enabling debug logging");

            SettingProvider.Instance.GetSetting("DebugLoggingEnabled").SetValue<bool>(true);

            var hierarchy = (Hierarchy)LogManager.GetRepository();
            if (hierarchy.Root.GetAppender("RollingFileAppender") is AppenderSkeleton rollingFileAppender)
            {
                rollingFileAppender.Threshold = Level.All;
            }
        }

        #endregion
    }
}
