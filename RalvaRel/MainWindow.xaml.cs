using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrateNix;
using BusinessLogic.Engine;
using CommandAutomation;
using IBusinessLogic.Alert;
using IBusinessLogic.Engine;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.TransferStartFailureInformation;
using LimeLM;
using log4net;
using Localization;
using MediaEngine;
using RalvaRel.Dialogs;
using RalvaRel.Interface;
using RalvaRel.Review;
using Resources.Types;
using Sparkle;
using Utilities.ExtendedClasses;

namespace RalvaRel
{
    /// <summary>
    /// The program's window: the drop zones of the sources and destinations and the pane of the
    /// unused disks, the transfers, the transport bar with its Transfer button, the clip review of
    /// the source that waits for one, and the menu of what has no other way in. It shows the
    /// engine's and the command automation's alerts, carries the licence state in its title, and
    /// serves the command automation (quit, restart, transfer view, licence actions).
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISFIEngine m_Engine = LANRINIAEngineProvider.Instance;

        private Solo_SettingsDialog m_SettingsDialog;

        /// <summary>
        /// The source the clip review shows; each source gets a review of its own.
        /// </summary>
        private Node m_ClipReviewNode;

        /// <summary>
        /// Set once quitting is decided, so closing the window goes through.
        /// </summary>
        private bool m_Closing;

        public MainWindow()
        {
            InitializeComponent();

            // The lists are the engine's own: the drop zones and the pane hand them back to it
            // with each drop.
            SourcesDropZone.Description = Hedge.DropZoneSource;
            SourcesDropZone.ItemTemplate = CreateNodeTemplate(SourcesDropZone);
            SourcesDropZone.NodeItemsControl.ItemsSource = m_Engine.Sources;
            DestinationsDropZone.Description = Hedge.DropZoneDestination;
            DestinationsDropZone.ItemTemplate = CreateNodeTemplate(DestinationsDropZone);
            DestinationsDropZone.NodeItemsControl.ItemsSource = m_Engine.Destinations;
            DiskPane.NodeItemsControl.ItemsSource = m_Engine.Unused;
            DiskPane.SwitchPaneClicked += (sender, e) => ShowTransferView(true);
            TransfersList.ItemsSource = m_Engine.Transfers;

            TransportPane.ShowSettingDialogDelegate = tab => ShowSettingsDialog(tab);
            TransferButton.Content = Hedge.TransportButtonAdd;

            m_Engine.PropertyChanged += Engine_PropertyChanged;
            m_Engine.UserAlertEvent += Engine_UserAlertEvent;
            m_Engine.ClipReviews.CollectionChanged += ClipReviews_CollectionChanged;
            LANRINIAAlertProvider.Instance.AlertEvent += AlertProvider_AlertEvent;
            if (LimeLMProvider.Instance is LimeLMProvider limeLMProvider)
            {
                limeLMProvider.LicenseOrTrialChangedEvent += (sender, e) => Dispatcher.BeginInvoke(new Action(SetTitle));
            }

            // Commands from a second instance arrive on the pipe's thread: the delegates go to the
            // UI thread.
            CommandAutomationProvider.Instance.CloseApplicationDelegate = (restart, force) => Dispatcher.BeginInvoke(new Action(() => CloseApplication(restart, force)));
            CommandAutomationProvider.Instance.ShowTransferViewDelegate = show => Dispatcher.Invoke(() => ShowTransferView(show));
            CommandAutomationProvider.Instance.ActivateLicenseDelegate = key => Dispatcher.Invoke(() => ActivateLicense(key));
            CommandAutomationProvider.Instance.DeactivateLicenseDelegate = () => Dispatcher.BeginInvoke(new Action(() => ShowSettingsDialog("License").DeactivateLicense()));
            CommandAutomationProvider.Instance.RequestTrialLicenseDelegate = email => Dispatcher.BeginInvoke(new Action(() => ShowSettingsDialog("License").RequestTrialLicense(email)));

            SetTitle();
            SetTransferButton();
            ShowClipReview();

            // The connected disks come to the unused disks, and disks plugged in later follow.
            if (!m_Engine.DrivesLoaded)
            {
                m_Engine.LoadDrives(false);
            }
        }

        #region Licence

        /// <summary>
        /// Activates the key through the settings dialog, which asks for a key when none is given
        /// (the onboarding's activate link).
        /// </summary>
        public Task<bool> ActivateLicense(string key)
        {
            return ShowSettingsDialog("License").ActivateLicense(key);
        }

