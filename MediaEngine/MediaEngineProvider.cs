/*
 * Runs an external media engine process and talks to it over HTTP to check its status, read clip
 * metadata and extract still images; it also exposes the clip indexing in ClipIndexing to callers.
 * One lazily created instance holds the process, an HttpClient, the status, metadata and stills
 * URLs, and an initialization state that raises PropertyChanged when it changes.
 * InitializeMediaEngine must run before the HTTP methods can work, because it creates the client
 * and StartMediaEngine sets the URLs for the port the engine started on. Start-up is driven by the
 * process's standard output: a handler moves the state to INITIALIZED or ERROR while the starting
 * thread polls that state once a second. IsMediaEngineRunning and the list form of ExtractStills
 * start the engine on demand.
 */
using log4net;
using MediaEngine.API;
using MediaEngine.Interfaces;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using Utilities.FileSystem;
using Resources;
using LongPath;
using System.Diagnostics;
using Utilities.Http;
using Utilities.ExtendedClasses;
using System.Text;
using System.Threading;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.Filter;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MediaEngine
{
    public class MediaEngineProvider : IMediaEngine, INotifyPropertyChanged
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the single instance handed out by Instance.
        /// </summary>
        private static IMediaEngine m_EngineProvider = null;
        
        private Process m_MediaEngineProcess = null;
        private HttpClient m_HttpClient = null;
        /// <summary>
        /// Base port read from settings; the port actually in use can be higher, since each retry
        /// adds one to it.
        /// </summary>
        private int m_Port = 0;
        /// <summary>
        /// Set on each start attempt to the port that attempt uses, and null until the engine has
        /// been started.
        /// </summary>
        private string m_StillsUrl = null;
        private string m_MetaDataUrl = null;
        private string m_StatusUrl = null;
        /// <summary>
        /// Watcher thread that waits for the engine process to exit and logs failures.
        /// </summary>
        private Thread m_MediaEngineThread = null;
        /// <summary>
        /// Collects standard output of the current start attempt so the output handler can search
        /// it for the start and failure messages.
        /// </summary>
        private StringBuilder m_InitializationOutput = null;
        /// <summary>
        /// Filled by the watcher thread with everything the engine wrote to standard error, once
        /// the process ends.
        /// </summary>
        private string m_MediaEngineError = null;
        /// <summary>
        /// Members left null are omitted from the JSON sent with stills requests.
        /// </summary>
        private JsonSerializerSettings m_JsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private InitializationState m_InitializationState;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for the engine executable below the application's executable path; it says
        /// nothing about whether the process is running.
        /// </summary>
        public bool MediaEngineInstalled { get { return FileFolderHelper.FileOrFolderExists(BrateNix.SettingProvider.Instance.ExecutablePath + @"\" + Constants.MEDIAENGINE_LOCATION); } }

        public InitializationState InitializationState
        {
            get
            {
                return m_InitializationState;
            }

            // Raises PropertyChanged only on an actual change, so setting the same state twice
            // notifies once.
            private set
            {
                if (m_InitializationState != value)
                {
                    m_InitializationState = value;
                    NotifyPropertyChanged("InitializationState");
                }
            }
        }
        /// <summary>
        /// Read at each start attempt, so a change affects only the next engine start.
        /// </summary>
        public bool DebugLoggingEnabled { get; set; }

        /// <summary>
        /// Created on first access and kept afterwards; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static IMediaEngine Instance
        {
            get
            {
                if (m_EngineProvider == null)
                {
                    m_EngineProvider = new MediaEngineProvider();
                }

                return m_EngineProvider;
            }
        }

        public MediaEngineProvider()
        {
            InitializationState = InitializationState.IDLE;
        }

        /// <summary>
        /// Creates a fresh HttpClient before starting the engine, because MediaEngineRunning
        /// returns false whenever no client exists.
        /// </summary>
        private void InitializeMediaEngine()
        {    
            InitializeRestClient();
            RunSolleraMediaEngine();
        }

        /// <summary>
        /// Kills the current engine process and aborts the thread that waits on it.
        /// </summary>
        public void QuitMediaEngine()
        {
            if (m_MediaEngineProcess != null)
            {
                QuitProcess(m_MediaEngineProcess);
            }

            if (m_MediaEngineThread != null)
            {
                m_MediaEngineThread.Abort();
            }
        }

        /// <summary>
        /// Kills only engine processes whose executable path equals this installation's path,
        /// compared without case; engines run from other locations are left alone.
        /// </summary>
        private void StopRunningMediaEngineInstance()
        {
            Process[] processes = Process.GetProcessesByName(Constants.MEDIAENGINE_PROCESSNAME);
            foreach(Process p in processes)
            {
                if (p.MainModule != null && p.MainModule.FileName.Equals(BrateNix.SettingProvider.Instance.ExecutablePath + @"\" + Constants.MEDIAENGINE_LOCATION, StringComparison.InvariantCultureIgnoreCase))
                {
                    QuitProcess(p);
                }
            }
        }

        /// <summary>
        /// Failures to kill are logged and not rethrown, so a process that has already exited does
        /// not stop the caller.
        /// </summary>
        private void QuitProcess(Process process)
        {
            try
            {
                process.Kill();
            }
            catch (Exception e)
            {
                m_Logger.Error("Exception occured in QuitProcess. Message: " + e.Message);
            }
        }

        private void RunSolleraMediaEngine()
        {
            // Stop all other running mediaengine.exe which locks access to the db prevents us from even running a single instance
            StopRunningMediaEngineInstance();

            StartMediaEngine();   
        }

        private void StartMediaEngine()
        {         
            // The configured port is the base, and each attempt adds its loop index to it.
            m_Port = BrateNix.SettingProvider.Instance.GetSetting("MediaEngine").GetValue<int>("Port");

            // Try with up to 10 different ports if the configured port is already in use.
            for (int port = 0; port < 10; port++)
            {
                // Each attempt resets the state and the output buffer, so text from a failed
                // attempt cannot trigger success in the next one. With a base port of 8080, the
                // attempts use ports 8080 through 8089, and the URLs follow the port of the
                // current attempt.
                InitializationState = InitializationState.INITIALIZING;
                m_InitializationOutput = new StringBuilder();
                
                m_StillsUrl = string.Format(Constants.MEDIAENGINE_URL_STILLS, (m_Port + port));
                m_MetaDataUrl = string.Format(Constants.MEDIAENGINE_URL_METADATA, (m_Port + port));
                m_StatusUrl = string.Format(Constants.MEDIAENGINE_URL_STATUS, (m_Port + port));

                // A new Process object is created per attempt; the one from a failed attempt was
                // handed to QuitMediaEngine.
                m_MediaEngineProcess = new Process();
                m_MediaEngineProcess.StartInfo.FileName = Path.Combine(BrateNix.SettingProvider.Instance.ExecutablePath, Constants.MEDIAENGINE_LOCATION);

                // Debug output is enabled by either the property on this instance or the stored
                // setting.
                string debugMode = DebugLoggingEnabled || BrateNix.SettingProvider.Instance.GetSetting("DebugLoggingEnabled").GetValue<bool>() ? Constants.MEDIAENGINE_DEBUG : string.Empty;
                // The data folder is passed with forward slashes in place of backslashes.
                m_MediaEngineProcess.StartInfo.Arguments = string.Format(Constants.MEDIAENGINE_ARGUMENTS, debugMode, m_Port + port, "<MEDIAENGINE_LICENSE_KEY>", BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder.Replace('\\', '/'));

                if (BrateNix.SettingProvider.Instance.GetSetting("MediaEngine").GetValue<bool>("ClearCache"))
                {
                     m_MediaEngineProcess.StartInfo.Arguments += " --me.clear-cache";
                }

                m_MediaEngineProcess.StartInfo.CreateNoWindow = true;
                m_MediaEngineProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                m_MediaEngineProcess.StartInfo.UseShellExecute = false;
                // Standard error is redirected but read only by the watcher thread started after
                // the loop, while standard output goes line by line to the handler below.
                m_MediaEngineProcess.StartInfo.RedirectStandardError = true;
                m_MediaEngineProcess.StartInfo.RedirectStandardOutput = true;
                m_MediaEngineProcess.OutputDataReceived += new DataReceivedEventHandler(M_MediaEngineProcess_OutputDataReceived);
                
                try
                {
                    // If Start throws, the state becomes ERROR, the wait loop is skipped and the
                    // next port is tried.
                    m_MediaEngineProcess.Start();
                    m_MediaEngineProcess.BeginOutputReadLine();
                }
                catch (Exception e)
                {
                    m_Logger.Error("Error starting MediaEngine: " + e.Message);
                    InitializationState = InitializationState.ERROR;
                }

                // WaitOne on an event nobody sets is a one-second sleep. This blocks the calling
                // thread until the output handler reports started or failed, or the process exits.
                while (InitializationState == InitializationState.INITIALIZING)
                {
                    if (m_MediaEngineProcess.HasExited)
                    {
                        // Lets any buffered output reach the handler before giving up on this attempt.
                        m_MediaEngineProcess.WaitForExit();
                        if (InitializationState == InitializationState.INITIALIZING)
                        {
                            InitializationState = InitializationState.ERROR;
                        }
                        break;
                    }
                    new System.Threading.ManualResetEvent(false).WaitOne(1000);
                }

                // On ERROR the process is killed and the next port is tried; on INITIALIZED the
                // search ends with the URLs of this attempt.
                if (InitializationState == InitializationState.ERROR)
                {
                    QuitMediaEngine();
                    continue;
                }
                else if (InitializationState == InitializationState.INITIALIZED)
                {
                    break; 
                }
            }                    

            // If all ten attempts fail, the state stays ERROR and no watcher thread is started.
            if (InitializationState != InitializationState.ERROR)
            {
                // The watcher reads standard error until the engine exits, then logs any non-zero
                // exit code with that text; as a background thread it does not keep the
                // application alive.
                m_MediaEngineThread = new Thread(() =>
                {
                    m_MediaEngineError = m_MediaEngineProcess.StandardError.ReadToEnd();
                    m_MediaEngineProcess.WaitForExit();

                    if (m_MediaEngineProcess.ExitCode != 0)
                    {
                        StringBuilder sb = new StringBuilder();

                        if (!string.IsNullOrEmpty(m_MediaEngineError))
                        {
                            sb.AppendLine(m_MediaEngineError);
                        }
                        
                        m_Logger.Error(String.Format("MediaEngine finished with exit code {0}: {1}", m_MediaEngineProcess.ExitCode, sb));
                    }
                });

                m_MediaEngineThread.IsBackground = true;
                m_MediaEngineThread.Start();
            }           
        }

        /// <summary>
        /// Runs on the thread that reads standard output, and the state it sets is what the start
        /// loop polls. The start message is checked first, so if both messages are in the buffer
        /// the state becomes INITIALIZED. Either message unsubscribes the handler, so later output
        /// is no longer collected.
        /// </summary>
        private void M_MediaEngineProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            m_InitializationOutput.Append(e.Data);

            if (m_InitializationOutput.ToString().IndexOf("Media Engine started", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                m_MediaEngineProcess.OutputDataReceived -= M_MediaEngineProcess_OutputDataReceived;
                InitializationState = InitializationState.INITIALIZED;
            }
            else if (m_InitializationOutput.ToString().IndexOf("APPLICATION FAILED TO START", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                m_MediaEngineProcess.OutputDataReceived -= M_MediaEngineProcess_OutputDataReceived;
                InitializationState = InitializationState.ERROR;
            }
        }

        private void InitializeRestClient()
        {
            // Each call creates a new client that asks for JSON responses.
            m_HttpClient = new HttpClient();
            m_HttpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            m_HttpClient.DefaultRequestHeaders.Add("ContentType", "application/json;charset=UTF-8");
        }

        /// <summary>
        /// Blocks the calling thread one second at a time while another start-up is running, then
        /// marks itself INITIALIZING so other callers wait while it probes. If the status check
        /// fails, the engine is killed and started again, and the answer comes from a second probe.
        /// On the first call no client exists yet, so the first probe fails and the engine is
        /// started.
        /// </summary>
        public async Task<bool> IsMediaEngineRunning()
        {
            if (!MediaEngineInstalled)
            {
                return false;
            }

            // Wait while media engine is initializing
            while (InitializationState == InitializationState.INITIALIZING)
            {
                new System.Threading.ManualResetEvent(false).WaitOne(1000);
            }

            InitializationState = InitializationState.INITIALIZING;

            if (await MediaEngineRunning())
            {
                InitializationState = InitializationState.INITIALIZED;
                return true;
            }
            else
            {
                QuitMediaEngine();
                InitializeMediaEngine();

                while (InitializationState == InitializationState.INITIALIZING)
                {
                    new System.Threading.ManualResetEvent(false).WaitOne(1000);
                }

                return await MediaEngineRunning();
            }
        }

        /// <summary>
        /// Returns true only when the status endpoint answers with success and a status field equal
        /// to UP, ignoring case. A missing client, an error status or any exception gives false,
        /// and errors are logged.
        /// </summary>
        private async Task<bool> MediaEngineRunning()
        {
            try
            {
                if (m_HttpClient != null)
                {
                    HttpResponseMessage response = await m_HttpClient.GetAsync(m_StatusUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        MediaEngineStatus status = JsonConvert.DeserializeObject<MediaEngineStatus>(await response.Content.ReadAsStringAsync());
                        return status.status.Equals("UP", StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        m_Logger.Error("Error on getting media engine status");
                        string responseData = await response.Content.ReadAsStringAsync();
                        m_Logger.Error(responseData);
                    }
                }
            }
            catch (HttpRequestException httpR)
            {
                m_Logger.Error("HttpRequest Exception in MediaEngineRunning: " + httpR.Message);
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception in MediaEngineRunning: " + ex.Message);
            }

            return false;
        }

        public async Task<List<IClip>> IndexMedia(string[] paths, IReadOnlyList<IBlackList> blackListFilters, IFilterRule[] filterRules, CancellationToken token)
        {
            // Indexing runs on the thread pool with a clip limit of -1, which means no limit.
            IReport report = await Task.Run(() => ClipIndexing.BuildMediaQueue(paths, blackListFilters, filterRules, token, -1));

            // Clips are flattened in report folder order. The token is checked first because
            // BuildMediaQueue returns a null report on cancellation.
            return token.IsCancellationRequested ? null : report.Folders.SelectMany(folder => folder.Media).ToList();
        }

        /// <summary>
        /// Asks the engine for the metadata of one file, passed as a file URI in the uri query
        /// parameter. Returns null on an error status or on any exception, both of which are
        /// logged.
        /// </summary>
        public async Task<MediaEngineMetaData> ExtractMetaData(string fileName)
        {
            MediaEngineMetaData metaData = null;

            try
            {
                string url = HttpHelper.BuildGetRequest(m_MetaDataUrl, false, true, new string[] { "uri", fileName.ConvertToFileUriString() });
                HttpResponseMessage response = await m_HttpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    metaData = JsonConvert.DeserializeObject<MediaEngineMetaData>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    m_Logger.Error("Error on Extracting Metadata, url: " + url);
                    string responseData = await response.Content.ReadAsStringAsync();
                    m_Logger.Error(responseData);
                }
            }
            catch (HttpRequestException httpR)
            {
                m_Logger.Error("HttpRequest Exception in ExtractMetaData: " + httpR.Message);
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception in ExtractMetaData: " + ex.Message);
            }

            return metaData;
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it, and results arrive only
        /// through stillsCollection. It first fills the collection with NumberOfStills placeholders
        /// per file, for example 12 for 3 files and 4 stills. It then requests the files one at a
        /// time in dictionary order.
        /// </summary>
        public async void ExtractStills(IExtractStillsSettings settings, Dictionary<Guid, string> fileNames, AsyncObservableCollection<IThumbnail> stillsCollection)
        {
            if (InitializationState != InitializationState.INITIALIZED)
            {
                // Start-up runs on the thread pool because StartMediaEngine blocks while it polls
                // for the start message.
                await Task.Run(() => { InitializeMediaEngine(); });
            }

            // The same percentage time base, built from the still count and offset, is used for
            // every file.
            ITimeBase timeBase = new PercentageTimeBase(settings.NumberOfStills, settings.Offset);

            stillsCollection.ReplaceAll(Enumerable.Range(0, fileNames.Count * settings.NumberOfStills).Select(ph => new PlaceHolder()));

            string destination = Path.Combine(BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder, Constants.MEDIAENGINE_STILLS);
            // The stills folder under the application data folder is created before any request
            // names it as output.
            FileFolderHelper.CreateFolderIfNotExists(destination);

            int index = 0;
            foreach(KeyValuePair<Guid, string> pair in fileNames)
            {
                MediaEngineStills stills = await ExtractStills(pair.Key, pair.Value, settings.Resolution, settings.Format, destination, timeBase);
                if (stills != null)
                {
                    // Clip blocks start at index times NumberOfStills, e.g. 0, 4 and 8 for 4
                    // stills. A clip without stills keeps the placeholders of its block.
                    stillsCollection.ReplaceRange(index * settings.NumberOfStills, stills.thumbnails);
                }
                index++;
            }
        }

        /// <summary>
        /// Sends one PUT with the serialized request to the stills endpoint and returns the parsed
        /// answer, or null on an error status or exception.
        /// </summary>
        public async Task<MediaEngineStills> ExtractStills(Guid clipId, string fileName, int size, string format, string destination, ITimeBase timeBase)
        {
            MediaEngineStills stills = null;

            try
            {
                // The JSON is kept in a variable so it can be logged if the request fails.
                string json = JsonConvert.SerializeObject(CreateStillsInput(clipId, fileName, size, format, destination, timeBase), Formatting.None, m_JsonSerializerSettings);
                HttpContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await m_HttpClient.PutAsync(m_StillsUrl, httpContent);

                if (response.IsSuccessStatusCode)
                {
                    stills = JsonConvert.DeserializeObject<MediaEngineStills>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    m_Logger.Error("Error on Extracting Stills, request: " + json);
                    string responseData = await response.Content.ReadAsStringAsync();
                    m_Logger.Error(responseData);
                }
            }
            catch (HttpRequestException httpR)
            {
                m_Logger.Error("HttpRequest Exception in ExtractMetaData: " + httpR.Message);
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception in ExtractMetaData: " + ex.Message);
            }

            return stills;
        }

        /// <summary>
        /// Frame-based time bases send frame numbers, and any other time base is sent as the text
        /// of its ToString. Output files are named from the upper-case clip id followed by the
        /// literal text -{index}, which is a plain string here, not a C# interpolation.
        /// </summary>
        private MediaEngineStillsInput CreateStillsInput(Guid clipId, string fileName, int size, string format, string destination, ITimeBase timeBase)
        {
            MediaEngineStillsInput input = new MediaEngineStillsInput();
            input.input.uri = fileName.ConvertToFileUriString();

            if (timeBase is FramesTimeBase)
            {
                input.input.frames = (timeBase as FramesTimeBase).Frames;
            }
            else
            {
                input.input.time = timeBase.ToString();
            }

            input.output.size = size;
            input.output.format = format;
            input.output.uri = destination.ConvertToFileUriString();
            input.output.filename = clipId.ToString().ToUpper() + "-{index}";

            return input;
        }

        public void RemoveStills()
        {
            // Clears the stills folder that ExtractStills writes into.
            FileFolderHelper.ClearFolder(Path.Combine(BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder, Constants.MEDIAENGINE_STILLS), false);
        }

        /// <summary>
        /// When no name is passed, the compiler supplies the caller's member name; the state setter
        /// passes its name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
