/*
 * Immutable progress snapshot holding a byte count, elapsed milliseconds, an index and an optional
 * file name. The setters are private, so the values are fixed by one of the two constructors.
 */
using System;

namespace IBusinessLogic.Entities.Progress
{
    public struct ByteProgress
    {
        public int Index { get; private set; }
        public string FileName { get; private set; }
        public long BytesProcessed { get; private set; }
        public long ElapsedMilliseconds { get; private set; }

        public ByteProgress(string fileName, long bytesProcessed, long elapsedMilliseconds, int index = 0)
        {
            FileName = fileName;
            BytesProcessed = bytesProcessed;
            ElapsedMilliseconds = elapsedMilliseconds;
            Index = index;
        }

        /// <summary>
        /// Used when no file applies; FileName becomes empty rather than null, so readers need no
        /// null check.
        /// </summary>
        public ByteProgress(long bytesProcessed, long elapsedMilliseconds, int index = 0)
        {
            FileName = string.Empty;
            BytesProcessed = bytesProcessed;
            ElapsedMilliseconds = elapsedMilliseconds;
            Index = index;
        }
    }
}
