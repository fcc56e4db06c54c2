using System.IO;

namespace Utilities.FileSystem
{
    /// <summary>
    /// Opens the file streams that the copy, verification and repair processors read and write.
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// A stream that reads the file from its start. A file that is read for verification may still be open
        /// for writing elsewhere; a write-protected source is never opened for anything but reading.
        /// </summary>
        public static FileStream GetInputStream(string path, bool sourceIsWriteProtected, bool shareForVerification, bool useAsyncIO, bool useReadCache, int bufferSize)
        {
            FileOptions options = (useAsyncIO ? FileOptions.Asynchronous : FileOptions.None) | (useReadCache ? FileOptions.SequentialScan : FileOptions.None);
            return new FileStream(path, FileMode.Open, FileAccess.Read, shareForVerification ? FileShare.ReadWrite : FileShare.Read, bufferSize, options);
        }

        /// <summary>
        /// A stream that writes the file: a new or emptied file, or the existing one (its length kept) when openExisting
        /// is set. With readWrite the written data can be read back through the same stream.
        /// </summary>
        public static FileStream GetOutputStream(string path, bool useAsyncIO, bool useWriteCache, bool flushImmediately, int bufferSize, bool readWrite, bool openExisting)
        {
            FileOptions options = (useAsyncIO ? FileOptions.Asynchronous : FileOptions.None) | (flushImmediately ? FileOptions.WriteThrough : FileOptions.None);
            return new FileStream(path, openExisting ? FileMode.OpenOrCreate : FileMode.Create, readWrite ? FileAccess.ReadWrite : FileAccess.Write, FileShare.Read, useWriteCache ? bufferSize : 1, options);
        }
    }
}
