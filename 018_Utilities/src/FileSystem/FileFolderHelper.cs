using System.IO;

namespace Utilities.FileSystem
{
    /// <summary>
    /// File and folder helpers shared by the parts.
    /// </summary>
    public static class FileFolderHelper
    {
        /// <summary>
        /// Creates the folder, with its missing parents, when it does not exist yet.
        /// </summary>
        public static void CreateFolderIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
