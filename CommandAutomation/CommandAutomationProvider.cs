/*
 * Turns launch arguments and URI-style commands into queued Command objects and carries them out
 * against the transfer engine, the settings and the application shell. Arguments come either
 * directly through AddCommands or from another process over a named pipe, whose handler queues
 * them and then drains the queue with ProcessCommands. Application-level commands run at once.
 * Node, license and transfer commands wait in the shared m_Commands list until an Owner window is
 * set. Two short-interval timers gather context-menu source and copy requests and act on all
 * collected paths after a quiet period. Sources and destinations recorded by the node setters are
 * paired up when StartTransfers runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Reflection;
using System.Windows;
using BrateNix;
using IBusinessLogic.Entities.Preset;
using IBusinessLogic.Entities.WorkFlow;
using IBusinessLogic.Exceptions;
using IBusinessLogic.Alert;
using BusinessLogic.Engine;
using Utilities.FileSystem;
using System.Diagnostics;
using System.Collections.Generic;
using Sparkle;
using Utilities.Guids;
using Resources.Types;
using System.Collections.Specialized;
using Utilities.ProcessCommunication;
using Localization;
using Shell32;
using ShellFolderFolder = Shell32.FolderItem;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Sentry;
using System.IO;

namespace CommandAutomation
{
    public partial class CommandAutomationProvider
    {
        #region Singleton

        /// <summary>
        /// Lazily created shared instance; the first access runs the constructor, which also starts
        /// listening on the named pipe.
        /// </summary>
        public static CommandAutomationProvider Instance
        {
            get
            {
                if (m_CommandAutomation == null)
                {
                    m_CommandAutomation = new CommandAutomationProvider();
                }

                return m_CommandAutomation;
            }
        }

        private static readonly log4net.ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Second logger fetched by name; user-facing status lines are written to both this one and
        /// the class logger.
        /// </summary>
        private static readonly log4net.ILog m_CallbackLogger = LogManager.GetLogger("CallbackLogger");

        private static CommandAutomationProvider m_CommandAutomation = null;

        #endregion

        #region ArgumentsPipe

        /// <summary>
        /// Static, so each constructed provider replaces the listener stored here with its own.
        /// </summary>
        private static NamedPipe<string> m_ArgumentsPipe;

        #endregion

        #region CommandAutomation

        #region Members

        /// <summary>
        /// The main window; UI commands wait in the queue until it is set, and run when it is.
        /// </summary>
        public DependencyObject Owner
        {
            get => m_Owner;
            set
            {
                m_Owner = value;
                if (m_Owner != null)
                {
                    // Setting a window drains the queue now, so commands that stopped at the Owner
                    // check earlier get their turn.
                    ProcessCommands();
                }
            }
        }

        private DependencyObject m_Owner;
        /// <summary>
        /// One-second delay used only by the test crash command; it is stopped on its first tick,
        /// so it fires once.
        /// </summary>
        private readonly System.Timers.Timer m_CrashTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// Identifiers of nodes created by SetSourceNode and SetDestinationNode since the last
        /// StartTransfers, which pairs them and then clears both lists.
        /// </summary>
        private readonly List<Guid> m_Sources;
        private readonly List<Guid> m_Destinations;

        /// <summary>
        /// Pending commands in arrival order; every read and write of the queue happens under a
        /// lock on this list.
        /// </summary>
        private readonly List<Command> m_Commands;
        /// <summary>
        /// Paths collected from context-source requests until the timer sees a quiet period;
        /// m_Counter counts ticks since the last request.
        /// </summary>
        private List<string> m_ContextPathsTemp;
        private int m_Counter;
        private System.Timers.Timer m_ContextSourceTimer;

        /// <summary>
        /// Same gathering scheme as the source fields above, used for context copy requests.
        /// </summary>
        private List<string> m_CopyContextPathsTemp;
        private int m_CopyCounter;
        private System.Timers.Timer m_ContextCopyTimer;

        /// <summary>
        /// Optional shell hooks; when a hook is left null, the matching method either falls back to
        /// its own handling or does nothing.
        /// </summary>
        public System.Action<bool, bool> CloseApplicationDelegate;
        public System.Action<bool> ShowTransferViewDelegate;

        public System.Func<string, Task<bool>> ActivateLicenseDelegate;
        public System.Action DeactivateLicenseDelegate;
        public System.Action<string> RequestTrialLicenseDelegate;

        private const string ACTIONS = "actions";
        /// <summary>
        /// Marker that separates the JSON payload from the rest of an actions URI.
        /// </summary>
        private const string JSON = "?json=";

        #endregion

        #region Constructor

        public CommandAutomationProvider()
        {
            m_Sources = new List<Guid>();
            m_Destinations = new List<Guid>();

            m_Commands = new List<Command>();

            m_CrashTimer.Elapsed += CrashTimer_Elapsed;

            // Listens for arguments passed by another launch; SendArgumentsToRunningInstance
            // writes to the same pipe name.
            m_ArgumentsPipe = new NamedPipe<string>("Hedge");
            m_ArgumentsPipe.OnRequest += ArgumentsPipe_OnRequest;
            m_ArgumentsPipe.Start();

            // Each context timer ticks every 10 ms and keeps firing until its tick handler stops
            // it.
            m_ContextSourceTimer = new System.Timers.Timer(10);
            m_ContextSourceTimer.Elapsed += ContextSourceTimerTick;
            m_ContextPathsTemp = new List<string>();
            m_Counter = 0;

            m_ContextCopyTimer = new System.Timers.Timer(10);
            m_ContextCopyTimer.Elapsed += ContextCopyTimerTick;
            m_CopyContextPathsTemp = new List<string>();
            m_CopyCounter = 0;
        }
        #endregion 

        #region Methods
        /// <summary>
        /// Throws on the UI dispatcher rather than on the timer thread, so the test crash goes
        /// through the dispatcher's exception path.
        /// </summary>
        private void CrashTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_CrashTimer.Stop();
            Application.Current?.Dispatcher.Invoke(() => { throw new Exception("Test Crash"); });
        }

        /// <summary>
        /// Parses one argument string into commands and queues them; null, empty or whitespace
        /// input is ignored. Parse failures are logged and queue nothing, so one bad argument does
        /// not stop the queue from running.
        /// </summary>
        public void AddCommands(string arguments, bool addToStart = false)
        {
            lock (m_Commands)
            {
                if (!string.IsNullOrWhiteSpace(arguments))
                {
                    if (arguments.StartsWith("hedge://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_Logger.Info($"Arguments passed: {arguments}");
                        m_CallbackLogger.Info($"Arguments passed: {arguments}");

                        // After the scheme prefix, the text is either an actions URI carrying a
                        // JSON list or a single command, which SingleToCommandList handles.
                        arguments = arguments.Substring("hedge://".Length);

                        if (arguments.StartsWith(ACTIONS, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Keeps only the text after the JSON marker; for example
                            // "actions?json=abc" becomes "abc", which is then URL-decoded.
                            arguments = arguments.Substring(arguments.IndexOf(JSON, System.StringComparison.Ordinal) + JSON.Length, arguments.Length - arguments.IndexOf(JSON, System.StringComparison.Ordinal) - JSON.Length);
                            try
                            {
                                arguments = HttpUtility.UrlDecode(arguments);

                                m_Logger.Info($"json decoded: {arguments}");
                                m_CallbackLogger.Info($"json decoded: {arguments}");

                                // With addToStart the parsed commands go ahead of anything already
                                // queued; otherwise they go after it.
                                m_Commands.InsertRange(addToStart ? 0 : m_Commands.Count, arguments.JsonToCommandList());
                            }
                            catch (Exception ex)
                            {
                                m_Logger.Error($"Error deserializing '{arguments}'. Error: {ex.Message}");
                            }
                        }
                        else
                        {
                            try
                            {
                                m_Commands.InsertRange(addToStart ? 0 : m_Commands.Count, arguments.SingleToCommandList());
                            }
                            catch (Exception ex)
                            {
                                m_Logger.Error($"Error extracting command from '{arguments}'. Error: {ex.Message}");
                            }
                        }
                    }
                    else if (arguments.EndsWith(".hedge", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A path ending in the preset extension becomes a preset import; this
                        // branch always appends and ignores addToStart.
                        m_Commands.Add(new ProcessHedgePreset { fileName = arguments });
                    }
                    else
                    {
                        m_Logger.Error($"Arguments '{arguments}' not supported.");
                        m_CallbackLogger.Error($"Arguments '{arguments}' not supported.");
                    }
                }
            }
        }

        public void AddUICallbacks(System.Action<string> activateLicense = null, System.Action deactivateLicense = null, System.Action<string> requestTrialLicense = null)
        {
        }

        /// <summary>
        /// Runs queued commands in order and removes the finished ones. Commands that need no
        /// window run at any time. Any other command seen while Owner is null stops the loop, and
        /// it and every later command stay queued. The result is false after a quit, restart,
        /// update, crash or exception command, but a later debug-logging or preset command in the
        /// same pass sets it back to true.
        /// </summary>
        public bool ProcessCommands()
        {
            var result = true;

            lock (m_Commands)
            {
                foreach (var command in m_Commands)
                {
                    try
                    {
                        // A Mainview command does nothing here, but it is still marked processed
                        // and removed.
                        if (!(command is Mainview))
                        {
                            if (command is Quit)
                            {
                                QuitApplication();
                                result = false;
                            }
                            else if (command is Restart)
                            {
                                RestartApplication();
                                result = false;
                            }
                            else if (command is Update)
                            {
                                UpdateApplication();
                                result = false;
                            }
                            else if (command is SentryCrash)
                            {
                                CrashApplication();
                                result = false;
                            }
                            else if (command is SentryException)
                            {
                                ThrowException();
                                result = false;
                            }
                            else if (command is EnableDebugLogging)
                            {
                                SetDebugLoggingEnabled();
                                result = true;
                            }
                            else if (command is ProcessHedgePreset)
                            {
                                LoadHedgePresets(command as ProcessHedgePreset);
                                result = true;
                            }
                            else
                            {
                                if (Owner == null)
                                {
                                    // Leaves this and all later commands unprocessed, so they stay
                                    // in order until the Owner setter calls back.
                                    break;
                                }

                                if (command is Deactivate)
                                {
                                    DeactivateLicense();
                                }
                                else if (command is Activate)
                                {
                                    ActivateLicense(command as Activate);
                                }
                                else if (command is RequestTrial)
                                {
                                    RequestTrialLicense(command as RequestTrial);
                                }

                                // NON UI RELATED
                                else if (command is SetContextSource _)
                                {
                                    SetContextSource(command as SetContextSource);
                                }
                                else if (command is CopyToClipboard _) 
                                {
                                    CopyToClipboard(command as CopyToClipboard);
                                }
                                else if (command is PasteFromClipboard _) 
                                {
                                    PasteFromClipboard(command as PasteFromClipboard);
                                }
                                else if (command is SetDestination)
                                {
                                    SetDestinationNode(command as SetDestination, Owner);
                                }
                                else if (SettingProvider.Instance.LicenseType == LicenseType.Trial)
                                {
                                    if (command is SetSource)
                                    {
                                        SetSourceNode(command as SetSource, Owner);
                                    }
                                    else if (command is Addtransfers) 
                                    {
                                        StartTransfers(Owner);
                                    }
                                    else if (command is Reset)
                                    {
                                        ResetNodes(command as Reset);
                                    }
                                    else if (command is Setfolderformat) 
                                    {
                                        ChangeFolderFormat(command as Setfolderformat);
                                    }
                                    else if (command is Setincrementer)
                                    {
                                        ChangeIncrementer(command as Setincrementer);
                                    }
                                }
                                else
                                {
                                    m_CallbackLogger.Info("Contact us at hello@vendor.example to enable your API.");
                                }
                            }
                        }

                        // Reached only when no exception was thrown; a failing command stays
                        // queued and is tried again on the next call.
                        command.Processed = true;
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error($"Exception occured while processing commands. Error: {e.Message}");
                        m_CallbackLogger.Error($"Exception occured while processing commands. Error: {e.Message}");

                        SentrySdk.CaptureException(e);
                    }
                }

                // Null entries are removed along with processed ones.
                m_Commands.RemoveAll(command => command == null || command.Processed);
            }

            return result;
        }

        /// <summary>
        /// Queues the received text at the end and drains the queue at once, so the running
        /// instance acts on arguments from another launch without waiting for other input.
        /// </summary>
        private void ArgumentsPipe_OnRequest(string arguments)
        {
            m_Logger.Info($"Received '{arguments}' on ArgumentsPipe");

            AddCommands(arguments);
            ProcessCommands();
        }

        /// <summary>
        /// Static, so it can run before any provider exists; a failed send is only logged, and the
        /// caller cannot tell whether the running instance got the text.
        /// </summary>
        public static void SendArgumentsToRunningInstance(string arguments)
        {
            m_Logger.Info($"Passing '{arguments}' on ArgumentsPipe to running instance");
            try
            {
                NamedPipe<string>.Send("Hedge", arguments);
            }
            catch (Exception e)
            {
                m_Logger.Error($"Exception occured while sending arguments to running Hedge instance. Error: {e.Message}");
            }
        }

        private void QuitApplication()
        {
            m_Logger.Info("Shutdown Hedge");
            m_CallbackLogger.Info("Shutdown Hedge");

            if (CloseApplicationDelegate != null)
            {
                // The first argument is false here and true in RestartApplication; the second is
                // false in both.
                CloseApplicationDelegate(false, false);
            }
            else
            {
                Application.Current?.Dispatcher.Invoke(Application.Current.Shutdown);
            }
        }

        private void RestartApplication()
        {
            m_Logger.Info("Restart Hedge");
            m_CallbackLogger.Info("Restart Hedge");

            if (CloseApplicationDelegate != null)
            {
                CloseApplicationDelegate(true, false);
            }
            else
            {
                // Without a shell hook, a new process of the entry executable is launched with the
                // "restart" argument before this one shuts down.
                var proc = new Process { StartInfo = { FileName = Assembly.GetEntryAssembly().Location, Arguments = "restart" } };
                proc.Start();
                Application.Current?.Dispatcher.Invoke(Application.Current.Shutdown);
            }
        }

        private void UpdateApplication()
        {
            m_Logger.Info("Updating Hedge");
            m_CallbackLogger.Info("Updating Hedge");

            SparkleProvider.Instance.UpdateToLatestVersion(Application.Current?.Dispatcher);
        }

        private void CrashApplication()
        {
            m_Logger.Info("Hedge Test Crash");
            m_CallbackLogger.Info("Hedge Test Crash");

            // The crash itself happens about one second later, on the timer's thread, so this call
            // returns normally first.
            m_CrashTimer.Start();
        }
        private void ThrowException()
        {
            m_Logger.Info("Hedge Test Exception");
            m_CallbackLogger.Info("Hedge Test Exception");

            // Reports a test exception without throwing it, so the application keeps running.
            SentrySdk.CaptureException(new Exception("Test Exception"));
        }

        /// <summary>
        /// Imports a preset file and selects it. A file outside the presets folder is first copied
        /// in, overwriting any file with the same name; a file already in the folder, or a path
        /// that does not exist, skips the copy. All presets are then loaded, mapped to workflows
        /// and back, saved, and looked up by file name.
        /// </summary>
        private void LoadHedgePresets(ProcessHedgePreset processHedgePreset)
        {
            m_Logger.Info("Loading Presets");

            if (LongPath.File.Exists(processHedgePreset.fileName) && LongPath.Path.GetDirectoryName(processHedgePreset.fileName) != LongPath.Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Presets"))
            {
                try
                {
                    FileFolderHelper.CreateFolderIfNotExists(LongPath.Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Presets"));

                    var fileInfo = new LongPath.FileInfo(processHedgePreset.fileName);
                    fileInfo.CopyTo(LongPath.Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Presets", LongPath.Path.GetFileName(processHedgePreset.fileName)), true);
                }
                catch (Exception e)
                {
                    m_Logger.Error($"Exception occured while copying preset file '{processHedgePreset.fileName}' to preset folder. Error: {e.Message}");
                }
            }

            var presets = PresetHelper.LoadPresets(LongPath.Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, "Presets"));
            var workFlows = WorkFlowHelper.MapToWorkflows(presets, SettingProvider.Instance.LicenseType == LicenseType.Trial);
            // Pairs workflows and presets by index, so it relies on MapToWorkflows returning one
            // workflow per preset, in the same order.
            for (int i = 0; i < workFlows.Count; i++)
            {
                WorkFlowHelper.MapToPreset(workFlows[i] as WorkFlowCopy, presets[i], false);
            }

            PresetHelper.SavePresets(presets, null);

            // Matches on file name only, so the preset found is the one in the presets folder with
            // that name, wherever the original file was.
            var selectedPreset = presets.FirstOrDefault(preset => preset.FileName == LongPath.Path.GetFileName(processHedgePreset.fileName));

            if (selectedPreset == null)
            {
                m_Logger.Error($"Preset '{processHedgePreset.fileName}' could not be found in preset folder.");
                return;
            }

            // The later selection uses the preset's Name rather than its file name.
            var presetToSelect = selectedPreset.Name;

            ReloadWorkFlows(presetToSelect);
        }

        /// <summary>
        /// Reloads the workflow list on the UI thread and selects the preset; apart from
        /// LoadHedgePresets, so that the file is copied and its presets saved where no WPF
        /// application is loaded.
        /// </summary>
        private void ReloadWorkFlows(string presetToSelect)
        {
            Application.Current?.Dispatcher.Invoke(() => WorkFlowProvider.Instance.LoadWorkFlows(presetToSelect));
        }

        /// <summary>
        /// Like DeactivateLicense and RequestTrialLicense, this does nothing and logs nothing when
        /// its hook is unset. The Task returned by the hook is not awaited, so the log line below
        /// does not mean that activation finished.
        /// </summary>
        private void ActivateLicense(Activate activate)
        {
            if (ActivateLicenseDelegate != null)
            {
                ActivateLicenseDelegate(activate.key);
                m_Logger.Info($"Activating license through api");
                m_CallbackLogger.Info("Activating license");
            }
        }

        private void DeactivateLicense()
        {
            if (DeactivateLicenseDelegate != null)
            {
                DeactivateLicenseDelegate();
                m_Logger.Info($"Deactivating license through api");
                m_CallbackLogger.Info("Deactivating license");
            }
        }

        private void RequestTrialLicense(RequestTrial requestTrial)
        {
            if (RequestTrialLicenseDelegate != null)
            {
                RequestTrialLicenseDelegate(requestTrial.email);
                m_Logger.Info($"Requesting trial through api");
                m_CallbackLogger.Info("Requesting trial");
            }
        }

        /// <summary>
        /// Creates a source node from the given paths and keeps its identifier for the next
        /// StartTransfers. Missing paths are only logged here; all paths, existing or not, go to
        /// HandleDroppedNode, which decides whether to reject them. Invalid-node rejections are
        /// logged, while any other exception reaches the caller.
        /// </summary>
        private void SetSourceNode(SetSource setSource, DependencyObject owner)
        {
            try
            {
                if (setSource.paths.Length == 1)
                {
                    m_Logger.Info($"Setting source with path {setSource.paths[0]}");
                    m_CallbackLogger.Info($"Setting source with path {setSource.paths[0]}");
                }
                else
                {
                    m_Logger.Info($"Setting source with {setSource.paths.Length} paths");
                    m_CallbackLogger.Info($"Setting source with {setSource.paths.Length} paths");
                }

                foreach (string path in setSource.paths.Where(path => !FileFolderHelper.FileOrFolderExists(path)))
                {
                    m_Logger.Info($"Unable to set source path '{path}', it does not exist");
                    m_CallbackLogger.Info($"Unable to set source path '{path}', it does not exist");
                }

                var nodeToBeAdded = LANRINIAEngineProvider.Instance.HandleDroppedNode(LANRINIAEngineProvider.Instance.Sources, null, setSource.paths, setSource.label);
                m_Sources.Add(nodeToBeAdded.Identifier);
            }
            catch (InvalidNodeException ivnEx)
            {
                LogInvalidNodeException(true, ivnEx);
            }
        }

        /// <summary>
        /// Each request adds its path and restarts the quiet-period count, so a burst of requests,
        /// one per selected item, ends up in a single source.
        /// </summary>
        private void SetContextSource(SetContextSource setContextSource)
        {
            m_Counter = 0;
            m_ContextPathsTemp.Add(setContextSource.path);
            m_ContextSourceTimer.Start();
        }

        /// <summary>
        /// Each 10 ms tick adds one to the count; after 51 ticks with no new request, about half a
        /// second, the timer stops and the collected paths become a source. Example: three requests
        /// 5 ms apart reset the count each time, and the source is set roughly 510 ms after the
        /// third.
        /// </summary>
        public void ContextSourceTimerTick(object source, ElapsedEventArgs e)
        {
            m_Counter++;

            if (m_Counter > 50)
            {
                m_ContextSourceTimer.Stop();

                if (m_ContextPathsTemp.Count == 1)
                {
                    try
                    {
                        // A drive root such as "D:\" equals its own path root, so it is used
                        // directly without asking Explorer.
                        if (m_ContextPathsTemp[0] == Path.GetPathRoot(m_ContextPathsTemp[0]))
                        {
                            var setSource = new SetSource
                            {
                                paths = m_ContextPathsTemp.ToArray()
                            };

                            m_ContextPathsTemp.Clear();
                            SetSourceNode(setSource, Owner);
                        }
                        else
                        {
                            // Attributes are read before the Explorer query, so a missing path
                            // throws here and falls into the catch, which clears the gathered
                            // paths.
                            var attr = File.GetAttributes(m_ContextPathsTemp[0]);
                            var filesToUseAsSource = GetListOfSelectedItemsInWindowsExplorer(m_ContextPathsTemp[0], Hedge.ContextSourceAlertTitle);

                            // A folder with no matching Explorer selection is used as it is;
                            // otherwise the selection found in Explorer becomes the source.
                            if (attr.HasFlag(FileAttributes.Directory) && filesToUseAsSource.Count == 0)
                            {
                                var setSource = new SetSource
                                {
                                    paths = m_ContextPathsTemp.ToArray()
                                };

                                m_ContextPathsTemp.Clear();
                                SetSourceNode(setSource, Owner);
                            }
                            else
                            {
                                var setSource = new SetSource
                                {
                                    paths = filesToUseAsSource.ToArray()
                                };

                                m_ContextPathsTemp.Clear();
                                SetSourceNode(setSource, Owner);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any failure drops the gathered paths, so the next burst starts empty.
                        m_Logger.Error($"Exception occured while getting source paths. Error: {exception.Message}");
                        m_ContextPathsTemp.Clear();
                    }
                }
                else
                {
                    // Several requests arrived in one burst, so they are used as they are without
                    // asking Explorer.
                    var setSource = new SetSource
                    {
                        paths = m_ContextPathsTemp.ToArray()
                    };

                    m_ContextPathsTemp.Clear();
                    SetSourceNode(setSource, Owner);
                }
            }
        }

        /// <summary>
        /// Reads the selected items of open File Explorer windows through the shell automation
        /// objects and returns the selection of the window that shows the given path. A window is
        /// used when its first selected item is in the same folder as path, its selection passes
        /// the count check below, and it contains path. If two such windows hold different
        /// selections, an alert is shown and null is returned; if none qualifies, the list is
        /// empty.
        /// </summary>
        public List<string> GetListOfSelectedItemsInWindowsExplorer(string path, string multipleWindowsOpenAlertTitle)
        {
            var directory                       = Path.GetDirectoryName(path);
            List<string> listOfSelectedFileToBeParsedAsSource = new List<string>();

            var shellWindows = new SHDocVw.ShellWindows();

            foreach (SHDocVw.InternetExplorer folderWindow in shellWindows)
            {
                // Shell windows can include hosts other than Explorer, so only those whose
                // executable is named explorer are read.
                if (Path.GetFileNameWithoutExtension(folderWindow.FullName).ToLower() == "explorer")
                {
                    var window = (IShellFolderViewDual2)folderWindow.Document;
                    var selectedFiles = window.SelectedItems();
                    var folderWindowSelectedPaths = new List<string>();
                    foreach (ShellFolderFolder selectedFile in selectedFiles)
                    {
                        folderWindowSelectedPaths.Add(selectedFile.Path);
                    }

                    if (folderWindowSelectedPaths.Count == 0 || Path.GetDirectoryName(folderWindowSelectedPaths[0]) ==
                        directory)
                    {
                        if (folderWindowSelectedPaths.Count != 0 && (1 >= folderWindowSelectedPaths.Count || folderWindowSelectedPaths.Count >= 101))
                        {
                            if (folderWindowSelectedPaths.Contains(path))
                            {
                                if (listOfSelectedFileToBeParsedAsSource.Count == 0)
                                {
                                    listOfSelectedFileToBeParsedAsSource.AddRange(folderWindowSelectedPaths);
                                }
                                else if (listOfSelectedFileToBeParsedAsSource.Count != folderWindowSelectedPaths.Count || listOfSelectedFileToBeParsedAsSource.Intersect(folderWindowSelectedPaths).Count() != folderWindowSelectedPaths.Count)
                                {
                                    LANRINIAAlertProvider.Instance.ShowAlert(this, multipleWindowsOpenAlertTitle, Hedge.ContextMultipleWindowAlertDescription, null);
                                    return null;
                                }
                            }
                        }
                    }
                }
            }

            return listOfSelectedFileToBeParsedAsSource;
        }
        
        /// <summary>
        /// Gathers paths for the clipboard the same way SetContextSource gathers sources.
        /// </summary>
        private void CopyToClipboard(CopyToClipboard copyToClipboard) 
        {
            m_CopyCounter = 0;
            m_CopyContextPathsTemp.Add(copyToClipboard.path);
            m_ContextCopyTimer.Start();
        }

        /// <summary>
        /// Uses the same 51-tick quiet period as the source timer. A root path first in the list
        /// puts every collected path on the clipboard. A single other path is replaced by the
        /// matching Explorer selection, unless it is a folder with none. Several paths are used as
        /// they are.
        /// </summary>
        public void ContextCopyTimerTick(object source, ElapsedEventArgs e)
        {
            m_CopyCounter++;

            if (m_CopyCounter > 50)
            {
                m_ContextCopyTimer.Stop();

                try
                {
                    StringCollection filesCollection = new StringCollection();

                    var _ = Path.GetDirectoryName(m_CopyContextPathsTemp[0]);

                    if (m_CopyContextPathsTemp[0] == Path.GetPathRoot(m_CopyContextPathsTemp[0]))
                    {
                        // The clipboard is set inside the dispatcher call because WPF clipboard
                        // access needs an STA thread such as the UI thread.
                        Application.Current?.Dispatcher.Invoke(() => {
                            filesCollection.AddRange(m_CopyContextPathsTemp.ToArray());
                            Clipboard.SetFileDropList(filesCollection);
                            foreach (string filepath in m_CopyContextPathsTemp)
                            {
                                m_Logger.Info($"Adding file to the clipboard with path '{filepath}'");
                            }
                        });                        
                    } 
                    else 
                    {
                        List<string> filesToCopy;
                        if (m_CopyContextPathsTemp.Count == 1)
                        {
                            var attr = File.GetAttributes(m_CopyContextPathsTemp[0]);
                            filesToCopy = GetListOfSelectedItemsInWindowsExplorer(m_CopyContextPathsTemp[0], Hedge.ContextCopyAlertTitle);

                            if (attr.HasFlag(FileAttributes.Directory) && filesToCopy.Count == 0)
                            {
                                // This refers to the gathered list rather than a copy; the Clear
                                // at the end runs after the synchronous Invoke, so the clipboard
                                // already holds the paths by then.
                                filesToCopy = m_CopyContextPathsTemp;
                            }
                        } 
                        else 
                        {
                            filesToCopy = m_CopyContextPathsTemp;
                        }

                        filesCollection.AddRange(filesToCopy.ToArray());
                        Application.Current?.Dispatcher.Invoke(() => {
                            Clipboard.SetFileDropList(filesCollection);
                            foreach (string filepath in filesToCopy) 
                            {
                                m_Logger.Info($"Adding file to the clipboard with path '{filepath}'");
                            }
                        });
                    }
                }

                catch (Exception exception)
                {
                    m_Logger.Error($"Exception occured while copying to clipboard. Error: {exception.Message}");
                }

                // Runs on success and failure alike, so the next burst starts empty.
                m_CopyContextPathsTemp.Clear();
            }
        }


        /// <summary>
        /// Replaces the current setup with a transfer of the clipboard's files to the given folder,
        /// all inside one dispatcher call: every node is reset, the files become one source, the
        /// path becomes the destination and the transfer starts. An empty file list does nothing.
        /// </summary>
        private void PasteFromClipboard(PasteFromClipboard pasteFromClipboard) 
        {
            var clipboardSources = Clipboard.GetFileDropList();

            m_Logger.Debug($"Clipboard size: '{clipboardSources.Count}'");

            if (clipboardSources.Count > 0) 
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    ResetNodes(new Reset());

                    var source = new SetSource
                    {
                        paths = clipboardSources.Cast<string>().ToArray()
                    };

                    SetSourceNode(source, Owner);


                    var destination = new SetDestination
                    {
                        path = pasteFromClipboard.path
                    };

                    SetDestinationNode(destination, Owner);

                    StartTransfers(Owner);
                }); 

            }
        }

        /// <summary>
        /// Builds a destination node from a single path and keeps its identifier for
        /// StartTransfers; rejections are logged with the destination wording.
        /// </summary>
        private void SetDestinationNode(SetDestination setDestination, DependencyObject owner)
        {
            try
            {
                m_Logger.Info($"Setting destination with path '{setDestination.path}'");
                m_CallbackLogger.Info($"Setting destination with path '{setDestination.path}'");

                var nodeToBeAdded = LANRINIAEngineProvider.Instance.HandleDroppedNode(LANRINIAEngineProvider.Instance.Destinations, null, new[] { setDestination.path }, null);
                m_Destinations.Add(nodeToBeAdded.Identifier);
            }
            catch (InvalidNodeException ivnEx)
            {
                LogInvalidNodeException(false, ivnEx);
            }
        }

        /// <summary>
        /// Polls up to 50 times at 10 ms intervals, about half a second, for the engine to report
        /// that a transfer is possible. It then continues either way and lets
        /// ValidateTransferPossible decide.
        /// </summary>
        private void StartTransfers(DependencyObject owner)
        {
            var retries = 0;
            while (!LANRINIAEngineProvider.Instance.TransferPossible && retries++ < 50)
            {
                new ManualResetEvent(false).WaitOne(10);
            }

            if (!LANRINIAEngineProvider.Instance.TransferPossible)
            {
                m_Logger.Info("Transfer not possible");
            }

            // Pairs every recorded source with every recorded destination; two sources and three
            // destinations give six combined identifiers.
            var connections = new List<Guid>();

            foreach (var source in m_Sources)
            {
                foreach (var destination in m_Destinations)
                {
                    connections.Add(GuidHelper.CombineGuids(source, destination));
                }
            }

            // Cleared before validation, so a failed start still forgets these nodes and the next
            // batch pairs only new ones.
            m_Sources.Clear();
            m_Destinations.Clear();

            if (connections.Count == 0)
            {
                // With nothing recorded, null is passed on instead of an empty list.
                connections = null;
            }

            var transferPossibleFailureInformation = LANRINIAEngineProvider.Instance.ValidateTransferPossible();

            // A null result means nothing blocks the transfer; otherwise its user message is shown
            // in an alert.
            if (transferPossibleFailureInformation == null)
            {
                m_Logger.Info("Starting transfer");
                m_CallbackLogger.Info("Starting transfer");

                LANRINIAEngineProvider.Instance.Transfer(connections);

                if (ShowTransferViewDelegate != null)
                {
                    ShowTransferView();
                }
            }
            else
            {
                m_Logger.Info("Could not start transfer");
                m_CallbackLogger.Info("Could not start transfer");
                LANRINIAAlertProvider.Instance.ShowAlert(this, Hedge.DialogFailedToStartTransferTitle, transferPossibleFailureInformation.GetUserMessage(), null);
            }
        }

        /// <summary>
        /// Shows the transfer view on the UI thread; apart from StartTransfers, so that the transfer
        /// starts where no WPF application is loaded while no view is set.
        /// </summary>
        private void ShowTransferView()
        {
            Application.Current?.Dispatcher.Invoke(() => ShowTransferViewDelegate(true));
        }

        /// <summary>
        /// A reset with no type, an empty type list, or exactly "Sources" and "Destinations" in any
        /// case clears both sides by passing null to the engine. A single recognised name clears
        /// just that side. Anything else does nothing, for example two entries that are both
        /// "Sources".
        /// </summary>
        private void ResetNodes(Reset reset)
        {
            if (reset.type == null || reset.type.Length == 0 || (reset.type.Length == 2 && reset.type.Any(str => str.Equals("Sources", StringComparison.InvariantCultureIgnoreCase)) && reset.type.Any(str => str.Equals("Destinations", StringComparison.InvariantCultureIgnoreCase))))
            {
                m_Logger.Info("Resetting Sources and Destinations");
                m_CallbackLogger.Info("Resetting Sources and Destinations");
                Application.Current?.Dispatcher.Invoke(() => LANRINIAEngineProvider.Instance.ResetNodes(null));    
            }
            else if(reset.type.Length == 1)
            {
                if (reset.type[0].Equals("Sources", StringComparison.InvariantCultureIgnoreCase) || reset.type[0].Equals("Destinations", StringComparison.InvariantCultureIgnoreCase))
                {
                    m_Logger.Info($"Resetting {reset.type[0]}");
                    m_CallbackLogger.Info($"Resetting {reset.type[0]}");

                    Application.Current?.Dispatcher.Invoke(() => LANRINIAEngineProvider.Instance.ResetNodes(reset.type[0]));
                }
            }
        }

        private void ChangeFolderFormat(Setfolderformat setfolderformat) 
        {
            m_Logger.Info($"Setting FolderFormat to '{setfolderformat.format}'");
            m_CallbackLogger.Info($"Setting FolderFormat to '{setfolderformat.format}'");

            var selectedFormat = SettingProvider.Instance.GetSetting("FolderFormat");
            // Stores the format text as the Pattern value of the FolderFormat setting.
            selectedFormat.SetValue<string>(setfolderformat.format, "Pattern");
        }

        private void ChangeIncrementer(Setincrementer setIncrementer) 
        {
            m_Logger.Info($"Setting Incrementer to {setIncrementer.incrementer}");

            m_CallbackLogger.Info($"Setting Incrementer to {setIncrementer.incrementer}");

            var selectedFormat = SettingProvider.Instance.GetSetting("FolderFormat");
            // Pads to at least three digits: 7 becomes "007", while 1234 stays "1234".
            selectedFormat.SetValue<string>(setIncrementer.incrementer.ToString().PadLeft(3, '0'), "Incrementer");
        }

        /// <summary>
        /// Turns an invalid-node reason into a log line worded for a source or a destination;
        /// reasons not listed leave the message empty.
        /// </summary>
        private void LogInvalidNodeException(bool source, InvalidNodeException ivnEx)
        {
            string errorMessage = string.Empty;

            switch (ivnEx.Reason)
            {
                case InvalidReasonType.FILE_AS_DESTINATION:
                    errorMessage = $"Failed to set destination: '{ivnEx.DiskLabel}' is a file";
                    break;

                case InvalidReasonType.PATH_DOES_NOT_EXIST:
                    errorMessage = source ? "Failed to set source: selected paths do not exists" : $"Failed to set destination: '{ivnEx.DiskLabel}' does not exists";
                    break;

                case InvalidReasonType.PATHS_ON_DIFFERENT_DRIVES:
                    errorMessage = "Failed to set source: paths are on different drives";
                    break;

                case InvalidReasonType.DRIVE_DOES_NOT_EXIST:
                    errorMessage = $"Failed to set {(source ? "source" : "destination")}: drive '{ivnEx.DiskLabel}' does not exist";
                    break;

                case InvalidReasonType.DRIVE_IS_WRITE_PROTECTED:
                    errorMessage = $"Failed to set destination: '{ivnEx.DiskLabel}' is write protected";
                    break;
            }

            if (errorMessage != null)
            {
                m_Logger.Warn(errorMessage);
                m_CallbackLogger.Warn(errorMessage);
            }
        }

        #endregion

        #endregion
    }  
}
