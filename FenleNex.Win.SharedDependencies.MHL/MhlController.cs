/*
 * Reads hash manifests on a background thread and merges their per-file hashes into one lookup,
 * and separately writes a new manifest for a set of copied files. Callers queue history chain
 * files or version 1.1 manifests, and the first queued file starts the worker thread. The worker
 * drains the queue, loads each manifest, keeps the newest hash per absolute file path in
 * FileHashes and raises ProgressChanged. The queue, the _finalized flag, the cancellation token
 * and a monitor on _processThreadSync coordinate callers and worker. After FinalizeMhlProcessing,
 * the worker empties the queue, reports finished and sets WaitForCompletion, which releases the
 * caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using FenleNex.Win.SharedDependencies.MHL.Ignore;
using FenleNex.Win.SharedDependencies.MHL.Legacy;
using FenleNex.Win.SharedDependencies.MHL.Scopes;
using FenleNex.Win.SharedDependencies.MHL.XML;

namespace FenleNex.Win.SharedDependencies.MHL
{
    public class MhlController : IMhlAwareness, IMhlCreation, IDisposable
    {
        /// <summary>
        /// Monitor that AddItemToProcessQueue, FinalizeMhlProcessing and Dispose pulse and that the
        /// worker waits on while the queue is empty.
        /// </summary>
        private readonly object _processThreadSync = new object();
        #region Private fields

        private static readonly ILog _Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only by CreateMHL to drop entries whose destination name matches either constant
        /// pattern.
        /// </summary>
        private readonly IReadOnlyList<IIgnorePattern> _defaultIgnorePatterns = GetDefaultIgnorePatterns();

        /// <summary>
        /// Starts unsignaled and is set when the worker finishes or fails. Nothing in this class
        /// resets it, so once it is set, later waits return at once.
        /// </summary>
        private readonly ManualResetEvent m_WaitForCompletion = new ManualResetEvent(false);

        #endregion

        #region Private properties

        private ConcurrentQueue<Tuple<string, FileToProcessType>> _processQueue;

        /// <summary>
        /// Created in the constructor but started only when the first file is queued. A Thread can
        /// be started once, so one controller runs a single processing pass.
        /// </summary>
        private readonly Thread _processMhlsThread;

        /// <summary>
        /// Once true, the worker stops waiting for more work and exits as soon as the queue is
        /// empty.
        /// </summary>
        private bool _finalized;
        /// <summary>
        /// Supplied by the caller. Dispose calls Cancel on it, so any other code sharing this
        /// source is cancelled too.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Folder that may hold the ASC MHL schema. When the schema file exists there, version 2.0
        /// manifests are validated before loading. It is also passed to Scope.CreateMHL.
        /// </summary>
        private readonly string _xsdLocation;

        private readonly List<IMhlType> _manifests;

        private string _rootScope = null;
        #endregion

        #region Public properties

        /// <summary>
        /// Keys are absolute file paths and values are the newest hash seen for that path. Only the
        /// worker thread writes it, with no lock, so its contents are complete once
        /// WaitForCompletion is set.
        /// </summary>
        public Dictionary<string, IHashType> FileHashes { get; }
        /// <summary>
        /// Relative folder names, one for each processed history that lists at least one manifest
        /// present on disk.
        /// </summary>
        public HashSet<string> Scopes { get; }

        /// <summary>
        /// Wait for this event to continue operatoins after processing History or SingleManifests.
        /// </summary>
        public ManualResetEvent WaitForCompletion
        {
            get { return m_WaitForCompletion; }
        }

        #endregion

        #region Constructor

        public MhlController(CancellationTokenSource cancellationTokenSource, string rootScope = null, string xsdLocation = null)
        {
            _cancellationTokenSource = cancellationTokenSource;
            _rootScope = rootScope;
            _xsdLocation = xsdLocation;

            _processQueue = new ConcurrentQueue<Tuple<string, FileToProcessType>>();

            _processMhlsThread = new Thread(() => ProcessMhls());
            // A background thread does not keep the process alive at exit.
            _processMhlsThread.IsBackground = true;

            _manifests = new List<IMhlType>();
            FileHashes = new Dictionary<string, IHashType>();
            Scopes = new HashSet<string>();
        }

        #endregion

        #region Public

        /// <summary>
        /// Stop processing
        /// </summary>
        public void Dispose()
        {
            if (_processMhlsThread != null)
            {
                // Cancelling before the pulse means the woken worker sees the request and leaves
                // its loop. It then still reports finished, which sets WaitForCompletion. If no
                // file was ever queued, the thread never started and nothing happens.
                _cancellationTokenSource.Cancel();

                //Wait for Pulse in ProcessMhls when cancelled
                lock (_processThreadSync)
                {
                    Monitor.Pulse(_processThreadSync);
                }
            }
        }

        /// <summary>
        /// Indicate that History processing is completed. Wait to finish processing after that.
        /// </summary>
        public void FinalizeMhlProcessing()
        {
            // The flag is set before the pulse so the woken worker sees it when it checks its loop
            // condition.
            _finalized = true;

            // False if no file was ever queued, in which case nothing waits and WaitForCompletion
            // stays unset. It is also false if the worker already ended, in which case the event
            // is already set.
            if (_processMhlsThread.IsAlive) 
            { 
                lock (_processThreadSync)
                {
                    Monitor.Pulse(_processThreadSync);
                }
                WaitForCompletion.WaitOne();
            }
        }

        /// <summary>
        /// Process ascmhl Hash History file.
        /// </summary>
        public void ProcessMhlHistory(string path)
        {
            // Only a file named Constants.CHAIN_FILE whose parent folder is
            // Constants.ASCMHL_FOLDER is queued. Any other path is ignored without a message.
            FileToProcessType fileToProcessType = GetFileToProcessType(path);

            if (fileToProcessType == FileToProcessType.CHAIN)
            {
                AddItemToProcessQueue(path, fileToProcessType);
            }
        }

        /// <summary>
        /// Process single Legacy MHL manifest.
        /// </summary>
        public void ProcessSingleManifest(string path)
        {
            // Only a version "1.1" hashlist outside the history folder is queued. Version 2.0
            // manifests reach the worker only through their history chain.
            FileToProcessType fileToProcessType = GetFileToProcessType(path);

            if (fileToProcessType == FileToProcessType.LEGACY_MHL)
            {
                AddItemToProcessQueue(path, fileToProcessType);
            }
        }

        private void AddItemToProcessQueue(string path, FileToProcessType fileToProcessType)
        {
            // The item is queued before the thread is started or pulsed, so the worker finds it
            // when it runs or wakes.
            _processQueue.Enqueue(new Tuple<string, FileToProcessType>(path, fileToProcessType));

            if (!_processMhlsThread.IsAlive)
            {
                _processMhlsThread.Start();
            }

            lock (_processThreadSync)
            {
                Monitor.Pulse(_processThreadSync);
            }
        }

        #endregion

        #region Private

        #region Processing

        /// <summary>
        /// Runs on the worker thread. It processes items until the queue is empty and finalizing
        /// was requested, or until cancellation is requested, and then reports finished.
        /// </summary>
        private void ProcessMhls()
        {
            try
            {
                // A non-empty queue keeps the loop running after finalizing, but cancellation ends
                // it even with items left.
                while ((_processQueue.Count > 0 || !_finalized) && !_cancellationTokenSource.IsCancellationRequested)
                {
                    //Wait for Pulse when queue is empty but processing is not finalized
                    if (_processQueue.Count == 0)
                    {
                        lock (_processThreadSync)
                        {
                            // Unless work, a finalize or a cancel came in meanwhile (checked under
                            // the lock, so no pulse is lost), this blocks until
                            // AddItemToProcessQueue, FinalizeMhlProcessing or Dispose pulses.
                            // After waking, the queue may still be empty (on finalize or cancel),
                            // so the dequeue below uses TryDequeue and the loop condition is
                            // checked again.
                            if (_processQueue.Count == 0 && !_finalized && !_cancellationTokenSource.IsCancellationRequested) Monitor.Wait(_processThreadSync);
                        }
                    }

                    //Process queue
                    if (!_cancellationTokenSource.IsCancellationRequested && _processQueue.TryDequeue(out Tuple<string, FileToProcessType> pathToProcess))
                    {
                        // Only CHAIN and LEGACY_MHL items are queued, so the else branch handles
                        // version 1.1 manifests.
                        if (pathToProcess.Item2 == FileToProcessType.CHAIN)
                        {
                            ProcessHistory(pathToProcess.Item1);
                        }
                        else
                        {
                            ProcessManifest(pathToProcess);
                        }
                    }
                }

                //Update as completed
                InvokeProgressChanged(null, null, true);
            }
            catch (Exception ex)
            {
                // WaitForCompletion is set here as well, so FinalizeMhlProcessing does not block
                // forever. In this case ProgressChanged never reports finished.
                _Logger.Error("Exception occured in ProcessMhls. Message: " + ex.Message);
                WaitForCompletion.Set();
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a bad manifest stops neither the worker nor the
        /// rest of its history.
        /// </summary>
        private void ProcessManifest(Tuple<string, FileToProcessType> pathToProcess)
        {
			try
			{
                string path = pathToProcess.Item1;
                IMhlType manifest = null;

                // Version 1.1 manifests are loaded without schema validation.
                if (pathToProcess.Item2 == FileToProcessType.LEGACY_MHL)
                {
                    //Load manifest
                    manifest = XmlUtils.Load<MediaHashList>(path);
                    _manifests.Add(manifest);

                    //Update hash list
                    UpdateFileInformation(path, manifest);
                    InvokeProgressChanged(path);
                }
                else if (pathToProcess.Item2 == FileToProcessType.ASC_MHL)
                {
                    // Starts true, so without a schema file the manifest is loaded unvalidated.
                    // Only an XmlException from validation skips the load, and that error is
                    // reported through ProgressChanged instead.
                    bool success = true;
                    //Perform schema validation if xsd file is present in xsdLocation
                    if (_xsdLocation != null && File.Exists(Path.Combine(_xsdLocation, Constants.ASCMHL_XSD)))
                    {
                        try
                        {
                            XmlUtils.ValidateXmlFile(path, Path.Combine(_xsdLocation, Constants.ASCMHL_XSD));
                        }
                        catch (System.Xml.XmlException ex)
                        {
                            success = false;
                            InvokeProgressChanged(path, ex.Message);
                        }
                    }
                    if (success)
                    {
                        //Load manifest
                        manifest = XmlUtils.Load<HashListType>(path);
                        _manifests.Add(manifest);

                        //Update hash list
                        UpdateFileInformation(path, manifest);
                        InvokeProgressChanged(path);
                    }
                }
            }
			catch (Exception ex)
			{
				_Logger.Error("Exception occured in ProcessManifest. Message: " + ex.Message);
			}
		}

        /// <summary>
        /// Loads the chain file and processes each listed manifest that exists on disk, in
        /// ascending sequencenr order. Each one is passed as ASC_MHL directly, without reading its
        /// version.
        /// </summary>
        private void ProcessHistory(string path)
        {
			try
			{
				var ascmhlHistoryRoot = XmlUtils.Load<DirectoryType>(path);

                string ascmhl = Path.GetDirectoryName(path);
                var scopeIsAdded = false;
                foreach (var mhl in ascmhlHistoryRoot.hashlist.OrderBy(hlt => hlt.sequencenr)
                                                            .Where(mhl => File.Exists(Path.Combine(ascmhl, mhl.path))))
                {
                    if (!scopeIsAdded)
                    {
                        // The scope is the folder above the history folder, with _rootScope
                        // removed and leading separators trimmed. For example, root "D:\Shoot" and
                        // folder "D:\Shoot\Day1\ascmhl" give "Day1". A history folder directly
                        // under the root gives an empty name, which is not added.
                        string scope = Path.GetDirectoryName(string.IsNullOrEmpty(_rootScope) ? ascmhl : ascmhl.Replace(_rootScope, string.Empty)).TrimStart(Path.DirectorySeparatorChar);
                        // The flag is set only for a non-empty name, so an empty result is
                        // computed again on later iterations.
                        if (!string.IsNullOrEmpty(scope))
                        {
                            scopeIsAdded = true;
                            Scopes.Add(scope);
                        }
                    }
                    ProcessManifest(new Tuple<string, FileToProcessType>(Path.Combine(ascmhl, mhl.path), FileToProcessType.ASC_MHL));
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("Exception occured in ProcessHistory. Message: " + ex.Message);
			}
		}

        private enum FileToProcessType
        {
            CHAIN,
            LEGACY_MHL,
            ASC_MHL,
            OTHER
        }

        /// <summary>
        /// Inside the history folder, only the chain file counts, and any other file there is
        /// OTHER. Elsewhere, the file's hashlist version decides the type. Any exception also gives
        /// OTHER, for example a root path whose parent is null.
        /// </summary>
        private FileToProcessType GetFileToProcessType(string path)
        {
            try
            {
                if (Directory.GetParent(path).Name.Equals(Constants.ASCMHL_FOLDER, StringComparison.InvariantCultureIgnoreCase))
                {
                    //History of manifests
                    if (IsChainFile(path))
                    {
                        return FileToProcessType.CHAIN;
                    }
                }
                else
                {
                    //MHL files
                    string version = GetMhlVersion(path);
                    // Exact string match, so any other version text is OTHER.
                    if (version == "1.1")
                    {
                        return FileToProcessType.LEGACY_MHL;
                    }
                    else if (version == "2.0")
                    {
                        return FileToProcessType.ASC_MHL;
                    }
                }
            }
            catch
            {
                _Logger.Info("Unable to detect file process type for " + path);
            }

            //Unknown
            return FileToProcessType.OTHER;
        }

        private bool IsChainFile(string path)
        {
            return Path.GetFileName(path).Equals(Constants.CHAIN_FILE, StringComparison.InvariantCultureIgnoreCase);
        }

        private string GetMhlVersion(string path)
        {
            try
            {
                // Takes the first element named hashlist in any namespace. If that element or its
                // version attribute is missing, an exception is thrown and this returns null.
                return System.Xml.Linq.XDocument.Load(path).Descendants().First(d => d.Name.LocalName == "hashlist").Attribute("version").Value;
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception occured in GetMhlVersion. Message: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Version 1.1 paths are resolved from the manifest's own folder. Version 2.0 paths are
        /// resolved from the folder above it, because those manifests sit in the history folder.
        /// For example, "D:\Card\ascmhl\0001.mhl" with "Clip/A.mov" gives "D:\Card\Clip\A.mov".
        /// </summary>
        private void UpdateFileInformation(string path, IMhlType manifest)
        {
            //Update hashlist
            if (manifest is MediaHashList mediaHashList)
            {
                var manifestDirectoryPath = Path.GetDirectoryName(path);
                foreach (Hash fileHash in mediaHashList.Hashes)
                {
                    // Keys are absolute paths built from the manifest folder. For example, on Windows
                    // "D:\Card\x.mhl" with "Clip/A.mov" gives "D:\Card\Clip\A.mov".
                    string fileHashKey = manifestDirectoryPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + fileHash.FileIncludingDirectoryPath.Replace('/', Path.DirectorySeparatorChar);
                    //Check for more recent hashes
                    if (!FileHashes.ContainsKey(fileHashKey))
                    {
                        FileHashes.Add(fileHashKey, fileHash);
                    }
                    else
                    {
                        // The stored hash is replaced only if its date is strictly earlier. A tie,
                        // or no date for the stored hash, keeps the entry that was seen first.
                        if (FileHashes.TryGetValue(fileHashKey, out var existingHash) && existingHash.GetHashDate(mediaHashList.Creator.Finished, out var date))
                        {
                            if (date.ToUniversalTime() < fileHash.HashDate.ToUniversalTime())
                            {
                                FileHashes.Remove(fileHashKey);
                                FileHashes.Add(fileHashKey, fileHash);
                            }
                        }
                    }
                }
            }
            else if (manifest is HashListType hashListType)
            {
                string manifestDirectoryPath = Path.GetDirectoryName(Path.GetDirectoryName(path));
                // hashes mixes directory and file entries, and this filter keeps the file entries
                // only.
                foreach (HashType hash in hashListType.hashes.Where(hash => hash is HashType))
                {
                    string fileHashKey = manifestDirectoryPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + hash.path.Value.Replace('/', Path.DirectorySeparatorChar);
                    //Check for more recent hashes
                    if (!FileHashes.ContainsKey(fileHashKey))
                    {
                        FileHashes.Add(fileHashKey, hash);
                    }
                    else
                    {
                        if (FileHashes.TryGetValue(fileHashKey, out var existingHash) && existingHash.GetHashDate(hashListType.creatorinfo.creationdate, out var date))
                        {
                            try
                            {
                                // The comparison uses the newest hash date of the entry, whatever kinds it has.
                                if (hash.GetHashDate(hashListType.creatorinfo.creationdate, out var hashDate) && date.ToUniversalTime() < hashDate.ToUniversalTime())
                                {
                                    FileHashes.Remove(fileHashKey);
                                    FileHashes.Add(fileHashKey, hash);
                                }
                            }
                            catch
                            {
                                // If the date comparison throws, the path's entry is removed, and
                                // that file then has no hash in FileHashes.
                                FileHashes.Remove(fileHashKey);
                            }
                        }
                    }
                }
            }
        }

        private void InvokeProgressChanged(string path, string errorMessage = null, bool finished = false)
        {
            // Handlers run on the worker thread. An exception thrown by a handler is swallowed by
            // ProcessManifest's catch, or by ProcessMhls's catch for the finished call.
            ProgressChanged?.Invoke(this, _manifests.Count, path, FileHashes.Count, errorMessage, finished);

            // The event is set only after the handlers return, so a waiting caller resumes after
            // the final progress report.
            if (finished)
            {
                WaitForCompletion.Set();
            }
        }

        #endregion

        #region Creation

        /// <summary>
        /// Builds a scope tree under location, assigns the filtered hashes to it, and writes a
        /// manifest carrying the creator, process, ignore patterns and reviews. It returns whether
        /// the tree wrote the file, and fileName comes from the root scope. It does not read
        /// FileHashes or the worker state.
        /// </summary>
        public bool CreateMHL(string location, CreatorInfo creatorInfo, List<FileHashInfo> fileHashes, HashSet<string> scopes, MhlProcess processType, string[] IgnorePatterns,
            Dictionary<string, string> sourceReview, Dictionary<string, Dictionary<string, string>> clipReview, out string fileName)
        {
            //filter using default ignore patterns
            fileHashes = fileHashes.Where(fileHash => fileHash.FileNameDestination.PassesIgnorePatterns(_defaultIgnorePatterns)).ToList();

            Scope scope = CreateScopeTree(location, scopes);

            scope.AddFileHashes(ref fileHashes);

            var manifest = AscMhlHelper.CreateManifestWithInfo(creatorInfo, processType, IgnorePatterns);
            AscMhlHelper.AddSourceReviewToManifest(manifest, sourceReview);

            var created = scope.CreateMHL(manifest, clipReview, _xsdLocation);
            fileName = scope.MhlFileName;

            return created;
        }

        private Scope CreateScopeTree(string root, HashSet<string> scopes)
        {
            var newScope = new Scope(root, "");
            // Sorting puts a parent before its children, for example "Day1" before "Day1\Cam",
            // before the names are passed to the root scope.
            newScope.CreateScopeTree(scopes.OrderBy(s => s).ToList());
            return newScope;
        }

        /// <summary>
        /// Static so the instance field initializer can call it.
        /// </summary>
        private static IReadOnlyList<IIgnorePattern> GetDefaultIgnorePatterns()
        {
            return new List<IIgnorePattern>
            {
                new IgnoreAny(Constants.IGNORE_DS_STORE),
                new IgnoreAny(Constants.IGNORE_ASCMHL)
            };
        }

        #endregion

        #endregion

        /// <summary>
        /// Raised on the worker thread, once for each loaded or failed manifest and once with
        /// finished set.
        /// </summary>
        public event ProgressEventHandler ProgressChanged;
    }
}
