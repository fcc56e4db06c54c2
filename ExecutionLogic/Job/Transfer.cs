using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using EventLogging.Interfaces;
using ExecutionLogging.Interfaces;
using ExecutionLogic.Process;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Entities.Speed;
using Resources.Types;
using Utilities.FileSystem;

namespace ExecutionLogic.Job
{
    /// <summary>
    /// The part of a TransferJob that goes to one destination: what it has to copy there, its progress, its results
    /// and logs, and its final state.
    /// </summary>
    public class Transfer : ITransfer
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object m_Lock = new object();
        private readonly FileCopyInformation m_FileCopyInformation;
        private readonly IExecutionLog m_ExecutionLog;
        private readonly List<ISidecarProcessor> m_SidecarProcessors;
        private readonly List<IProcessResult> m_ProcessResults = new List<IProcessResult>();

        private JobStatus m_Status = JobStatus.None;
        private string m_CurrentFile;
        private string m_ErrorDescription;
        private string m_TransferLogFileName;
        private DateTime m_StartedAt;
        private bool m_Processing;
        private bool m_Finished;
        private bool m_Failed;
        private bool m_Warnings;
        private bool m_TransferLimited;

        public event PropertyChangedEventHandler PropertyChanged;

        public event JobExecutionEventHandler ExecutionEvent;

        public Transfer(ITransferGroup transferGroup, int index, SourceNode sourceNode, DestinationNode destinationNode, string finalDestinationRoot, FileCopyInformation fileCopyInformation, IExecutionLog executionLog, List<ISidecarProcessor> sidecarProcessors, bool isDemo)
        {
            TransferGroup = transferGroup;
            Index = index;
            SourceNode = sourceNode;
            DestinationNode = destinationNode;
            FinalDestinationRoot = finalDestinationRoot;
            m_FileCopyInformation = fileCopyInformation;
            m_ExecutionLog = executionLog;
            m_SidecarProcessors = sidecarProcessors;
            Identifier = Guid.NewGuid();
            CreationTime = DateTime.UtcNow;
            ProcessList = new Dictionary<long, string>();
            WriteProgress = new Progress<ByteProgress>(WriteProgressChanged);
            VerificationProgress = new Progress<ByteProgress>(VerificationProgressChanged);

            // The group tells of finished transfers and files; whoever watches this transfer hears it too.
            TransferGroup.ExecutionEvent += (sender, eventArgs) => ExecutionEvent?.Invoke(this, eventArgs);
        }

        #region Properties

        public Guid Identifier { get; }

        public ITransferGroup TransferGroup { get; }

        public int Index { get; }

        public SourceNode SourceNode { get; }

        public DestinationNode DestinationNode { get; }

        public string FinalDestinationRoot { get; }

        public DateTime CreationTime { get; }

        public DateTime? EndTime { get; private set; }

        public Dictionary<long, string> ProcessList { get; }

        public IReadOnlyCollection<IProcessResult> ProcessResults
        {
            get
            {
                lock (m_Lock)
                {
                    return m_ProcessResults.ToList();
                }
            }
        }

        public int ProcessResultsCount
        {
            get
            {
                lock (m_Lock)
                {
                    return m_ProcessResults.Count;
                }
            }
        }

        public IProgress<ByteProgress> WriteProgress { get; }

        public IProgress<ByteProgress> VerificationProgress { get; }

        public ISpeed WriteSpeed { get; set; }

        public ISpeed VerificationSpeed { get; set; }

        public TransferType TransferType { get; set; }

        public JobStatus Status
        {
            get => m_Status;
            set
            {
                m_Status = value;
                NotifyPropertyChanged();
            }
        }

        public string CurrentFile
        {
            get => m_CurrentFile;
            private set
            {
                m_CurrentFile = value;
                NotifyPropertyChanged();
            }
        }

        public TimeSpan ElapsedTime => m_StartedAt == default(DateTime) ? TimeSpan.Zero : (EndTime ?? DateTime.Now) - m_StartedAt;

        public TimeSpan ExpectedTimeRemaining => WriteSpeed?.ExpectedTimeRemaining ?? TimeSpan.Zero;

        public int CopyProgress { get; set; }

        public int ValidationProgress { get; set; }

        public long TotalBytesToProcess { get; private set; }

        public long TotalBytesToSkip { get; private set; }

        public long CurrentBytesTransferred { get; private set; }

        public long CurrentBytesPreChecked { get; private set; }

        public long CurrentBytesVerified { get; private set; }

        public long CurrentWriteSpeed => WriteSpeed?.Currentspeed ?? 0;

        public long CurrentVerificationSpeed => VerificationSpeed?.Currentspeed ?? 0;

        public TransferProcessState TransferProcessState => CopyProgress < 100 ? TransferProcessState.TRANSFER : TransferProcessState.VERIFICATION;

        public TransferJobFailureReason FailureReason { get; private set; }

        public bool TransferLogAvailable => !string.IsNullOrEmpty(m_TransferLogFileName) && LongPath.File.Exists(m_TransferLogFileName);

        #endregion

        #region Public methods

