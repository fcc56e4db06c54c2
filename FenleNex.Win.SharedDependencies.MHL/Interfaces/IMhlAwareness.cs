using System.Collections.Generic;
using System.Threading;

namespace FenleNex.Win.SharedDependencies.MHL.Interfaces
{
    /// <summary>
    /// Reads the hashes of existing manifests (ASC MHL histories and MHL 1.1 files) found on a
    /// source.
    /// </summary>
    public interface IMhlAwareness
    {
        /// <summary>
        /// The newest hash of each file, keyed by the file's full path.
        /// </summary>
        Dictionary<string, IHashType> FileHashes { get; }

        /// <summary>
        /// The folders, relative to the root scope, that hold an ASC MHL history of their own.
        /// </summary>
        HashSet<string> Scopes { get; }

        ManualResetEvent WaitForCompletion { get; }

        event ProgressEventHandler ProgressChanged;

        void ProcessMhlHistory(string path);

        void ProcessSingleManifest(string path);

        void FinalizeMhlProcessing();
    }
}
