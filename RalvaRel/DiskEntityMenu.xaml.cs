/*
 * Context-menu control for one drive entry in a WPF view: it binds to itself and shows four enable
 * flags, which it recomputes whenever MenuType is assigned and announces through PropertyChanged.
 * Menu clicks send the attached drive to the engine singleton, which places it in the Sources,
 * Destinations or Drives list. The folder-picking clicks first open a folder dialog limited to the
 * drive, store the first chosen folder as the drive's PathToProcess, and pass any further folders
 * on to the engine. AttachedDrive must be set before any click or mouse handler runs, because each
 * one dereferences it.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using Microsoft.WindowsAPICodePack.Dialogs;

using BusinessLogic.Implementation;
using IBusinessLogic.Exceptions;

using Utilities.ExtendedClasses;
using Utilities.FileSystem;
using log4net;

namespace RalvaRel
{
    /// <summary>
    /// Interaction logic for DiskEntityMenu.xaml
    /// </summary>
    public partial class DiskEntityMenu : UserControl, INotifyPropertyChanged
    {
        #region [Constructor]

        /// <summary>
        /// DataContext is set to the control itself so the XAML bindings resolve against the flag
        /// properties below. MenuType is assigned after InitializeComponent so that its setter runs
        /// SetMenuStates, giving the UNUSED layout: Source, Destination and Edit Label enabled, Set
        /// As Unused disabled.
        /// </summary>
        public DiskEntityMenu()
        {
            this.InitializeComponent();
            this.DataContext = this;
            MenuType = DiskEntityMenuType.UNUSED;
        }

        #endregion [Constructor]

        #region [INotifyPropertyChanged]

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region [Properties]

        private IBusinessLogic.Entities.Drive.Drive m_AttachedDrive;

        /// <summary>
        /// A null assignment is ignored and the previous drive is kept. A non-null drive gets
        /// AttachedDrive_PropertyChanged attached to its own PropertyChanged event.
        /// </summary>
        public IBusinessLogic.Entities.Drive.Drive AttachedDrive
        {
            set
            {
                if (value != null)
                {
                    m_AttachedDrive = value;
                    this.AttachedDrive.PropertyChanged += new PropertyChangedEventHandler(this.AttachedDrive_PropertyChanged);
                }
            }
            get
            {
                return m_AttachedDrive;
            }
        }

        private DiskEntityMenuType m_MenuType;
        /// <summary>
        /// Each assignment, including one that repeats the current value, recomputes all enable
        /// flags through SetMenuStates.
        /// </summary>
        public DiskEntityMenuType MenuType
        {
            get
            {
                return m_MenuType;
            }
            set
            {
                m_MenuType = value;
                this.SetMenuStates();
            }
        }

        /// <summary>
        /// Each enable-flag setter raises PropertyChanged on every assignment, passing its own
        /// property name as a literal string so the XAML binding refreshes.
        /// </summary>
        private bool m_MenuItemDestinationEnabled = false;
        public bool MenuItemDestinationEnabled
        {
            get
            {
                return m_MenuItemDestinationEnabled;
            }
            set
            {
                m_MenuItemDestinationEnabled = value;
                this.NotifyPropertyChanged("MenuItemDestinationEnabled");
            }
        }
        private bool m_MenuItemSetAsUnusedEnabled = false;
        public bool MenuItemSetAsUnusedEnabled
        {
            get
            {
                return m_MenuItemSetAsUnusedEnabled;
            }
            set
            {
                m_MenuItemSetAsUnusedEnabled = value;
                this.NotifyPropertyChanged("MenuItemSetAsUnusedEnabled");
            }
        }
        private bool m_MenuItemSourceEnabled = false;
        public bool MenuItemSourceEnabled
        {
            get
            {
                return m_MenuItemSourceEnabled;
            }
            set
            {
                m_MenuItemSourceEnabled = value;
                this.NotifyPropertyChanged("MenuItemSourceEnabled");
            }
        }
        private bool m_MenuItemEditDiskLabelEnabled = false;
        public bool MenuItemEditDiskLabelEnabled
        {
            get
            {
                return m_MenuItemEditDiskLabelEnabled;
            }
            set
            {
                m_MenuItemEditDiskLabelEnabled = value;
                this.NotifyPropertyChanged("MenuItemEditDiskLabelEnabled");
            }
        }

        /// <summary>
        /// Raised with null event arguments. The control does not edit the label itself; its owner
        /// subscribes and does the editing.
        /// </summary>
        public event EventHandler EditDiskLabelClicked;


        public bool MenuItemEjectEnabled
        {
            get
            {
                return false;
            }
        }


        #endregion [Properties]

        #region [Private Variables]

        /// <summary>
        /// One logger per declaring type, resolved through reflection on the current method.
        /// </summary>
        private static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion [Private Variables]

        #region [Private/Protected Methods]

        private void AttachedDrive_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                string name = e.PropertyName;
                if (name == "TODOSETEJCTBUTTONSTATUS")
                {
                }
            }
        }

        /// <summary>
        /// The event is null when nothing has subscribed, so the check avoids invoking a null
        /// delegate. Every caller passes an explicit name, so the CallerMemberName default is not
        /// used here.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OpenInExplorerClick(object sender, RoutedEventArgs e)
        {
            this.AttachedDrive.ShowInExplorer();
        }

        private void EditDiskLabelClick(object sender, RoutedEventArgs e)
        {
            if (EditDiskLabelClicked != null)
            {
                EditDiskLabelClicked(this, null);
            }
        }

        private void EjectClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Each role disables the entry that would assign the role it already has, and Set As
        /// Unused is disabled only when the drive is already unused. DESTINATION additionally
        /// disables label editing. Any other enum value leaves the flags as they were. The method
        /// is virtual, so a derived menu can apply its own table.
        /// </summary>
        protected virtual void SetMenuStates()
        {
            switch (this.MenuType)
            {
                case DiskEntityMenuType.UNUSED:
                    {
                        this.MenuItemSetAsUnusedEnabled = false;
                        this.MenuItemSourceEnabled = true;
                        this.MenuItemDestinationEnabled = true;
                        this.MenuItemEditDiskLabelEnabled = true;
                        break;
                    }
                case DiskEntityMenuType.SOURCE:
                    {
                        this.MenuItemSetAsUnusedEnabled = true;
                        this.MenuItemSourceEnabled = false;
                        this.MenuItemDestinationEnabled = true;
                        this.MenuItemEditDiskLabelEnabled = true;
                        break;
                    }
                case DiskEntityMenuType.DESTINATION:
                    {
                        this.MenuItemSetAsUnusedEnabled = true;
                        this.MenuItemSourceEnabled = true;
                        this.MenuItemDestinationEnabled = false;
                        this.MenuItemEditDiskLabelEnabled = false;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// For example, if the user picks E:\A and E:\B, PathToProcess becomes E:\A and E:\B goes
        /// to the engine together with the Sources list. An empty result, meaning the dialog was
        /// cancelled or the selection was rejected, changes nothing.
        /// </summary>
        private void SetSourceFolderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] OpenedDirectories = this.OpenDirectoryDialog(true);

                if (OpenedDirectories.Length != 0)
                {
                    this.AttachedDrive.PathToProcess = OpenedDirectories[0];
                    OpenedDirectories = OpenedDirectories.Skip(1).ToArray();
                    this.HandleDroppedDrive(LANRINIAEngineProvider.Instance.LANRINIAEngineInterface.Sources, OpenedDirectories);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same flow as SetSourceFolderClick, except that the drive and the extra folders go to the
        /// Destinations list.
        /// </summary>
        private void SetDestinationFolderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] OpenedDirectories = this.OpenDirectoryDialog(true);

                if (OpenedDirectories.Length != 0)
                {
                    this.AttachedDrive.PathToProcess = OpenedDirectories[0];
                    OpenedDirectories = OpenedDirectories.Skip(1).ToArray();
                    this.HandleDroppedDrive(LANRINIAEngineProvider.Instance.LANRINIAEngineInterface.Destinations, OpenedDirectories);
                }
            }
            catch { }
        }

        /// <summary>
        /// No extra folders are passed, so HandleDroppedDrive uses an empty array.
        /// </summary>
        private void SetAsSourceFolderClick(object sender, RoutedEventArgs e)
        {
            this.HandleDroppedDrive(LANRINIAEngineProvider.Instance.LANRINIAEngineInterface.Sources);
        }

        private void SetAsDestinationFolderClick(object sender, RoutedEventArgs e)
        {
            this.HandleDroppedDrive(LANRINIAEngineProvider.Instance.LANRINIAEngineInterface.Destinations);
        }

        /// <summary>
        /// Returning the drive to the engine's general Drives list is what marks it as unused.
        /// </summary>
        private void SetAsUnusedClick(object sender, RoutedEventArgs e)
        {
            this.HandleDroppedDrive(LANRINIAEngineProvider.Instance.LANRINIAEngineInterface.Drives);
        }


        /// <summary>
        /// A null folder list is replaced by an empty array, so the engine always receives an
        /// array. Only InvalidDestinationException is caught and turned into an alert; any other
        /// exception reaches the calling handler.
        /// </summary>
        private void HandleDroppedDrive(AsyncObservableCollection<IBusinessLogic.Entities.Drive.Drive> driveList, string[] stringList = null)
        {
            if (stringList == null)
            {
                stringList = new string[0];
            }

            try
            {
                LANRINIAEngineProvider.Instance.LANRINIAEngineInterface.HandleDroppedDrive(driveList, this.AttachedDrive, stringList);
            }
            catch (InvalidDestinationException ex)
            {
                Windows.AlertDialog.Show(this, RalvaRel.Localization.Hedge.WindowErrorInvalidDestinationTitle,
                    UiUtils.UserMessageBuilder.HandleInvalidDestinationException(ex), MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// The dialog starts at the drive's PathToProcess when that path exists, and otherwise at
        /// the drive's Name, which also serves as the root every chosen folder must start with. An
        /// empty array is returned on cancel and also when any selected folder fails either check,
        /// so one bad folder rejects the whole selection. For example, with root E:\, choosing
        /// F:\Data shows a warning and returns no paths.
        /// </summary>
        protected String[] OpenDirectoryDialog(bool multiSelect)
        {
            String[] selectedPaths = new String[0];
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.Multiselect = multiSelect;
            dialog.AllowNonFileSystemItems = false;
            String root = this.AttachedDrive.Name;

            if (FileFolderHelper.FileOrFolderExists(this.AttachedDrive.PathToProcess))
                dialog.InitialDirectory = this.AttachedDrive.PathToProcess;
            else
                dialog.InitialDirectory = root;

            Action action = () =>
            {
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // Existence is checked through LongPath, so folders are also checked when
                    // their paths are long.
                    if (dialog.FileNames.Any(folder => !LongPath.Directory.Exists(folder)))
                    {
                        Windows.AlertDialog.Show(this, RalvaRel.Localization.Hedge.WarningOnWrongFoldersTitle, RalvaRel.Localization.Hedge.WarningOnMissingFoldersDescription, MessageBoxButton.OK);
                        return;
                    }

                    if (dialog.FileNames.Any(folder => !folder.StartsWith(root)))
                    {
                        Windows.AlertDialog.Show(this, RalvaRel.Localization.Hedge.WarningOnWrongFoldersTitle, RalvaRel.Localization.Hedge.WarningOnWrongFoldersDescription, MessageBoxButton.OK);
                        return;
                    }

                    selectedPaths = dialog.FileNames.ToArray();
                }
            };

            // Dispatcher.Invoke is synchronous: the dialog runs on the UI thread and selectedPaths
            // has been assigned by the time the next line returns it.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
            return selectedPaths;
        }

        #endregion [Private Methods]

        /// <summary>
        /// The preview, or tunnelling, mouse events reach the menu before its items handle the
        /// click, so any left or right press on the menu clears the drive's IsNewDrive flag.
        /// </summary>
        private void Menu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.AttachedDrive.IsNewDrive = false;
        }

        private void Menu_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.AttachedDrive.IsNewDrive = false;
        }
    }
}
