/*
 * Indexes the source paths of a copy job into one shared list of IProcess entries, then turns
 * worker results back into per-destination outcomes. BuildFileAndFolderQueue and the recursive
 * IndexFolders walk the sources depth-first, test each path against block lists and filter rules,
 * and hand manifest files to the MhlController. They number entries through itemIndex and
 * fileCounter, which are passed by ref. EnhanceProcessListWithExistingHashTypes then attaches
 * hashes already known from manifests to the indexed files. After the workers run, the
 * Process...Results methods read each process's IThreadProcessResult array by a fixed slot layout
 * and classify errors through GetFailureReasonByException. Their successful copy results feed
 * CreateVerificationQueue. Destination naming, attribute setting and the 2-second tolerance of
 * AreDatesEqualOnLowAccuracy are shared by several of these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Hash;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.WorkFlow;
using IBusinessLogic.Exceptions;
using LongPath;
using Resources.Types;
using Utilities.FileSystem;
using BrateNix;
using ExecutionLogic.DataModels;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using FenleNex.Win.SharedDependencies.MHL.Legacy;
using Utilities.Formatting;
using xxHash;
using FenleNex.Win.SharedDependencies.MHL;
using Sentry;

namespace ExecutionLogic.Process
{
    using Hash = FenleNex.Win.SharedDependencies.MHL.Legacy.Hash;
    using HashType = FenleNex.Win.SharedDependencies.MHL.HashType;
    using log4net;

    public static class IOLogic
    {
        /// <summary>
        /// One logger keyed by the declaring type serves every static method below. CreateDirectory
        /// logs at Error level; the indexing, verification and file checks log at Debug level, so
        /// those lines appear only when debug logging is enabled.
        /// </summary>
        private static readonly log4net.ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copies hashes already known from manifests onto the matching files in the process list,
        /// keyed by the file's full path.
        /// </summary>
        public static void EnhanceProcessListWithExistingHashTypes(Dictionary<string, IHashType> fileHashes, List<IProcess> processList, HashTypeEnum hashTypeToUse)
        {
            // Both selectors are chosen once, before the loop, so the switch on hashTypeToUse is
            // not repeated per file. Only the one that matches the runtime type of each manifest
            // entry is called.
            Func<Hash, string> legacyHashFunction = GetLegacyHashFunction(hashTypeToUse);
            Func<HashType, string> hashFunction = GetHashFunction(hashTypeToUse);

            ProcessFile file;
            // Entries that are not ProcessFile, such as folders, are skipped. The lookup is an
            // exact key match on FileInformation.FullName, so keys have to be built in the same
            // path form the indexer produced. Case sensitivity depends on the comparer the caller
            // gave the dictionary.
            foreach (var item in processList.Where((p) => { return p is ProcessFile; }))
            {
                // The assignment inside the condition sets file before the lookup, so both
                // branches below work on the same cast entry.
                if (fileHashes.TryGetValue((file = (ProcessFile)item).FileInformation.FullName, out IHashType resultHash))
                {
                    // A legacy entry is reused only if both the size and the low-accuracy
                    // modification time match. Otherwise the file keeps no hash.
                    if (resultHash is Hash legacyHash && legacyHash.Size == file.FileInformation.Size)
                    {
                        // ToUniversalTime leaves a Utc value unchanged and treats Local and
                        // Unspecified values as local time. The file side is already UTC, so both
                        // sides are compared in UTC. For example, 1.5 s apart reuses the hash and
                        // 2 s apart does not.
                        if (AreDatesEqualOnLowAccuracy(file.FileInformation.LastWriteTimeUtc, legacyHash.LastModificationDate.ToUniversalTime()))
                        {
                            // On a size or date mismatch nothing is written and Modified is not
                            // touched, which differs from the manifest branch below.
                            file.Hash = legacyHashFunction(legacyHash);
                        }
                    }
                    else if (resultHash is HashType hash)
                    {
                        // For non-legacy entries the hash is assigned before the size and date
                        // check. A mismatch keeps the hash but flags the file as Modified.
                        file.Hash = hashFunction(hash);
                        // The size is compared as a string, because the manifest stores it as
                        // text.
                        if (hash.path.size == file.FileInformation.Size.ToString() && AreDatesEqualOnLowAccuracy(file.FileInformation.LastWriteTimeUtc, hash.path.lastmodificationdate.ToUniversalTime()))
                        {
                            // continue skips the flag. Modified is only ever set to true here and
                            // never reset, so a value set earlier on the entry survives a match.
                            continue;
                        }
                        file.Modified = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each returned lambda reads one element of a manifest entry. The null-conditional chain
        /// turns a missing element or a missing value into an empty string. XXHASH_128BITS has no
        /// case here, so it takes the default branch and yields an empty string, the same as None.
        /// </summary>
        private static Func<HashType, string> GetHashFunction(HashTypeEnum hashTypeToUse)
        {
            switch (hashTypeToUse)
            {
                case HashTypeEnum.MD5:
                    return (hash) => { return hash.md5?.Value is null ? string.Empty : hash.md5.Value; };

                case HashTypeEnum.SHA1:
                    return (hash) => { return hash.sha1?.Value is null ? string.Empty : hash.sha1.Value; };

                case HashTypeEnum.xxHash64:
                    // xxHash64 reverses the byte order of the stored value. An absent value
                    // gives an empty string, which the conversion receives as it is.
                    return (hash) => { return HashFormatting.ConvertEndianess(hash.xxh64?.Value is null ? string.Empty : hash.xxh64.Value); };

                // The big-endian variant returns the stored value unchanged. The stored form
                // therefore counts as big-endian, and only xxHash64 gets the converted form.
                case HashTypeEnum.xxHash64BE:
                    return (hash) => { return hash.xxh64?.Value is null ? string.Empty : hash.xxh64.Value; };

                case HashTypeEnum.None:
                default:
                    return (hash) => { return string.Empty; };
            }
        }

        /// <summary>
        /// Unlike GetHashFunction, these lambdas return the property as stored, so file.Hash can
        /// receive null when the legacy entry has no value for the chosen algorithm.
        /// </summary>
        private static Func<Hash, string> GetLegacyHashFunction(HashTypeEnum hashTypeToUse)
        {
            switch (hashTypeToUse)
            {
                case HashTypeEnum.MD5:
                    return (hash) => { return hash.Md5Hash; };

                case HashTypeEnum.SHA1:
                    return (hash) => { return hash.Sha1Hash; };

                case HashTypeEnum.xxHash64:
                    // In the legacy mapping the stored Xx64Hash is returned for xxHash64, while
                    // xxHash64BE prefers Xx64HashBE.
                    return (hash) => { return hash.Xx64Hash; };

                case HashTypeEnum.xxHash64BE:
                    return (hash) =>
                    {
                        string xx64HashBE = hash.Xx64HashBE;
                        // If the BE field is blank but Xx64Hash is present, the BE form is derived
                        // by byte-order conversion.
                        if (string.IsNullOrWhiteSpace(xx64HashBE) && !string.IsNullOrWhiteSpace(hash.Xx64Hash))
                        {
                            xx64HashBE = HashFormatting.ConvertEndianess(hash.Xx64Hash);
                        }
                        // If both legacy fields are blank, the BE field is returned as it is,
                        // which may be null or whitespace.
                        return xx64HashBE;
                    };

                case HashTypeEnum.None:
                default:
                    return (hash) => { return string.Empty; };
            }
        }

        /// <summary>
        /// Each call reads every value fresh from the settings, so changes made between calls are
        /// picked up.
        /// </summary>
        public static FileIOParameters GetCurrentIOParameters()
        {
            // Each value is looked up with a separate GetSetting call. The keys fall under two
            // groups, "IOParameters" and "Hashing". WriteFiles and WriteFileAttributes come from
            // provider properties rather than from a named setting.
            bool AsyncIORead = SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("AsyncIORead");
            bool AsyncIOWrite = SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("AsyncIOWrite");
            bool ReadCache = SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("ReadCache");
            bool WriteCache = SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("WriteCache");
            bool FileLegth = SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("FileLength");
            bool FlushImmediately = SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("FlushImmediately");
            bool ReadHashing = SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("ReadHashing");
            bool WriteHashing = SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("WriteHashing");
            int BufferSize = SettingProvider.Instance.GetSetting("IOParameters").GetValue<int>("BufferSize");
            HashTypeEnum HashType = SettingProvider.Instance.GetSetting("Hashing").GetValue<HashTypeEnum>("HashType");
            // The constructor takes these values by position: AsyncIORead, AsyncIOWrite,
            // ReadCache, WriteCache, FileLength, FlushImmediately, BufferSize, ReadHashing,
            // WriteHashing, HashType, WriteFiles, WriteFileAttributes. BufferSize comes before the
            // two hashing flags even though it is read after them. Swapping two of the many bool
            // arguments would still compile, so the order has to be kept by hand.
            return new FileIOParameters(AsyncIORead, AsyncIOWrite, ReadCache, WriteCache, FileLegth, FlushImmediately, BufferSize, ReadHashing, WriteHashing, HashType, SettingProvider.Instance.WriteFiles, SettingProvider.Instance.WriteFileAttributes);
        }

        /// <summary>
        /// Failures are logged and rethrown. Setting the attributes afterwards never throws.
        /// </summary>
        public static void CreateDirectory(DirectoryInformation directoryInformation)
        {
            try
            {
                Directory.CreateDirectory(directoryInformation.Path, true);
                // SetDirectoryAttributes catches all of its own errors, so any exception that
                // reaches the handler below comes from creating the directory.
                SetDirectoryAttributes(directoryInformation);
            }
            catch (Exception ex)
            {
                // throw without an operand rethrows the same exception with its original stack
                // trace, so callers see the creation error and not a new one from this method.
                m_Logger.Error("Exception occurred in CreateDirectory, Message: " + ex.Message + ", StackTrace: " + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Timestamps, attributes and ACLs are set in separate try blocks, so one failure does not
        /// stop the others. All failures are ignored.
        /// </summary>
        public static void SetDirectoryAttributes(DirectoryInformation directoryInformation)
        {
            try
            {
                // The three timestamps share one try block. If setting the creation time throws,
                // the last-write and last-access times are not attempted for that directory.
                Directory.SetCreationTimeUtc(directoryInformation.Path, directoryInformation.CreationTimeUtc);
                Directory.SetLastWriteTimeUtc(directoryInformation.Path, directoryInformation.LastWriteTimeUtc);
                Directory.SetLastAccessTimeUtc(directoryInformation.Path, directoryInformation.LastAccessTimeUtc);
            }
            catch
            {
            }

            try
            {
                File.SetAttributes(directoryInformation.Path, directoryInformation.Attributes);
            }
            catch
            {
            }

            // With no Security set, the ACL step is skipped entirely. Both catch clauses are
            // empty, so an access-denied error and any other error end the same way.
            if (directoryInformation.Security != null)
            {
                try
                {
                    Directory.SetAccessControl(directoryInformation.Path, directoryInformation.Security);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only a failure on the creation or last-write time is reported through the out exception
        /// and a false return. Failures on the access time, attributes or ACL are ignored.
        /// </summary>
        public static bool SetFileAttributes(string file, FileInformation fileInformation, out Exception exception)
        {
            // Only the first try block below assigns the exception, so the return value reflects
            // the timestamp step alone.
            exception = null;

            try
            {
                File.SetCreationTimeUtc(file, fileInformation.CreationTimeUtc);
                // If the creation time fails, the last-write time in the same block is not
                // attempted, and the out exception holds that first failure.
                File.SetLastWriteTimeUtc(file, fileInformation.LastWriteTimeUtc);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            try
            {
                File.SetLastAccessTimeUtc(file, fileInformation.LastAccessTimeUtc);
            }
            catch
            {
            }

            try
            {
                File.SetAttributes(file, fileInformation.Attributes);
            }
            catch
            {
            }

            if (fileInformation.Security != null)
            {
                try
                {
                    File.SetAccessControl(file, fileInformation.Security);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch
                {
                }
            }

            // The return value is just whether the out exception is still null, so a false return
            // always comes with a non-null exception.
            if (exception is null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The result is the destination, rewritten to its long-name form if it contains a "~",
        /// with the root folder name built from the source node's workflow, labels and creation
        /// time added as a subfolder.
        /// </summary>
        public static string GetDestinationRootFolder(string destination, SourceNode sourceNode)
        {
            string rootedDestination = destination;

            // A "~" suggests an 8.3 short name. It is expanded so that the combined destination
            // path uses the long name.
            if (rootedDestination.Contains("~"))//Concvert shortname path to longname path
            {
                // The test matches a tilde anywhere in the path, so a long name that happens to
                // contain "~" is also passed through GetLongPathName.
                rootedDestination = FileFolderHelper.GetLongPathName(rootedDestination);
            }

            string rootLevelFolderFormat = WorkFlowHelper.GetFolderFormat(sourceNode.WorkFlow, sourceNode.CalculatedLabel, sourceNode.StandardLabel, sourceNode.CreationTime);

            return Path.Combine(rootedDestination, rootLevelFolderFormat);
        }

        /// <summary>
        /// Returns true when an existing file with the same size and a last-write time within 2 s
        /// is found; that found path is left in destination.
        /// </summary>
        public static bool FileExistsOnDestination(FileInformation fileInformation, bool renameWithoutOriginalFileName, ref string destination)
        {
            // The loop ends as soon as a same-size, same-time file is found or the candidate name
            // does not exist. If nothing exists at the destination, it returns false at once and
            // leaves destination unchanged.
            string newDestination = destination;
            int counter = 2;
            bool exists = false;
            // Otherwise destination becomes the first free "name (n).ext", with n starting at 2,
            // e.g. "clip.mov" becomes "clip (2).mov", then "clip (3).mov".
            while (!exists && File.Exists(newDestination))
            {
                // The FileInfo is built outside the try, so only the reads of Length and
                // LastWriteTimeUtc inside it fall back to renaming.
                var info = new FileInfo(newDestination);
                try
                {
                    // With renameWithoutOriginalFileName set, an existing file is never treated as
                    // the same file, so a new name is always produced.
                    if (!renameWithoutOriginalFileName && info.Length == fileInformation.Size && AreDatesEqualOnLowAccuracy(info.LastWriteTimeUtc, fileInformation.LastWriteTimeUtc))
                    {
                        exists = true;
                    }
                    else
                    {
                        // Each candidate is built from the original destination, not the previous
                        // candidate, so the suffixes do not stack.
                        newDestination = string.Format("{0}\\{1} ({2}){3}", Path.GetDirectoryName(destination).TrimEnd('\\'), Path.GetFileNameWithoutExtension(destination), counter++, Path.GetExtension(destination));
                    }
                }
                catch // If we can't read the DateCreated and other information off the file just rename the file
                {
                    // The format trims a trailing backslash from the folder before joining. For
                    // example, a file at the root "C:\" gives the folder "C:" and the candidate
                    // "C:\clip (2).mov", with a single separator.
                    newDestination = string.Format("{0}\\{1} ({2}){3}", Path.GetDirectoryName(destination).TrimEnd('\\'), Path.GetFileNameWithoutExtension(destination), counter++, Path.GetExtension(destination));
                }
            }
            // When exists is true, destination becomes the matching path, which can be a numbered
            // one such as "clip (2).mov" if the plain name belonged to a different file.
            destination = newDestination;
            return exists;
        }

        /// <summary>
        /// Same numbering scheme as FileExistsOnDestination, but with no content match: any
        /// existing file forces a new name.
        /// </summary>
        public static string GetUniqueFileName(string fileName)
        {
            string newDestination = fileName;
            int counter = 2;
            bool exists = false;
            // exists is never set inside this loop, so the loop runs until a free name is found.
            // For example, if "a.txt" and "a (2).txt" both exist, the result is "a (3).txt". A
            // name with no extension such as "log" becomes "log (2)".
            while (!exists && File.Exists(newDestination))
            {
                newDestination = string.Format("{0}\\{1} ({2}){3}", Path.GetDirectoryName(fileName).TrimEnd('\\'), Path.GetFileNameWithoutExtension(fileName), counter++, Path.GetExtension(fileName));
            }

            return newDestination;
        }

        /// <summary>
        /// Any failure gives null instead of an exception.
        /// </summary>
        public static FileInformation GetFileInformationWithoutSecurity(string fileName)
        {
            try
            {
                // Any exception from FileInfo or the FileInformation constructor gives the same
                // null, so a caller cannot tell one cause from another.
                return new FileInformation(new FileInfo(fileName));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The checks run in order: missing, then modified time, then size. Any exception while
        /// reading is reported as MISSING.
        /// </summary>
        public static PostTransferFileStatus GetPostTransferFileStatus(string fileName, FileInformation fileInformation, long size)
        {
            try
            {
                // The size checked is the size parameter, not fileInformation.Size, while the
                // timestamp comes from fileInformation. For example, with a 1 s time difference
                // and a different length, the result is REJECTED. With a 3 s difference and a
                // different length, it is MODIFIED, because the date is tested first.
                FileInfo info = new FileInfo(fileName);
                if (!info.Exists)
                {
                    return PostTransferFileStatus.MISSING;
                }
                else if (!AreDatesEqualOnLowAccuracy(info.LastWriteTimeUtc, fileInformation.LastWriteTimeUtc))
                {
                    return PostTransferFileStatus.MODIFIED;
                }
                else if (size != info.Length)
                {
                    return PostTransferFileStatus.REJECTED;
                }

                return PostTransferFileStatus.ACCEPTED;
            }
            catch
            {
                return PostTransferFileStatus.MISSING;
            }
        }

        /// <summary>
        /// Raw ticks are compared and DateTimeKind is ignored, so both values have to be in the
        /// same time base. The callers in this class pass UTC on both sides. For example,
        /// 10:00:00.0 and 10:00:01.9 are equal, but 10:00:00.0 and 10:00:02.0 are not.
        /// </summary>
        public static bool AreDatesEqualOnLowAccuracy(DateTime dateTime1, DateTime dateTime2)
        {
            // Ticks are 100 ns, so 20000000 ticks is 2 seconds. Times within strictly less than 2
            // s of each other count as equal, which absorbs coarse file system timestamp
            // resolution.
            return Math.Abs(dateTime1.Ticks - dateTime2.Ticks) < 20000000;
        }

        /// <summary>
        /// Indexes every path of the source below its common folder: folders with all they hold, single files as they
        /// are, each through the block list and the filter rules.
        /// </summary>
        public static ProcessListWithSize BuildFileAndFolderQueue(SourceNode sourceNode, CancellationToken token, MhlController mhlController)
        {
            // A fresh list is created on each call. IndexFolders fills the same instance in place,
            // so folders and files from every source path end up in one list and one
            // TotalSizeToProcess.
            ProcessListWithSize listWithSize = new ProcessListWithSize();
            WorkFlowCopy workFlow = sourceNode.WorkFlow;
            // When CommonPath is a file rather than a folder, its parent folder becomes the root,
            // so relative paths for single-file sources are taken from that parent.
            string rootDirectory = Directory.Exists(sourceNode.CommonPath) ? sourceNode.CommonPath : Path.GetDirectoryName(sourceNode.CommonPath);
            // itemIndex starts at 0 and fileCounter at 1. Both are passed by ref into every
            // IndexFolders call, so numbering continues across all source paths instead of
            // restarting for each one.
            long itemIndex = 0;
            long fileCounter = 1;

            foreach (string path in sourceNode.Paths)
            {
                if (Directory.Exists(path))
                {
                    // A top-level folder enters the recursion with topLevel set, which also passes
                    // the root directory through for the root-entry rule at the end of
                    // IndexFolders.
                    IndexFolders(rootDirectory, path, true, workFlow, workFlow.RenamePattern, workFlow.SortIntoFoldersPattern, sourceNode.Drive.WriteProtected, token, listWithSize, mhlController, ref itemIndex, ref fileCounter, out _);
                }
                else if (path.PassesBlackListFilter(true, workFlow.BlackListFilter, false))
                {
                    // itemIndex is taken before the filter test, so a filtered file still consumes
                    // an index, but fileCounter advances only on a pass. For example, with three
                    // loose files where the second is filtered, the indexes are 0, 1, 2, and the
                    // first and third files are built with counters 1 and 2. Unlike in
                    // IndexFolders, construction here is not inside a try, so an error from it
                    // leaves this method.
                    var processFile = new ProcessFile(itemIndex++, rootDirectory, path, workFlow.RenamePattern, workFlow.SortIntoFoldersPattern, fileCounter, workFlow.IgnoreFoldersType == IgnoreFoldersType.FlattenFolders, workFlow.SortIntoFoldersIsUsed);
                    if (FilterRuleHelper.Pass(workFlow.FilterRules, processFile.FileInformation))
                    {
                        listWithSize.TotalSizeToProcess += processFile.FileInformation.Size;
                        listWithSize.ProcessList.Add(processFile);
                        fileCounter++;
                    }
                    else
                    {
                        listWithSize.ProcessList.Add(new ProcessFilteredFile(processFile));
                    }
                }
            }

            return listWithSize;
        }

        public static ProcessListWithSize IndexFolders(string rootDirectory, string directory, bool topLevel, WorkFlowCopy workFlow, string renamePattern, string sortIntoFoldersFormat, bool sourceIsWriteProtected, CancellationToken token, ProcessListWithSize listWithSize, MhlController mhlController, ref long itemIndex, ref long fileCounter, out bool containsFiles)
        {
            // containsFiles starts false, so a blocked folder, an unreadable folder or a filtered
            // folder reports no files to its parent.
            containsFiles = false;

            // Cancellation is checked once per directory, before any work on it.
            token.ThrowIfCancellationRequested();

            // The top level is tested by leaf name only; subfolders are tested on every path
            // segment.
            if (directory.PassesBlackListFilter(false, workFlow.BlackListFilter, topLevel))
            {
                // If the file listing fails, the folder becomes a ProcessInvalidFolder with the
                // helper's message and none of its subfolders are visited. exceptionMessage is
                // reused by the subfolder listing further down.
                if (FileFolderHelper.GetFilesFromDirectory(directory, out string[] files, out string[] invalidFilePaths, out string exceptionMessage, workFlow.FileCounterIsUsed))
                {
                    // itemIndex is taken before the folder's files, so a folder always gets a
                    // lower index than its contents.
                    ProcessFolder folderProcess = new ProcessFolder(itemIndex++, rootDirectory, directory);
                    // A folder that fails the filter rules becomes a ProcessFilteredFolder, and
                    // neither its files nor its subfolders are indexed.
                    if (FilterRuleHelper.Pass(workFlow.FilterRules, folderProcess.DirectoryInformation))
                    {
                        listWithSize.ProcessList.Add(folderProcess);
                        // Files are added in the order the helper returns them. Subfolders are
                        // walked only after all of a folder's files, so in the list a folder's own
                        // files come before the entries of its subfolders.
                        for (int i = 0; i < files.Length; i++)
                        {
                            var file = files[i];
                            if (file.PassesBlackListFilter(true, workFlow.BlackListFilter))
                            {
                                try
                                {
                                    var processFile = new ProcessFile(itemIndex++, rootDirectory, file, renamePattern, sortIntoFoldersFormat, fileCounter, workFlow.IgnoreFoldersType == IgnoreFoldersType.FlattenFolders, workFlow.SortIntoFoldersIsUsed);

                                    if (FilterRuleHelper.Pass(workFlow.FilterRules, processFile.FileInformation))
                                    {
                                        listWithSize.TotalSizeToProcess += processFile.FileInformation.Size;
                                        listWithSize.ProcessList.Add(processFile);
                                        // fileCounter counts only files that pass the filters.
                                        // Filtered and invalid files do not advance it.
                                        fileCounter++;
                                        containsFiles = true;
                                    }
                                    else
                                    {
                                        // Filtered items stay in the list as ProcessFilteredFile
                                        // or ProcessFilteredFolder, so they can be reported.
                                        var filteredFile = new ProcessFilteredFile(processFile);
                                        listWithSize.ProcessList.Add(filteredFile);
                                    }


                                    // A .mhl file outside an "ascmhl" folder is parsed as a single
                                    // manifest. The ascmhl_chain.xml inside an "ascmhl" folder is
                                    // parsed as the history. Both are parsed even when the filters
                                    // excluded the file.
                                    if (processFile.FileInformation.Extension.Equals(".mhl", StringComparison.InvariantCultureIgnoreCase) && !System.IO.Path.GetFileName(directory).Equals("ascmhl", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // The manifest is handed to the controller at once, during
                                        // indexing, so parsing happens on this thread before the
                                        // next file is looked at.
                                        mhlController.ProcessSingleManifest(processFile.FileInformation.FullName);
                                    }
                                    else if (processFile.FileName.Equals("ascmhl_chain.xml", StringComparison.InvariantCultureIgnoreCase) && System.IO.Path.GetFileName(directory).Equals("ascmhl", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        mhlController.ProcessMhlHistory(processFile.FileInformation.FullName);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // The invalid entry takes a new index. If the error was thrown
                                    // after the ProcessFile was built, the index that ProcessFile
                                    // took stays consumed.
                                    listWithSize.ProcessList.Add(new ProcessInvalidFile(itemIndex++, file, e.Message));
                                    m_Logger.Debug("Exception occured creating ProcessFile for " + file + ", Message: " + e.Message);
                                }
                            }
                            else
                            {
                                m_Logger.Debug("Ignoring file: '" + file + "' from BlackList");
                            }
                        }

                        // Paths that the helper reported as invalid are recorded after this
                        // folder's valid files, each with its own index and the fixed reason
                        // "Illegal characters".
                        if (invalidFilePaths != null && invalidFilePaths.Length > 0)
                        {
                            foreach (var item in invalidFilePaths)
                            {
                                listWithSize.ProcessList.Add(new ProcessInvalidFile(itemIndex++, item, "Illegal characters"));
                                m_Logger.Debug("Encountered illegal characters in path: '" + item + "'");
                            }
                        }

                        // If listing subfolders fails, this folder gets an extra
                        // ProcessInvalidFolder entry, while its files that were already added stay
                        // in the list.
                        if (FileFolderHelper.GetDirectoriesFromDirectory(directory, out string[] directories, out string[] invalidDirectoryPaths, out exceptionMessage, workFlow.FileCounterIsUsed))
                        {
                            foreach (var item in directories)
                            {
                                // Recursion shares itemIndex and fileCounter by ref, so numbering
                                // runs depth-first across the whole tree.
                                IndexFolders(rootDirectory, item, false, workFlow, renamePattern, sortIntoFoldersFormat, sourceIsWriteProtected, token, listWithSize, mhlController, ref itemIndex, ref fileCounter, out bool containsFilesHigher);

                                // A folder counts as containing files if any subfolder does. This
                                // drives the removal of empty folders below.
                                containsFiles |= containsFilesHigher;
                            }

                            if (invalidDirectoryPaths != null && invalidDirectoryPaths.Length > 0)
                            {
                                foreach (var item in invalidDirectoryPaths)
                                {
                                    listWithSize.ProcessList.Add(new ProcessInvalidFolder(itemIndex++, item, "Illegal characters"));
                                    m_Logger.Debug("Encountered illegal characters in path: '" + item + "'");
                                }
                            }
                        }
                        else
                        {
                            listWithSize.ProcessList.Add(new ProcessInvalidFolder(itemIndex++, directory, exceptionMessage));
                        }
                    }
                    else
                    {
                        var filteredFolder = new ProcessFilteredFolder(folderProcess);
                        listWithSize.ProcessList.Add(filteredFolder);
                    }

                    // The folder entry is dropped when flattening or sorting into folders, or when
                    // empty folders are ignored and nothing below it passed. The root entry is
                    // always kept.
                    if ((workFlow.IgnoreFoldersType == IgnoreFoldersType.FlattenFolders || workFlow.SortIntoFoldersIsUsed || (workFlow.IgnoreFoldersType == IgnoreFoldersType.IgnoreEmptyFolders && !containsFiles))
                        && directory != rootDirectory)
                    {
                        // Removal happens after the recursion, so the indexes already taken by
                        // this folder stay consumed.
                        listWithSize.ProcessList.Remove(folderProcess);
                    }
                }
                else
                {
                    // This branch is taken when the file listing itself failed, so the folder
                    // entry was never created and only the invalid entry is recorded.
                    listWithSize.ProcessList.Add(new ProcessInvalidFolder(itemIndex++, directory, exceptionMessage));
                }
            }
            else
            {
                m_Logger.Debug("Ignoring folder: '" + directory + "' from BlackList");
            }

            return listWithSize;
        }

        /// <summary>
        /// A blacklist starts from passing (block is true), and files inside folders are checked on
        /// every path segment by default. The IBlackList list is passed where IBlackWhiteList is
        /// expected, which relies on IReadOnlyList&lt;T&gt; being covariant.
        /// </summary>
        internal static bool PassesBlackListFilter(this string item, bool isFile, IReadOnlyList<IBlackList> filters, bool testFullPath = true)
        {
            return item.PassesFilter(true, isFile, filters, testFullPath);
        }

        /// <summary>
        /// A whitelist starts from not passing and, by default, tests only the leaf name.
        /// </summary>
        internal static bool PassesWhiteListFilter(this string item, bool isFile, IReadOnlyList<IWhiteList> filters, bool testFullPath = false)
        {
            return item.PassesFilter(false, isFile, filters, testFullPath);
        }

        /// <summary>
        /// Starts from block and flips to !block on any match. A blacklist returns false on a
        /// match; a whitelist returns true.
        /// </summary>
        internal static bool PassesFilter(this string item, bool block, bool isFile, IReadOnlyList<IBlackWhiteList> filters, bool testFullPath)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentException("The provided file is null or empty");
            }

            if (filters == null)
            {
                // An ArgumentNullException built from a single string takes that string as its
                // ParamName, so the text shows up as the parameter name rather than as the
                // message.
                throw new ArgumentNullException("The provided filter list is null");
            }

            // Once a match flips passes, no later filter flips it back, so the order of the
            // filters does not change the result. For example, a blacklist with an Extension
            // filter ".tmp" makes "a.tmp" fail however many other filters follow.
            bool passes = block;
            string[] itemToCheck;
            if (testFullPath)
            {
                // With testFullPath, every path segment is tested, so a FolderName filter matches
                // at any depth.
                itemToCheck = item.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                // Otherwise only the text after the last separator is tested; a path with no
                // separator is tested whole.
                itemToCheck = new string[] { item.Substring(item.LastIndexOf(Path.DirectorySeparatorChar) + 1) };
            }

            for (int i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                if (filter is FolderName && !isFile)
                {
                    for (int j = 0; j < itemToCheck.Length; j++)
                    {
                        var path = itemToCheck[j];
                        // Equals with InvariantCultureIgnoreCase matches the whole segment without
                        // regard to case, so "DCIM" matches a folder named "dcim" but not "dcim1".
                        if (path.Equals(filter.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }

                // FolderName filters apply only to folders, and FileName and Extension filters
                // only to files. Wildcard filters apply to both.
                if (filter is FileName & isFile)
                {
                    for (int j = 0; j < itemToCheck.Length; j++)
                    {
                        var path = itemToCheck[j];
                        if (path.Equals(filter.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }

                // Because the wildcard tests are in an else-if after this one, a WildCardStart or
                // WildCardEnd filter is tested on folders and on files alike. An Extension filter
                // never reaches them, since it fails both wildcard type checks.
                if (filter is Extension & isFile)
                {
                    for (int j = 0; j < itemToCheck.Length; j++)
                    {
                        var path = itemToCheck[j];
                        // Extension and WildCardEnd filters are both suffix tests on each tested
                        // name.
                        if (path.EndsWith(filter.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
                else if (filter is WildCardStart)
                {
                    for (int j = 0; j < itemToCheck.Length; j++)
                    {
                        var path = itemToCheck[j];
                        // StartsWith lets a prefix such as "._" match any tested segment that
                        // begins with it, in any case.
                        if (path.StartsWith(filter.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
                else if (filter is WildCardEnd)
                {
                    for (int j = 0; j < itemToCheck.Length; j++)
                    {
                        var path = itemToCheck[j];
                        if (path.EndsWith(filter.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
            }

            return passes;
        }

        public static IProcessResult[] ProcessFastLaneIThreadProcessResults(Tuple<IProcess, IThreadProcessResult[]> processWithResults)
        {
            // Item2 layout for fast lane: slot 0 is the source read/copy result, slot 1 the read
            // hash, then one (file result, write hash) pair per destination from slot 2 on. For
            // example, a length of 6 gives (6 - 2) / 2 = 2 destinations, at slots 2/3 and 4/5.
            int count = (processWithResults.Item2.Length - 2) / 2; // Calculating the true result count
            // Entries default to null. index advances for every destination pair even when nothing
            // is written, so position n in the array always matches the nth destination, and
            // callers have to allow for null entries.
            IProcessResult[] resultArray = new IProcessResult[count];

            string targetPath;
            string checkpointHash = null;
            string copyReadHash = null;
            string copyWriteHash = null;
            string failureReasonMessage = string.Empty;
            int failureErrorNumber = -1;
            int index = 0;

            try
            {
                if (processWithResults.Item2[0] is FileProcessResult)
                {
                    // checkpointHash is the Hash on the ProcessFile, which
                    // EnhanceProcessListWithExistingHashTypes may have filled from a manifest. It
                    // is only recorded in HashValues here and is never compared.
                    checkpointHash = (processWithResults.Item1 as ProcessFile).Hash;
                    if (processWithResults.Item2[0] is FileProcessFailure copyFailure)
                    {
                        // The copy from the source failed, so every destination gets the same
                        // source failure and reason. Only the target path varies per destination.
                        for (int i = 2; i <= processWithResults.Item2.Length - 2; i += 2)
                        {
                            if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                            {
                                // onSource is true, so an IOException with code 2 and a "Could not
                                // find file" message is classified as FileMissingAtSource. The
                                // same classification is repeated for every destination and gives
                                // the same reason each time.
                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, singleTracResult.Target, copyFailure.BytesProcessed, GetFailureReasonByException(copyFailure.Exception, true, out failureReasonMessage, out failureErrorNumber), true, failureReasonMessage, failureErrorNumber);
                            }
                            index++;
                        }
                        return resultArray;
                    }
                    else if (processWithResults.Item2[0] is FileProcessSucces copySuccess)
                    {
                        if (processWithResults.Item2[1] is HashProcessResult readHashResult)
                        {
                            copyReadHash = readHashResult.Hash;
                        }

                        // A failed read hash fails every destination as a source-side checksum
                        // mismatch, even when the destination copies themselves succeeded.
                        if (processWithResults.Item2[1] is HashProcessFailure hashFailure)
                        {
                            for (int i = 2; i <= processWithResults.Item2.Length - 2; i += 2)
                            {
                                if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                {
                                    targetPath = singleTracResult.Target;

                                    if (processWithResults.Item2[i + 1] is HashProcessResult hashResult)
                                    {
                                        copyWriteHash = hashResult.Hash;
                                    }
                                    // Nothing in this path has assigned failureErrorNumber, so
                                    // these failures carry its initial value of -1.
                                    resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, targetPath, copySuccess.BytesProcessed, CopyFileFailureReason.ChecksumMismatch, true, "Failed verification - Inconsistent Source read detected. (MHL checksum mismatch)", failureErrorNumber);
                                    ((CopyFileResultBase)resultArray[index]).HashValues = new HashValues()
                                    {
                                        CheckpointHash = checkpointHash,
                                        CopyReadHash = copyReadHash,
                                        CopyWriteHash = copyWriteHash
                                    };
                                }
                                index++;
                            }
                            return resultArray;
                        }
                        else
                        {
                            for (int i = 2; i <= processWithResults.Item2.Length - 2; i += 2)
                            {
                                if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                {
                                    targetPath = singleTracResult.Target;

                                    if (processWithResults.Item2[i + 1] is HashProcessResult hashResult)
                                    {
                                        // copyWriteHash is declared outside the loop, so a
                                        // destination whose hash slot is not a HashProcessResult
                                        // keeps the value read for the previous destination.
                                        copyWriteHash = hashResult.Hash;
                                    }

                                    HashValues hashes = new HashValues()
                                    {
                                        CheckpointHash = checkpointHash,
                                        CopyReadHash = copyReadHash,
                                        CopyWriteHash = copyWriteHash
                                    };

                                    if (processWithResults.Item2[i] is FileProcessFailure backupFailure)
                                    {
                                        // onSource is false here, so the "Could not find file"
                                        // case of code 2 is classified as DisconnectionDestination
                                        // instead of missing at the source.
                                        resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupFailure.Target, copySuccess.BytesProcessed, GetFailureReasonByException(backupFailure.Exception, false, out failureReasonMessage, out failureErrorNumber), false, failureReasonMessage, failureErrorNumber);
                                        ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                    }
                                    else if (processWithResults.Item2[i] is FileProcessSucces backupSuccess)
                                    {
                                        if (backupSuccess.Skipped)
                                        {
                                            // A skipped destination leaves a null entry in the
                                            // result array. Callers have to tolerate nulls.
                                            resultArray[index] = null;
                                        }
                                        else if (copySuccess.BytesProcessed != backupSuccess.BytesProcessed)
                                        {
                                            // When the byte counts differ, the failure records the
                                            // smaller count as the bytes processed.
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, Math.Min(copySuccess.BytesProcessed, backupSuccess.BytesProcessed), CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                        else if (processWithResults.Item2[1] == null || processWithResults.Item2[i + 1] == null || processWithResults.Item2[1] is HashProcessSucces && processWithResults.Item2[i + 1] is HashProcessSucces)
                                        {
                                            // With read or write hashing off there is no pair of hashes to compare.
                                            if (copyReadHash == null || copyWriteHash == null || copyReadHash == copyWriteHash)
                                            {
                                                resultArray[index] = new CopyFileResultSucces((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                            else
                                            {
                                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                        }
                                        else if ((processWithResults.Item2[i + 1] as HashProcessFailure).Exception != null)
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, (processWithResults.Item2[i + 1] as HashProcessFailure).Message, -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                        else
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, string.Empty, -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                // Folders carry no hashes. Only the per-destination folder result at each step is
                // inspected.
                if (processWithResults.Item2[0] is FolderProcessSucces)
                {
                    for (int i = 2; i <= processWithResults.Item2.Length - 2; i += 2)
                    {
                        if (processWithResults.Item2[i] is FolderProcessSucces backupSuccess)
                        {
                            if (backupSuccess.Skipped)
                            {
                                resultArray[index] = null;
                            }
                            else
                            {
                                resultArray[index] = new CopyDirectoryResultSucces((processWithResults.Item1 as ProcessFolder).DirectoryInformation, (processWithResults.Item2[i] as FolderProcessSucces).Target);
                            }
                        }
                        else if (processWithResults.Item2[i] is FolderProcessFailure backupFailure)
                        {
                            // This reads the Exception on the folder failure without a null check.
                            // A missing exception surfaces through the NullReferenceException
                            // handler.
                            resultArray[index] = new CopyDirectoryResultFailure((processWithResults.Item1 as ProcessFolder).DirectoryInformation, backupFailure.Target, CopyDirectoryFailureReason.Other, backupFailure.Exception.Message, backupFailure.Exception.HResult);
                        }

                        index++;
                    }
                }
            }
            catch (NullReferenceException nr)
            {
                // The breadcrumb maps each slot index to the ToString of its result, or "null", so
                // the captured event shows the whole layout that was being read. "c" is passed as
                // the breadcrumb category and the type is left null.
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                for (int i = 0; i < processWithResults.Item2.Length; i++)
                {
                    if (processWithResults.Item2[i] is null)
                    {
                        keyValuePairs.Add(i.ToString(), "null");
                    }
                    else
                    {
                        keyValuePairs.Add(i.ToString(), (processWithResults.Item2[i]).ToString());
                    }
                }
                SentrySdk.AddBreadcrumb("NullReferenceException in FastLane", "c", null, keyValuePairs);
                SentrySdk.CaptureException(nr);

                // After the breadcrumb and the capture, throw rethrows the original exception, so
                // the caller still sees the failure.
                throw;
            }
            return resultArray;
        }

        /// <summary>
        /// legacyChecksumCount is only used by the archive and single-backup layout. Multiple
        /// backups use a fixed pair per destination.
        /// </summary>
        public static IProcessResult[] ProcessMultiTrackIThreadProcessResults(Tuple<IProcess, IThreadProcessResult[]> processWithResults, TransferType transferType, int legacyChecksumCount)
        {
            if (transferType == TransferType.MultipleBackups)
            {
                return ProcessMultipleBackupsProcessResults(processWithResults);
            }
            else
            {
                return ProcessArchiveOrSingleBackupProcessResults(processWithResults, legacyChecksumCount);
            }
        }

        private static IProcessResult[] ProcessMultipleBackupsProcessResults(Tuple<IProcess, IThreadProcessResult[]> processWithResults)
        {
            // Item2 layout for multiple backups: slot 0 is the copy result, slot 1 the read hash,
            // slot 3 the source verification hash, then one (file result, hash) pair per
            // destination from slot 4 on. For example, a length of 8 gives (8 - 4) / 2 = 2
            // destinations, at slots 4/5 and 6/7.
            int count = (processWithResults.Item2.Length - 4) / 2; // Calculating the true result count
            // Slot 2 is not read by this method. For example, a length of 8 visits destinations at
            // i = 4 and i = 6.
            IProcessResult[] resultArray = new IProcessResult[count];

            string targetPath;
            string checkpointHash = null;
            string firstIntegrityHash = null;
            string secondIntegrityHash = null;
            string thirdIntegrityHash = null;
            string failureReasonMessage = string.Empty;
            int failureErrorNumber = -1;
            int index = 0;

            try
            {
                if (processWithResults.Item2[0] is FileProcessResult)
                {
                    checkpointHash = (processWithResults.Item1 as ProcessFile).Hash;
                    if (processWithResults.Item2[0] is FileProcessFailure copyFailure)
                    {
                        for (int i = 4; i <= processWithResults.Item2.Length - 2; i += 2)
                        {
                            if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                            {
                                // As in the fast lane, a source copy failure gives every
                                // destination the same classified reason with onSource set. Only
                                // the target differs.
                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, singleTracResult.Target, copyFailure.BytesProcessed, GetFailureReasonByException(copyFailure.Exception, true, out failureReasonMessage, out failureErrorNumber), true, failureReasonMessage, failureErrorNumber);
                            }
                            index++;
                        }
                        return resultArray;
                    }
                    else if (processWithResults.Item2[0] is FileProcessSucces copySuccess)
                    {
                        if (processWithResults.Item2[1] is HashProcessResult readHashResult)
                        {
                            firstIntegrityHash = readHashResult.Hash;
                        }

                        if (processWithResults.Item2[1] is HashProcessFailure hashFailure)
                        {
                            for (int i = 4; i <= processWithResults.Item2.Length - 2; i += 2)
                            {
                                if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                {
                                    targetPath = singleTracResult.Target;

                                    if (processWithResults.Item2[i + 1] is HashProcessResult hashResult)
                                    {
                                        secondIntegrityHash = hashResult.Hash;
                                    }

                                    resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, targetPath, copySuccess.BytesProcessed, CopyFileFailureReason.ChecksumMismatch, true, "Failed verification - Inconsistent Source read detected. (MHL checksum mismatch)", failureErrorNumber);
                                    ((CopyFileResultBase)resultArray[index]).HashValues = new HashValues()
                                    {
                                        CheckpointHash = checkpointHash,
                                        CopyReadHash = firstIntegrityHash,
                                        CopyWriteHash = secondIntegrityHash
                                    };
                                }
                                index++;
                            }
                            return resultArray;
                        }
                        else
                        {
                            // Slot 3 holds a second hash of the source. If it differs from the
                            // read hash in slot 1, every destination fails as a source
                            // inconsistency and the per-destination checks are skipped.
                            if (processWithResults.Item2[3] is HashProcessSucces hashVerificationSourceResult)
                            {
                                thirdIntegrityHash = hashVerificationSourceResult.Hash;

                                // The hashes are compared as plain strings. If slot 3 is not a
                                // HashProcessSucces, thirdIntegrityHash stays null, this check is
                                // skipped and every destination goes through its own checks below.
                                if (firstIntegrityHash != thirdIntegrityHash)
                                {
                                    for (int i = 4; i <= processWithResults.Item2.Length - 2; i += 2)
                                    {
                                        if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                        {
                                            targetPath = singleTracResult.Target;

                                            if (processWithResults.Item2[i + 1] is HashProcessResult hashResult)
                                            {
                                                secondIntegrityHash = hashResult.Hash;
                                            }

                                            // Unlike the other hash records in this method, this
                                            // one leaves CheckpointHash unset and records the
                                            // source verification hash instead.
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, targetPath, copySuccess.BytesProcessed, CopyFileFailureReason.VerificationSourceInconsistent, true, "Failed verification - Inconsistent Source reads detected.", failureErrorNumber);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = new HashValues()
                                            {
                                                CopyReadHash = firstIntegrityHash,
                                                CopyWriteHash = secondIntegrityHash,
                                                VerificationSourceHash = thirdIntegrityHash
                                            };
                                        }
                                        index++;
                                    }
                                    return resultArray;
                                }
                            }

                            for (int i = 4; i <= processWithResults.Item2.Length - 2; i += 2)
                            {
                                if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                {
                                    targetPath = singleTracResult.Target;

                                    if (processWithResults.Item2[i + 1] is HashProcessResult hashResult)
                                    {
                                        secondIntegrityHash = hashResult.Hash;
                                    }

                                    HashValues hashes = new HashValues()
                                    {
                                        CheckpointHash = checkpointHash,
                                        CopyReadHash = firstIntegrityHash,
                                        CopyWriteHash = secondIntegrityHash,
                                        VerificationSourceHash = thirdIntegrityHash
                                    };

                                    if (processWithResults.Item2[i] is FileProcessFailure backupFailure)
                                    {
                                        resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupFailure.Target, copySuccess.BytesProcessed, GetFailureReasonByException(backupFailure.Exception, false, out failureReasonMessage, out failureErrorNumber), false, failureReasonMessage, failureErrorNumber);
                                        ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                    }
                                    else if (processWithResults.Item2[i] is FileProcessSucces backupSuccess)
                                    {
                                        if (backupSuccess.Skipped)
                                        {
                                            resultArray[index] = null;
                                        }
                                        else if (copySuccess.BytesProcessed != backupSuccess.BytesProcessed)
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, Math.Min(copySuccess.BytesProcessed, backupSuccess.BytesProcessed), CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                        else if (processWithResults.Item2[1] is HashProcessSucces && processWithResults.Item2[i + 1] is HashProcessSucces)
                                        {
                                            // == on strings is an ordinal comparison, so two hash
                                            // strings that differ only in letter case do not
                                            // match.
                                            if (firstIntegrityHash == secondIntegrityHash)
                                            {
                                                resultArray[index] = new CopyFileResultSucces((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                            else
                                            {
                                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                        }
                                        else if ((processWithResults.Item2[i + 1] as HashProcessFailure).Exception != null)
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, (processWithResults.Item2[i + 1] as HashProcessFailure).Message, -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                        else
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, string.Empty, -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                if (processWithResults.Item2[0] is FolderProcessSucces)
                {
                    for (int i = 4; i <= processWithResults.Item2.Length - 2; i += 2)
                    {
                        if (processWithResults.Item2[i] is FolderProcessSucces backupSuccess)
                        {
                            if (backupSuccess.Skipped)
                            {
                                resultArray[index] = null;
                            }
                            else
                            {
                                resultArray[index] = new CopyDirectoryResultSucces((processWithResults.Item1 as ProcessFolder).DirectoryInformation, (processWithResults.Item2[i] as FolderProcessSucces).Target);
                            }
                        }
                        else if (processWithResults.Item2[i] is FolderProcessFailure backupFailure)
                        {
                            resultArray[index] = new CopyDirectoryResultFailure((processWithResults.Item1 as ProcessFolder).DirectoryInformation, backupFailure.Target, CopyDirectoryFailureReason.Other, backupFailure.Exception.Message, backupFailure.Exception.HResult);
                        }

                        index++;
                    }
                }
            }
            catch (NullReferenceException nr)
            {
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                for (int i = 0; i < processWithResults.Item2.Length; i++)
                {
                    if (processWithResults.Item2[i] is null)
                    {
                        keyValuePairs.Add(i.ToString(), "null");
                    }
                    else
                    {
                        keyValuePairs.Add(i.ToString(), (processWithResults.Item2[i]).ToString());
                    }
                }
                SentrySdk.AddBreadcrumb("NullReferenceException in MultipleBackups", "c", null, keyValuePairs);
                SentrySdk.CaptureException(nr);

                throw;
            }
            return resultArray;
        }

        private static IProcessResult[] ProcessArchiveOrSingleBackupProcessResults(Tuple<IProcess, IThreadProcessResult[]> processWithResults, int legacyChecksumCount)
        {
            // Each destination takes 3 + legacyChecksumCount slots: the file result at i, the
            // verification file result at i + 1, the destination hash at i + 2, then the legacy
            // hashes from i + 3.
            int checksumPerBackup = 3 + legacyChecksumCount;
            // The first destination starts at slot 4. For example, with 2 legacy checksums each
            // backup takes 5 slots, so a length of 14 gives (14 - 4) / 5 = 2 destinations,
            // starting at slots 4 and 9.
            int count = (processWithResults.Item2.Length - 4) / checksumPerBackup; // Calculating the true result count
            IProcessResult[] resultArray = new IProcessResult[count];

            string targetPath;
            string checkpointHash = null;
            string firstIntegrityHash = null;
            string secondIntegrityHash = null;
            string thirdIntegrityHash = null;
            string fourthIntegrityHash = null;
            string failureReasonMessage = string.Empty;
            int failureErrorNumber = -1;
            int index = 0;

            try
            {
                if (processWithResults.Item2[0] is FileProcessResult)
                {
                    checkpointHash = (processWithResults.Item1 as ProcessFile).Hash;
                    if (processWithResults.Item2[0] is FileProcessFailure copyFailure)
                    {
                        // The loop bound of Length - checksumPerBackup keeps every slot from i to
                        // i + checksumPerBackup - 1 inside the array.
                        for (int i = 4; i <= processWithResults.Item2.Length - checksumPerBackup; i += checksumPerBackup)
                        {
                            if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                            {
                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, singleTracResult.Target, copyFailure.BytesProcessed, GetFailureReasonByException(copyFailure.Exception, true, out failureReasonMessage, out failureErrorNumber), true, failureReasonMessage, failureErrorNumber);
                            }
                            index++;
                        }
                        return resultArray;
                    }
                    else if (processWithResults.Item2[0] is FileProcessSucces copySuccess)
                    {
                        if (processWithResults.Item2[1] is HashProcessResult readHashResult)
                        {
                            firstIntegrityHash = readHashResult.Hash;
                        }

                        if (processWithResults.Item2[1] is HashProcessFailure hashFailure)
                        {
                            for (int i = 4; i <= processWithResults.Item2.Length - checksumPerBackup; i += checksumPerBackup)
                            {
                                if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                {
                                    targetPath = singleTracResult.Target;

                                    // The destination hash in slot i + 2 is recorded as the
                                    // verification destination hash. Slot i + 1, the verification
                                    // file result, is not read in this path.
                                    if (processWithResults.Item2[i + 2] is HashProcessResult hashResult)
                                    {
                                        fourthIntegrityHash = hashResult.Hash;
                                    }

                                    resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, targetPath, copySuccess.BytesProcessed, CopyFileFailureReason.ChecksumMismatch, true, "Failed verification - Inconsistent Source read detected. (MHL checksum mismatch)", failureErrorNumber);
                                    ((CopyFileResultBase)resultArray[index]).HashValues = new HashValues()
                                    {
                                        CheckpointHash = checkpointHash,
                                        CopyReadHash = firstIntegrityHash,
                                        VerificationDestinationHash = fourthIntegrityHash
                                    };
                                }
                                index++;
                            }
                            return resultArray;
                        }
                        else
                        {
                            // A source verification hash that differs from the first read fails
                            // every destination as a source-side inconsistency, whatever each
                            // destination's own result was.
                            if (processWithResults.Item2[3] is HashProcessSucces hashVerificationSourceResult)
                            {
                                thirdIntegrityHash = hashVerificationSourceResult.Hash;

                                if (firstIntegrityHash != thirdIntegrityHash)
                                {
                                    for (int i = 4; i <= processWithResults.Item2.Length - checksumPerBackup; i += checksumPerBackup)
                                    {
                                        if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                        {
                                            targetPath = singleTracResult.Target;

                                            if (processWithResults.Item2[i + 2] is HashProcessResult hashResult)
                                            {
                                                fourthIntegrityHash = hashResult.Hash;
                                            }

                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, targetPath, copySuccess.BytesProcessed, CopyFileFailureReason.VerificationSourceInconsistent, true, "Failed verification - Inconsistent Source reads detected.", failureErrorNumber);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = new HashValues()
                                            {
                                                CopyReadHash = firstIntegrityHash,
                                                VerificationSourceHash = thirdIntegrityHash,
                                                VerificationDestinationHash = fourthIntegrityHash
                                            };
                                        }
                                        index++;
                                    }
                                    return resultArray;
                                }
                            }

                            for (int i = 4; i <= processWithResults.Item2.Length - checksumPerBackup; i += checksumPerBackup)
                            {
                                if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                                {
                                    targetPath = singleTracResult.Target;

                                    if (processWithResults.Item2[i + 2] is HashProcessResult hashResult)
                                    {
                                        fourthIntegrityHash = hashResult.Hash;
                                    }

                                    HashValues hashes = new HashValues()
                                    {
                                        CheckpointHash = checkpointHash,
                                        CopyReadHash = firstIntegrityHash,
                                        VerificationSourceHash = thirdIntegrityHash,
                                        VerificationDestinationHash = fourthIntegrityHash
                                    };

                                    if (processWithResults.Item2[i] is FileProcessFailure backupFailure)
                                    {
                                        resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupFailure.Target, copySuccess.BytesProcessed, GetFailureReasonByException(backupFailure.Exception, false, out failureReasonMessage, out failureErrorNumber), false, failureReasonMessage, failureErrorNumber);
                                        ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                    }
                                    else if (processWithResults.Item2[i] is FileProcessSucces backupSuccess)
                                    {
                                        if (backupSuccess.Skipped)
                                        {
                                            resultArray[index] = null;
                                        }
                                        else if (copySuccess.BytesProcessed != backupSuccess.BytesProcessed)
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, Math.Min(copySuccess.BytesProcessed, backupSuccess.BytesProcessed), CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                        else if (processWithResults.Item2[i + 1] is FileProcessFailure verFailure)
                                        {
                                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, backupSuccess.BytesProcessed, GetFailureReasonByException(verFailure.Exception, false, out failureReasonMessage, out failureErrorNumber), false, failureReasonMessage, failureErrorNumber);
                                            ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                        }
                                        else if (processWithResults.Item2[i + 2] is HashProcessFailure failure)
                                        {
                                            // A hash failure with an exception reports that
                                            // failure's Message. Without one, the failure text is
                                            // empty. Both cases are FailedVerification with error
                                            // number -1.
                                            if (failure.Exception != null)
                                            {
                                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, failure.Message, -1);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                            else
                                            {
                                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, string.Empty, -1);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                        }
                                        else
                                        {
                                            // Legacy hashes are collected only on this path. A
                                            // legacy slot that is not a HashProcessSucces stays
                                            // null in the array.
                                            if (checksumPerBackup > 3)
                                            {
                                                string[] legacyHashes = new string[legacyChecksumCount];
                                                for (int j = 0; j < legacyChecksumCount; j++)
                                                {
                                                    if (processWithResults.Item2[i + 3 + j] is HashProcessSucces legacyHash)
                                                    {
                                                        legacyHashes[j] = legacyHash.Hash;
                                                    }
                                                }
                                                hashes.LegacyChecksums = legacyHashes;
                                            }

                                            // Success here means the first read hash of the source
                                            // equals the hash read back from the destination.
                                            if (firstIntegrityHash == fourthIntegrityHash)
                                            {
                                                // The destination is a success only when its hash
                                                // equals the first read hash, so an inconsistent
                                                // source was already caught above by the slot 3
                                                // check.
                                                resultArray[index] = new CopyFileResultSucces((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                            else
                                            {
                                                resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed, CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                                                ((CopyFileResultBase)resultArray[index]).HashValues = hashes;
                                            }
                                        }
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                if (processWithResults.Item2[0] is FolderProcessSucces)
                {
                    for (int i = 4; i <= processWithResults.Item2.Length - checksumPerBackup; i += checksumPerBackup)
                    {
                        if (processWithResults.Item2[i] is FolderProcessSucces backupSuccess)
                        {
                            if (backupSuccess.Skipped)
                            {
                                resultArray[index] = null;
                            }
                            else
                            {
                                resultArray[index] = new CopyDirectoryResultSucces((processWithResults.Item1 as ProcessFolder).DirectoryInformation, (processWithResults.Item2[i] as FolderProcessSucces).Target);
                            }
                        }
                        else if (processWithResults.Item2[i] is FolderProcessFailure backupFailure)
                        {
                            resultArray[index] = new CopyDirectoryResultFailure((processWithResults.Item1 as ProcessFolder).DirectoryInformation, backupFailure.Target, CopyDirectoryFailureReason.Other, backupFailure.Exception.Message, backupFailure.Exception.HResult);
                        }

                        index++;
                    }
                }
            }
            catch (NullReferenceException nr)
            {
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                for (int i = 0; i < processWithResults.Item2.Length; i++)
                {
                    if (processWithResults.Item2[i] is null)
                    {
                        keyValuePairs.Add(i.ToString(), "null");
                    }
                    else
                    {
                        keyValuePairs.Add(i.ToString(), (processWithResults.Item2[i]).ToString());
                    }
                }
                SentrySdk.AddBreadcrumb("NullReferenceException in ArchiveOrSingleBackup", "c", null, keyValuePairs);
                SentrySdk.CaptureException(nr);

                throw;
            }
            return resultArray;
        }

        public static CopyFileFailureReason GetFailureReasonByException(Exception exceptionTree, bool onSource, out string message, out int errorNumber)
        {
            // Both out values are set before any return, so every path leaves a defined message
            // and error number, at the least an empty string and -1.
            message = string.Empty;
            errorNumber = -1;
            // A null exception gives Unknown with an empty message and error number -1.
            if (exceptionTree == null)
            {
                return CopyFileFailureReason.Unknown;
            }

            Exception exception = exceptionTree;
            // Classification uses the innermost exception of the chain, not the wrapper the worker
            // threw.
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            // The order of these checks matters: FileNotFoundException derives from IOException,
            // so it has to be tested before the generic IOException branch.
            if (exception is TransferLimitException)
            {
                message = exception.Message;
                return CopyFileFailureReason.TransferLimit;
            }

            // OperationCanceledException also covers its subclasses, such as
            // TaskCanceledException, so a cancelled task counts as Aborted.
            if (exception is OperationCanceledException)
            {
                message = exception.Message;
                errorNumber = exception.HResult;
                return CopyFileFailureReason.Aborted;
            }

            // ArgumentException also covers ArgumentNullException and ArgumentOutOfRangeException,
            // so all of them are reported as an invalid path or file name.
            if (exception is ArgumentException)
            {
                message = exception.Message;
                return CopyFileFailureReason.InvalidPathOrFileName;
            }

            if (exception is System.IO.FileNotFoundException)
            {
                // A FileNotFoundException is reported as missing at the source even when onSource
                // is false. onSource only matters for the code-2 IOException branch below.
                message = exception.Message;
                errorNumber = exception.HResult;
                return CopyFileFailureReason.FileMissingAtSource;
            }

            if (exception is System.IO.IOException ioException)
            {
                // Only the low 16 bits of the HResult are kept as the error code. The code
                // comments below map 32 to in use and 1392 to a corrupt file.
                int eCode = ioException.HResult & (0xFFFF);
                message = string.Format("Error {0}: {1}", eCode, ioException.Message);
                errorNumber = eCode;

                // File being used by another process
                if (eCode == 32)
                {
                    return CopyFileFailureReason.FileInUse;
                }
                else if (eCode == 2 && ioException.Message.StartsWith("Could not find file"))
                {
                    return onSource ? CopyFileFailureReason.FileMissingAtSource : CopyFileFailureReason.DisconnectionDestination;
                }
                else if (eCode == 1392) // File is corrupt
                {
                    return CopyFileFailureReason.CorruptFile;
                }
                else if (new List<long> { 2, 3, 21, 34, 1006, 53, 64, 55, 1117 }.Contains(eCode)) // Device removed
                {
                    return CopyFileFailureReason.DisconnectionDestination;
                }
                else
                {
                    return CopyFileFailureReason.Other;
                }
            }

            message = exception.Message;
            errorNumber = exception.HResult;
            // Any other exception type keeps its own message and full HResult and is reported as
            // Unknown.
            return CopyFileFailureReason.Unknown;
        }

        /// <summary>
        /// None throws. Any value not listed falls back to MD5. Both xxHash variants use the same
        /// algorithm and differ only in byte order.
        /// </summary>
        public static HashAlgorithm GetHashAlgoritm(HashTypeEnum hashType)
        {
            // Each call creates a new HashAlgorithm instance, which the caller owns and which is
            // IDisposable. None throws a bare Exception with no message.
            switch (hashType)
            {
                case HashTypeEnum.None:
                    throw new Exception();
                case HashTypeEnum.MD5:
                    return MD5.Create();
                case HashTypeEnum.SHA1:
                    return SHA1.Create();
                case HashTypeEnum.xxHash64:
                case HashTypeEnum.xxHash64BE:
                    return XXHash64.Create();
                case HashTypeEnum.XXHASH_128BITS:
                    return XXHash128.Create();
                default:
                    return MD5.Create();
            }
        }

        /// <summary>
        /// A final call hashes no data and only closes the hash. Otherwise the return is the byte
        /// count from TransformBlock.
        /// </summary>
        public static int CalculateHash(HashAlgorithm algorithm, byte[] dataBuffer, int bytesRead, bool finalBlock)
        {
            // Chunks are fed with finalBlock false and then closed by one call with finalBlock
            // true. After that call the digest can be read from the algorithm's Hash property. The
            // output buffer is null, so TransformBlock only updates the hash state.
            if (finalBlock)
            {
                algorithm.TransformFinalBlock(dataBuffer, 0, 0);
                return 0;
            }
            else
            {
                return algorithm.TransformBlock(dataBuffer, 0, bytesRead, null, 0);
            }
        }

        /// <summary>
        /// On failure FileInformation is left as it was and only a debug line is logged.
        /// </summary>
        public static void AddFileInformationToProcessVerify(ProcessVerify process)
        {
            try
            {
                // This is meant to run before FileExistsAndNotModified, which reads the
                // FileInformation set here. If this step fails, the older FileInformation stays;
                // if there is none, that check throws inside its try and returns false.
                FileInfo info = new FileInfo(process.FileName);
                process.FileInformation = new FileInformation(info);
            }
            catch (Exception ex)
            {
                m_Logger.Debug("Exception occured on FileExistsAndNotModified check. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Any exception, including an unset FileInformation, gives false.
        /// </summary>
        public static bool FileExistsAndNotModified(ProcessVerify process)
        {
            try
            {
                // The file is taken as unchanged when it exists and its last write time is within
                // 2 s of ExpectedModificationDate, using the same tolerance as the copy checks.
                return process.FileInformation.Exists && AreDatesEqualOnLowAccuracy(process.FileInformation.LastWriteTimeUtc, process.ExpectedModificationDate);
            }
            catch (Exception ex)
            {
                m_Logger.Debug("Exception occured on FileExistsAndNotModified check. Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Slot 0 is the read result and slot 1 the hash. A failure without an exception is
        /// reported as an unsupported hash type.
        /// </summary>
        public static IProcessResult ProcessVerificationProcessResult(Tuple<IProcess, IThreadProcessResult[]> processWithResults)
        {
            IProcessResult result = null;
            string failureReasonMessage = string.Empty;

            // If slot 0 is not a FileProcessResult, no branch runs and null is returned.
            if (processWithResults.Item2[0] is FileProcessResult)
            {
                if (processWithResults.Item2[0] is FileProcessFailure)
                {
                    FileProcessFailure verificationFailure = processWithResults.Item2[0] as FileProcessFailure;

                    if (verificationFailure.Exception != null)
                    {
                        // This uses the two-argument overload, the verification classifier, which
                        // maps exceptions to VerificationFailureReason rather than copy reasons.
                        result = new VerificationResultFailure(GetFailureReasonByException(verificationFailure.Exception, out failureReasonMessage), failureReasonMessage)
                        {
                            Source = verificationFailure.Target,
                            Extension = (processWithResults.Item1 as ProcessVerify).Extension,
                            BytesProcessed = verificationFailure.BytesProcessed
                        };
                    }
                    else
                    {
                        result = new VerificationResultFailure(VerificationFailureReason.HashTypeNotSupported, verificationFailure.Message)
                        {
                            Source = verificationFailure.Target,
                            Extension = (processWithResults.Item1 as ProcessVerify).Extension,
                            BytesProcessed = verificationFailure.BytesProcessed
                        };
                    }
                }
                else
                {
                    FileProcessSucces verificationSuccess = processWithResults.Item2[0] as FileProcessSucces;

                    if (processWithResults.Item2[1] is HashProcessFailure hashFailure)
                    {
                        // A hash failure counts as NoMatch and keeps the failure's Hash and
                        // Message, so the differing value can be reported next to the source.
                        result = new VerificationResultFailure(VerificationFailureReason.NoMatch, hashFailure.Message)
                        {
                            Source = verificationSuccess.Target,
                            Extension = (processWithResults.Item1 as ProcessVerify).Extension,
                            BytesProcessed = verificationSuccess.BytesProcessed,
                            Hash = hashFailure.Hash
                        };
                    }
                    else
                    {
                        // The hash cast assumes slot 1 is a HashProcessSucces whenever it is not a
                        // HashProcessFailure.
                        result = new VerificationResultSucces(string.Empty)
                        {
                            Source = (processWithResults.Item2[0] as FileProcessSucces).Target,
                            Hash = (processWithResults.Item2[1] as HashProcessSucces).Hash,
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Repair handles a single destination: slot 0 is the copy result and slot 2 the
        /// destination result.
        /// </summary>
        public static IProcessResult[] ProcessRepairProcessResult(Tuple<IProcess, IThreadProcessResult[]> processWithResults)
        {
            // The array always has one entry. When there is no file result in slot 0, for example
            // for a folder, that single entry stays null.
            IProcessResult[] resultArray = new IProcessResult[1];
            string failureReasonMessage = string.Empty;
            int failureErrorNumber = -1;

            if (processWithResults.Item2[0] is FileProcessResult)
            {
                if (processWithResults.Item2[0] is FileProcessFailure copyFailure)
                {
                    int index = 0;
                    // With the usual length of 4, the loop runs once, at i = 2, and fills the
                    // single entry.
                    for (int i = 2; i <= processWithResults.Item2.Length - 2; i += 2)
                    {
                        if (processWithResults.Item2[i] is FileProcessResult singleTracResult)
                        {
                            resultArray[index] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, singleTracResult.Target, copyFailure.BytesProcessed, GetFailureReasonByException(copyFailure.Exception, true, out failureReasonMessage, out failureErrorNumber), true, failureReasonMessage, failureErrorNumber);
                        }
                        index++;
                    }
                    return resultArray;
                }
                else
                {
                    FileProcessSucces copySuccess = processWithResults.Item2[0] as FileProcessSucces;

                    // A null slot 2 leaves the single result entry null.
                    if (processWithResults.Item2[2] != null)
                    {
                        if (processWithResults.Item2[2] is FileProcessFailure backupFailure)
                        {
                            resultArray[0] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupFailure.Target, copySuccess.BytesProcessed, GetFailureReasonByException(backupFailure.Exception, false, out failureReasonMessage, out failureErrorNumber), false, failureReasonMessage, failureErrorNumber);
                        }
                        else
                        {
                            FileProcessSucces backupSuccess = processWithResults.Item2[2] as FileProcessSucces;
                            if (backupSuccess.Skipped)
                            {
                                resultArray[0] = null;
                            }
                            else if (copySuccess.BytesProcessed != backupSuccess.BytesProcessed)
                            {
                                resultArray[0] = new CopyFileResultFailure((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, Math.Min(copySuccess.BytesProcessed, backupSuccess.BytesProcessed), CopyFileFailureReason.FailedVerification, false, "Verification Failed - Inconsistent Destination checksum detected.", -1);
                            }
                            else
                            {
                                resultArray[0] = new CopyFileResultSucces((processWithResults.Item1 as ProcessFile).FileInformation, backupSuccess.Target, copySuccess.BytesProcessed);
                            }
                        }
                    }
                }
            }
            return resultArray;
        }

        public static VerificationFailureReason GetFailureReasonByException(Exception exceptionTree, out string message)
        {
            // The same innermost-exception walk is used as in the copy variant. This variant has
            // no TransferLimitException or ArgumentException branches, so those types fall through
            // to FailedVerification with their message.
            message = string.Empty;
            // The verification variant treats a null exception as a plain failed verification
            // rather than as unknown.
            if (exceptionTree == null)
            {
                return VerificationFailureReason.FailedVerification;
            }

            Exception exception = exceptionTree;
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            if (exception is OperationCanceledException)
            {
                message = exception.Message;
                return VerificationFailureReason.Aborted;
            }

            if (exception is System.IO.FileNotFoundException)
            {
                message = exception.Message;
                return VerificationFailureReason.FileMissing;
            }

            if (exception is System.IO.IOException ioException)
            {
                // The masking is the same as in the copy variant, but here code 2 and the listed
                // device codes become FileMissing or DeviceRemoved, and no error number is
                // returned.
                long eCode = ioException.HResult & (0xFFFF);
                message = string.Format("Error {0}: {1}", eCode, ioException.Message);

                // File being used by another process
                if (eCode == 32)
                {
                    return VerificationFailureReason.InUse;
                }
                else if (eCode == 2 && ioException.Message.StartsWith("Could not find file"))
                {
                    return VerificationFailureReason.FileMissing;
                }
                else if (eCode == 1392) // File is corrupt
                {
                    return VerificationFailureReason.CorruptFile;
                }
                else if (new List<long> { 2, 3, 21, 34, 1006, 53, 64, 55, 1117 }.Contains(eCode)) // Device removed
                {
                    return VerificationFailureReason.DeviceRemoved;
                }
                else
                {
                    return VerificationFailureReason.Other;
                }
            }

            message = exception.Message;
            return VerificationFailureReason.FailedVerification;
        }

        public static Queue<IProcess> CreateSourceVerificationQueue(IReadOnlyCollection<IProcessResult> processResultList, HashTypeEnum hashType, out long totalSizeToVerify)
        {
            // partOfTransfer is fixed to true, so every successful copy is queued whatever its
            // post-transfer FileStatus is.
            return CreateVerificationQueue(true, true, processResultList, hashType, out totalSizeToVerify);
        }

        public static Queue<IProcess> CreateDestinationVerificationQueue(bool partOfTransfer, IReadOnlyCollection<IProcessResult> processResultList, HashTypeEnum hashType, out long totalSizeToVerify)
        {
            return CreateVerificationQueue(partOfTransfer, false, processResultList, hashType, out totalSizeToVerify);
        }

        /// <summary>
        /// Only successful copies are queued. Outside a transfer, a file must also have been
        /// ACCEPTED by the post-transfer check.
        /// </summary>
        private static Queue<IProcess> CreateVerificationQueue(bool partOfTransfer, bool verifySource, IReadOnlyCollection<IProcessResult> processResultList, HashTypeEnum hashType, out long totalSizeToVerify)
        {
            FileIOParameters fileIOParameters = GetCurrentIOParameters();
            totalSizeToVerify = 0;
            Queue<IProcess> verificationQueue = new Queue<IProcess>();
            // count numbers the queued entries from 0 in the order of the result list, which may
            // differ from the Index of the original processes.
            int count = 0;

            // The type test also drops null entries, such as skipped destinations, along with
            // every failure and folder result. For example, two successes of 100 and 250 bytes
            // give a total of 350 and entries numbered 0 and 1.
            foreach (CopyFileResultSucces hres in processResultList.Where((res) => { return res is CopyFileResultSucces; }))
            {
                if (partOfTransfer || hres.FileStatus == PostTransferFileStatus.ACCEPTED)
                {
                    totalSizeToVerify += hres.BytesProcessed;
                    // Source verification re-reads the original file and destination verification
                    // reads the copy. Both compare against the read hash from the copy.
                    verificationQueue.Enqueue(new ProcessVerify(count++, verifySource ? hres.FileInformation.FullName : hres.Destination, hres.FileInformation.Extension, hres.BytesProcessed, hres.FileInformation.LastWriteTimeUtc, hres.HashValues.CopyReadHash, hashType));
                }
            }
            return verificationQueue;
        }

        /// <summary>
        /// Order: folders before files, folders by index, then files by ProcessCount, highest
        /// first, with index as the tie-breaker. Any other pairing compares as equal.
        /// </summary>
        public static int CompareProcesses(IProcess left, IProcess right)
        {
            // The method fits Comparison<IProcess>, so it can be passed straight to List.Sort.
            // List.Sort is not stable, so entries that compare as equal may end up in any order.
            if (left is ProcessFolder)
            {
                if (right is ProcessFile)
                {
                    return -1;
                }
                else if (right is ProcessFolder)
                {
                    if (left.Index > right.Index)
                    {
                        return 1;
                    }
                    else if (left.Index < right.Index)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            else if (left is ProcessFile)
            {
                if (right is ProcessFolder)
                {
                    return 1;
                }
                else if (right is ProcessFile)
                {
                    // A higher ProcessCount sorts first. For example, counts 3 and 1 put the file
                    // with 3 first. With equal counts, indexes 5 and 7 put index 5 first.
                    if ((left as ProcessFile).ProcessCount > (right as ProcessFile).ProcessCount)
                    {
                        return -1;
                    }
                    else if ((left as ProcessFile).ProcessCount < (right as ProcessFile).ProcessCount)
                    {
                        return 1;
                    }
                    else
                    {
                        if ((left as ProcessFile).ProcessCount == (right as ProcessFile).ProcessCount)
                        {
                            if (left.Index > right.Index)
                            {
                                return 1;
                            }
                            else if (left.Index < right.Index)
                            {
                                return -1;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }
            }
            return 0;
        }
    }
}
