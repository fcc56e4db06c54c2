namespace FenleNex.Win.SharedDependencies.MHL.Interfaces
{
    /// <summary>
    /// Marks a per-file hash entry: FileHashInfo for writing, HashType from an ASC MHL manifest and
    /// Legacy.Hash from an MHL 1.1 file. The kinds name their hash fields differently, so callers
    /// cast to the concrete type to read them.
    /// </summary>
    public interface IHashType
    {
    }
}
