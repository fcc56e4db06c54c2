/*
 * Builds ASC MHL manifests and the chain file that lists them. A caller creates a manifest with
 * CreateManifestWithInfo and fills it with file entries, references to nested scope manifests and
 * source review metadata. It then calls SaveManifest, whose output file name feeds
 * CreateOrUpdateChain. The manifest must be saved first, because the chain step hashes the written
 * file into a c4 value. It then appends a numbered entry to ascmhl_chain.xml and rewrites that
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using Base58Check;
using log4net;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using FenleNex.Win.SharedDependencies.MHL.Scopes;
using FenleNex.Win.SharedDependencies.MHL.XML;

namespace FenleNex.Win.SharedDependencies.MHL
{
    /// <summary>
    /// Contains helper functions for generating a manifest
    /// </summary>
    public static class AscMhlHelper
    {
        /// <summary>
        /// Logger named after the declaring class, shared by the save and chain methods to report
        /// XML errors.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Replaces the manifest's hash list with one entry per file. Each path is the destination
        /// name with the scope string removed, backslashes turned into slashes and leading slashes
        /// trimmed, so scope C:\mnt\card and destination C:\mnt\card\clips\a.mov give clips/a.mov.
        /// Creation and modification dates are converted to UTC.
        /// </summary>
        internal static void AddFilesToManifest(string scope, HashListType manifest, List<FileHashInfo> fileHashes, Dictionary<string, Dictionary<string, string>> clipReview)
        {
            var hashes = new List<HashType>();
            foreach (var file in fileHashes)
            {
                var hashType = new HashType
                {
                    path = new HashTypePath
                    {
                        Value = file.FileNameDestination.Replace(scope, string.Empty)
                                    .Replace('\\', '/')
                                    .TrimStart('/'),
                        size = $"{file.Size}",
                        creationdate = file.CreationDate.ToUniversalTime(),
                        creationdateSpecified = true,
                        lastmodificationdate = file.LastModificationDate.ToUniversalTime(),
                        lastmodificationdateSpecified = true
                    }
                };

                AddHashesToHashType(file, hashType);
                AddClipReviewToHashType(file, hashType, clipReview);

                hashes.Add(hashType);
            }

            // Empty input sets hashes to null rather than an empty array, so no hashes element is
            // written.
            manifest.hashes = hashes.Count > 0 ? hashes.ToArray() : null;
        }

        /// <summary>
        /// Adds a hash element for each non-empty hash string and leaves out null or empty ones.
        /// Only xxh64 gets its action from DetermineAction, while md5, xxh128 and sha1 are marked
        /// original. All of them share the file's HashDate in UTC.
        /// </summary>
        private static void AddHashesToHashType(FileHashInfo file, HashType hashType)
        {
            if (!string.IsNullOrEmpty(file.xxh64))
            {
                hashType.xxh64 = new HashFormatType
                {
                    action = DetermineAction(file),
                    Value = file.xxh64,
                    actionSpecified = true,
                    hashdate = file.HashDate.ToUniversalTime(),
                    hashdateSpecified = true
                };
            }

            if (!string.IsNullOrEmpty(file.md5))
            {
                hashType.md5 = new HashFormatType
                {
                    Value = file.md5,
                    action = ActionAttributeType.original,
                    actionSpecified = true,
                    hashdate = file.HashDate.ToUniversalTime(),
                    hashdateSpecified = true
                };
            }

            if (!string.IsNullOrEmpty(file.xxh128))
            {
                hashType.xxh128 = new HashFormatType
                {
                    Value = file.xxh128,
                    action = ActionAttributeType.original,
                    actionSpecified = true,
                    hashdate = file.HashDate.ToUniversalTime(),
                    hashdateSpecified = true
                };
            }

            if (!string.IsNullOrEmpty(file.sha1))
            {
                hashType.sha1 = new HashFormatType
                {
                    Value = file.sha1,
                    action = ActionAttributeType.original,
                    actionSpecified = true,
                    hashdate = file.HashDate.ToUniversalTime(),
                    hashdateSpecified = true
                };
            }
        }

        /// <summary>
        /// Replaces the references with one entry per nested scope, giving that scope's manifest
        /// path relative to currentScope and its c4 hash. An empty scope list leaves references
        /// null, so the element is omitted.
        /// </summary>
        internal static void AddMhlReferencesToManifest(HashListType manifest, string currentScope, List<Scope> scopes)
        {
            manifest.references = null;

            if (scopes.Count > 0)
            {
                var mhlReferenceList = new List<HashListReferenceType>();
                foreach (var mhlReference in scopes)
                {
                    mhlReferenceList.Add(new HashListReferenceType
                    {
                        path = mhlReference.MhlFileName.Replace(currentScope, string.Empty)
                            .Replace('\\', '/')
                            .TrimStart('/'),
                        c4 = new HashFormatType
                        {
                            Value = mhlReference.MhlC4Hash
                        }
                    });
                }

                manifest.references = mhlReferenceList.ToArray();
            }
        }

        /// <summary>
        /// Picks the action for the xxh64 hash. A history hash equal to xxh64, ignoring case, means
        /// verified. Without a history hash, the file is original only when the copy hash, the
        /// verification hash and xxh64 all agree. Everything else is failed, including a history
        /// hash that differs or a null copy hash. Example: history empty, copy "AB", verification
        /// "ab", xxh64 "Ab" gives original.
        /// </summary>
        private static ActionAttributeType DetermineAction(FileHashInfo file)
        {
            if (file.HistorySourceHash.EqualsIgnoreCase(file.xxh64))
                return ActionAttributeType.verified;
            if (string.IsNullOrEmpty(file.HistorySourceHash)
                && file.CopySourceHash.EqualsIgnoreCase(file.VerificationSourceHash)
                && file.CopySourceHash.EqualsIgnoreCase(file.xxh64))
                return ActionAttributeType.original;

            return ActionAttributeType.failed;
        }

        /// <summary>
        /// Case-insensitive comparison that returns false for a null left side instead of throwing.
        /// It also returns false when only the right side is null.
        /// </summary>
        private static bool EqualsIgnoreCase(this string left, string right)
        {
            if (left == null)
                return false;
            return left.Equals(right, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Attaches clip review fields as metadata when the dictionary holds an entry keyed by the
        /// file's source name, not its destination. FileNameSource must not be null when clipReview
        /// has entries, since a Dictionary lookup throws on a null key. Without a match, metadata
        /// stays unset.
        /// </summary>
        private static void AddClipReviewToHashType(FileHashInfo file, HashType hashType, Dictionary<string, Dictionary<string, string>> clipReview)
        {
            if (clipReview != null && clipReview.Count > 0 && clipReview.TryGetValue(file.FileNameSource, out var clipReviewFields))
            {
                var clipReviewInfo = new ClipInfo();
                foreach (var clipReviewField in clipReviewFields)
                {
                    clipReviewInfo.Fields.Add(new ClipInfoField(clipReviewField.Key, clipReviewField.Value));
                }

                hashType.metadata = new ClipInfoMetadataType() { ClipInfo = clipReviewInfo };
            }
        }

        /// <summary>
        /// Sets manifest-level source review metadata from the given name/value pairs. Null or
        /// empty input leaves metadata unchanged.
        /// </summary>
        internal static void AddSourceReviewToManifest(HashListType manifest, Dictionary<string, string> sourceReviewFields)
        {
            if (sourceReviewFields != null && sourceReviewFields.Count > 0)
            {
                var sourceReviewInfo = new SourceInfo();
                foreach (var sourceReviewField in sourceReviewFields)
                {
                    sourceReviewInfo.Fields.Add(new SourceInfoField(sourceReviewField.Key, sourceReviewField.Value));
                }

                manifest.metadata = new SourceInfoMetadataType() { SourceInfo = sourceReviewInfo };
            }
        }

        /// <summary>
        /// Builds a manifest with creator and process info only; hashes, references and metadata
        /// are added by the other methods. Ignore patterns are the defaults merged with the
        /// caller's, with duplicates dropped and defaults first. For example, {".DS_Store",
        /// "*.tmp"} gives {".DS_Store", "ascmhl", "*.tmp"}, and a null array yields just the
        /// defaults.
        /// </summary>
        internal static HashListType CreateManifestWithInfo(CreatorInfo creatorInfo, MhlProcess processType, string[] ignorePatterns)
        {
            // The creation date is local time here, and later names convert it to UTC. Authors
            // must be non-null. A copy is recorded as transfer; the process type defaults to
            // flatten for any value other than copy, transfer or in-place.
            var manifest = new HashListType()
            {
                creatorinfo = new CreatorInfoType()
                {
                    creationdate = DateTime.Now,
                    tool = new ToolType()
                    {
                        Value = creatorInfo.Tool.Name,
                        version = creatorInfo.Tool.Version
                    },
                    hostname = creatorInfo.HostName,
                    author = creatorInfo.Authors.Select(x => new AuthorType()
                    {
                        Value = x.Name,
                        email = x.Email,
                        phone = x.PhoneNumber,
                        role = x.Role
                    }).ToArray(),
                    location = creatorInfo.Location,
                    comment = creatorInfo.Comment
                },
                processinfo = new ProcessInfoType()
                {
                    process = processType == MhlProcess.TRANSFER || processType == MhlProcess.COPY
                        ? ProcessType.transfer
                        : processType == MhlProcess.IN_PLACE
                            ? ProcessType.@in_place
                            : ProcessType.flatten,
                    ignore = Constants.DEFAULTIGNOREPATTERNS.Union(ignorePatterns ?? new string[] { }).ToArray()
                }
            };

            return manifest;
        }

        /// <summary>
        /// Saves the manifest into location under a generated name and returns the full path
        /// through fileName, which is set even when saving fails. The name must be computed before
        /// writing, since it counts the .mhl files already present. An XmlException is logged and
        /// reported as false.
        /// </summary>
        internal static bool SaveManifest(HashListType manifest, string location, out string fileName)
        {
            fileName = Path.Combine(location, GetManifestFileName(location, manifest.creatorinfo.creationdate));

            try
            {
                // Maps the v2.0 manifest namespace to the empty prefix, so elements are written
                // unprefixed.
                XmlUtils.Save(manifest, fileName, new XmlSerializerNamespaces(new[]
                {
                    new XmlQualifiedName(string.Empty, "urn:ASC:MHL:v2.0"),
                }));
            }
            catch (System.Xml.XmlException ex)
            {
                _Logger.Error($"Exception occured in SaveManifest. Message: {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the chain to ascmhl_chain.xml in location under the directory namespace. An
        /// XmlException is logged and turned into false.
        /// </summary>
        private static bool SaveChain(DirectoryType chain, string location)
        {
            try
            {
                // A chain with one entry was just started, so it is logged as created, and a
                // longer one as updated.
                _Logger.Debug($"{(chain.hashlist.Count == 1 ? "Created" : "Updated")} chain {Path.Combine(location, Constants.CHAIN_FILE)}");
                XmlUtils.Save(chain, Path.Combine(location, Constants.CHAIN_FILE), new XmlSerializerNamespaces(new[]
                {
                    new XmlQualifiedName(string.Empty, "urn:ASC:MHL:DIRECTORY:v2.0"),
                }));
            }
            catch (System.Xml.XmlException ex)
            {
                _Logger.Error($"Exception occured in SaveChain. Message: {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a name from a four-digit sequence number, the last folder name and the UTC
        /// creation date and time. Example: location D:\media\Card01\ with two .mhl files already
        /// present gives 0003_Card01_, then the date, an underscore, the time as hhmmss and Z.mhl.
        /// RemoveEmptyEntries lets a trailing separator still yield Card01.
        /// </summary>
        private static string GetManifestFileName(string location, DateTime creationDate)
        {
            var mhlCount = Directory.GetFiles(location, "*.mhl").Length + 1;
            var directoryName = location.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Last();
            return $"{mhlCount:0000}_{directoryName}_{creationDate.ToUniversalTime().ToString("yyyy-MM-dd")}_{creationDate.ToUniversalTime().TimeOfDay.ToString("hhmmss")}Z.mhl";
        }

        /// <summary>
        /// Adds the manifest fileName to the chain in location and returns its c4 hash. An existing
        /// chain is checked against the two schemas only when xsdLocation is given and both schema
        /// files exist there. A chain that fails validation is not loaded and is replaced by a new
        /// one, so the new entry gets sequence number 1.
        /// </summary>
        internal static bool CreateOrUpdateChain(string location, string xsdLocation, string fileName, out string c4Hash)
        {
            c4Hash = null;
            DirectoryType dirInfo = null;
            var canLoadfile = true;

            if (File.Exists(Path.Combine(location, Constants.CHAIN_FILE)))
            {
                if (xsdLocation != null 
                    && File.Exists(Path.Combine(xsdLocation, Constants.CHAIN_XSD))
                    && File.Exists(Path.Combine(xsdLocation, Constants.ASCMHL_XSD)))
                {
                    try
                    {
                        XmlUtils.ValidateXmlFile(Path.Combine(location, Constants.CHAIN_FILE),
                            new string[]
                            {
                                Path.Combine(xsdLocation, Constants.CHAIN_XSD),
                                Path.Combine(xsdLocation, Constants.ASCMHL_XSD),
                            });
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        _Logger.Error($"Error validating chain file {Path.Combine(location, Constants.CHAIN_FILE)}. Message: {ex.Message}");
                        canLoadfile = false;
                    }
                }

                if (canLoadfile)
                {
                    try
                    {
                        dirInfo = XmlUtils.Load<DirectoryType>(Path.Combine(location, Constants.CHAIN_FILE));
                    }
                    catch
                    {
                        // Any load error returns false with c4Hash null, before the chain file is
                        // touched.
                        return false;
                    }
                }
            }

            // A missing or rejected chain starts empty.
            dirInfo = dirInfo ?? new DirectoryType();

            // Sequence numbers continue from the entry count, so a chain with three entries gives
            // the new one "4". Path.Combine returns fileName unchanged when it is already
            // absolute, so a full path from SaveManifest works as well as a bare name. Only the
            // bare name is stored in path.
            var hashList = new HashlistType()
            {
                path = Path.GetFileName(fileName),
                c4 = new HashFormatType()
                {
                    Value = Getc4ValueForfile(Path.Combine(location, fileName))
                },
                sequencenr = (dirInfo.hashlist.Count + 1).ToString()
            };

            dirInfo.hashlist.Add(hashList);
            // The hash is returned through c4Hash even if saving the chain then fails.
            c4Hash = hashList.c4.Value;

            return SaveChain(dirInfo, location);
        }

        /// <summary>
        /// Computes a c4 id: the SHA-512 of the file's bytes, Base58-encoded without a checksum and
        /// prefixed with "c4". File.OpenRead throws if the file does not exist.
        /// </summary>
        public static string Getc4ValueForfile(string fileName)
        {
            using (var sha = SHA512.Create())
            using (var stream = File.OpenRead(fileName))
                return "c4" + Base58CheckEncoding.EncodePlain(sha.ComputeHash(stream));
        }
    }
}