        public bool Start()
        {
            return TransferGroup.Start();
        }

        public void Execute(object stateInfo)
        {
            TransferGroup.Execute(stateInfo);
        }

        /// <summary>
        /// A transfer does not pause: it runs to its end or is canceled.
        /// </summary>
        public void Pauze()
        {
        }

        /// <summary>
        /// Stops the transfer; a reason tells why the program stopped it. A transfer that never started copying is
        /// finished at once, as nothing else will finish it.
        /// </summary>
        public void Cancel(string reason = null)
        {
            m_ErrorDescription = reason;
            Status = JobStatus.Canceled;
            TransferGroup.Cancel(Index);

            if (!m_Processing)
            {
                Finish();
            }
        }

        public string GetErrorDescription()
        {
            return m_ErrorDescription;
        }

        /// <summary>
        /// Lists what this destination needs of the source: identical files already there are skipped, other files
        /// get a unique name, and filtered or invalid items are only logged.
        /// </summary>
        public void IndexDestination(List<IProcess> sourceIndex, bool renameWithoutOriginalFileName)
        {
            foreach (IProcess process in sourceIndex)
            {
                switch (process)
                {
                    case ProcessFile file:
                        string target = FinalDestinationRoot + file.RenamedRelativePath;
                        if (file.Modified)
                        {
                            m_ExecutionLog.LogModifiedFile(file.FileInformation.FullName);
                            m_Warnings = true;
                        }

                        if (IOLogic.FileExistsOnDestination(file.FileInformation, renameWithoutOriginalFileName, ref target))
                        {
                            TotalBytesToSkip += file.FileInformation.Size;
                            m_ExecutionLog.LogSkippedExisting(file.FileInformation.FullName, file.FileInformation.Hidden, target, file.FileInformation.Size);
                            m_FileCopyInformation.AddSkippedFile(file.FileInformation.Size);
                        }
                        else
                        {
                            ProcessList[file.Index] = target;
                            TotalBytesToProcess += file.FileInformation.Size;
                            file.IncrementProcessCount();
                        }
                        break;
                    case ProcessFolder folder:
                        string directory = FinalDestinationRoot + folder.RelativePath;
                        if (!LongPath.Directory.Exists(directory))
                        {
                            ProcessList[folder.Index] = directory;
                            folder.IncrementProcessCount();
                        }
                        break;
                    case ProcessFilteredFile filteredFile:
                        m_ExecutionLog.LogFilteredFile(filteredFile.FileInformation.FullName, filteredFile.FileInformation.Size);
                        break;
                    case ProcessFilteredFolder filteredFolder:
                        m_ExecutionLog.LogFilteredFolder(filteredFolder.DirectoryInformation.Path);
                        break;
                    case ProcessInvalidFile invalidFile:
                        m_ExecutionLog.LogSkipped(invalidFile.Path, false, CopyFileFailureReason.InvalidPathOrFileName, invalidFile.ErrorMessage);
                        m_Warnings = true;
                        break;
                    case ProcessInvalidFolder invalidFolder:
                        m_ExecutionLog.LogSkipped(invalidFolder.Path, false, CopyFileFailureReason.InvalidPathOrFileName, invalidFolder.ErrorMessage);
                        m_Warnings = true;
                        break;
                }
            }
        }

        public void StartProcessing()
        {
            m_Processing = true;
            m_StartedAt = DateTime.Now;
            m_FileCopyInformation.Started = m_StartedAt;
            WriteSpeed = new Speed(TotalBytesToProcess);
            m_ExecutionLog.Commence();
            Status = JobStatus.Copying;
        }

        /// <summary>
        /// Takes the result of one file or folder: logs it, hands copied files to the sidecars and tells whether the
        /// copy still stands as it was written.
        /// </summary>
        public void AddProcessResult(IProcessResult processResult, bool fatalException = false)
        {
            lock (m_Lock)
            {
                m_ProcessResults.Add(processResult);

                switch (processResult)
                {
                    case CopyFileResultSucces success:
                        success.FileStatus = IOLogic.GetPostTransferFileStatus(success.Destination, success.FileInformation, success.BytesProcessed);
                        m_ExecutionLog.LogFileExecutionSuccess(success.Source, success.FileInformation.Hidden, success.FileInformation.CreationTimeUtc, success.FileInformation.LastWriteTimeUtc,
                            success.Destination, success.BytesProcessed, success.HashValues);
                        m_FileCopyInformation.AddCopiedFile(success.FileInformation.Extension, success.BytesProcessed);
                        m_SidecarProcessors.ForEach(sidecarProcessor => sidecarProcessor.CreateSidecar(success));
                        break;
                    case CopyFileResultFailure limited when limited.Reason == CopyFileFailureReason.TransferLimit:
                        m_TransferLimited = true;
                        break;
                    case CopyFileResultFailure failure:
                        m_ExecutionLog.LogFileExecutionFailure(failure.Source, failure.FileInformation?.Hidden ?? false, failure.FileInformation?.CreationTimeUtc ?? DateTime.MinValue, failure.FileInformation?.LastWriteTimeUtc ?? DateTime.MinValue,
                            failure.Destination, failure.BytesProcessed, failure.HashValues, failure.Reason, failure.Message);
                        m_FileCopyInformation.AddFailedFile(failure.FileInformation?.Extension);
                        FailureReason = GetFailureReason(failure.Reason);
                        m_ErrorDescription = failure.Message;
                        m_Failed = true;
                        break;
                    case CopyDirectoryResultFailure directoryFailure:
                        m_ExecutionLog.LogSkipped(directoryFailure.Source, false, CopyFileFailureReason.Other, directoryFailure.Message);
                        m_Warnings = true;
                        break;
                }

                // Reaching the cap of a Free transfer stops it, but it does not fail it.
                if (fatalException && !(processResult is CopyFileResultFailure stopped && stopped.Reason == CopyFileFailureReason.TransferLimit))
                {
                    m_Failed = true;
                    m_ErrorDescription = processResult.Message;
                }
            }
        }

