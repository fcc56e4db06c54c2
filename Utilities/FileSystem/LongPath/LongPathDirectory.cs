namespace Utilities.FileSystem.LongPath
{
    /// <summary>
    /// Folder operations for paths of any length, forwarded to System.IO.
    /// </summary>
    public static class LongPathDirectory
    {
        /// <summary>
        /// Deletes the folder, with its content when recursive is set; a missing folder throws.
        /// </summary>
        public static void Delete(string path, bool recursive)
        {
            System.IO.Directory.Delete(path, recursive);
        }
    }
}
