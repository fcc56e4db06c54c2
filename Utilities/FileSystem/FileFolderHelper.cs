using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Utilities.FileSystem
{
    /// <summary>
    /// File and folder helpers shared by the parts.
    /// </summary>
    public static class FileFolderHelper
    {
        private static readonly char[] m_Separators = { '\\', '/' };

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetLongPathNameW")]
        private static extern uint NativeGetLongPathName(string shortPath, StringBuilder longPath, uint bufferLength);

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
        /// The folders directly in the folder, in the same form as GetFilesFromDirectory.
        /// </summary>
        public static bool GetDirectoriesFromDirectory(string directory, out string[] directories, out string[] invalidPaths, out string exceptionMessage, bool sort = true)
        {
            directories = new string[0];
            invalidPaths = new string[0];
            exceptionMessage = null;

            try
            {
                string[] all = Directory.GetDirectories(directory);
                invalidPaths = all.Where(folder => folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0).ToArray();
                directories = all.Except(invalidPaths).ToArray();

                if (sort)
                {
                    Array.Sort(directories, StringComparer.OrdinalIgnoreCase);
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
        /// The folder itself or the nearest folder above it that is named name (without regard to
        /// case), or null when there is none or no name is given.
        /// </summary>
        public static string FindFolder(string directory, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            for (DirectoryInfo folder = new DirectoryInfo(directory); folder != null; folder = folder.Parent)
            {
                if (folder.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return folder.FullName;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the files and folders in the folder, and the folder itself when asked. A missing
        /// folder is left alone; an item that cannot be deleted (in use) is skipped.
        /// </summary>
        public static void ClearFolder(string path, bool deleteFolder)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            foreach (string item in Directory.GetFileSystemEntries(path))
            {
                try
                {
                    if (Directory.Exists(item))
                    {
                        Directory.Delete(item, true);
                    }
                    else
                    {
                        File.Delete(item);
                    }
                }
                catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
                {
                }
            }

            if (deleteFolder && Directory.GetFileSystemEntries(path).Length == 0)
            {
                Directory.Delete(path);
            }
        }

        /// <summary>
        /// The path as a file URI: "C:\Clips\A 1.mov" gives "file:///C:/Clips/A%201.mov".
        /// </summary>
        public static string ConvertToFileUriString(this string path)
        {
            return new Uri(Path.GetFullPath(path)).AbsoluteUri;
        }

        /// <summary>
        /// True when one of the ';'-separated patterns matches the location. A pattern is a run of
        /// names separated by '\' or '/', with the wildcards '*' and '?', matched without regard to
        /// case against consecutive names of the volume name (or the drive letter) followed by the
        /// folders of the path below the drive: "UNTITLED\DCIM" matches the DCIM folder of a volume
        /// named UNTITLED, "A*_*" a volume or any folder whose name fits.
        /// </summary>
        public static bool MatchesSearchPattern(string path, string driveLetter, string volumeName, string searchPattern)
        {
            string belowDrive = !string.IsNullOrEmpty(driveLetter) && path.StartsWith(driveLetter, StringComparison.OrdinalIgnoreCase)
                ? path.Substring(driveLetter.Length)
                : path.Substring(Path.GetPathRoot(path).Length);
            string[] folders = belowDrive.Split(m_Separators, StringSplitOptions.RemoveEmptyEntries);

            foreach (string[] parts in (searchPattern ?? string.Empty).Split(';')
                .Select(pattern => pattern.Split(m_Separators, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()).ToArray())
                .Where(parts => parts.Length > 0))
            {
                foreach (string first in new[] { volumeName, driveLetter?.TrimEnd(m_Separators) })
                {
                    string[] names = new[] { first }.Concat(folders).ToArray();
                    for (int start = 0; start + parts.Length <= names.Length; start++)
                    {
                        if (parts.Select((part, i) => names[start + i] != null && Regex.IsMatch(names[start + i],
                                "^" + Regex.Escape(part).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase)).All(match => match))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when one of the ';'-separated patterns (names as in <see cref="MatchesSearchPattern"/>)
        /// finds a place on the drive. A pattern whose first name fits the volume name or the drive
        /// letter matches the drive itself, or with more names the folders below the root that fit
        /// them one level after the other; any other pattern is matched against the folders from
        /// the root down. matchingPath is then the drive letter, or the first folder found.
        /// </summary>
        public static bool PathMatchesSearchPattern(string driveLetter, string volumeLabel, string searchPattern, ref string matchingPath)
        {
            string root = driveLetter.TrimEnd(m_Separators) + Path.DirectorySeparatorChar;

            foreach (string[] parts in (searchPattern ?? string.Empty).Split(';')
                .Select(pattern => pattern.Split(m_Separators, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()).ToArray())
                .Where(parts => parts.Length > 0))
            {
                bool onDrive = new[] { volumeLabel, driveLetter.TrimEnd(m_Separators) }.Any(name => name != null && NameFits(name, parts[0]));
                string[] folders = onDrive ? parts.Skip(1).ToArray() : parts;
                if (onDrive && folders.Length == 0)
                {
                    matchingPath = driveLetter;
                    return true;
                }

                var found = new[] { root }.AsEnumerable();
                foreach (string part in folders)
                {
                    found = found.SelectMany(folder => EnumerateFoldersOrNone(folder)).Where(folder => NameFits(Path.GetFileName(folder), part));
                }

                string first = found.FirstOrDefault();
                if (first != null)
                {
                    matchingPath = first;
                    return true;
                }
            }

            return false;
        }

        private static bool NameFits(string name, string part)
        {
            return Regex.IsMatch(name, "^" + Regex.Escape(part).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        private static string[] EnumerateFoldersOrNone(string folder)
        {
            try
            {
                return Directory.GetDirectories(folder);
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// The path with its short (8.3) names expanded to the long ones (Windows). Elsewhere, or
        /// when the path cannot be expanded, the path is returned as given.
        /// </summary>
        public static string GetLongPathName(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return path;
            }

            var buffer = new StringBuilder(32767);
            uint length = NativeGetLongPathName(path, buffer, (uint)buffer.Capacity);
            return length > 0 && length < buffer.Capacity ? buffer.ToString() : path;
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
