/*
 * Result records produced after copy, verification and repair steps. Each kind has a base class
 * with the shared data, plus success and failure subclasses that add the IProcessSucces or
 * IProcessFailure marker together with IProcessResult, so callers can tell outcomes apart by type.
 * Source and Message live on ProcessResultBase. Copy results fill Source from the given file or
 * directory information. Failures add a reason enum, an optional message and an error number that
 * defaults to -1.
 */
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Hash;
using IBusinessLogic.Entities.Process;
using Resources.Types;

namespace ExecutionLogic.Process
{
    public abstract class ProcessResultBase
    {
        public string Source { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Shared data for a file copy outcome, filled in by the constructor from the source file's
    /// metadata and the number of bytes handled so far.
    /// </summary>
    public class CopyFileResultBase : ProcessResultBase
    {
        public HashValues HashValues;
        public long BytesProcessed;
        public string Destination;
        public FileInformation FileInformation;
        public PostTransferFileStatus FileStatus;
        public string[] LegacyChecksums; // used to store the checksums in .mhl v1.1. Were inconsistant with the checksums in the list above

        public CopyFileResultBase(FileInformation fileInformation, string destination, long bytesProcessed)
        {
            // Starts with an empty HashValues container, so the hashes can be added after
            // construction.
            HashValues = new HashValues();
            FileInformation = fileInformation;
            // Source stays null when no file information is passed, rather than throwing.
            Source = fileInformation?.FullName;
            Destination = destination;
            BytesProcessed = bytesProcessed;
        }
    }

    public class CopyFileResultSucces : CopyFileResultBase,
                                        IProcessSucces,
                                        IProcessResult
    {
        public CopyFileResultSucces(FileInformation fileInformation, string destination, long bytesProcessed)
            : base(fileInformation, destination, bytesProcessed)
        {
        }
    }

    public class CopyDirectoryResultBase : ProcessResultBase
    {
        DirectoryInformation DirectoryInformation;

        /// <summary>
        /// Source is taken from the directory's Path, or stays null when directoryInformation is
        /// null.
        /// </summary>
        public CopyDirectoryResultBase(DirectoryInformation directoryInformation)
        {
            DirectoryInformation = directoryInformation;
            Source = directoryInformation?.Path;
        }
    }

    public class CopyDirectoryResultSucces : CopyDirectoryResultBase,
                                             IProcessSucces,
                                             IProcessResult
    {
        public string Destination;
        public CopyDirectoryResultSucces(DirectoryInformation directoryInformation, string destination)
            : base(directoryInformation)
        {
            Destination = destination;
        }
    }

    public class CopyDirectoryResultFailure : CopyDirectoryResultBase,
                                              IProcessFailure,
                                              IProcessResult

    {
        public CopyDirectoryFailureReason Reason;
        public string Destination;
        public int ErrorNumber;

        /// <summary>
        /// Message defaults to an empty string and ErrorNumber to -1 when the caller has no error
        /// code.
        /// </summary>
        public CopyDirectoryResultFailure(DirectoryInformation directoryInformation, string destination, CopyDirectoryFailureReason reason, string message = "", int errorNumber = -1)
            : base(directoryInformation)
        {
            Source = directoryInformation?.Path;
            Destination = destination;
            Reason = reason;
            Message = message;
            ErrorNumber = errorNumber;
        }
    }

    public class CopyFileResultFailure : CopyFileResultBase,
                                         IProcessFailure,
                                         IProcessResult
    {
        public CopyFileFailureReason Reason;
        /// <summary>
        /// Tells whether the failure came from reading the source rather than from writing the
        /// destination.
        /// </summary>
        public bool FailedOnSource;
        public int ErrorNumber;

        /// <summary>
        /// bytesProcessed records how far the copy got before it failed.
        /// </summary>
        public CopyFileResultFailure(FileInformation fileInformation, string destination, long bytesProcessed, CopyFileFailureReason reason, bool failedOnSource, string message = "", int errorNumber = -1)
            : base(fileInformation, destination, bytesProcessed)
        {
            Reason = reason;
            FailedOnSource = failedOnSource;
            Message = message;
            ErrorNumber = errorNumber;
        }
    }

    /// <summary>
    /// No constructor here sets Hash or BytesProcessed, so they stay null and 0 until the caller
    /// assigns them.
    /// </summary>
    public class VerificationResultBase : ProcessResultBase
    {
        public string Hash;
        public long BytesProcessed;
    }

    public class VerificationResultSucces : VerificationResultBase,
                                            IProcessSucces,
                                            IProcessResult
    {
        public VerificationResultSucces(string message = "")
        {
            Message = message;
        }
    }

    public class VerificationResultFailure : VerificationResultBase,
                                            IProcessFailure,
                                            IProcessResult
    {
        public VerificationFailureReason Reason;

        /// <summary>
        /// Settable after construction; the constructor fills only Reason and Message.
        /// </summary>
        public string Extension { get; set; }

        public VerificationResultFailure(VerificationFailureReason reason, string message = "")
        {
            Reason = reason;
            Message = message;
        }
    }

    /// <summary>
    /// Carries only the inherited Source and Message, both of which start unset.
    /// </summary>
    public class RepairResultSucces : ProcessResultBase,
        IProcessSucces,
        IProcessResult
    {
    }

    public class RepairResultFailure : ProcessResultBase,
                                             IProcessFailure,
                                             IProcessResult
    {
        public RepairFailureReason Reason;

        /// <summary>
        /// message defaults to an empty string, so Message is never null when it is built through
        /// this constructor.
        /// </summary>
        public RepairResultFailure(RepairFailureReason reason, string message = "")
        {
            Reason = reason;
            Message = message;
        }
    }
}
