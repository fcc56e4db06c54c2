using System.IO;
using System.Security.AccessControl;

namespace IBusinessLogic.Entities.FileSystemInfo
{
    /// <summary>
    /// The information of one folder.
    /// </summary>
    public class DirectoryInformation : FileSystemInformation
    {
        public DirectoryInformation(string path) : base(new DirectoryInfo(path))
        {
        }

        public DirectoryInformation(System.IO.FileSystemInfo info, DirectorySecurity security) : base(new DirectoryInfo(info.FullName))
        {
            Security = security;
        }

        /// <summary>
        /// The folder's attributes, times and access rules, applied to another path.
        /// </summary>
        public DirectoryInformation(DirectoryInformation directoryInformation, string path) : base(directoryInformation, path)
        {
            Security = directoryInformation.Security;
        }

        /// <summary>
        /// The access rules to give the copy, or null when they could not be read.
        /// </summary>
        public DirectorySecurity Security { get; }
    }
}
