namespace Utilities.FileSystem.LongPath
{
    /// <summary>
    /// File operations for paths of any length, forwarded to System.IO.
    /// </summary>
    public static class LongPathFile
    {
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }
    }
}
