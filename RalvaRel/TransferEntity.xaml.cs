/*
 * Shows one transfer job as a list row and keeps the row's bindable text, progress and flags in
 * step with that job. When the data context changes, the row detaches from the previous job and
 * takes the new one as Job. It then derives the destination path and the disk icon, fills the
 * status text and ETA once, and subscribes to the job's PropertyChanged. Each job notification is
 * routed by property name to SetTransferInfo, SetETA or SetProgress, which write the row's
 * properties and raise PropertyChanged for the bindings. The buttons and the status text pass
 * clicks on to the job, and Dispose detaches the row from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using log4net;
using IBusinessLogic.Entities.Job;
using Resources.Types;
using System.ComponentModel;
using System.Windows.Input;
using System.Reflection;
using System.Runtime.CompilerServices;
using Utilities.Formatting;

namespace RalvaRel
{
    /// <summary>
    /// Interaction logic for TransferEntity.xaml
    /// </summary>
    public partial class TransferEntity : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Logging
        /// <summary>
        /// One logger for the whole type, named after the declaring class found through reflection
        /// and shared by every row.
        /// </summary>
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        // Properties
        private string m_FinalDestinationPath;
        private string m_TransferETA;
        private string m_TransferInfo;
        private string m_CopyInformation;
        private string m_ProgressInformation;
        private int m_CopyProgress;
        private int m_ValidationProgress;
        private bool m_TransferInfoLinkActive = false;
        private bool m_EllipsisVisible;
        public BitmapImage DiskImage { get; private set; }
        /// <summary>
        /// Null until an ITransfer arrives as data context, null whenever the data context is of
        /// another type, and null again after Dispose.
        /// </summary>
        public ITransfer Job { get; private set; }
        public string FinalDestinationPath { get { return m_FinalDestinationPath; } set { m_FinalDestinationPath = value; NotifyPropertyChanged(); } }
        public string TransferETA { get { return m_TransferETA; } set { m_TransferETA = value; NotifyPropertyChanged(); } }
        public string TransferInfo
        {
            get { return m_TransferInfo; }
            // Only this setter skips equal values. SetTransferInfo runs on every CurrentFile
            // notification, and while the status stays outside Copying it recomputes the same
            // text, which then raises no notification.
            set { if (m_TransferInfo != value) { m_TransferInfo = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Starts false and changes only when the job reports TransferLogAvailable.
        /// </summary>
        public bool TransferInfoLinkActive { get { return m_TransferInfoLinkActive; } set { m_TransferInfoLinkActive = value; NotifyPropertyChanged(); } }
        public bool EllipsisVisible { get { return m_EllipsisVisible; } set { m_EllipsisVisible = value; NotifyPropertyChanged(); } }
        public string CopyInformation { get { return m_CopyInformation; } set { m_CopyInformation = value; NotifyPropertyChanged(); } }
        public string ProgressInformation { get { return m_ProgressInformation; } set { m_ProgressInformation = value; NotifyPropertyChanged(); } }
        public int CopyProgress { get { return m_CopyProgress; } set { m_CopyProgress = value; NotifyPropertyChanged(); } }
        public int ValidationProgress { get { return m_ValidationProgress; } set { m_ValidationProgress = value; NotifyPropertyChanged(); } }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// InitializeComponent builds the row from its markup; all job wiring waits until a data
        /// context arrives.
        /// </summary>
        public TransferEntity()
        {
            InitializeComponent();

            DataContextChanged += TransferEntity_DataContextChanged;
        }

        private void TransferEntity_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The job the row showed before (its item left the list) no longer reaches the row.
            if (e.OldValue is ITransfer oldJob)
            {
                oldJob.PropertyChanged -= TransferJob_PropertyChanged;
            }

            // A data context of any other type leaves Job null, so no job is subscribed and the
            // row keeps whatever it last showed.
            Job = DataContext as ITransfer;

            if (Job != null)
            {
                // The icon comes from the job's source node and is null for node types that
                // DetermineDiskImage has no image for. It is set without raising PropertyChanged.
                DiskImage = UIDefines.DetermineDiskImage(Job.SourceNode);
                // Drops the drive root, then backslashes at either end, e.g.
                // "E:\Backups\Card01\" becomes "Backups\Card01"; a share's root "\\server\share" goes
                // the same way.
                var root = Job.FinalDestinationRoot ?? string.Empty;
                // A null or empty root yields an empty path without calling GetPathRoot.
                var destination = root.Length == 0 ? root : root.Substring(System.IO.Path.GetPathRoot(root).Length).Trim('\\');
                FinalDestinationPath = destination;
                // Both are filled once here because the subscription below reports only changes
                // made after it.
                SetTransferInfo();
                SetETA();

                // Removed again on the next data context change or in Dispose, so a job no longer
                // shown stops calling into this row.
                Job.PropertyChanged += TransferJob_PropertyChanged;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter notifies for
        /// itself without a string literal.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Maps the job status to the status line. Copying shows the current file name, Canceled
        /// and Error append a detail after " - ", and Validating, WaitingForVerify and Finishing
        /// also turn on the ellipsis. Both properties are written on every call, so moving from
        /// Finishing to Completed hides the ellipsis again.
        /// </summary>
        private void SetTransferInfo()
        {
            bool showEllipsis = false;
            string transferInfo = string.Empty;

            switch (Job.Status)
            {
                case JobStatus.Validating:
                    transferInfo = Localization.Hedge.CopyStatusPreparing;
                    showEllipsis = true;
                    break;
                case JobStatus.WaitingForDisk:
                    transferInfo = Localization.Hedge.CopyStatusWaitingToStart;
                    break;
                case JobStatus.WaitingForVerify:
                    transferInfo = Localization.Hedge.CopyStatusPreparing;
                    showEllipsis = true;
                    break;
                case JobStatus.Copying:
                    transferInfo = Job.CurrentFile;
                    break;
                case JobStatus.Paused:
                    transferInfo = Localization.Hedge.CopyStatusPaused;
                    break;
                case JobStatus.Canceling:
                    transferInfo = Localization.Hedge.CopyStatusCanceling;
                    break;
                case JobStatus.Canceled:
                    // The error description is appended only when it has visible text; if it is
                    // empty or whitespace, the canceled text stands alone.
                    transferInfo = !string.IsNullOrWhiteSpace(Job.GetErrorDescription()) ? Localization.Hedge.CopyStatusCanceled + " - " + Job.GetErrorDescription() : Localization.Hedge.CopyStatusCanceled;
                    break;
                case JobStatus.Finishing:
                    transferInfo = Localization.Hedge.CopyStatusFinishing;
                    showEllipsis = true;
                    break;
                case JobStatus.Error:
                    // The detail comes from GetFailureDescription; a reason with no case there
                    // leaves an empty string after the separator.
                    transferInfo = Localization.Hedge.CopyStatusError + " - " + GetFailureDescription(Job.FailureReason);
                    break;
                case JobStatus.Completed:
                    transferInfo = Localization.Hedge.CopyStatusCompleted;
                    break;
                case JobStatus.CompletedWithWarnings:
                    transferInfo = Localization.Hedge.CopystatusCompletedWithWarnings;
                    break;
                case JobStatus.CompletedLimited:
                    transferInfo = Localization.Hedge.CopyStatusCompletedLimited;
                    break;
                default:
                    // An unlisted status is logged and leaves the text empty and the ellipsis
                    // hidden.
                    m_Logger.ErrorFormat("Transfer Job Status '{0}' is not present in the translation table", Job.Status);
                    break;
            }

            EllipsisVisible = showEllipsis;
            TransferInfo = transferInfo;
        }

        /// <summary>
        /// Turns a failure reason into localized text. Directory, I/O, indexing, other and timeout
        /// failures insert the job's error description into their format string, and the rest use
        /// fixed text. A reason without a case returns an empty string.
        /// </summary>
        private string GetFailureDescription(TransferJobFailureReason failureReason)
        {
            var transferInfo = string.Empty;

            switch (failureReason)
            {
                case TransferJobFailureReason.DIRECTORYERROR:
                    transferInfo = string.Format(Localization.Hedge.TransferFailure_DirectoryError, Job.GetErrorDescription());
                    break;
                case TransferJobFailureReason.FILENOTFOUND:
                    transferInfo = Localization.Hedge.TransferFailure_FileNotFound;
                    break;
                case TransferJobFailureReason.CHECKPOINTFAILED_HW:
                    transferInfo = Localization.Hedge.TransferFailure_CheckpointFailed_HW;
                    break;
                case TransferJobFailureReason.CHECKPOINTFAILED_MHL:
                    transferInfo = Localization.Hedge.TransferFailure_CheckpointFailed_MHL;
                    break;
                case TransferJobFailureReason.VERIFICATIONFAILED:
                    transferInfo = Localization.Hedge.TransferFailure_VerificationFailed;
                    break;
                case TransferJobFailureReason.PERMISSIONDENIED:
                    transferInfo = Localization.Hedge.TransferFailure_PermissionDenied;
                    break;
                case TransferJobFailureReason.CANCELED:
                    transferInfo = Localization.Hedge.TransferFailure_Canceled;
                    break;
                case TransferJobFailureReason.DEVICENOTREADY:
                    transferInfo = Localization.Hedge.TransferFailure_DeviceNotReady;
                    break;
                case TransferJobFailureReason.IOERROR:
                    transferInfo = string.Format(Localization.Hedge.TransferFailure_IOError, Job.GetErrorDescription());
                    break;
                case TransferJobFailureReason.INDEXINGERROR:
                    transferInfo = string.Format(Localization.Hedge.TransferFailure_IndexingError, Job.GetErrorDescription());
                    break;
                case TransferJobFailureReason.OTHER:
                    transferInfo = string.Format(Localization.Hedge.TransferFailure_OtherError, Job.GetErrorDescription());
                    break;
                case TransferJobFailureReason.TIMEOUT:
                    transferInfo = string.Format(Localization.Hedge.TransferFailure_Timeout, Job.GetErrorDescription());
                    break;
            }

            return transferInfo;
        }

        /// <summary>
        /// The time left while the copy runs; empty before it starts and once it has ended. The
        /// progress is refreshed with it.
        /// </summary>
        private void SetETA()
        {
            // Read once so the check and the formatting use the same value.
            TimeSpan remaining = Job.ExpectedTimeRemaining;
            // Shown only while copying with time left; for example, a remaining time of zero
            // during Copying shows nothing.
            TransferETA = Job.Status == JobStatus.Copying && remaining > TimeSpan.Zero ? remaining.ToFormattedString() : string.Empty;
            // Because progress is refreshed here, Status and ExpectedTimeRemaining notifications
            // update the progress values as well.
            SetProgress();
        }

        /// <summary>
        /// The job raises no change of its progress, so it is read with each file and each new
        /// estimate. Changes may come from the job's thread; the bindings take them to the UI.
        /// </summary>
        private void SetProgress()
        {
            CopyProgress = Job.CopyProgress;
            ValidationProgress = Job.ValidationProgress;
            // The transferred and total byte counts fill the format's two placeholders in that
            // order, both formatted as file sizes.
            CopyInformation = string.Format(Localization.Hedge.CopyStatusCopying, Job.CurrentBytesTransferred.FormatAsExplorerFileSize(), Job.TotalBytesToProcess.FormatAsExplorerFileSize());
            // Reads Job.CopyProgress again instead of the value just stored.
            ProgressInformation = string.Format(Localization.Hedge.CopyStatusProgress, Job.CopyProgress);
        }

        /// <summary>
        /// The case strings must match the property names the job raises; any other name is
        /// ignored. CurrentFile refreshes the status text and progress, ExpectedTimeRemaining
        /// refreshes the ETA and progress, and Status refreshes the status text, ETA and progress.
        /// </summary>
        void TransferJob_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != null)
            {
                switch (e.PropertyName)
                {
                    case "CurrentFile":
                        SetTransferInfo();
                        SetProgress();
                        break;
                    case "ExpectedTimeRemaining":
                        SetETA();
                        break;
                    case "Status":
                        SetTransferInfo();
                        SetETA();
                        break;
                    case "TransferLogAvailable":
                        TransferInfoLinkActive = Job.TransferLogAvailable;
                        break;
                }
            }
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Job.Cancel(null);
        }

        private void ButtonDetailsClick(object sender, RoutedEventArgs e)
        {
            Job.ShowDestinationRootInExplorer();
        }

        private void TextStatus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Job.OpenTransferLog();
        }

        /// <summary>
        /// Unsubscribing lets the job stop holding this row through its event. The
        /// DataContextChanged handler stays attached, so a later data context would subscribe to a
        /// job again.
        /// </summary>
        public void Dispose()
        {
            if (Job != null)
            {
                Job.PropertyChanged -= TransferJob_PropertyChanged;
            }
            Job = null;
        }
    }

}
