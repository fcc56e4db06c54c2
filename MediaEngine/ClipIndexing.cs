/*
 * Walks a set of files and folders, keeps the files that pass the whitelist, blacklist and
 * filter-rule checks, and hands each folder's remaining files to a fixed list of codecs that
 * record clips in a shared report. BuildMediaQueue is the entry point. A single file is checked on
 * its own and handed over with its parent folder. A folder goes through IndexFoldersWithRegex,
 * which recurses depth first and adds each folder before its subfolders. The same report is passed
 * by reference through the whole walk, so folder order in it follows visit order, and an optional
 * clip limit trims it after each input path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.Filter;
using LongPath;
using MediaEngine.Interfaces;
using MediaEngine.Codecs;
using log4net;
using System.Reflection;
using MediaEngine.Reports;
using Utilities.FileSystem;
using IBusinessLogic.Entities.FileSystemInfo;

namespace MediaEngine
{
    public static class ClipIndexing
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Merges the whitelist filters of every supported codec and drops duplicates through
        /// WhiteListComparer, so two codecs naming the same Value yield one entry.
        /// </summary>
        internal static IReadOnlyList<IWhiteList> GetSupportedCodecsWhiteListFilters()
        {
            return Array.AsReadOnly(new HashSet<IWhiteList>(GetSupportedCodecs().SelectMany(codec => codec.WhiteListFilters), new WhiteListComparer()).ToArray());
        }

        /// <summary>
        /// Creates new codec instances on every call; the order matters because
        /// AddMediaInFolderToReport offers files to codecs in this sequence.
        /// </summary>
        internal static IReadOnlyList<ICodec> GetSupportedCodecs()
        {
            return Array.AsReadOnly(new ICodec[]
            {
                new CodecR3d(),
                new CodecAri(),
                new CodecBlackMagic(),
                new CodecBase()
            });
        }

        /// <summary>
        /// Returns the filled report, or null when the token is canceled during the folder walk. A
        /// clipLimit of -1 or below means no limit; at 0 or above the report is trimmed once the
        /// total clip count reaches the limit, and the remaining paths are skipped.
        /// </summary>
        public static IReport BuildMediaQueue(string[] paths, IReadOnlyList<IBlackList> blackListFilters, IFilterRule[] filterRules, CancellationToken token, int clipLimit)
        {
            IReport report = new Report();
            try
            {
                // Both lists are built once per call and reused for every path, including the
                // whole recursive folder walk.
                IReadOnlyList<IWhiteList> whiteListfilters = GetSupportedCodecsWhiteListFilters();
                IReadOnlyList<ICodec> supportedCodecs = GetSupportedCodecs();
                foreach (string path in paths)
                {
                    if (FileFolderHelper.IsFile(path))
                    {
                        // A single file is judged by its name alone: the blacklist call passes
                        // testFullPath false, so the folders above it are not tested, and the
                        // whitelist call keeps its default of false.
                        if (path.PassesWhiteListFilter(true, whiteListfilters) && path.PassesBlackListFilter(true, blackListFilters, false) && FilterRuleHelper.Pass(filterRules, new FileInformation(path)))
                        {
                            // The file is reported under its parent folder as a one-element list,
                            // the same form a folder scan produces.
                            AddMediaInFolderToReport(Path.GetDirectoryName(path), new List<string>() { path }, supportedCodecs, clipLimit, ref report);
                        }
                    }
                    else if (FileFolderHelper.IsFolder(path))
                    {
                        // A top-level folder starts the recursion with topLevel left at true,
                        // which makes its blacklist test cover every element of its full path.
                        IndexFoldersWithRegex(path, blackListFilters, whiteListfilters, filterRules, supportedCodecs, token, clipLimit, ref report);
                    }

                    // The limit is checked only after a whole path has been indexed, so the report
                    // can hold more clips than the limit until this trim runs.
                    if (clipLimit > -1 && report.Folders.Sum(f => f.Media.Count) >= clipLimit)
                    {
                        // clipsProcessed counts every clip tested across folders, and curClipCount
                        // counts the clips kept so far. With a limit of 5 and folders holding 3
                        // and 4 clips, the first folder keeps 3, the second keeps 2 before the
                        // test 5 < 5 fails, and both folders stay because the running total of 5
                        // is not above the limit.
                        int clipsProcessed = 0, curClipCount = 0;
                        report.Folders = report.Folders.TakeWhile(folder =>
                        {
                            folder.Media = folder.Media.TakeWhile(clip => clipsProcessed++ < clipLimit).ToList();
                            curClipCount += folder.Media.Count;

                            return curClipCount <= clipLimit;
                        }).ToList();

                        // Once the limit is reached, the paths after this one are not indexed.
                        break;
                    }
                }

                return report;
            }
            catch (OperationCanceledException)
            {
                // Cancellation comes from the token check at the start of each folder visit, and
                // the partial report is dropped.
                m_Logger.Info("User canceled Indexing");   
                return null;     
            }
        }

        /// <summary>
        /// Visits one folder and then its subfolders depth first. The blacklist test uses the full
        /// path only for the top-level folder. Deeper calls pass topLevel false and test just the
        /// folder's own name, because its ancestors inside the tree were already tested on the way
        /// down. If the file listing fails or the folder fails a filter rule, neither its files nor
        /// its subfolders are visited.
        /// </summary>
        private static void IndexFoldersWithRegex(string directory, IReadOnlyList<IBlackList> blackListfilters, IReadOnlyList<IWhiteList> whiteListfilters, IFilterRule[] filterRules, IReadOnlyList<ICodec> supportedCodecs, CancellationToken token,int clipLimit, ref IReport report, bool topLevel = true)
        {
            token.ThrowIfCancellationRequested();

            if (directory.PassesBlackListFilter(false, blackListfilters, topLevel))
            {
                // The directory-level filter rules are evaluated only after the file listing
                // succeeds.
                if (FileFolderHelper.GetFilesFromDirectory(directory, out string[] files, out string[] illegalPathFiles, out string error, false) &&
                    FilterRuleHelper.Pass(filterRules, new DirectoryInformation(directory)))
                {
                    List<string> mediaFiles = new List<string>();
                    foreach (string file in files)
                    {
                        // Each file must pass all three checks, and the whitelist and blacklist
                        // both look only at the file name here.
                        if (file.PassesWhiteListFilter(true, whiteListfilters) && file.PassesBlackListFilter(true, blackListfilters, false) && FilterRuleHelper.Pass(filterRules, new FileInformation(file)))
                        {
                            mediaFiles.Add(file);
                        }
                    }

                    if (illegalPathFiles != null && illegalPathFiles.Length > 0)
                    {
                        foreach (string f in illegalPathFiles)
                        {
                            m_Logger.Debug($"Encountered illegal characters in path: '{f}'");
                        }
                    }

                    // Called even when no file passed; in that case the first codec still receives
                    // the empty list before the loop stops.
                    AddMediaInFolderToReport(directory, mediaFiles, supportedCodecs, clipLimit, ref report);

                    // Subfolders are listed only after this folder's media are in the report, so
                    // parents precede their children in report order.
                    if (FileFolderHelper.GetDirectoriesFromDirectory(directory, out string[] folders, out string[] illegalPathFolders, out error))
                    {
                        foreach (string folder in folders)
                        {
                            IndexFoldersWithRegex(folder, blackListfilters, whiteListfilters, filterRules, supportedCodecs, token, clipLimit, ref report, false);
                        }

                        if (illegalPathFolders != null && illegalPathFolders.Length > 0)
                        {
                            foreach (string f in illegalPathFolders)
                            {
                                m_Logger.Debug($"Encountered illegal characters in path: '{f}'");
                            }
                        }
                    }
                }
            }
            else
            {
                m_Logger.Debug($"Ignoring folder: '{directory}' from BlackList");
            }
        }

        /// <summary>
        /// Offers the folder's files to each codec in the order given by GetSupportedCodecs.
        /// mediaFiles is passed by reference, so a codec can shrink or replace the list. The loop
        /// stops as soon as the list is empty, so later codecs see only files the earlier ones
        /// left.
        /// </summary>
        private static void AddMediaInFolderToReport(string directory, List<string> mediaFiles, IReadOnlyList<ICodec> supportedCodecs, int clipLimit, ref IReport report)
        {
            foreach (ICodec codec in supportedCodecs)
            {
                codec.ProcessMediaInFolder(directory, ref mediaFiles, ref report);

                if (mediaFiles.Count == 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Blacklist test: returns true unless some tested path element matches a filter.
        /// testFullPath defaults to true here, so callers that pass no value test every folder in
        /// the path.
        /// </summary>
        internal static bool PassesBlackListFilter(this string item, bool isFile, IReadOnlyList<IBlackList> filters, bool testFullPath = true)
        {
            return PassesFilter(item, true, isFile, filters, testFullPath);
        }

        /// <summary>
        /// Whitelist test: returns false unless some tested path element matches a filter; by
        /// default only the last path element is tested.
        /// </summary>
        internal static bool PassesWhiteListFilter(this string item, bool isFile, IReadOnlyList<IWhiteList> filters, bool testFullPath = false)
        {
            return PassesFilter(item, false, isFile, filters, testFullPath);
        }

        /// <summary>
        /// Shared matcher for both list kinds. block is the result when nothing matches, and any
        /// match flips it, so an empty filter list lets a blacklist pass everything and a whitelist
        /// pass nothing. FolderName filters apply only to folders, FileName and Extension filters
        /// only to files, and WildCardStart and WildCardEnd to both. All comparisons ignore case
        /// under the invariant culture.
        /// </summary>
        internal static bool PassesFilter(this string item, bool block, bool isFile, IReadOnlyList<IBlackWhiteList> filters, bool testFullPath)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentException("The provided file is null or empty");
            }

            if (filters == null)
            {
                throw new ArgumentNullException("The provided filter list is null");
            }

            bool passes = block;

            string[] pathElements;

            if (testFullPath)
            {
                // With a full path, every non-empty segment is tested; on Windows,
                // C:\Media\A001\clip.mov gives C:, Media, A001 and clip.mov.
                pathElements = item.Split(new char[] { Path.DirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                // Otherwise only the text after the last separator is tested; with no separator,
                // LastIndexOf returns -1 and the whole item is used.
                pathElements = new string[] { item.Substring(item.LastIndexOf(Path.DirectorySeparatorChar) + 1) } ;
            }

            foreach (IBlackWhiteList filter in filters)
            {
                if (filter is FolderName && !isFile)
                {
                    foreach(string pathElement in pathElements)
                    {
                        // Folder and file names must match whole, while the Extension and wildcard
                        // checks below test prefixes or suffixes.
                        if (pathElement.Equals(filter.Value, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
                if (filter is FileName && isFile)
                {
                    foreach (string pathElement in pathElements)
                    {
                        if (pathElement.Equals(filter.Value, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
                if (filter is Extension && isFile)
                {
                    foreach (string pathElement in pathElements)
                    {
                        // An Extension value is matched as a suffix of the element, the same test
                        // WildCardEnd uses.
                        if (pathElement.EndsWith(filter.Value, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
                else if (filter is WildCardStart)
                {
                    foreach (string pathElement in pathElements)
                    {
                        if (pathElement.StartsWith(filter.Value, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
                else if (filter is WildCardEnd)
                {
                    foreach (string pathElement in pathElements)
                    {
                        if (pathElement.EndsWith(filter.Value, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            passes = !block;
                        }
                    }
                }
            }

            return passes;
        }
    }

    /// <summary>
    /// Treats whitelist entries as equal when their Value strings are equal under the default
    /// case-sensitive ordinal comparison, whatever the concrete entry type.
    /// </summary>
    public class WhiteListComparer : EqualityComparer<IWhiteList>
    {
        private IEqualityComparer<string> comparer = EqualityComparer<string>.Default;

        public override bool Equals(IWhiteList left, IWhiteList right) => comparer.Equals(left.Value, right.Value);
        public override int GetHashCode(IWhiteList whiteList) => comparer.GetHashCode(whiteList.Value);
    }
}
