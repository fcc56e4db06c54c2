using System;
using System.Collections.Generic;
using System.Linq;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Review;
using Resources.Types;

namespace ExecutionLogging.Interfaces
{
    /// <summary>
    /// What a transfer to one destination did, as the report builders write it. The source,
    /// destination, preset, review and hash settings come from the nodes; the files are logged by
    /// the execution log.
    /// </summary>
    class ProcessReport
    {
        private DateTime m_Finished;

        public ProcessReport(SourceNode sourceNode, DestinationNode destinationNode)
        {
            Sources = sourceNode.Paths;
            CommonSourcePath = sourceNode.CommonPath;
            SourceVolume = sourceNode.Drive.VolumeName;
            Destination = destinationNode.Path;
            DestinationVolume = destinationNode.Drive.VolumeName;
            PresetName = sourceNode.WorkFlow.Name;
            SourceReviewFields = sourceNode.WorkFlow.SourceReview.ReviewCollectionToDictionary();
            ClipReviewValues = sourceNode.WorkFlow.ClipReviewValues;
            HashType = sourceNode.WorkFlow.HashType;
            CheckpointEnabled = sourceNode.WorkFlow.CheckpointEnabled;
            CheckpointMode = sourceNode.WorkFlow.CheckpointMode;
        }

        public DateTime Started { get; set; }

        /// <summary>
        /// Setting the end of a transfer that logged no warning, failure or cancel marks it a
        /// success.
        /// </summary>
        public DateTime Finished
        {
            get { return m_Finished; }
            set
            {
                m_Finished = value;
                if (Status == ReportStatus.NONE)
                {
                    Status = ReportStatus.SUCCESS;
                }
            }
        }

        public TimeSpan Duration => Finished - Started;

        public ReportStatus Status { get; set; }

        public List<ProcessedFile> Files { get; } = new List<ProcessedFile>();
        public List<ProcessedFile> HiddenFiles { get; } = new List<ProcessedFile>();
        public List<ProcessedFile> SkippedFiles { get; } = new List<ProcessedFile>();
        public List<ProcessedFile> SkippedHiddenFiles { get; } = new List<ProcessedFile>();
        public List<ProcessedFile> FilteredFiles { get; } = new List<ProcessedFile>();

        public List<string> FilteredFolders { get; } = new List<string>();
        public List<string> MissingFolders { get; } = new List<string>();
        public List<string> MissingFiles { get; } = new List<string>();
        public List<string> ModifiedFiles { get; } = new List<string>();

        public string[] Sources { get; }
        public string CommonSourcePath { get; }
        public string SourceVolume { get; }
        public string Destination { get; }
        public string DestinationVolume { get; }
        public string PresetName { get; }

        /// <summary>
        /// Null when the preset has no source review.
        /// </summary>
        public Dictionary<string, string> SourceReviewFields { get; }

        /// <summary>
        /// The clip review values by source file name; null when there are none.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ClipReviewValues { get; }

        public HashTypeEnum HashType { get; }
        public bool CheckpointEnabled { get; }
        public CheckpointMode CheckpointMode { get; }

        /// <summary>
        /// The files and hidden files the transfer handled, failed ones included.
        /// </summary>
        public int TransferredFileCount => Files.Count + HiddenFiles.Count;

        public long TotalNumberOfBytesTransferred => Files.Concat(HiddenFiles).Sum(file => file.FileSize);

        /// <summary>
        /// The skipped files and hidden files that were already on the destination, that is those
        /// skipped without a failure.
        /// </summary>
        public int SkippedExistingCount => SkippedFiles.Concat(SkippedHiddenFiles).Count(file => !file.FailureReason.HasValue);

        public int SkippedExistingHiddenFileCount => SkippedHiddenFiles.Count(file => !file.FailureReason.HasValue);

        public long TotalNumberOfBytesSkipped => SkippedFiles.Concat(SkippedHiddenFiles).Where(file => !file.FailureReason.HasValue).Sum(file => file.FileSize);
    }
}
