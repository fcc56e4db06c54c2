/*
 * Writes a media hash list for a finished copy run into the destination root, in one of two
 * formats chosen at construction: an ASC MHL manifest produced by MhlController, or a legacy XML
 * MediaHashList saved through XmlUtils. WriteReport is the entry point. Each format walks the
 * report's ProcessedFile records, drops those whose failure reason marks them as not really
 * copied, and maps the configured main hash type plus any legacy checksums onto the format's
 * per-algorithm fields. Exceptions inside either writer are caught and logged or ignored rather
 * than thrown to the caller.
 */
using ExecutionLogging.Interfaces;
using IBusinessLogic.Entities.Nodes;
using LongPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using FenleNex.Win.SharedDependencies.MHL;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using Utilities.FileSystem;
using Utilities.Formatting;
using Utilities.XML;
using Utilities.Collection;

namespace ExecutionLogging.MHL
{
    class MhlLogBuilder : LogBuilderBase
    {
        /// <summary>
        /// Set once in the constructor; when true, WriteReport uses the legacy XML writer instead
        /// of the ASC manifest writer.
        /// </summary>
        private bool m_CreateLegacyMHL;

        /// <summary>
        /// Rebuilt on every read from the current license type, the application version as a
        /// friendly string and the machine name, and passed to CreateMHL as the manifest's creator.
        /// </summary>
        private CreatorInfo m_HedgeCreatorInfo
        {
            get
            {
                var cpuType = BrateNix.SettingProvider.Instance.LicenseType == Resources.Types.LicenseType.Free ? "Hedge Pro" : "Hedge";
                var version = BrateNix.SettingProvider.Instance.ApplicationVersion.ToFriendlyString();
                return new CreatorInfo(cpuType, version, Environment.MachineName);
            }
        }


        public MhlLogBuilder(
            Resources.Types.LicenseState LicenseState, 
            Resources.Types.HedgeMode hedgeMode,
            bool legacyMHL, 
            SourceNode sourceNode, 
            DestinationNode destinationNode) : base(LicenseState, hedgeMode, sourceNode, destinationNode)
        {
            m_CreateLegacyMHL = legacyMHL;
        }

        /// <summary>
        /// Writes nothing and returns an empty string unless writeToDestinationFolder is set and at
        /// least one visible or hidden file has no failure reason; e.g. a run where every file
        /// failed produces no list. mhlScopes is passed only to the ASC writer.
        /// </summary>
        public override string WriteReport(
            ProcessReport report, 
            string finaldestinationRootFolder,
            bool writeToDestinationFolder,
            HashSet<string> mhlScopes = null)
        {
            if (report == null) throw new ArgumentNullException("The provided report is null");

            string result = string.Empty;

            if (writeToDestinationFolder)
                if (report.Files.Any(file => file.FailureReason.HasValue == false) || report.HiddenFiles.Any(file => file.FailureReason.HasValue == false))
                {
                    if (m_CreateLegacyMHL)
                        result = CreateLegacyMhl(report, finaldestinationRootFolder);
                    else
                        result = CreateAscMhl(report, finaldestinationRootFolder,mhlScopes);
                }
                    

            return result;
        }

