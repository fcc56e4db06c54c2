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

        /// <summary>
        /// Copies the file to a new file; an existing file is not overwritten.
        /// </summary>
        public FileInfo CopyTo(string destFileName)
        {
            return new FileInfo(m_FileInfo.CopyTo(destFileName).FullName);
        }
    }
}
