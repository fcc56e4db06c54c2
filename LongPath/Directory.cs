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

        public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc)
        {
            System.IO.Directory.SetCreationTimeUtc(path, creationTimeUtc);
        }

        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            System.IO.Directory.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
        }

        public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
        {
            System.IO.Directory.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
        }

        public static System.Security.AccessControl.DirectorySecurity GetAccessControl(string path)
        {
            return System.IO.Directory.GetAccessControl(path);
        }

        public static void SetAccessControl(string path, System.Security.AccessControl.DirectorySecurity directorySecurity)
        {
            System.IO.Directory.SetAccessControl(path, directorySecurity);
        }
    }
}