        /// <summary>
        /// Returns the manifest name that CreateMHL sets, or null if anything throws, in which case
        /// the exception message is logged. The single pattern ".*" is handed to the controller as
        /// its ignore list.
        /// </summary>
        private string CreateAscMhl(ProcessReport report, string finaldestinationRootFolder, HashSet<string> mhlScopes)
        {
            try
            {
                var ignorePatterns = new string[1]
                {
                ".*"
                };

                string fileName = null;
                CancellationTokenSource ct = null;
                ct = new CancellationTokenSource();

                var mhlController = new MhlController(ct, finaldestinationRootFolder, BrateNix.SettingProvider.Instance.HedgeXsdFolder);
                // Only report.Files go into the hash list; hidden files are not passed here. The
                // file name of the manifest written becomes the return value, and null means none
                // was written.
                mhlController.CreateMHL(finaldestinationRootFolder, m_HedgeCreatorInfo,CreateFileHashList(report,finaldestinationRootFolder), mhlScopes, MhlProcess.COPY, ignorePatterns, report.SourceReviewFields, report.ClipReviewValues,out fileName);

                return fileName;
            }
            catch(Exception ex)
            {
                m_Logger.Error("Exception occured in CreateAscMhl. Message: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one FileHashInfo per entry of report.Files, in report order, minus those
        /// AddFileHashInfo drops; an empty Files list gives an empty list.
        /// </summary>
        private List<FileHashInfo> CreateFileHashList(
            ProcessReport report,
            string finaldestinationRootFolder)
        {
            var fileHashInfos = new List<FileHashInfo>();
            foreach (var processedFile in report.Files)
            {
                AddFileHashInfo(fileHashInfos, processedFile, finaldestinationRootFolder);
            }

            return fileHashInfos;
        }

        private void AddFileHashInfo(
            List<FileHashInfo> fileHashInfos,
            ProcessedFile processedFile,
            string finaldestinationRootFolder)
        {

            // Only NewerThanSource and SkippedFile are left out here; files with any other failure
            // reason, such as ChecksumMismatch, still get an entry with whatever hashes they
            // carry.
            if (processedFile.FailureReason.HasValue &&
                    ((processedFile.FailureReason.Value == Resources.Types.CopyFileFailureReason.NewerThanSource)
                    ||
                    (processedFile.FailureReason.Value == Resources.Types.CopyFileFailureReason.SkippedFile)))
                return;

            // The destination name is the full path, not the bare file name, and HashDate is the
            // UTC time at which the ProcessedFile was built.
            var fileHashInfo = new FileHashInfo
            {
                Size = processedFile.FileSize,
                FileNameSource = processedFile.FileNameSource,
                FileNameDestination = processedFile.FullPathName,
                CreationDate = processedFile.Creation,
                LastModificationDate = processedFile.LastModification,
                HashDate = processedFile.ProcessDate,

                HistorySourceHash = processedFile.HashValues.CheckpointHash,
                CopySourceHash = processedFile.HashValues.CopyReadHash,
                VerificationSourceHash = processedFile.HashValues.VerificationSourceHash,
            };

            // For the main hash type, the verification-destination hash is stored, or the written
            // one of a copy that was not read back, as in the transfer log. A plain xxHash64 value
            // is endian-converted, so the xxh64 field always holds the BE form; the hashes it is
            // compared with are converted alike.
            string hash = processedFile.HashValues.VerificationDestinationHash ?? processedFile.HashValues.CopyWriteHash;
            // Only one main field is filled, picked by m_HashType; for Unknown none is set, but
            // the entry is still added. Any other type throws NotImplementedException, which
            // CreateAscMhl catches and logs before returning null, so no manifest name is
            // reported.
            switch (m_HashType)
            {
                case Resources.Types.HashTypeEnum.xxHash64BE:
                    fileHashInfo.xxh64 = hash;
                    break;
                case Resources.Types.HashTypeEnum.xxHash64:
                    fileHashInfo.xxh64 = hash.ConvertEndianess();
                    fileHashInfo.HistorySourceHash = fileHashInfo.HistorySourceHash.ConvertEndianess();
                    fileHashInfo.CopySourceHash = fileHashInfo.CopySourceHash.ConvertEndianess();
                    fileHashInfo.VerificationSourceHash = fileHashInfo.VerificationSourceHash.ConvertEndianess();
                    break;
                case Resources.Types.HashTypeEnum.MD5:
                    fileHashInfo.md5 = hash;
                    break;
                case Resources.Types.HashTypeEnum.SHA1:
                    fileHashInfo.sha1 = hash;
                    break;
                case Resources.Types.HashTypeEnum.XXHASH_128BITS:
                    fileHashInfo.xxh128 = hash;
                    break;
                case Resources.Types.HashTypeEnum.Unknown:
                    m_Logger.Debug("Hash Type is UNKNOWN, skipping writing of Hash to file");
                    break;
                default:
                    throw new NotImplementedException(string.Format("Hash type {0} is not supported", m_HashType));
            }

            // Entry i of the file's LegacyChecksums is taken as the algorithm at position i of
            // m_LegacyChecksums, so both arrays must line up. A legacy value of the same algorithm
            // as the main hash overwrites the field set above, and a later entry overwrites an
            // earlier one of its kind. A null or empty array skips the loop.
            if (processedFile.HashValues.LegacyChecksums?.Length > 0)
            {
                for (var index = 0; index < processedFile.HashValues.LegacyChecksums.Length; index++)
                {
                    switch (m_LegacyChecksums[index])
                    {
                        case Resources.Types.HashTypeEnum.xxHash64BE:
                            fileHashInfo.xxh64 = processedFile.HashValues.LegacyChecksums[index];
                            break;
                        // Unlike the main hash, only the xxh64 value is converted here; the
                        // source-side fields keep whatever the main switch left.
                        case Resources.Types.HashTypeEnum.xxHash64:
                            fileHashInfo.xxh64 = processedFile.HashValues.LegacyChecksums[index].ConvertEndianess();
                            break;
                        case Resources.Types.HashTypeEnum.MD5:
                            fileHashInfo.md5 = processedFile.HashValues.LegacyChecksums[index];
                            break;
                        case Resources.Types.HashTypeEnum.SHA1:
                            fileHashInfo.sha1 = processedFile.HashValues.LegacyChecksums[index];
                            break;
                        case Resources.Types.HashTypeEnum.XXHASH_128BITS:
                            fileHashInfo.xxh128 = processedFile.HashValues.LegacyChecksums[index];
                            break;
                        case Resources.Types.HashTypeEnum.Unknown:
                            m_Logger.Debug("Hash Type is UNKNOWN, skipping writing of Hash to file");
                            break;
                        default:
                            throw new NotImplementedException(string.Format("Hash type {0} is not supported", m_LegacyChecksums[index]));
                    }
                }
            }

            fileHashInfos.Add(fileHashInfo);
        }

        /// <summary>
        /// Resolves an existing directory, builds the XML model, then saves it under a name from
        /// BuildFileName. Returns an empty string if resolving the directory or building the model
        /// throws. The name is set before the save, so it is returned even if the save itself
        /// fails. A missing directory and any other exception are logged, and an XmlException from
        /// the save is ignored.
        /// </summary>
        private string CreateLegacyMhl(
            ProcessReport report, 
            string finaldestinationRootFolder)
        {
            var result = string.Empty;
            try
            {
                var theReportDirectory = SetExistingTargetDirectoryAndSetAccessControl(finaldestinationRootFolder);

                var theReport = BuildXmlReport(report, finaldestinationRootFolder);
                result = BuildFileName("Hedge Media Hash List - ", ".mhl");

                var targetDirectory = theReportDirectory.FullName;
                // A directory path containing '~' is passed through
                // FileFolderHelper.GetLongPathName before the file path is joined; other paths are
                // used as they are.
                if (targetDirectory.Contains("~"))
                {
                    targetDirectory = FileFolderHelper.GetLongPathName(targetDirectory);
                }

                try
                {
                    XmlUtils.Save(theReport, targetDirectory.EnsureValidFileName(result));
                }
                catch (XmlException)
                {
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                m_Logger.Error("MHL could not be created because " + finaldestinationRootFolder + " does not exist.");
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception occured in CreateLegacyMhl. Message: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the destination root if it exists. Otherwise it logs an error and falls back
        /// first to the root joined with the parent folder's name, then to the root itself; e.g.
        /// for a missing D:\Dest\Card1 it tries D:\Dest, then D:\. With neither present it throws
        /// DirectoryNotFoundException, which CreateLegacyMhl logs. No access control is changed
        /// here.
        /// </summary>
        private static DirectoryInfo SetExistingTargetDirectoryAndSetAccessControl(string finaldestinationRootFolder)
        {
            var theReportDirectory = new DirectoryInfo(finaldestinationRootFolder);
            if (!Directory.Exists(theReportDirectory.FullName))
            {
                var rootString = theReportDirectory.Root.FullName;
                string parentString = string.Empty;
                try
                {
                    parentString = Path.Combine(rootString, theReportDirectory.Parent.Name);
                }
                catch { }
                m_Logger.Error("Cannot write Mhl Log, target directory " + finaldestinationRootFolder + " does not exist!");
                if (Directory.Exists(parentString))
                {
                    m_Logger.Debug("Using existing Parent: " + parentString);
                    theReportDirectory = new DirectoryInfo(parentString);
                }
                else if (Directory.Exists(rootString))
                {
                    m_Logger.Debug("Using existing Root: " + rootString);
                    theReportDirectory = new DirectoryInfo(rootString);
                }
                else
                    throw new System.IO.DirectoryNotFoundException("Target directory " + finaldestinationRootFolder + " does not exist!");
            }
            return theReportDirectory;
        }

        /// <summary>
        /// Fills source info only when the report has source review fields, and stamps the creator
        /// from the current user name, domain and machine. It then adds the visible files with
        /// their clip review values, followed by the hidden files with none.
        /// </summary>
        private FenleNex.Win.SharedDependencies.MHL.Legacy.MediaHashList BuildXmlReport(
            ProcessReport report,
            string finaldestinationRootFolder)
        {
            var mediaList = new FenleNex.Win.SharedDependencies.MHL.Legacy.MediaHashList();
            
            mediaList.HedgeDetails.RootPath = finaldestinationRootFolder;
            mediaList.HedgeDetails.Information = string.Empty;


            if (report.SourceReviewFields != null)
            {
                mediaList.SourceInfo.PresetName = report.PresetName;
                report.SourceReviewFields.ToList().ForEach(srf => mediaList.SourceInfo.Fields.Add(new FenleNex.Win.SharedDependencies.MHL.Legacy.SourceInfoField(srf.Key, srf.Value)));
            }
            //Creator Info
            mediaList.Creator.Name = Environment.UserName;
            mediaList.Creator.UserName = Environment.UserDomainName;
            mediaList.Creator.HostName = Environment.MachineName;
            // A TrialExpired license appends a marker to the version string written into the list.
            if (m_LicenseState == Resources.Types.LicenseState.TrialExpired)
                mediaList.Creator.ApplicationFullVersionName = VersionInfo + " - CREATED WITH HEDGE TRIAL";
            else
                mediaList.Creator.ApplicationFullVersionName = VersionInfo;

            mediaList.Creator.Started = report.Started;
            mediaList.Creator.Finished = report.Finished;

            //Add files that were not hidden
            foreach (var processedFile in report.Files)
            {
                // Clip review values are keyed by source file name. A file without an entry, or a
                // report without the dictionary, gets null and so no clip fields.
                Dictionary<string, string> clipReviewValues = null;
                if (report.ClipReviewValues != null)
                    report.ClipReviewValues.TryGetValue(processedFile.FileNameSource, out clipReviewValues);

                AddProcessedFileToMediaList(finaldestinationRootFolder, mediaList, processedFile, clipReviewValues);
            }

            //Add Hidden/Extra Files:
            foreach (var processedFile in report.HiddenFiles)
            {
                AddProcessedFileToMediaList(finaldestinationRootFolder, mediaList, processedFile, null);
            }

            return mediaList;
        }

        private void AddProcessedFileToMediaList(string finaldestinationRootFolder, FenleNex.Win.SharedDependencies.MHL.Legacy.MediaHashList mediaList, ProcessedFile processedFile, Dictionary<string, string> clipReviewValues)
        {
            // Strips every occurrence of the root text and any leading separators, then swaps
            // separators for '/'; e.g. root D:\Dest and D:\Dest\Card1\A001.mov give
            // Card1/A001.mov.
            var relativePathName = processedFile.FullPathName.Replace(finaldestinationRootFolder, string.Empty).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');


            // This writer drops more cases than the ASC list. Files whose source or verification
            // target did not exist are left out, as well as newer and skipped ones.
            if (processedFile.FailureReason.HasValue &&
                    ((processedFile.FailureReason.Value == Resources.Types.CopyFileFailureReason.NewerThanSource)
                    ||
                    (processedFile.FailureReason.Value == Resources.Types.CopyFileFailureReason.SourceDoesNotExist)
                    ||
                    (processedFile.FailureReason.Value == Resources.Types.CopyFileFailureReason.VerifyNotExist)
                    ||
                    (processedFile.FailureReason.Value == Resources.Types.CopyFileFailureReason.SkippedFile)))
                return;

            var hash = new FenleNex.Win.SharedDependencies.MHL.Legacy.Hash
            {
                FileIncludingDirectoryPath = relativePathName,
                Size = processedFile.FileSize,
                LastModificationDate = processedFile.LastModification,
                HashDate = processedFile.ProcessDate
            };

            if (clipReviewValues != null)
            {
                foreach (var review in clipReviewValues)
                {
                    hash.ClipInfo.Fields.Add(new FenleNex.Win.SharedDependencies.MHL.Legacy.ClipInfoField(review.Key, review.Value));
                }
            }

            // Every case here reads CopyReadHash, whereas the ASC list takes the
            // verification-destination or written hash. Both xxHash64 fields are filled from one
            // value, one of them converted. XXHASH_128BITS has no case here, so a main type of
            // that kind reaches the default and throws; CreateLegacyMhl logs it and returns an
            // empty string.
            switch (m_HashType)
            {
                case Resources.Types.HashTypeEnum.Unknown:
                    m_Logger.Debug("Hash Type is UNKNOWN, skipping writing of Hash to file");
                    break;
                case Resources.Types.HashTypeEnum.MD5:
                    hash.Md5Hash = processedFile.HashValues.CopyReadHash;
                    break;
                case Resources.Types.HashTypeEnum.SHA1:
                    hash.Sha1Hash = processedFile.HashValues.CopyReadHash;
                    break;
                case Resources.Types.HashTypeEnum.xxHash64:
                    hash.Xx64Hash = processedFile.HashValues.CopyReadHash;
                    hash.Xx64HashBE = processedFile.HashValues.CopyReadHash.ConvertEndianess();
                    break;
                case Resources.Types.HashTypeEnum.xxHash64BE:
                    hash.Xx64HashBE = processedFile.HashValues.CopyReadHash;
                    hash.Xx64Hash = processedFile.HashValues.CopyReadHash.ConvertEndianess();
                    break;
                default:
                    throw new NotImplementedException(string.Format("Hash type {0} is not supported", m_HashType));
            }

            if(processedFile.HashValues.LegacyChecksums?.Length>0)
            {
                for (var index = 0; index < processedFile.HashValues.LegacyChecksums.Length; index++)
                {
                    // Uses the same index pairing with m_LegacyChecksums as the ASC writer. Later
                    // values overwrite main ones of the same algorithm, and XXHASH_128BITS is
                    // skipped rather than thrown on.
                    switch (m_LegacyChecksums[index])
                    {
                        case Resources.Types.HashTypeEnum.Unknown:
                        case Resources.Types.HashTypeEnum.XXHASH_128BITS: // the legacy list has no field for it
                            m_Logger.Debug("Hash Type is UNKNOWN, skipping writing of Hash to file");
                            break;
                        case Resources.Types.HashTypeEnum.MD5:
                            hash.Md5Hash = processedFile.HashValues.LegacyChecksums[index];
                            break;
                        case Resources.Types.HashTypeEnum.SHA1:
                            hash.Sha1Hash = processedFile.HashValues.LegacyChecksums[index];
                            break;
                        case Resources.Types.HashTypeEnum.xxHash64:
                            hash.Xx64Hash = processedFile.HashValues.LegacyChecksums[index];
                            hash.Xx64HashBE = processedFile.HashValues.LegacyChecksums[index].ConvertEndianess();
                            break;
                        case Resources.Types.HashTypeEnum.xxHash64BE:
                            hash.Xx64HashBE = processedFile.HashValues.LegacyChecksums[index];
                            hash.Xx64Hash = processedFile.HashValues.LegacyChecksums[index].ConvertEndianess();
                            break;
                        default:
                            throw new NotImplementedException(string.Format("Hash type {0} is not supported", m_LegacyChecksums[index]));
                    }
                }
            }

            mediaList.Hashes.Add(hash);
        }
    }
}