        /// <summary>
        /// Ends the transfer once: stops the sidecars, writes the logs and the hash list, and sets the final state.
        /// </summary>
        public void Finish(Exception exception = null)
        {
            lock (m_Lock)
            {
                if (m_Finished)
                {
                    return;
                }
                m_Finished = true;
            }

            m_SidecarProcessors.ForEach(sidecarProcessor => sidecarProcessor.CreateSidecar(null));

            if (exception != null)
            {
                m_Logger.Error("Transfer to '" + FinalDestinationRoot + "' failed", exception);
                m_ErrorDescription = exception.Message;
                FailureReason = m_Processing ? TransferJobFailureReason.OTHER : TransferJobFailureReason.INDEXINGERROR;
                m_ExecutionLog.LogFailure();
                Status = JobStatus.Error;
            }
            else if (Status == JobStatus.Canceled)
            {
                // A transfer that had nothing left to copy was not cut short, so its log keeps its own state; one
                // canceled with no reason, even before it was indexed, was stopped by the user.
                if (ProcessList.Count > 0 || m_ErrorDescription == null)
                {
                    FailureReason = TransferJobFailureReason.CANCELED;
                    m_ExecutionLog.LogCanceled();
                }
            }
            else
            {
                Status = m_Failed ? JobStatus.Error : m_TransferLimited ? JobStatus.CompletedLimited : m_Warnings ? JobStatus.CompletedWithWarnings : JobStatus.Completed;
            }

            m_TransferLogFileName = m_ExecutionLog.Finish(FinalDestinationRoot, TransferGroup.GetAscMhlScopesOnSource(), m_TransferLimited);
            EndTime = DateTime.Now;

            m_FileCopyInformation.VerifiedProgress = ValidationProgress;
            // The analytics know the states by the names of the older status list, which keeps the same numbers.
            m_FileCopyInformation.FinalState = ((IBusinessLogic.Types.JobStatus)(int)Status).ToString();

            NotifyPropertyChanged(nameof(TransferLogAvailable));
            ExecutionEvent?.Invoke(this, new JobExecutionEventArgs());
        }

        public void ShowDestinationRootInExplorer()
        {
            FileFolderHelper.ShowFileOrFolderInExplorer(FinalDestinationRoot);
        }

        public void OpenTransferLog()
        {
            if (TransferLogAvailable)
            {
                System.Diagnostics.Process.Start(m_TransferLogFileName);
            }
        }

        #endregion

        #region Private methods

        private void WriteProgressChanged(ByteProgress progress)
        {
            CurrentBytesTransferred = progress.BytesProcessed;
            CopyProgress = TotalBytesToProcess > 0 ? (int)(progress.BytesProcessed * 100 / TotalBytesToProcess) : 100;
            WriteSpeed?.UpdateSpeed(progress);
            CurrentFile = progress.FileName;
            NotifyPropertyChanged(nameof(ExpectedTimeRemaining));
        }

        private void VerificationProgressChanged(ByteProgress progress)
        {
            CurrentBytesVerified = progress.BytesProcessed;
            ValidationProgress = TotalBytesToProcess > 0 ? (int)(progress.BytesProcessed * 100 / TotalBytesToProcess) : 100;
            VerificationSpeed?.UpdateSpeed(progress);
        }

        private static TransferJobFailureReason GetFailureReason(CopyFileFailureReason reason)
        {
            switch (reason)
            {
                case CopyFileFailureReason.ChecksumMismatch:
                case CopyFileFailureReason.FailedVerification:
                case CopyFileFailureReason.VerificationSourceInconsistent:
                    return TransferJobFailureReason.VERIFICATIONFAILED;
                case CopyFileFailureReason.FileMissingAtSource:
                    return TransferJobFailureReason.FILENOTFOUND;
                case CopyFileFailureReason.DisconnectionDestination:
                    return TransferJobFailureReason.DEVICENOTREADY;
                case CopyFileFailureReason.InvalidPathOrFileName:
                    return TransferJobFailureReason.DIRECTORYERROR;
                case CopyFileFailureReason.Aborted:
                    return TransferJobFailureReason.CANCELED;
                default:
                    return TransferJobFailureReason.IOERROR;
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
