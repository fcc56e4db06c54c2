using System.IO;
using System.Security.AccessControl;

namespace IBusinessLogic.Entities.FileSystemInfo
{
    /// <summary>
    /// The information of one file.
    /// </summary>
    public class FileInformation : FileSystemInformation
    {
        public FileInformation(string fileName) : this(new FileInfo(fileName))
        {
        }

        public FileInformation(FileInfo fileInfo) : this(fileInfo, null)
        {
        }

        public FileInformation(FileInfo fileInfo, FileSecurity security) : base(fileInfo)
        {
            FileName = fileInfo.Name;
            Extension = fileInfo.Extension;
            Size = Exists ? fileInfo.Length : 0;
            Security = security;
        }

        public string FileName { get; }

        public string Extension { get; }

        public long Size { get; }

        /// <summary>
        /// The access rules to give the copy, or null when they could not be read.
        /// </summary>
        public FileSecurity Security { get; }
    }
}
