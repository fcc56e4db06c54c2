/*
 * Per-item records for threaded processing. Invalid-file and invalid-folder markers carry an
 * index, a path and error text. The IThreadProcessResult types report the outcome of folder, file
 * and hash work: success types add a Skipped flag, and failure types add a message and an optional
 * exception.
 */
using System;
using IBusinessLogic.Entities.Process;

namespace ExecutionLogic.Process
{
    public class ProcessInvalidFolder : IProcess
    {
        public long Index { get; }
        public string Path;
        public string ErrorMessage;

        public ProcessInvalidFolder(long index, string path, string errorMessage)
        {
            this.Index = index;
            this.Path = path;
            this.ErrorMessage = errorMessage;
        }
    }

    public class ProcessInvalidFile : IProcess
    {
        public long Index { get; }
        public string Path;
        public string ErrorMessage;

        public ProcessInvalidFile(long index, string path, string errorMessage)
        {
            this.Index = index;
            this.Path = path;
            this.ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Base for folder outcomes; Target has no constructor, so it is set through the field.
    /// </summary>
    public class FolderProcessResult : IThreadProcessResult
    {
        public string Target;
    }

    public class FileProcessResult : IThreadProcessResult
    {
        public string Target;
        public long BytesProcessed;
    }

    public class FolderProcessSucces : FolderProcessResult
    {
        public bool Skipped;
    }

    public class FolderProcessFailure : FolderProcessResult
    {
        public string Message;
        public Exception Exception;
    }

    public class FileProcessSucces : FileProcessResult
    {
        public bool Skipped;
        /// <summary>
        /// skipped defaults to false, so a plain success means the file was actually processed.
        /// </summary>
        public FileProcessSucces(string target, long bytesProcessed, bool skipped = false)
        {
            Target = target;
            BytesProcessed = bytesProcessed;
            Skipped = skipped;
        }
    }

    public class FileProcessFailure : FileProcessResult
    {
        public string Message;
        public Exception Exception;
        /// <summary>
        /// exception defaults to null, so a failure may carry only a message.
        /// </summary>
        public FileProcessFailure(string target, long bytesProcessed, string message = "", Exception exception = null)
        {
            Target = target;
            BytesProcessed = bytesProcessed;
            Message = message;
            Exception = exception;
        }
    }

    public class HashProcessSucces : HashProcessResult
    {
    }

    public class HashProcessFailure : HashProcessResult
    {
        public string Message;
        public Exception Exception;
        /// <summary>
        /// A failed hash starts with Hash set to an empty string rather than null.
        /// </summary>
        public HashProcessFailure()
        {
            Hash = string.Empty;
        }
    }

    // Baseclass for hashprocesses
    public class HashProcessResult : IThreadProcessResult
    {
        /// <summary>
        /// Left null on HashProcessSucces until a caller assigns it; only HashProcessFailure
        /// initialises it.
        /// </summary>
        public string Hash;
    }
}
