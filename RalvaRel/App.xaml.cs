/*
 * Starts the WPF application as a single instance. Main starts Sentry crash reporting with a hook
 * that asks the user before any report is sent, then creates and runs the App, whose constructor
 * sets up log4net in code. On startup the process tries to take a named system mutex. The owner
 * checks the license, runs command-line automation and onboarding, then opens the main window; any
 * other process focuses the running instance's window, forwards its arguments to it and shuts
 * down. A lone "restart" argument makes the new process wait for the old one to give up the mutex,
 * and OnExit releases the mutex only when this process owns it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using LongPath;
using System.Security;
using System.Threading.Tasks;
using CommandAutomation;
using BrateNix;
using Resources;
using Resources.Types;
using Sentry;
using BusinessLogic.Engine;
using RalvaRel.Dialogs;
using IBusinessLogic;
using Localization;
using Sentry.Protocol;
using Utilities.UserInterface;
using System.Collections.Generic;
using log4net;

namespace RalvaRel
{
    public partial class App
    {
        /// <summary>
        /// Must stay above m_Logger: static initialisers run in textual order and the logger name
        /// reads m_Current.Id, so swapping the two fields would read a null process.
        /// </summary>
        private static Process m_Current = Process.GetCurrentProcess();
        /// <summary>
        /// The process ID in the logger name tells apart lines written by two instances sharing the
        /// same log file, for example during a restart handover.
        /// </summary>
        private static ILog m_Logger = LogManager.GetLogger($"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType} {m_Current.Id}");
        /// <summary>
        /// Named mutex shared by every process of the application; the process that creates it
        /// first becomes the primary instance.
        /// </summary>
        private static Mutex m_ApplicationMutex;
        /// <summary>
        /// Set through the Mutex constructor's out parameter: true only when this process created
        /// the named mutex and holds it. Both Application_Startup and OnExit branch on it.
        /// </summary>
        private static bool m_OwnsApplicationMutex = false;

        public App()
        {
            // The application ends when its last window closes, or through the explicit Shutdown
            // calls in Application_Startup.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            // Logging is set up here, before Startup runs, so the first Info calls in
            // Application_Startup already reach the appenders.
            SetupLoggers();
            // Registers the namespaces of Visibility and object with QuickConverter so its binding
            // expressions can name types from System.Windows and System.
            QuickConverter.EquationTokenizer.AddNamespace(typeof(Visibility));
            QuickConverter.EquationTokenizer.AddNamespace(typeof(object));
        }

        /// <summary>
        /// Configures log4net in code: a size-rolled main log file, an in-memory copy of all
        /// events, and two named loggers whose output is kept apart from the root appenders.
        /// </summary>
        private void SetupLoggers()
        {
            log4net.Repository.Hierarchy.Hierarchy hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
            // The root lets every level through; each appender's Threshold then decides what that
            // appender keeps.
            hierarchy.Root.Level = log4net.Core.Level.All;

            // Create the layout for DebugLogging
            log4net.Layout.PatternLayout loggerLayout = new log4net.Layout.PatternLayout();
            loggerLayout.ConversionPattern = "%date %level %logger - %message%newline";
            loggerLayout.ActivateOptions();

            // Create the layout for DebugLogging
            log4net.Layout.PatternLayout callbackLayout = new log4net.Layout.PatternLayout();
            callbackLayout.ConversionPattern = "%date - %message%newline";
            callbackLayout.ActivateOptions();

            // Create the FileAppender
            log4net.Appender.RollingFileAppender rollingFileAppender = new log4net.Appender.RollingFileAppender();
            rollingFileAppender.Name = "RollingFileAppender";
            rollingFileAppender.Encoding = System.Text.Encoding.UTF8;
            rollingFileAppender.File = Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Hedge.log");
            rollingFileAppender.Layout = loggerLayout;
            // Release builds write Info and above to the file; any other release type writes every
            // level.
            rollingFileAppender.Threshold = SettingProvider.Instance.AppReleaseType == ReleaseTypeEnum.Release ? log4net.Core.Level.Info : log4net.Core.Level.All;
            // The DebugLoggingEnabled setting lifts the Release limit, so a Release build with
            // this setting on also writes Debug lines.
            if (SettingProvider.Instance.GetSetting("DebugLoggingEnabled").GetValue<bool>())
            {
                rollingFileAppender.Threshold = log4net.Core.Level.All;
            }
            // Size rolling with one backup keeps at most the current file of up to 5 MB plus one
            // rolled file, about 10 MB on disk.
            rollingFileAppender.MaxSizeRollBackups = 1;
            rollingFileAppender.MaximumFileSize = "5MB";
            rollingFileAppender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
            rollingFileAppender.StaticLogFileName = true;
            // MinimalLock opens the file only for each write, so a second process of the
            // application can append to the same log file.
            rollingFileAppender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();
            // log4net applies the properties set above only when ActivateOptions is called, so
            // this call must come after them.
            rollingFileAppender.ActivateOptions();
            hierarchy.Root.AddAppender(rollingFileAppender);

            // Create the MemoryAppender
            log4net.Appender.MemoryAppender memoryAppender = new log4net.Appender.MemoryAppender();
            memoryAppender.Name = "MemoryAppender";
            memoryAppender.Layout = loggerLayout;
            // Keeps every event in memory, whatever the file appender's threshold is.
            memoryAppender.Threshold = log4net.Core.Level.All;
            memoryAppender.ActivateOptions();
            hierarchy.Root.AddAppender(memoryAppender);
            
            // Create the MemoryAppender for license logging
            log4net.Appender.MemoryAppender licenseMemoryAppender = new log4net.Appender.MemoryAppender();
            licenseMemoryAppender.Name = "LicenseLogAppender";
            licenseMemoryAppender.Layout = loggerLayout;
            licenseMemoryAppender.Threshold = log4net.Core.Level.All;
            licenseMemoryAppender.ActivateOptions();
            var licenseLogger = ((log4net.Core.ILoggerWrapper)LogManager.GetLogger("LicenseLogger")).Logger as log4net.Repository.Hierarchy.Logger;
            // With Additivity off, events sent to LicenseLogger reach only licenseMemoryAppender
            // and never the root's file and memory appenders.
            licenseLogger.Additivity = false;
            licenseLogger.AddAppender(licenseMemoryAppender);

            log4net.Appender.RollingFileAppender callbackFileAppender = new log4net.Appender.RollingFileAppender();
            callbackFileAppender.Name = "CallbackLogAppender";
            callbackFileAppender.Encoding = System.Text.Encoding.UTF8;
            callbackFileAppender.File = Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "HedgeCallback.log");
            callbackFileAppender.Layout = callbackLayout;
            // RollingMode.Once rolls the file each time the appender is activated, and with zero
            // backups the previous run's callback log is not kept.
            callbackFileAppender.MaxSizeRollBackups = 0;
            callbackFileAppender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Once;
            callbackFileAppender.StaticLogFileName = true;
            callbackFileAppender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();
            callbackFileAppender.ActivateOptions();
            var callbackLogger = ((log4net.Core.ILoggerWrapper)LogManager.GetLogger("CallbackLogger")).Logger as log4net.Repository.Hierarchy.Logger;
            // Additivity off keeps callback messages out of the main log; they appear only here,
            // in the short date-and-message layout.
            callbackLogger.Additivity = false;
            callbackLogger.AddAppender(callbackFileAppender);

            // Marks the repository as configured, since no configuration file was loaded.
            hierarchy.Configured = true;
        }

        /// <summary>
        /// async void because this is the Startup event handler; after each await, execution
        /// resumes on the UI thread.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // WPF formats bound values as en-US unless Language is set, so this makes dates and
            // numbers follow the user's current culture in every element.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(
                        System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            string commands = string.Empty;
            // Joins the arguments with single spaces: ["a=1", "showHedge=False"] becomes "a=1
            // showHedge=False ", and the Trim below drops the trailing space.
            for (int i = 0; i < e.Args.Length; i++)
            {
                commands += e.Args[i] + " ";
            }

            commands = commands.Trim();
            m_Logger.Info("Hedge instanciated " + DateTime.Now + " " + (commands.Length == 0 ? "without arguments" : "with arguments: " + commands));
            bool abort = false;

            // Only an argument list that is exactly "restart" takes this path, which runs while
            // the previous instance may still hold the mutex.
            if (commands == "restart")
            {
                var delay = TimeSpan.FromSeconds(1);
                // Up to 10 attempts one second apart, which gives the old instance roughly ten
                // seconds to exit and release the mutex before the restart gives up.
                for (int tries = 0; !m_OwnsApplicationMutex && tries < 10; tries++)
                {
                    m_ApplicationMutex = new Mutex(true, "b2fad2ff-a8b9-47d2-8031-ec01da977a24", out m_OwnsApplicationMutex);
                    if (!m_OwnsApplicationMutex)
                    {
                        // A Mutex object that did not gain ownership is disposed before the next
                        // try, so failed attempts leave no handles open.
                        m_ApplicationMutex.Dispose();
                        await Task.Delay(delay);
                    }
                    m_Logger.Info("Waiting for Hedge instance to shut down");
                }

                if (!m_OwnsApplicationMutex)
                {
                    // abort sends the non-owner branch below straight to shutdown, without
                    // focusing another window or forwarding arguments.
                    abort = true;
                    m_Logger.Info("Restart Hedge failed");
                    LogManager.GetLogger("CallbackLogger").Info("Restart Hedge failed");
                }
                else
                {
                    // Clearing commands keeps "restart" from reaching command automation as if it
                    // were a command.
                    commands = string.Empty;
                    LogManager.GetLogger("CallbackLogger").Info("Restart Hedge");
                }
            }
            else
            {
                // Normal launch makes a single attempt; if another process already holds the
                // mutex, this one only forwards to it.
                m_ApplicationMutex = new Mutex(true, "b2fad2ff-a8b9-47d2-8031-ec01da977a24", out m_OwnsApplicationMutex);
            }

            if (m_OwnsApplicationMutex)
            {
                SecurityHelper.VerifyAssemblies();

                // The license check completes before LicenseState is read below.
                await LimeLM.LimeLMProvider.Instance?.CheckLicense();

                if (SettingProvider.Instance.LicenseState == LicenseState.Invalid)
                {
                    MessageBox.Show(Hedge.LicenseInvalidErrorDescription, Hedge.LicenseInvalidErrorTitle);
                    // Shutdown is invoked through the dispatcher, and no main window is created on
                    // this path.
                    Current?.Dispatcher.Invoke(Application.Current.Shutdown);
                }
                else
                {
                    m_Logger.Info($"Starting new Hedge instance {(e.Args.Length == 0 ? "without arguments" : "with arguments: " + commands)}");

                    // Command-line arguments are queued first; the main window is created only
                    // when processing them returns true.
                    CommandAutomationProvider.Instance.AddCommands(commands, false);
                    if (CommandAutomationProvider.Instance.ProcessCommands())
                    {
                        MainWindow hedge = null;
                        try
                        {
                            // A FileNotFoundException while building the window leads to a dialog
                            // that offers to open the installer; the application then shuts down
                            // either way.
                            hedge = new MainWindow();
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                            var result = AlertDialog.ShowCustomDialog(null, Hedge.LicenseGeneralError, Hedge.LoadErrorDescription, new[]{
                                Tuple.Create(Hedge.AlertQuit, false, (int)RalvaRel.Dialogs.AlertDialog.EAlertResult.Cancel),
                                Tuple.Create(Hedge.AlertDownloadInstaller, true, (int)RalvaRel.Dialogs.AlertDialog.EAlertResult.Ok)
                            });
                            if (result == (int)RalvaRel.Dialogs.AlertDialog.EAlertResult.Ok)
                            {
                                Process.Start(Constants.HEDGE_INSTALLER);
                            }
                            Application.Current?.Dispatcher.Invoke(Application.Current.Shutdown);
                        }

                        // hedge is null only after the catch above, which has already requested
                        // shutdown.
                        if (hedge == null)
                        {
                            return;
                        }

                        // Update taskbar icon
                        Application.Current.MainWindow.Icon =
                            SettingProvider.Instance.LicenseType == LicenseType.Pro
                                ? UIDefines.AppIconPro
                                : UIDefines.AppIcon;

                        // Onboarding can return a license key through the out parameter and can
                        // also activate a key directly on the main window through the callback.
                        Onboarding.OnboardingLogic.ShowOnboardingOnStartup(
                            LimeLM.LimeLMProvider.Instance.LicenseInformation,
                            LimeLM.LimeLMProvider.Instance.AllowedVersion,
                            out string licenseKey,
                            (key) => hedge.ActivateLicense(key));

                        // The onboarding key is queued as a second batch of commands; if
                        // processing it fails, the application shuts down without showing the
                        // window.
                        CommandAutomationProvider.Instance.AddCommands(licenseKey, true);
                        if (!CommandAutomationProvider.Instance.ProcessCommands())
                        {
                            Current?.Dispatcher.Invoke(Application.Current.Shutdown);
                        }
                        else
                        {
                            // The automation provider gets the main window as Owner only once
                            // processing has succeeded, just before the window is shown.
                            CommandAutomationProvider.Instance.Owner = hedge;
                            // A plain substring match on the joined arguments: showHedge=False
                            // opens the window minimised rather than leaving it hidden.
                            if (commands.Contains("showHedge=False"))
                            {
                                hedge.WindowState = WindowState.Minimized;
                            }

                            hedge.Show();
                        }
                    }
                }
            }
            else
            {
                if (!abort)
                {
                    // The running instance's window is brought forward unless the arguments ask
                    // for the application not to be shown.
                    if (!commands.Contains("showHedge=False"))
                    {
                        // Every process with this executable's name is searched; the current
                        // process is skipped by ID and the first other match is focused.
                        Process[] processes = Process.GetProcessesByName(m_Current.ProcessName);

                        // Run over all processes and search for THIS executing name (may be the original or the copy from the start)
                        for (int i = 0; i < processes.Length; i++)
                        {
                            int id = processes[i].Id; // Find the PID of the executed copy
                            int me = m_Current.Id;
                            if (id == me)
                            {
                                continue;
                            }
                            m_Logger.Info($"Activating running Hedge instance {(commands.Length == 0 ? "without arguments" : "with arguments: " + commands)}");
                            try
                            {
                                WindowFocus.FocusWindow(processes[i].MainWindowHandle);
                                // The loop stops at the first other process, whether focusing it
                                // succeeds or throws.
                                break;
                            }
                            catch (Exception ex)
                            {
                                // A focusing failure is reported to Sentry and logged, and
                                // forwarding and shutdown still follow.
                                SentrySdk.CaptureException(ex);
                                m_Logger.Error("Exception occured while activating running Hedge instance. Error: " + ex.Message);
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(commands))
                    {
                        // Arguments are handed to the instance that owns the mutex, and this
                        // process then exits.
                        CommandAutomationProvider.SendArgumentsToRunningInstance(commands);
                    }
                    Current?.Dispatcher.Invoke(Application.Current.Shutdown);
                }
                else
                {
                    // A failed restart exits without contacting the running instance.
                    Current?.Dispatcher.Invoke(Application.Current.Shutdown);
                }
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Only the owning process releases the mutex; after that a waiting restart or a new
            // launch can take it.
            if (m_OwnsApplicationMutex)
            {
                m_Logger.Info("Free Hedge mutex");
                m_ApplicationMutex?.Close();
                m_ApplicationMutex?.Dispose();
            }
            m_Logger.Info("Shutdown Hedge instance");
        }

        /// <summary>
        /// Into here we navigate upon startup of application.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            #region Sentry

            // The Sentry DSN comes from the License setting, and every event passes through
            // ShowSentryCrashDialog before it is sent.
            var sentryOptions = new SentryOptions { Dsn = SettingProvider.Instance.GetSetting("License").GetValue<string>("SentryDsn"), StackTraceMode = StackTraceMode.Original };
            sentryOptions.SetBeforeSend((sentryEvent, hint) => ShowSentryCrashDialog(sentryEvent));
            // Disposing the handle returned by SentrySdk.Init after app.Run returns lets Sentry
            // flush queued events before the process ends.
            using (SentrySdk.Init(sentryOptions))
            {
                #region Hedge

                var app = new App();
                // InitializeComponent loads the App.xaml markup before Run starts the message
                // loop.
                app.InitializeComponent();
                app.Run();

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// BeforeSend hook: returning the event sends it and returning null drops it, so the user's
        /// answer in the feedback dialog decides whether a crash is reported.
        /// </summary>
        private static SentryEvent ShowSentryCrashDialog(SentryEvent sentryEvent)
        {
            // Exceptions carrying a "NoAlert" data entry skip the dialog and are sent as they are.
            // The SDK carries an exception's Data entries in the mechanism data of its report.
            if (sentryEvent.SentryExceptions?.FirstOrDefault()?.Mechanism?.Data.ContainsKey("NoAlert") == true)
            {
                return sentryEvent;
            }

            List<string> details = null;
            try
            {
                // Sentry can call this hook from any thread, so the dialog goes through the UI
                // dispatcher when an Application exists and is shown directly otherwise.
                if (Application.Current != null)
                {
                    details = Application.Current.Dispatcher.Invoke(() => details = ShowSentryFeedbackDialog());
                }
                else
                {
                    details = ShowSentryFeedbackDialog();
                }
            }
            catch (Exception ex)
            {
                // If the dialog itself fails, the event is still sent, tagged with the dialog's
                // exception.
                sentryEvent.SetTag("Alert", "error");
                sentryEvent.SetTag("Exception", ex.Message);
                sentryEvent.SetTag("StackTrace", ex.StackTrace);
                return sentryEvent;
            }

            // details follows the dialog's input order: [0] is the e-mail, [1] the crash
            // description, and the last entry is the checkbox value as text.
            if (details != null)
            {
                sentryEvent.SetTag("Alert", "true");
                try
                {
                    SentrySdk.ConfigureScope(scope =>
                    {
                        // Attachments left on the scope are cleared first, so an unchecked box
                        // sends no attachment from an earlier event.
                        scope.ClearAttachments();
                        // The checkbox value arrives as a string, so only a case-insensitive
                        // "True" adds the SentryLogAttachment.
                        if (details.Last().Equals("True", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var content = new SentryLogAttachment();
                            scope.AddAttachment(new SentryAttachment(AttachmentType.Default, content, content.FileName, ""));
                            sentryEvent.SetTag("Attachment", "true");
                        }
                        else
                        {
                            sentryEvent.SetTag("Attachment", "false");
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Attachment, feedback and dialog failures each get their own tags, so one
                    // failing step does not stop the event from being sent.
                    sentryEvent.SetTag("Attachment", "error");
                    sentryEvent.SetTag("Exception", ex.Message);
                    sentryEvent.SetTag("StackTrace", ex.StackTrace);
                }

                try
                {
                    CaptureUserFeedback(sentryEvent, details);

                    sentryEvent.SetTag("Feedback", "true");
                }
                catch (Exception ex)
                {
                    sentryEvent.SetTag("Feedback", "error");
                    sentryEvent.SetTag("Exception", ex.Message);
                    sentryEvent.SetTag("StackTrace", ex.StackTrace);
                }

                return sentryEvent;
            }
            else
            {
                // We are not calling CaptureEvent, so nothing is sent to sentry
                return null;
            }
        }

        /// <summary>
        /// Sends the user's description as Sentry feedback, linked to the crash event through its
        /// EventId.
        /// </summary>
        private static void CaptureUserFeedback(SentryEvent sentryEvent, List<string> details)
        {
            string email = null;
            // The typed e-mail wins over the license e-mail, so an empty field with a licensed
            // address uses the license address. With neither, no user is set and the feedback
            // carries no e-mail.
            if (!string.IsNullOrEmpty(details[0]) || !string.IsNullOrEmpty(LimeLM.LimeLMProvider.Instance.LicenseInformation.Email))
            {
                try
                {
                    email = !string.IsNullOrEmpty(details[0]) ? details[0] : LimeLM.LimeLMProvider.Instance.LicenseInformation.Email;
                    sentryEvent.User = new SentryUser { Email = email };
                }
                catch { }
            }

            // details[1] is the crash description; the remaining null arguments are left unset.
            SentrySdk.CaptureFeedback(new SentryFeedback(
                details[1],
                email,
                null,
                null,
                null,
                sentryEvent.EventId));
        }

        /// <summary>
        /// Builds the crash dialog: an e-mail field prefilled from the license, a description
        /// field, and a checkbox for adding logging that starts checked. Its result is read by
        /// ShowSentryCrashDialog.
        /// </summary>
        private static List<string> ShowSentryFeedbackDialog()
        {
            return new MultipleInputDialog()
                   .AddInput(1, Hedge.CueBannerEmail, LimeLM.LimeLMProvider.Instance.LicenseInformation.Email)
                   .AddInput(10, Hedge.CueBannerDescribeCrash)
                   .AddCheckbox(Hedge.AddLoggingToCrashReport, true)
                   .ShowDialog(null,
                               title: Hedge.UnexpectedErrorTitle,
                               description: Hedge.UnexpectedErrorDescription,
                               buttonOkText: Hedge.AlertSend,
                               buttonCancelText: Hedge.AlertDontSend);
        }
    }
}
