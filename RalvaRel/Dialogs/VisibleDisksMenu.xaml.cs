/*
 * Context menu control whose item handler asks the shared engine to hide the drive bound to the
 * clicked menu item.
 */
using BusinessLogic.Engine;
using IBusinessLogic.Entities.Nodes;
using System.Windows;
using System.Windows.Controls;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Interaction logic for VisibleDisksMenu.xaml
    /// </summary>
    public partial class VisibleDisksMenu : UserControl
    {
        public VisibleDisksMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses OriginalSource, so the drive comes from the menu item actually clicked rather than
        /// from the element the handler is attached to.
        /// </summary>
        private void AddDiskToHiddenList(object sender, RoutedEventArgs e)
        {
            LANRINIAEngineProvider.Instance.HideDisk((e.OriginalSource as MenuItem).DataContext as Drive);
        }
    }
}
