namespace FenleNex.Win.SharedDependencies.MHL.Interfaces
{
    /// <summary>
    /// Reports the manifests loaded so far and the file hashes kept. Manifest is the manifest just
    /// processed (null on the last call), error is set when that manifest failed validation, and
    /// finished is true on the last call.
    /// </summary>
    public delegate void ProgressEventHandler(object sender, int totalManifests, string manifest, int fileCount, string error, bool finished);
}
