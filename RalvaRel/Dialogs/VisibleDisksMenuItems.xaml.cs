/*
 * Menu item that shows its items through a ListView taken from its own visual tree, applying an
 * item template from its resources and rebinding the items each time it loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BusinessLogic.Engine;
using IBusinessLogic.Entities.Nodes;
using EventLogging;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Interaction logic for VisibleDisksMenuItems.xaml
    /// </summary>
    public partial class VisibleDisksMenuItems : MenuItem
    {
        private ListView m_ListView;

        public VisibleDisksMenuItems()
        {
            InitializeComponent();
            Loaded += MenuItems_Loaded;
        }

        protected void MenuItems_Loaded(object sender, RoutedEventArgs e)
        {
            // The ListView is looked up once, as the first child of the first visual child, and
            // then cached; before the template is applied there are no children and nothing is
            // done.
            if (VisualTreeHelper.GetChildrenCount(this) > 0 && m_ListView == null)
            {
                m_ListView = (ListView)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(this, 0), 0);
                m_ListView.ItemTemplate = Resources["ListViewItemTemplate"] as DataTemplate;
            }

            if (m_ListView != null)
            {
                // Clearing ItemsSource before reassigning it forces the list to regenerate, so
                // changes to the same collection since the last load show up.
                m_ListView.ItemsSource = null;
                m_ListView.ItemsSource = ItemsSource;
            }
        }
    }
}
