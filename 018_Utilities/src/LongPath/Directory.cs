using System;

namespace LongPath
{
    /// <summary>
    /// Folder operations for paths of any length, forwarded to System.IO.
    /// </summary>
    public static class Directory
    {
        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// Creates the folder with its missing parents. A failure throws only when throwOnError is set.
        /// </summary>
        public static void CreateDirectory(string path, bool throwOnError)
        {
            try
            {
                System.IO.Directory.CreateDirectory(path);
            }
            catch (Exception) when (!throwOnError)
            {
            }
        }
    }
}
