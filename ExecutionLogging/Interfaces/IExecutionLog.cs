using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Hash;
using Resources.Types;

namespace ExecutionLogging.Interfaces
{
    /// <summary>
    /// The log of a transfer to one destination: it gathers the outcome of each file while the
    /// transfer runs, and writes the transfer log, the media hash list and the warning log when it
    /// finishes.
    /// </summary>
    public interface IExecutionLog
    {
        string DestinationFolder { get; set; }

        /// <summary>
        /// Marks the start of the transfer.
        /// </summary>
        void Commence();

        /// <summary>
        /// Marks the end of the transfer and writes the reports.
        /// </summary>
        /// <param name="destinationRootFolder">The folder the source was copied into</param>
        /// <param name="ascmhlScopes">The folders below it that keep a hash list history of their own</param>
        /// <param name="transferLimited">True if the transfer was limited by the licence</param>
        /// <returns>The transfer log file</returns>
        string Finish(string destinationRootFolder, HashSet<string> ascmhlScopes, bool transferLimited);

        void LogFileExecutionSuccess(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
            string destinationFileName, long bytesProcessed, HashValues hashValues, bool Retry = false);

        /// <summary>
        /// Logs a file that failed; the transfer is then failed.
        /// </summary>
        void LogFileExecutionFailure(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
            string destinationFileName, long bytesProcessed, HashValues hashValues,
            CopyFileFailureReason executionFailure, string errorMessage, bool Retry = false);

        /// <summary>
        /// Logs a file that failed without failing the transfer; the transfer then has warnings.
        /// </summary>
        void LogFileExecutionWarning(string sourceFileName, bool hidden, DateTime creationTimeUtc, DateTime lastWriteTimeUtc,
            string destinationFileName, long bytesProcessed, HashValues hashValues,
            CopyFileFailureReason executionFailure, string errorMessage, bool Retry = false);

        void LogFailure();

        void LogCanceled();

        /// <summary>
        /// Logs a file that was already on the destination.
        /// </summary>
        void LogSkippedExisting(string sourceFileName, bool hidden, string destinationFileName, long sourceFileSize);

        /// <summary>
        /// Logs a file that could not be copied; the transfer then has warnings.
        /// </summary>
        void LogSkipped(string sourcePath, bool hidden, CopyFileFailureReason reason, string errorMessage);

        void LogFilteredFile(string sourceFileName, long sourceFileSize);

        void LogFilteredFolder(string sourcePath);

        void LogMissingFolder(string missingFolder);

        void LogMissingFile(string missingFile);

        void LogModifiedFile(string modifiedFile);

        /// <summary>
        /// The warning log written by Finish (null when there was nothing to warn about), with the
        /// number of missing folders (those holding nothing else missing), missing files and
        /// modified files.
        /// </summary>
        string GetWarningLog(out int missingFolderCount, out int missingFileCount, out int modifiedFileCount);
    }
}
