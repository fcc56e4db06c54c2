using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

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

        public static bool IsFile(string path)
        {
            return File.Exists(path);
        }

        public static bool IsFolder(string path)
        {
            return Directory.Exists(path);
        }

        public static bool FileOrFolderExists(string path)
        {
            return IsFile(path) || IsFolder(path);
        }

        /// <summary>
        /// True when one of the paths is a file.
        /// </summary>
        public static bool ContainsFiles(string[] paths)
        {
            return ContainsFiles(paths, out _);
        }

        /// <summary>
        /// True when one of the paths is a file; count tells how many are.
        /// </summary>
        public static bool ContainsFiles(string[] paths, out int count)
        {
            count = paths.Count(IsFile);
            return count > 0;
        }

        /// <summary>
        /// True when one of the paths is a folder.
        /// </summary>
        public static bool ContainsFolders(string[] paths)
        {
            return ContainsFolders(paths, out _);
        }

        /// <summary>
        /// True when one of the paths is a folder; count tells how many are.
        /// </summary>
        public static bool ContainsFolders(string[] paths, out int count)
        {
            count = paths.Count(IsFolder);
            return count > 0;
        }

        /// <summary>
        /// The number of files the path holds: 1 for a file, all files below it for a folder.
        /// </summary>
        public static int GetItemCountFromPath(string path)
        {
            if (IsFile(path))
            {
                return 1;
            }

            return IsFolder(path) ? Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Count() : 0;
        }

        /// <summary>
        /// Adds the size of every file below the folder to size. Stops early, with the part counted
        /// so far, when the token is cancelled; folders that cannot be read are skipped.
        /// </summary>
        public static long IndexFolderSize(string path, long size, CancellationToken cancellationToken)
        {
            try
            {
                foreach (FileInfo file in new DirectoryInfo(path).EnumerateFiles())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return size;
                    }

                    size += file.Length;
                }

                foreach (string folder in Directory.EnumerateDirectories(path))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return size;
                    }

                    size = IndexFolderSize(folder, size, cancellationToken);
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
            }

            return size;
        }

        /// <summary>
        /// The one path itself, or the deepest folder that holds all the paths.
        /// </summary>
        public static string GetCommonPath(string[] paths)
        {
            if (paths.Length == 1)
            {
                return paths[0];
            }

            string[][] parts = paths.Select(path => path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).ToArray();
            int common = 0;

            while (parts.All(part => part.Length > common + 1 && part[common] == parts[0][common]))
            {
                common++;
            }

            string root = string.Join(Path.DirectorySeparatorChar.ToString(), parts[0].Take(common));

            return root.EndsWith(Path.VolumeSeparatorChar.ToString()) || root.Length == 0 ? root + Path.DirectorySeparatorChar : root;
        }

        /// <summary>
        /// The files directly in the folder that match the pattern, sorted when asked. Paths that
        /// cannot be used are listed apart; a folder that cannot be read gives false and the message.
        /// </summary>
        public static bool GetFilesFromDirectory(string directory, out string[] files, out string[] invalidPaths, out string exceptionMessage, bool sort, string searchPattern = "*")
        {
            files = new string[0];
            invalidPaths = new string[0];
            exceptionMessage = null;

            try
            {
                string[] all = Directory.GetFiles(directory, searchPattern);
                invalidPaths = all.Where(file => file.IndexOfAny(Path.GetInvalidPathChars()) >= 0).ToArray();
                files = all.Except(invalidPaths).ToArray();

                if (sort)
                {
                    Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                }

                return true;
            }
            catch (Exception e)
            {
                exceptionMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens Explorer with the item selected (Windows).
        /// </summary>
        public static void ShowFileOrFolderInExplorer(string path)
        {
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }
    }
}
