using System.IO;

namespace LongPath
{
    /// <summary>
    /// File operations for paths of any length, forwarded to System.IO.
    /// </summary>
    public static class File
    {
        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }

        public static FileStream Create(string path)
        {
            return System.IO.File.Create(path);
        }

        public static string ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        public static void SetAttributes(string path, FileAttributes fileAttributes)
        {
            System.IO.File.SetAttributes(path, fileAttributes);
        }
    }
}
