/*
 * Carries the I/O options handed to a job: async I/O, caching and hashing for reads and writes,
 * presizing, flushing, buffer size and hash type. The shorter constructor leaves WriteFiles and
 * WriteFileAttributes at true, and the longer one chains to it and then overrides both.
 */
using Resources.Types;

namespace ExecutionLogic.DataModels
{
    /// <summary>
    /// A simple model class for passing along IOParameters to a Job
    /// </summary>
    public class FileIOParameters
    {
        public bool UseAsyncIORead;
        public bool UseAsyncIOWrite;
        public bool UseReadCache;
        public bool UseWriteCache;
        public bool UseReadHashing;
        public bool UseWriteHashing;
        public bool SetFileSizeBeforeCopy;
        public bool FlushImmediately;
        /// <summary>
        /// HashType is stored even when both hashing flags are false; nothing here ties them
        /// together.
        /// </summary>
        public HashTypeEnum HashType;
        public int BufferSize;
        /// <summary>
        /// Field initializers run before either constructor body, so these stay true unless the
        /// twelve-argument constructor sets them.
        /// </summary>
        public bool WriteFiles = true;
        public bool WriteFileAttributes = true;


        /// <summary>
        /// Parameter order differs from field order: bufferSize comes before the two hashing flags,
        /// so positional callers must follow this signature.
        /// </summary>
        public FileIOParameters(bool useAsyncIORead, bool useAsyncIOWrite, bool useReadCache, bool useWriteCache,
            bool setFileSizeBeforeCopy, bool flushImmediately, int bufferSize, bool useReadHashing,
            bool useWriteHashing, HashTypeEnum hashType)
        {
            UseAsyncIORead = useAsyncIORead;
            UseAsyncIOWrite = useAsyncIOWrite;
            UseReadCache = useReadCache;
            UseWriteCache = useWriteCache;
            SetFileSizeBeforeCopy = setFileSizeBeforeCopy;
            FlushImmediately = flushImmediately;
            BufferSize = bufferSize;
            UseReadHashing = useReadHashing;
            UseWriteHashing = useWriteHashing;
            HashType = hashType;
        }

        /// <summary>
        /// Runs the ten-argument constructor first through this(...), so every other field is
        /// assigned the same way on both paths.
        /// </summary>
        public FileIOParameters(bool useAsyncIORead, bool useAsyncIOWrite, bool useReadCache, bool useWriteCache,
            bool setFileSizeBeforeCopy, bool flushImmediately, int bufferSize, bool useReadHashing,
            bool useWriteHashing, HashTypeEnum hashType, bool writeFiles, bool writeFileAttributes ) : this(useAsyncIORead, useAsyncIOWrite, useReadCache, useWriteCache, setFileSizeBeforeCopy, flushImmediately, bufferSize, useReadHashing, useWriteHashing, hashType)
        {
            WriteFiles = writeFiles;
            WriteFileAttributes = writeFileAttributes;
        }
    }
}