        /// <summary>
        /// The title tells the licence type and, in a trial, the days left, as the licensing
        /// reports them.
        /// </summary>
        private void SetTitle()
        {
            AssemblyName program = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            string version = program.Version.ToString(2);
            bool pro = SettingProvider.Instance.LicenseType == LicenseType.Pro;
            string title = string.Format(pro ? Hedge.MainWindowTitlePro : Hedge.MainWindowTitle, program.Name, version);

            LimeLicenseInformation license = LimeLMProvider.Instance.LicenseInformation;
            if (license?.LicenseState == LicenseState.Trial)
            {
                title += " - " + (license.TrialDaysLeft == 1 ? Hedge.TrialRibbon1DayLeft : string.Format(Hedge.TrialRibbonDays, license.TrialDaysLeft) + " " + Hedge.TrialRibbonLeft);
            }

            Title = title;
            if (Application.Current != null)
            {
                Icon = pro ? UIDefines.AppIconPro : UIDefines.AppIcon;
            }
        }

        /// <summary>
        /// The one settings dialog, at the tab asked for (null keeps its tab).
        /// </summary>
        private ISettingsDialog ShowSettingsDialog(string tab)
        {
            if (m_SettingsDialog == null)
            {
                m_SettingsDialog = new Solo_SettingsDialog();
                try
                {
                    m_SettingsDialog.Owner = this;
                }
                catch (InvalidOperationException)
                {
                    // This window is not shown yet (activation from the onboarding at start).
                    m_SettingsDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                m_SettingsDialog.Closed += (sender, e) =>
                {
                    (sender as Solo_SettingsDialog)?.Dispose();
                    m_SettingsDialog = null;
                };
            }

            if (tab != null)
            {
                m_SettingsDialog.SelectTab(tab);
            }

            m_SettingsDialog.Show();
            m_SettingsDialog.Activate();
            return m_SettingsDialog;
        }

        #endregion

        #region Disks and transfers

        /// <summary>
        /// The tiles of a drop zone start their drags through the zone.
        /// </summary>
        private static DataTemplate CreateNodeTemplate(DropZone dropZone)
        {
            var nodeEntity = new FrameworkElementFactory(typeof(NodeEntity));
            nodeEntity.AddHandler(MouseMoveEvent, new MouseEventHandler(dropZone.NodeEntity_MouseMove));
            nodeEntity.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(dropZone.NodeEntity_MouseLeftButtonDown));
            nodeEntity.AddHandler(GiveFeedbackEvent, new GiveFeedbackEventHandler(dropZone.NodeEntity_GiveFeedback));
            return new DataTemplate { VisualTree = nodeEntity };
        }

