/*
 * Builds the work items for file, folder and verify jobs. ProcessFile and ProcessFolder expand
 * short path names, read the access list where they can, and wrap the metadata in FileInformation
 * or DirectoryInformation. ProcessFile also works out the destination-relative path, either sorted
 * into pattern folders, flattened, or mirrored from the root, and then applies the rename pattern.
 * ProcessCount is raised atomically through IncrementProcessCount, so several workers can count
 * the same item.
 */
using System.Security.AccessControl;
using System.Threading;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using LongPath;
using Utilities.FileSystem;

namespace ExecutionLogic.Process
{
    public class ProcessFile : IProcess
    {
        /// <summary>
        /// Read as a plain field; it must only be changed through IncrementProcessCount so that
        /// concurrent increments are not lost.
        /// </summary>
        public int ProcessCount;
        public FileInformation FileInformation { get; private set; }                 // Object with metadata of the file 
        public long Index { get; }                   // Index of the file
        public string FileName { get; }              // Filename of the file
        public string RelativePath { get; }          // The path relative to the file path (without base directory)
        public string RenamedFileName { get; }       // The filename with the renaming pattern applied. 
        public string RenamedRelativePath { get; }
        public string Hash { get; set; }
        public bool Modified { get; set; }
        
        public ProcessFile(long index, string root, string file, string renamePattern, string sortIntoFoldersFormat, long fileCounter, bool flattenFolders, bool sortIntoFolders)
        {
            Modified = false;
            Index = index;
            FileInfo internalFileInformation;

            // A tilde marks a possible 8.3 short name; both paths are expanded so that the root
            // prefix still matches the file path in the relative-path step below.
            if (file.Contains("~")) // If the path contains ms-dos style path's, convert to 'normal' path
            {
                // Root is expanded too, so that it still prefixes the expanded path.
                file = FileFolderHelper.GetLongPathName(file);
                root = FileFolderHelper.GetLongPathName(root);
                internalFileInformation = new FileInfo(file);
            }
            else
            {
                internalFileInformation = new FileInfo(file);
            }

            // acl stays null when the access list cannot be read, for example when permission is
            // denied; the exception is swallowed so the file is still processed.
            FileSecurity acl = null;
            try
            {
               acl = internalFileInformation.GetAccessControl(AccessControlSections.Access);
			}
			catch
			{}
			FileInformation = new FileInformation(internalFileInformation, acl);
            FileName = FileInformation.FileName;

            // Each placeholder token from SettingProvider is replaced with a value from the file:
            // the counter is zero-padded to six digits (42 becomes 000042), the extension loses
            // its dot, and the date parts come from the creation time converted to local time,
            // with "hh" giving a 12-hour hour.
            if (sortIntoFolders)
            {
                sortIntoFoldersFormat = sortIntoFoldersFormat.TrimStart('\\')
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILENAME, Path.GetFileNameWithoutExtension(FileName))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILECOUNTER, fileCounter.ToString("D6"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_EXTENSION, Path.GetExtension(FileName).TrimStart('.'))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_YEAR4, FileInformation.CreationTimeUtc.ToLocalTime().ToString("yyyy"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_YEAR2, FileInformation.CreationTimeUtc.ToLocalTime().ToString("yy"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_MONTH, FileInformation.CreationTimeUtc.ToLocalTime().ToString("MM"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_DAY, FileInformation.CreationTimeUtc.ToLocalTime().ToString("dd"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_HOUR, FileInformation.CreationTimeUtc.ToLocalTime().ToString("hh"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_MINUTE, FileInformation.CreationTimeUtc.ToLocalTime().ToString("mm"))
                        .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_SECOND, FileInformation.CreationTimeUtc.ToLocalTime().ToString("ss"));

                // For example, a format that expands to "2023\05" and the file "clip.mov" give
                // "\2023\05\clip.mov".
                RelativePath = @"\" + sortIntoFoldersFormat + @"\" + Path.GetFileName(file);
            }
            else if (flattenFolders)
            {
                // Flattening drops all source subfolders, so "C:\src\a\clip.mov" becomes
                // "\clip.mov".
                RelativePath = @"\" + Path.GetFileName(file);
            }
            else
            {
                // Removes the root, with its trailing backslash trimmed, from the path: root
                // "C:\src\" and file "C:\src\a\clip.mov" give "\a\clip.mov". Replace removes every
                // occurrence of the root text, not only the leading one.
                RelativePath = file.Replace(root.TrimEnd('\\'), string.Empty);
            }

            // Unlike the folder format, the extension token keeps its dot here, and the original
            // extension is always appended: for "clip.mov" and counter 7, a pattern of the
            // filename token, an underscore and the counter token gives "clip_000007.mov".
            RenamedFileName = renamePattern
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILENAME, Path.GetFileNameWithoutExtension(FileName))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILECOUNTER, fileCounter.ToString("D6"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_EXTENSION, Path.GetExtension(FileName))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_YEAR4, FileInformation.CreationTimeUtc.ToLocalTime().ToString("yyyy"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_YEAR2, FileInformation.CreationTimeUtc.ToLocalTime().ToString("yy"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_MONTH, FileInformation.CreationTimeUtc.ToLocalTime().ToString("MM"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_DAY, FileInformation.CreationTimeUtc.ToLocalTime().ToString("dd"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_HOUR, FileInformation.CreationTimeUtc.ToLocalTime().ToString("hh"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_MINUTE, FileInformation.CreationTimeUtc.ToLocalTime().ToString("mm"))
                .Replace(BrateNix.SettingProvider.Instance.VAR_FILE_SECOND, FileInformation.CreationTimeUtc.ToLocalTime().ToString("ss"))
                + Path.GetExtension(FileName);

            // Swaps the original name for the renamed one inside the relative path, so
            // "\a\clip.mov" becomes "\a\clip_000007.mov".
            RenamedRelativePath = RelativePath.Replace(FileName, RenamedFileName);
        }

        public void IncrementProcessCount()
        {
            // Interlocked makes the increment atomic when several threads handle the same file.
            Interlocked.Increment(ref ProcessCount);
        }
    }

    public class ProcessFolder : IProcess
    {
        public int ProcessCount;

        public DirectoryInformation DirectoryInformation { get; private set; }       // Object with metadata of the directory
        public string RelativePath { get; }     // The path relative to the folder path (without base directory)
        public long Index { get; }                 // Index of the folder

        /// <summary>
        /// Same short-name expansion and access-list handling as ProcessFile, but without any
        /// renaming, sorting or flattening.
        /// </summary>
        public ProcessFolder(long index, string root, string folder)
        {
            Index = index;
            FileInfo internalDirectoryInformation;

            if (folder.Contains("~"))    // If the path contains ms-dos style path's, convert to 'normal' path
            {
                folder = FileFolderHelper.GetLongPathName(folder);
                root = FileFolderHelper.GetLongPathName(root);
                internalDirectoryInformation = new FileInfo(folder);
            }
            else
            {
                internalDirectoryInformation = new FileInfo(folder);
            }

            DirectorySecurity acl = null;
            try
            {
                // acl stays null when the directory's access list cannot be read; the exception is
                // swallowed so the folder is still processed.
                acl = Directory.GetAccessControl(internalDirectoryInformation.FullName);
			}
			catch
			{}
			DirectoryInformation = new DirectoryInformation(internalDirectoryInformation,acl);
            // Both paths are trimmed of trailing backslashes before the root is removed: root
            // "C:\src\" and folder "C:\src\a\" give "\a", and the root itself gives an empty
            // string.
            RelativePath = folder.TrimEnd('\\').Replace(root.TrimEnd('\\'), string.Empty);
        }

        public void IncrementProcessCount()
        {
            Interlocked.Increment(ref ProcessCount);
        }
    }

    /// <summary>
    /// Holds the expected values for one verification; FileInformation is left null by the
    /// constructor and is assigned later through its public setter.
    /// </summary>
    public class ProcessVerify : IProcess
    {
        public long Index { get; }
        public string FileName { get; }
        public string Extension { get; }
        public long ExpectedFileSize { get; }
        public System.DateTime ExpectedModificationDate { get; }
        public string ExpectedHash { get; }
        public Resources.Types.HashTypeEnum HashType { get; }
        public FileInformation FileInformation { get; set; }

        public ProcessVerify(long index, string fileName, string extension, long expectedFileSize, System.DateTime expectedModificationDate, string expectedHash, Resources.Types.HashTypeEnum hashType)
        {
            Index = index;
            FileName = fileName;
            Extension = extension;
            ExpectedFileSize = expectedFileSize;
            ExpectedModificationDate = expectedModificationDate;
            ExpectedHash = expectedHash;
            HashType = hashType;
        }
    }
}
