/*
 * Drives NetSparkle with no window by acting as its UI factory, update form and progress window,
 * turning its callbacks into UpdateDownloadStateChanged events and a tracked DownloadState. The
 * usual order is: CheckforUpdate until Detected, DownloadLatestVersion to answer the update form,
 * progress events until Ready, then UpdateToLatestVersion. CurrentItem is filled when NetSparkle
 * creates the form, and the downloaded path is kept for subclasses. Dispose detaches the handlers
 * attached in the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Reflection;
using NetSparkle;
using NetSparkle.Enums;
using NetSparkle.Interfaces;
using Resources.Types;

namespace Sparkle.Updaters
{
    public class SparkleUpdater : IUIFactory, IUpdateAvailable, IDownloadProgress, ISparkleUpdater
    {
        private NetSparkle.Sparkle m_NetSparkle;
        /// <summary>
        /// Set only by M_NetSparkle_FinishedDownloading and read by subclasses that run the
        /// installer themselves.
        /// </summary>
        protected string m_DownloadPath;

        public event UpdateDownloadEventHandler UpdateDownloadStateChanged;
        public event UpdateInstalledEventHandler UpdateInstalledStateChanged;

        public DownloadState DownloadState { get; private set; }

        /// <summary>
        /// Creates an instance of <see cref="SparkleUpdater"/>.
        /// </summary>
        public SparkleUpdater(string appCast, string dsaKey, string referenceAssembly = null)
        {
            // Passing this as the last argument makes NetSparkle build its forms through the
            // IUIFactory members below. With no referenceAssembly, the location of the assembly
            // holding this class is used.
            m_NetSparkle = new NetSparkle.Sparkle(appCast, null, SecurityMode.DSA, dsaKey, referenceAssembly ?? Assembly.GetExecutingAssembly().Location, this);
            m_NetSparkle.SecurityProtocolType = SecurityProtocolType.Tls12;

            DownloadState = DownloadState.NotStarted;

            // Attach netsparkle events
            m_NetSparkle.UpdateDetected += M_NetSparkle_UpdateDetected;
            m_NetSparkle.StartedDownloading += M_NetSparkle_StartedDownloading;
            m_NetSparkle.FinishedDownloading += M_NetSparkle_FinishedDownloading;
            m_NetSparkle.DownloadCanceled += M_NetSparkle_DownloadCanceled;
            m_NetSparkle.DownloadedFileIsCorrupt += M_NetSparkle_DownloadedFileIsCorrupt;
            m_NetSparkle.DownloadError += M_NetSparkle_DownloadError;
            m_NetSparkle.DownloadedFileReady += M_NetSparkle_DownloadedFileReady;
        }

        private void M_NetSparkle_UpdateDetected(object sender, UpdateDetectedEventArgs e)
        {
            DownloadState = DownloadState.Detected;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, null);
        }

        private void M_NetSparkle_DownloadedFileReady(AppCastItem item, string downloadPath)
        {
            DownloadState = DownloadState.Ready;
            // Reports Ready at 100% like FinishedDownloading, but does not store the path in
            // m_DownloadPath.
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, new ProgressChangedEventArgs(100, downloadPath));
        }

        private void M_NetSparkle_DownloadError(string path)
        {
            DownloadState = DownloadState.Error;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, null);
        }

        /// <summary>
        /// A corrupt file is reported the same way as a download error, with no progress arguments.
        /// </summary>
        private void M_NetSparkle_DownloadedFileIsCorrupt(AppCastItem item, string downloadPath)
        {
            DownloadState = DownloadState.Error;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, null);
        }

        private void M_NetSparkle_DownloadCanceled(string path)
        {
            DownloadState = DownloadState.Cancelled;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, null);
        }

        private void M_NetSparkle_FinishedDownloading(string path)
        {
            m_DownloadPath = path;
            DownloadState = DownloadState.Ready;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, new ProgressChangedEventArgs(100, path));
        }

        private void M_NetSparkle_StartedDownloading(string path)
        {
            DownloadState = DownloadState.InProgress;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, new ProgressChangedEventArgs(0, path));
        }

        public void CancelDownload()
        {
            // The state returns to Detected before cancelling so the detected update can be
            // downloaded again. If NetSparkle then raises DownloadCanceled, that handler sets
            // Cancelled.
            DownloadState = DownloadState.Detected;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, null);
            m_NetSparkle.CancelFileDownload();
        }

        public void CheckforUpdate()
        {
            // Results come back through UpdateDetected and CreateSparkleForm, not through any
            // shown message.
            m_NetSparkle.CheckForUpdatesQuietly();
        }

        public void DownloadLatestVersion()
        {
            // Raises UserResponded as if the update form had been answered; the answer it carries
            // is Result, which is always InstallUpdate.
            UserResponded?.Invoke(this, new EventArgs());
        }

        public virtual void UpdateToLatestVersion()
        {
            // Hands NetSparkle the item stored by CreateSparkleForm; if no form has been created
            // yet, CurrentItem is null.
            m_NetSparkle.RunUpdate(CurrentItem);
        }

        protected void OnUpdateInstalledStateChanged(InstallationState installationState)
        {
            UpdateInstalledStateChanged?.Invoke(this, installationState);
        }

        public IDownloadProgress CreateProgressWindow(AppCastItem item, Icon applicationIcon)
        {
            // The progress window is this object, so NetSparkle's progress calls land in
            // OnDownloadProgressChanged.
            return this;
        }

        public IUpdateAvailable CreateSparkleForm(NetSparkle.Sparkle sparkle, AppCastItem[] updates, Icon applicationIcon, bool isUpdateAlreadyDownloaded = false)
        {
            // Only the first update is kept; an empty array throws IndexOutOfRangeException.
            CurrentItem = updates[0];
            return this;
        }

        /// <summary>
        /// These window, message and toast members do nothing because no UI is shown; callers see
        /// state only through the events.
        /// </summary>
        public void Init()
        {
        }

        public void ShowCannotDownloadAppcast(string appcastUrl, Icon applicationIcon = null)
        {
        }

        public void ShowDownloadErrorMessage(string message, string appcastUrl, Icon applicationIcon = null)
        {
        }

        public void ShowToast(AppCastItem[] updates, Icon applicationIcon, Action<AppCastItem[]> clickHandler)
        {
        }

        public void ShowUnknownInstallerFormatMessage(string downloadFileName, Icon applicationIcon = null)
        {
        }

        public void ShowVersionIsSkippedByUserRequest(Icon applicationIcon = null)
        {
        }

        public void ShowVersionIsUpToDate(Icon applicationIcon = null)
        {
        }

        /// <summary>
        /// The fixed answer of the hidden update form: install.
        /// </summary>
        public UpdateAvailableResult Result => UpdateAvailableResult.InstallUpdate;

        public AppCastItem CurrentItem { get; private set; }

        public event EventHandler UserResponded;

        public void BringToFront()
        {
        }

        public void Close()
        {
        }

        public void HideReleaseNotes()
        {
        }

        public void HideRemindMeLaterButton()
        {
        }

        public void HideSkipButton()
        {
        }

        public void Show()
        {
        }

        public event EventHandler InstallAndRelaunch;

        public bool DisplayErrorMessage(string errorMessage)
        {
            return true;
        }

        public void FinishedDownloadingFile(bool isDownloadedFileValid)
        {
        }

        public void ForceClose()
        {
        }

        /// <summary>
        /// Every progress report, repeats included, re-sends InProgress with NetSparkle's progress
        /// arguments.
        /// </summary>
        public void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadState = DownloadState.InProgress;
            UpdateDownloadStateChanged?.Invoke(this, DownloadState, e);
        }

        public void SetDownloadAndInstallButtonEnabled(bool shouldBeEnabled)
        {
        }

        public bool ShowDialog()
        {
            return true;
        }

        /// <summary>
        /// Removes the seven handlers that the constructor attached.
        /// </summary>
        public void Dispose()
        {
            // Detach netsparkle events
            m_NetSparkle.UpdateDetected -= M_NetSparkle_UpdateDetected;
            m_NetSparkle.StartedDownloading -= M_NetSparkle_StartedDownloading;
            m_NetSparkle.FinishedDownloading -= M_NetSparkle_FinishedDownloading;
            m_NetSparkle.DownloadCanceled -= M_NetSparkle_DownloadCanceled;
            m_NetSparkle.DownloadedFileIsCorrupt -= M_NetSparkle_DownloadedFileIsCorrupt;
            m_NetSparkle.DownloadError -= M_NetSparkle_DownloadError;
            m_NetSparkle.DownloadedFileReady -= M_NetSparkle_DownloadedFileReady;
        }
    }
}