        private void Engine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISFIEngine.TransferPossible) || e.PropertyName == nameof(ISFIEngine.NewTransfersCount))
            {
                Dispatcher.BeginInvoke(new Action(SetTransferButton));
            }
        }

        /// <summary>
        /// The button counts the source-destination pairs a transfer would start.
        /// </summary>
        private void SetTransferButton()
        {
            int count = m_Engine.NewTransfersCount;
            TransferButton.IsEnabled = m_Engine.TransferPossible;
            TransferButton.Content = count == 0 ? Hedge.TransportButtonAdd
                : count == 1 ? Hedge.TransportButtonAdd1Transfer
                : string.Format(Hedge.TransportButtonTransfers, count);
        }

        /// <summary>
        /// Starts the new pairs when nothing blocks them, and shows the transfers; otherwise tells
        /// why not. Sources that wait for a review stay in the transport bar's review or the clip
        /// review (both over the views) until it is done and Transfer is pressed again.
        /// </summary>
        private void TransferButton_Click(object sender, RoutedEventArgs e)
        {
            CanNotStartTransferInformation information = m_Engine.ValidateTransferPossible();
            if (information != null)
            {
                new StartTransferFailureDialog(information) { Owner = this }.ShowDialog();
                return;
            }

            m_Engine.Transfer();
            ShowTransferView(true);
        }

        /// <summary>
        /// Switches between the transfers and the disks.
        /// </summary>
        public void ShowTransferView(bool show)
        {
            TransferView.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            DiskView.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        private void GotoDisks_Click(object sender, RoutedEventArgs e)
        {
            ShowTransferView(false);
        }

        private void ClipReviews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowClipReview));
        }

        /// <summary>
        /// The first source waiting for its clip review gets a new review; the review hides when
        /// none waits. The review needs the media engine: when it is not installed, its updater
        /// is offered first.
        /// </summary>
        private void ShowClipReview()
        {
            Node node = m_Engine.ClipReviews.FirstOrDefault();
            if (node == m_ClipReviewNode)
            {
                return;
            }

            m_ClipReviewNode = node;
            if (node == null)
            {
                ClipReviewHost.Child = null;
                ClipReviewHost.Visibility = Visibility.Collapsed;
                return;
            }

            if (!MediaEngineProvider.Instance.MediaEngineInstalled)
            {
                new RalvaRel.Sparkle.LPME_DownloadProgressDialog(SparkleProvider.Instance.GetMediaEngineUpdater(null)).ShowDialog(this);
            }

            ClipReviewHost.Child = new ClipReview { DataContext = node };
            ClipReviewHost.Visibility = Visibility.Visible;
        }

        #endregion

        #region Alerts

        private void Engine_UserAlertEvent(object sender, string title, string description, Tuple<string, bool, Action>[] buttons, Tuple<bool, Action> alertOptOut)
        {
            AlertDialog.Show(this, title, description, buttons, alertOptOut);
        }

        /// <summary>
        /// Alerts asked as dialog and as inline alert are both shown as alert dialog.
        /// </summary>
        private void AlertProvider_AlertEvent(object sender, string title, string description, bool showAsDialog, Tuple<string, bool, Action>[] buttons)
        {
            AlertDialog.Show(this, title, description, buttons);
        }

        #endregion

        #region Menu

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettingsDialog(null);
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            CloseApplication(false, false);
        }

        private void EjectAllDisks_Click(object sender, RoutedEventArgs e)
        {
            if (AlertDialog.ShowDialog(this, Hedge.WarningOnEjectAllDisksTitle, Hedge.WarningOnEjectAllDisksDescription, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                m_Engine.EjectDisks(true, true, true);
            }
        }

        private void EjectSources_Click(object sender, RoutedEventArgs e)
        {
            m_Engine.EjectDisks(true, false, false);
        }

        private void EjectDestinations_Click(object sender, RoutedEventArgs e)
        {
            if (AlertDialog.ShowDialog(this, Hedge.WarningOnEjectDestinationsTitle, Hedge.WarningOnEjectDestinationsDescription, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                m_Engine.EjectDisks(false, true, false);
            }
        }

        /// <summary>
        /// Sources and destinations go back to the unused disks, without their folders and labels.
        /// </summary>
        private void ResetDisks_Click(object sender, RoutedEventArgs e)
        {
            if (AlertDialog.ShowDialog(this, Hedge.ResetAllDisksConfirmationTitle, Hedge.ResetAllDisksConfirmationDescription1, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                m_Engine.ResetNodes();
            }
        }

        /// <summary>
        /// The visible disks, each of which can be hidden, are read each time the menu opens.
        /// </summary>
        private void HideDiskMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != HideDiskMenu)
            {
                return;
            }

            List<Drive> visibleDrives = new[] { m_Engine.Unused, m_Engine.Sources, m_Engine.Destinations }
                .SelectMany(nodeList => nodeList.ToList())
                .Select(node => node.Drive)
                .Where(drive => drive != null)
                .Distinct()
                .ToList();

            // A new menu each time, as its list is filled when it is loaded.
            HideDiskMenu.Items.Clear();
            HideDiskMenu.Items.Add(new VisibleDisksMenu { DataContext = visibleDrives });
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            SparkleProvider.Instance.UpdateToLatestVersion(Dispatcher);
        }

        /// <summary>
        /// Saves the log of this session where the user chooses.
        /// </summary>
        private void SaveSupportLog_Click(object sender, RoutedEventArgs e)
        {
            string path = WpfDialogs.SaveFileDialog(Hedge.SaveSessionloggingDialogTitle, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Dispatcher, "Hedge.log");
            if (path == null)
            {
                return;
            }

            try
            {
                System.IO.File.WriteAllText(path, SentryLogAttachment.SessionLog);
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Could not save the support log to {path}: {ex.Message}");
                AlertDialog.ShowDialog(this, Hedge.UnexpectedErrorTitle, ex.Message, MessageBoxButton.OK);
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // The build as the program stores it at start, "20.3 (5) - α": the version, then the revision.
            string build = SettingProvider.Instance.GetSetting("BuildVersion").GetValue<string>();
            AboutDialog about = new AboutDialog { Owner = this };
            about.Version.Text = build.Split(' ')[0];
            about.Type.Text = SettingProvider.Instance.LicenseType.ToString();
            about.Revision.Text = build.Substring(about.Version.Text.Length).Trim();
            about.ShowDialog();
        }

        #endregion

        #region Closing

        /// <summary>
        /// Quits (restart: starts the program again once this one is gone). Unless forced, running
        /// jobs are only cancelled when the user agrees; then the media engine is quit.
        /// </summary>
        public async void CloseApplication(bool restart, bool force)
        {
            if (m_Closing)
            {
                return;
            }

            if (!force && m_Engine.EngineState != EngineState.IDLE
                && AlertDialog.ShowDialog(this, Hedge.WarningOnQuitTitle, Hedge.WarningOnQuitDescription, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            m_Closing = true;
            m_Logger.Info(restart ? "Restarting" : "Quitting");
            if (restart)
            {
                // Started once the dispatcher has shut down, also when the program is shut down
                // before the jobs are cancelled (a restart asked for before the window is shown).
                // The new instance waits for this one to release the single-instance mutex.
                Dispatcher.ShutdownFinished += (sender, e) => Process.Start(Assembly.GetEntryAssembly().Location, "restart");
            }

            await m_Engine.CancelAllJobs();
            MediaEngineProvider.Instance.QuitMediaEngine();
            Application.Current.Shutdown();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!m_Closing)
            {
                e.Cancel = true;
                Dispatcher.BeginInvoke(new Action(() => CloseApplication(false, false)));
            }
        }

        #endregion
    }
}
