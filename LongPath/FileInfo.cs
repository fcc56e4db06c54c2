namespace LongPath
{
    /// <summary>
    /// A file of any path length, forwarded to System.IO.FileInfo.
    /// </summary>
    public class FileInfo
    {
        private readonly System.IO.FileInfo m_FileInfo;

        public FileInfo(string fileName)
        {
            m_FileInfo = new System.IO.FileInfo(fileName);
        }

        public long Length => m_FileInfo.Length;

        public string FullName => m_FileInfo.FullName;

        public bool Exists => m_FileInfo.Exists;

        public System.DateTime LastWriteTimeUtc => m_FileInfo.LastWriteTimeUtc;

        public System.Security.AccessControl.FileSecurity GetAccessControl(System.Security.AccessControl.AccessControlSections includeSections)
        {
            return m_FileInfo.GetAccessControl(includeSections);
        }

        public static implicit operator System.IO.FileInfo(FileInfo fileInfo)
        {
            return fileInfo.m_FileInfo;
        }

        public System.DateTime CreationTimeUtc => m_FileInfo.CreationTimeUtc;

        /// <summary>
        /// Copies the file to a new file; an existing file is not overwritten.
        /// </summary>
        public FileInfo CopyTo(string destFileName)
        {
            return new FileInfo(m_FileInfo.CopyTo(destFileName).FullName);
        }

        /// <summary>
        /// Copies the file to a new file, replacing an existing one when overwrite is set.
        /// </summary>
        public FileInfo CopyTo(string destFileName, bool overwrite)
        {
            return new FileInfo(m_FileInfo.CopyTo(destFileName, overwrite).FullName);
        }
    }
}
