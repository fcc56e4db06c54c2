using System.Collections.Generic;

namespace FenleNex.Win.SharedDependencies.MHL.Interfaces
{
    /// <summary>
    /// Writes a new ASC MHL generation for a folder and its scopes.
    /// </summary>
    public interface IMhlCreation
    {
        bool CreateMHL(string location, CreatorInfo creatorInfo, List<FileHashInfo> fileHashes, HashSet<string> scopes, MhlProcess processType, string[] IgnorePatterns,
            Dictionary<string, string> sourceReview, Dictionary<string, Dictionary<string, string>> clipReview, out string fileName);
    }
}
