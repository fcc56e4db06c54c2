using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace FenleNex.Win.SharedDependencies.MHL.Scopes
{
    /// <summary>
    /// A folder that keeps an ASC MHL history of its own, in its ascmhl folder. The root scope is
    /// the destination root; nested scopes are folders below it, given relative to the root (for
    /// example "A001" or "A001\B"). Each file is recorded in the manifest of the deepest scope that
    /// holds it, and a parent's manifest refers to the manifests its nested scopes wrote.
    /// </summary>
    public class Scope
    {
        private static readonly ILog _Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _rootPath;
        private readonly List<Scope> _children = new List<Scope>();
        private readonly List<FileHashInfo> _fileHashes = new List<FileHashInfo>();

        /// <summary>
        /// The folder relative to the root, with the platform's separators; empty for the root.
        /// </summary>
        public string RelativeScope { get; }

        /// <summary>
        /// The full path of the folder.
        /// </summary>
        public string ScopePath { get; }

        /// <summary>
        /// The full path of the manifest written by CreateMHL; null until one is written.
        /// </summary>
        public string MhlFileName { get; private set; }

        /// <summary>
        /// The c4 id of that manifest, as recorded in the chain.
        /// </summary>
        public string MhlC4Hash { get; private set; }

        public Scope(string rootPath, string relativeScope)
        {
            _rootPath = rootPath;
            RelativeScope = NormalizeScope(relativeScope);
            ScopePath = string.IsNullOrEmpty(RelativeScope) ? rootPath : Path.Combine(rootPath, RelativeScope);
        }

        /// <summary>
        /// Nests each scope under the scope that holds it, so "A" gets "A\B" as its child. Scopes
        /// given twice are added once.
        /// </summary>
        public void CreateScopeTree(List<string> sortedRelativeScopes)
        {
            foreach (var relativeScope in sortedRelativeScopes)
            {
                AddScope(NormalizeScope(relativeScope));
            }
        }

        /// <summary>
        /// Nested scopes take their files first, then this scope takes the remaining files inside its
        /// folder. The files taken are removed from the list.
        /// </summary>
        public void AddFileHashes(ref List<FileHashInfo> fileHashes)
        {
            foreach (var child in _children)
            {
                child.AddFileHashes(ref fileHashes);
            }

            var own = fileHashes.Where(fileHash => Contains(fileHash.FileNameDestination)).ToList();
            _fileHashes.AddRange(own);
            fileHashes = fileHashes.Except(own).ToList();
        }

        /// <summary>
        /// Writes the nested scopes' manifests first, then this scope's manifest (its own files and
        /// references to the nested manifests) into its ascmhl folder, and adds it to the chain there.
        /// A nested scope whose folder does not exist, or that has nothing to record, is skipped. The
        /// one manifest object is reused for every scope, only its hashes and references change.
        /// </summary>
        public bool CreateMHL(HashListType manifest, Dictionary<string, Dictionary<string, string>> clipReview, string xsdLocation)
        {
            var created = true;
            foreach (var child in _children)
            {
                created &= child.CreateMHL(manifest, clipReview, xsdLocation);
            }

            var writtenChildren = _children.Where(child => child.MhlFileName != null).ToList();
            var isRoot = string.IsNullOrEmpty(RelativeScope);

            if (!Directory.Exists(ScopePath))
            {
                if (isRoot)
                {
                    _Logger.Error($"Cannot write ASC MHL, folder {ScopePath} does not exist.");
                    return false;
                }
                return created;
            }

            if (!isRoot && _fileHashes.Count == 0 && writtenChildren.Count == 0)
            {
                return created;
            }

            AscMhlHelper.AddFilesToManifest(ScopePath, manifest, _fileHashes, clipReview);
            AscMhlHelper.AddMhlReferencesToManifest(manifest, ScopePath, writtenChildren);

            var ascmhlFolder = Path.Combine(ScopePath, Constants.ASCMHL_FOLDER);
            Directory.CreateDirectory(ascmhlFolder);

            if (!AscMhlHelper.SaveManifest(manifest, ascmhlFolder, out var fileName))
            {
                return false;
            }
            MhlFileName = fileName;

            var chained = AscMhlHelper.CreateOrUpdateChain(ascmhlFolder, xsdLocation, fileName, out var c4Hash);
            MhlC4Hash = c4Hash;

            return created && chained;
        }

        private void AddScope(string relativeScope)
        {
            if (string.IsNullOrEmpty(relativeScope) || _children.Any(child => child.RelativeScope.Equals(relativeScope, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            var parent = _children.FirstOrDefault(child => relativeScope.StartsWith(child.RelativeScope + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
            if (parent != null)
            {
                parent.AddScope(relativeScope);
                return;
            }

            // A scope given before its parent is moved under the parent when that comes.
            var scope = new Scope(_rootPath, relativeScope);
            foreach (var nested in _children.Where(child => child.RelativeScope.StartsWith(relativeScope + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                _children.Remove(nested);
                scope._children.Add(nested);
            }
            _children.Add(scope);
        }

        private bool Contains(string path)
        {
            return path != null && path.StartsWith(ScopePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Scopes come from the source with '\' or '/' between the names; both become the platform's
        /// separator, and separators at either end are dropped.
        /// </summary>
        private static string NormalizeScope(string relativeScope)
        {
            return (relativeScope ?? string.Empty)
                .Replace('\\', Path.DirectorySeparatorChar)
                .Replace('/', Path.DirectorySeparatorChar)
                .Trim(Path.DirectorySeparatorChar);
        }
    }
}
