namespace LongPath
{
    /// <summary>
    /// A folder of any path length, forwarded to System.IO.DirectoryInfo.
    /// </summary>
    public class DirectoryInfo
    {
        private readonly System.IO.DirectoryInfo m_DirectoryInfo;

        public DirectoryInfo(string path)
        {
            m_DirectoryInfo = new System.IO.DirectoryInfo(path);
        }

        public string FullName => m_DirectoryInfo.FullName;

        public string Name => m_DirectoryInfo.Name;

        public DirectoryInfo Root => new DirectoryInfo(m_DirectoryInfo.Root.FullName);

        /// <summary>
        /// Null for a root folder.
        /// </summary>
        public DirectoryInfo Parent => m_DirectoryInfo.Parent == null ? null : new DirectoryInfo(m_DirectoryInfo.Parent.FullName);
    }
}
