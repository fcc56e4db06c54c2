/*
 * A modal window that walks the user through an update with an updater: checking, downloading,
 * then installing. It exposes Percentage, ErrorMessage and DownloadState for binding. The
 * constructor subscribes to the updater's download and installation events and starts a check at
 * once. Download events update the percentage and re-announce DownloadState, while installation
 * events are moved onto the dispatcher to toggle the buttons and the error text. CloseUpdater is
 * the way out after a finished download, an install or Cancel: it unsubscribes, disposes the
 * updater and clears the field, so any installation event still queued is ignored.
 */
namespace RalvaRel.Sparkle {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Resources.Types;
    using global::Sparkle;

    public partial class LPME_DownloadProgressDialog : INotifyPropertyChanged {
        /// <summary>
        /// Owned by the dialog from construction until CloseUpdater disposes it and sets it to
        /// null. The installation handler tests for null to tell that the dialog has already
        /// closed.
        /// </summary>
        private ISparkleUpdater m_SparkleUpdater;
        private int m_Percentage;
        private string m_ErrorMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter raises PropertyChanged only on a real change, so repeated progress reports
        /// with the same percentage cause no rebinding; ErrorMessage follows the same rule.
        /// </summary>
        public int Percentage {
            get { return m_Percentage; }
            set {
                if (value != m_Percentage) {
                    m_Percentage = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string ErrorMessage {
            get { return m_ErrorMessage; }
            set {
                if (value != m_ErrorMessage) {
                    m_ErrorMessage = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Has no backing field and is read live from the updater, so its change notification has
        /// to be raised by name from the download handler.
        /// </summary>
        public DownloadState DownloadState {
            get { return m_SparkleUpdater.DownloadState; }
        }

        /// <summary>
        /// Handlers are attached before CheckforUpdate, so state changes caused by that first check
        /// already reach the dialog.
        /// </summary>
        public LPME_DownloadProgressDialog(ISparkleUpdater sparkleUpdater) {
            InitializeComponent();

            m_SparkleUpdater = sparkleUpdater;
            m_SparkleUpdater.UpdateDownloadStateChanged += M_SparkleUpdater_UpdateDownloadStateChanged;
            m_SparkleUpdater.UpdateInstalledStateChanged += M_SparkleUpdater_UpdateInstalledStateChanged;
            m_SparkleUpdater.CheckforUpdate();
        }

        /// <summary>
        /// With no owner, or when Window.GetWindow throws InvalidOperationException, the dialog is
        /// centred on screen instead of being parented to the owner's window.
        /// </summary>
        public bool? ShowDialog(DependencyObject owner) {
            if (owner == null) {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            } else {
                try {
                    this.Owner = Window.GetWindow(owner);
                } catch (InvalidOperationException) {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            return ShowDialog();
        }

        private void M_SparkleUpdater_UpdateDownloadStateChanged(object sender, DownloadState downloadState, ProgressChangedEventArgs progressChangedEventArgs) {
            // Progress arguments can be null; then the last percentage is kept and only
            // DownloadState is re-announced.
            if (progressChangedEventArgs != null) {
                Percentage = progressChangedEventArgs.ProgressPercentage;
            }

            NotifyPropertyChanged(nameof(DownloadState));

            // A successful download closes the dialog with a false result; only an Installed state
            // closes it with true.
            if (downloadState == DownloadState.FinishedSuccessfully) {
                // Switch to dispatcher thread if we're not there already.
                this.Dispatcher.Invoke(() => {
                    CloseUpdater(false);
                });
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e) {
            // Each press acts on the updater's current state, so one OK button checks, downloads
            // or installs depending on where the flow stands.
            switch (m_SparkleUpdater.DownloadState) {
                case DownloadState.ReadyToCheck:
                    // Good to go.
                    m_SparkleUpdater.DownloadLatestVersion();
                    break;
                case DownloadState.Downloading:
                case DownloadState.Cancelled:
                    // Do noting, just waiting for the download to complete.
                    break;
                case DownloadState.Failed:
                case DownloadState.FinishedSuccessfully:
                    // The download failed or a new update has just been found.
                    m_SparkleUpdater.CheckforUpdate();
                    return;
                case DownloadState.Verified:
                    // The update has been downloaded and is ready to be installed.
                    UpdateToLatestVersion();
                    break;
            }
        }

        private void UpdateToLatestVersion() {
            // OK is disabled before the install starts so a second press cannot start it twice;
            // the installation handler enables it again on Cancelled or Error.
            ButtonOk.IsEnabled = false;
            m_SparkleUpdater.UpdateToLatestVersion();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            // Decline or close?
            if (m_SparkleUpdater.DownloadState == DownloadState.Downloading) {
                // Stop the download.
                m_SparkleUpdater.CancelDownload();
            } else {
                // Close the window.
                CloseUpdater(false);
            }
        }

        /// <summary>
        /// The installer runs on a thread of the updater, so this goes to the dispatcher. Installed
        /// closes the dialog; a cancelled or failed installation can be started again with OK.
        /// </summary>
        private void M_SparkleUpdater_UpdateInstalledStateChanged(object sender, InstallationState installationState) {
            this.Dispatcher.Invoke(() => {
                // After CloseUpdater the field is null, so an installation event that reaches the
                // dispatcher after the dialog closed does nothing.
                if (m_SparkleUpdater == null) {
                    return;
                }

                switch (installationState) {
                    case InstallationState.Start:
                    case InstallationState.Progress:
                        ButtonOk.IsEnabled = false;
                        ButtonCancel.IsEnabled = false;
                        DescriptionBlock.Text = global::Localization.Hedge.UpdaterOpenInstaller;
                        ErrorMessage = null;
                        break;
                    case InstallationState.Installed:
                        CloseUpdater(true);
                        break;
                    case InstallationState.Cancelled:
                    case InstallationState.Error:
                        ButtonOk.IsEnabled = true;
                        ButtonCancel.IsEnabled = true;
                        // Only Error shows a message; Cancelled clears any earlier one.
                        ErrorMessage = installationState == InstallationState.Error ? global::Localization.Hedge.UnexpectedErrorTitle : null;
                        break;
                }
            });
        }

        //On updater closed
        private void CloseUpdater(bool dialogResult) {
            // Unregister events.
            m_SparkleUpdater.UpdateDownloadStateChanged -= M_SparkleUpdater_UpdateDownloadStateChanged;
            // Both handlers are removed before disposal so the updater keeps no reference to this
            // closed window.
            m_SparkleUpdater.UpdateInstalledStateChanged -= M_SparkleUpdater_UpdateInstalledStateChanged;

            // Close window.
            ((IDisposable)m_SparkleUpdater).Dispose();
            m_SparkleUpdater = null;
            // Setting DialogResult ends the modal ShowDialog call and becomes its return value.
            this.DialogResult = dialogResult;
            Close();
        }

        /// <summary>
        /// CallerMemberName supplies the property name when called from a setter; the download
        /// handler passes the name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
