using System;
using System.IO;

namespace IBusinessLogic.Entities.FileSystemInfo
{
    /// <summary>
    /// A snapshot of a file's or folder's name, times and attributes, taken once so the copy can
    /// give them to its target.
    /// </summary>
    public abstract class FileSystemInformation
    {
        protected FileSystemInformation(System.IO.FileSystemInfo info)
        {
            FullName = info.FullName;
            Path = info.FullName;
            Exists = info.Exists;
            if (Exists)
            {
                Attributes = info.Attributes;
                CreationTimeUtc = info.CreationTimeUtc;
                LastWriteTimeUtc = info.LastWriteTimeUtc;
                LastAccessTimeUtc = info.LastAccessTimeUtc;
            }
        }

        /// <summary>
        /// The same attributes and times for another path.
        /// </summary>
        protected FileSystemInformation(FileSystemInformation information, string path)
        {
            FullName = information.FullName;
            Path = path;
            Exists = information.Exists;
            Attributes = information.Attributes;
            CreationTimeUtc = information.CreationTimeUtc;
            LastWriteTimeUtc = information.LastWriteTimeUtc;
            LastAccessTimeUtc = information.LastAccessTimeUtc;
        }

        /// <summary>
        /// The full name of the item the information was read from.
        /// </summary>
        public string FullName { get; }

        /// <summary>
        /// Where the information applies: the item itself, or the target it is copied to.
        /// </summary>
        public string Path { get; }

        public bool Exists { get; }

        public FileAttributes Attributes { get; set; }

        public bool Hidden => Attributes.HasFlag(FileAttributes.Hidden);

        public DateTime CreationTimeUtc { get; }

        public DateTime LastWriteTimeUtc { get; }

        public DateTime LastAccessTimeUtc { get; }
    }
}
