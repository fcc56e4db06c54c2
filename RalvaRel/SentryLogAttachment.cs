using System.IO;
using System.Linq;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using Sentry;

namespace RalvaRel
{
    /// <summary>
    /// The log of this session, as a crash report takes it along and as the support log is saved:
    /// what the "MemoryAppender" that App sets up has kept, in its layout.
    /// </summary>
    public class SentryLogAttachment : IAttachmentContent
    {
        public string FileName => "Hedge.log";

        public Stream GetStream()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(SessionLog));
        }

        /// <summary>
        /// The session's log lines; empty when the appender is not set up.
        /// </summary>
        public static string SessionLog
        {
            get
            {
                var memoryAppender = LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().FirstOrDefault(appender => appender.Name == "MemoryAppender");
                if (memoryAppender == null)
                {
                    return string.Empty;
                }

                ILayout layout = memoryAppender.Layout ?? new SimpleLayout();
                var log = new StringWriter();
                foreach (LoggingEvent loggingEvent in memoryAppender.GetEvents())
                {
                    layout.Format(log, loggingEvent);
                }

                return log.ToString();
            }
        }
    }
}
