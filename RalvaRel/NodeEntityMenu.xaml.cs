using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BrateNix;
using BusinessLogic.Engine;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Exceptions;
using log4net;
using Localization;
using RalvaRel.Dialogs;
using RalvaRel.UiUtils;
using Utilities.ExtendedClasses;

namespace RalvaRel
{
    /// <summary>
    /// The menu of a disk tile (DataContext: the tile's Node): move the node to the sources,
    /// destinations or unused disks, choose folders of its drive (recent ones, or browsed), add or
    /// clear its label, open it in Explorer, eject or hide its drive. The tile holds it twice: as
    /// its "..." button, and as its context menu (SetAsContextMenu, ShowMenu).
    /// </summary>
    public partial class NodeEntityMenu : UserControl
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set once the items have moved to a context menu.
        /// </summary>
        private ContextMenu m_ContextMenu;

        /// <summary>
        /// Raised by "Add label"; the tile starts editing the label.
        /// </summary>
        public event EventHandler EditDiskLabelClicked;

        public NodeEntityMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tile's node; null while the tile shows none (a tile whose item left its list has the
        /// disconnected placeholder).
        /// </summary>
        private Node Node => DataContext as Node;

        #region Menu

        /// <summary>
        /// Moves the items into a context menu that ShowMenu opens at the mouse, and hides the "..."
        /// button. Later calls do nothing.
        /// </summary>
        public void SetAsContextMenu()
        {
            if (m_ContextMenu != null)
            {
                return;
            }

            m_ContextMenu = new ContextMenu();
            m_ContextMenu.Opened += (sender, e) => SetMenuStates();
            List<object> items = MenuRoot.Items.Cast<object>().ToList();
            MenuRoot.Items.Clear();
            items.ForEach(item => m_ContextMenu.Items.Add(item));
            Menu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the items: as a context menu at the mouse, or below the "..." button.
        /// </summary>
        public void ShowMenu()
        {
            if (Node == null)
            {
                return;
            }

            if (m_ContextMenu != null)
            {
                m_ContextMenu.PlacementTarget = this;
                m_ContextMenu.Placement = PlacementMode.MousePoint;
                m_ContextMenu.IsOpen = true;
            }
            else
            {
                MenuRoot.IsSubmenuOpen = true;
            }
        }

        private void MenuRoot_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == MenuRoot)
            {
                SetMenuStates();
            }
        }

        /// <summary>
        /// Offers what the node's place allows: a move the engine would refuse is disabled, a
        /// destination gets no label, and a label is added or cleared as the node has one.
        /// </summary>
        private void SetMenuStates()
        {
            Node node = Node;
            bool hasNode = node != null;
            var engine = LANRINIAEngineProvider.Instance;

            SetAsSourceItem.IsEnabled = hasNode && node.Location != NodeLocation.SOURCES && engine.IsDropAllowed(engine.Sources, node, null);
            SetAsDestinationItem.IsEnabled = hasNode && node.Location != NodeLocation.DESTINATIONS && engine.IsDropAllowed(engine.Destinations, node, null);
            SetAsUnusedItem.IsEnabled = hasNode && node.Location != NodeLocation.UNUSED;

            SetSourceFolderItem.IsEnabled = hasNode;
            SetDestinationFolderItem.IsEnabled = hasNode && !node.Drive.WriteProtected;
            if (hasNode)
            {
                FillFolderMenu(SetSourceFolderItem, true, node);
                FillFolderMenu(SetDestinationFolderItem, false, node);
            }

            bool customLabel = hasNode && node.LabelType == LabelType.CUSTOM;
            AddDiskLabelItem.Visibility = customLabel ? Visibility.Collapsed : Visibility.Visible;
            AddDiskLabelItem.IsEnabled = hasNode && node.Location != NodeLocation.DESTINATIONS;
            ClearDiskLabelItem.Visibility = customLabel ? Visibility.Visible : Visibility.Collapsed;

            EjectItem.IsEnabled = hasNode && node.Drive.IsEjectable;
            HideItem.IsEnabled = hasNode;
        }

        /// <summary>
        /// The recent source or destination folders that are on the node's drive, then Browse and
        /// Clear recents.
        /// </summary>
        private void FillFolderMenu(MenuItem folderMenu, bool source, Node node)
        {
            folderMenu.Items.Clear();

            List<string> recents = source ? SettingProvider.Instance.RecentSources : SettingProvider.Instance.RecentDestinations;
            List<string> foldersOnDrive = recents.Select(recent => LongPath.Path.Combine(node.Drive.Name, recent)).Where(LongPath.Directory.Exists).ToList();
            if (foldersOnDrive.Count > 0)
            {
                folderMenu.Items.Add(new MenuItem { Header = Hedge.NodeEntityMenuRecentFolders, IsEnabled = false });
                foreach (string folder in foldersOnDrive)
                {
                    // A TextBlock header, so an underscore in the path is not taken as access key.
                    var folderItem = new MenuItem { Header = new TextBlock { Text = folder } };
                    folderItem.Click += (sender, e) => SetFolders(source, new[] { folder });
                    folderMenu.Items.Add(folderItem);
                }

                folderMenu.Items.Add(new Separator());
            }

            var browseItem = new MenuItem { Header = Hedge.NodeEntityMenuBrowseFolder };
            browseItem.Click += (sender, e) => SetFolders(source, WpfDialogs.SelectItemsDialog(true, node.Drive.Name, source, Dispatcher));
            folderMenu.Items.Add(browseItem);

            var clearRecentsItem = new MenuItem { Header = Hedge.NodeEntityMenuClearRecents, IsEnabled = recents.Count > 0 };
            clearRecentsItem.Click += (sender, e) =>
            {
                if (source)
                {
                    SettingProvider.Instance.ClearRecentSources();
                }
                else
                {
                    SettingProvider.Instance.ClearRecentDestinations();
                }
            };
            folderMenu.Items.Add(clearRecentsItem);
        }

        #endregion

        #region Actions

        private void SetAsSource_Click(object sender, RoutedEventArgs e)
        {
            MoveNode(LANRINIAEngineProvider.Instance.Sources);
        }

        private void SetAsDestination_Click(object sender, RoutedEventArgs e)
        {
            MoveNode(LANRINIAEngineProvider.Instance.Destinations);
        }

        private void SetAsUnused_Click(object sender, RoutedEventArgs e)
        {
            MoveNode(LANRINIAEngineProvider.Instance.Unused);
        }

        /// <summary>
        /// The node takes the folders (all on its drive; none when the dialog was cancelled) and
        /// goes to the sources or destinations.
        /// </summary>
        private void SetFolders(bool source, string[] folders)
        {
            Node node = Node;
            if (node == null || folders == null || folders.Length == 0)
            {
                return;
            }

            if (folders.Any(folder => !folder.StartsWith(node.Drive.Name, StringComparison.OrdinalIgnoreCase)))
            {
                AlertDialog.ShowDialog(this, Hedge.WarningOnWrongFoldersTitle, Hedge.WarningOnWrongFoldersDescription, MessageBoxButton.OK);
                return;
            }

            node.Paths = folders;
            MoveNode(source ? LANRINIAEngineProvider.Instance.Sources : LANRINIAEngineProvider.Instance.Destinations);
        }

        /// <summary>
        /// Hands the node to the engine as if it were dropped on the list; a refusal is shown.
        /// </summary>
        private void MoveNode(AsyncObservableCollection<Node> nodeList)
        {
            Node node = Node;
            if (node == null)
            {
                return;
            }

            try
            {
                LANRINIAEngineProvider.Instance.HandleDroppedNode(nodeList, node, new string[0]);
            }
            catch (InvalidNodeException ex)
            {
                AlertDialog.ShowDialog(this, Hedge.WindowErrorInvalidNodeTitle, UserMessageBuilder.HandleInvalidNodeException(ex), MessageBoxButton.OK);
            }
        }

        private void AddDiskLabel_Click(object sender, RoutedEventArgs e)
        {
            EditDiskLabelClicked?.Invoke(this, EventArgs.Empty);
        }

        private void ClearDiskLabel_Click(object sender, RoutedEventArgs e)
        {
            if (Node != null)
            {
                Node.CustomLabel = null;
            }
        }

        private void OpenInExplorer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Node?.ShowInExplorer();
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Could not open {Node?.DisplayLabel} in Explorer: {ex.Message}");
            }
        }

        private void Eject_Click(object sender, RoutedEventArgs e)
        {
            if (Node != null && !Node.Drive.Eject(out string message))
            {
                AlertDialog.ShowDialog(this, Hedge.ErrorEjectTitle, message, MessageBoxButton.OK);
            }
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            LANRINIAEngineProvider.Instance.HideDisk(Node?.Drive);
        }

        /// <summary>
        /// Any press on the menu clears the new-drive mark before the menu opens.
        /// </summary>
        private void Menu_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Node != null)
            {
                Node.Drive.IsNewDrive = false;
            }
        }

        #endregion
    }
}
