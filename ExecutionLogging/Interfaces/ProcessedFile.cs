/*
 * Holds the outcome of one file in a copy run: source and destination names, size, timestamps,
 * hashes and, when something went wrong, a failure reason with a message. The fullest constructor
 * fills the success fields, and the failure constructors chain onto it, so every instance built
 * through them gets a ProcessDate stamped in UTC at construction. A null FailureReason means the
 * file went through. The two computed properties split the non-null reasons into verification
 * failures and files never copied.
 */
using IBusinessLogic.Entities.Hash;
using LongPath;
using System;
using Resources.Types;

namespace ExecutionLogging.Interfaces
{
    class ProcessedFile
    {
        /// <summary>
        /// Leaves every property at its default: HashValues is null, FailureReason has no value and
        /// ProcessDate is DateTime.MinValue.
        /// </summary>
        public ProcessedFile() { }
        public ProcessedFile(
            string fileNameSource,
            string fileNameDestination,
            long fileSize,
            DateTime creation,
            DateTime lastModification,
            HashValues hashValues)
        {
            FileNameSource = fileNameSource;
            // FullPathName keeps the destination path as passed, while FileNameDestination is cut
            // to its last segment; e.g. D:\Dest\Card1\A001.mov gives A001.mov. A null or blank
            // destination is stored unchanged.
            FullPathName = fileNameDestination;

            FileNameDestination = fileNameDestination;
            if (!String.IsNullOrWhiteSpace(FileNameDestination))
                FileNameDestination = Path.GetFileName(fileNameDestination);

            FileSize = fileSize;
            Creation = creation;
            LastModification = lastModification;
            HashValues = hashValues;
            ProcessDate = DateTime.UtcNow;



        }
        public ProcessedFile(
            string fileNameSource,
            string fileNameDestination,
            long fileSize,
            DateTime creation,
            DateTime lastModification,
            HashValues hashValues,
            CopyFileFailureReason failureReason,
            string errorMessage)
            : this(fileNameSource, fileNameDestination, fileSize, creation, lastModification, hashValues)
        {
            FailureReason = failureReason;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// For files with no readable dates or hashes, both dates become DateTime.MinValue and
        /// HashValues is a new empty instance rather than null.
        /// </summary>
        public ProcessedFile(
            string fileNameSource,
            string fileNameDestination,
            long fileSize,
            CopyFileFailureReason failureReason,
            string errorMessage)
            :this(fileNameSource,fileNameDestination,fileSize,DateTime.MinValue,DateTime.MinValue,new HashValues(),failureReason,errorMessage)
        {
        }

        public int Index { get; set; }
        public string FileNameSource { get; private set; }
        public string FileNameDestination { get; private set; }
        public long FileSize { get; private set; }
        public string FullPathName { get; private set; }
        public DateTime Creation { get; private set; }
        public DateTime LastModification { get; private set; }
        public DateTime ProcessDate { get; private set; }
        public HashValues HashValues { get; private set; }

        public CopyFileFailureReason? FailureReason { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The file was copied, but its copy or its source did not check out against the hashes.
        /// </summary>
        public bool IsCopyVerificationFailure => FailureReason.HasValue && (FailureReason.Value == CopyFileFailureReason.FailedVerification
            || FailureReason.Value == CopyFileFailureReason.ChecksumMismatch || FailureReason.Value == CopyFileFailureReason.VerificationSourceInconsistent);

        /// <summary>
        /// The file failed before a copy was made (missing, filtered, skipped, a read or write error).
        /// </summary>
        public bool IsNotCopied => FailureReason.HasValue && !IsCopyVerificationFailure;
    }
}
