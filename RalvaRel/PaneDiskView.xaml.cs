/*
 * A WPF pane that lists nodes from its ItemsSource and handles drag and drop for them. An item
 * starts a drag from its mouse-move handler, measured from the point recorded on mouse-down, and
 * shows a UserControlAdorner that follows the cursor through GiveFeedback until the drag ends.
 * Drops of files or of dragged items are checked and carried out by LANRINIAEngineProvider against
 * the pane's node collection. A button raises SwitchPaneClicked for the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities;
using Resources.Types;
using Resources;
using LongPath;
using Media = System.Windows.Media;
using log4net;
using RalvaRel.Dialogs;
using Utilities.ExtendedClasses;
using Utilities.UserInterface;
using DataFormats = System.Windows.DataFormats;
using LogicalTreeHelper = System.Windows.LogicalTreeHelper;
using Path = LongPath.Path;
using BusinessLogic.Engine;
using System.Reflection;
using Localization;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Utilities.UserInterface.ViewElements;



namespace RalvaRel
{
    public partial class PaneDiskView : UserControl, IViewPanel
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Last mouse position relative to the pane, set on mouse-down and updated on each mouse
        /// move that handles a drag.
        /// </summary>
        private Point m_StartPoint;
        /// <summary>
        /// Adorner of the drag in progress, added in NodeEntity_MouseMove and removed once
        /// DoDragDrop returns.
        /// </summary>
        private UserControlAdorner m_Adorner;

        #region Events
        public event EventHandler SwitchPaneClicked;
        #endregion

        #region Constructors
        public PaneDiskView()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SwitchPaneClicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Events
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            Boolean allowDrop = false;
            if (!e.Handled)
            {
                try
                {
                    // A drag from this pane carries the NodeEntity under the "NodeEntity" format
                    // and an external drag carries FileDrop paths; GetData returns null for a
                    // missing format, so either value may be null.
                    Node destination = ((NodeEntity)e.Data.GetData("NodeEntity"))?.DataContext as Node;
                    var paths = (string[])e.Data.GetData(DataFormats.FileDrop);
                    // ItemsSource must be an AsyncObservableCollection<Node>; any other type, like
                    // any other exception, lands in the catch and refuses the drop.
                    allowDrop = LANRINIAEngineProvider.Instance.IsDropAllowed((AsyncObservableCollection<Node>)NodeItemsControl.ItemsSource, destination, paths);
                }
                catch { allowDrop = false; }
                if (!allowDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
                
                // Handled in the preview phase, so the bubbling DragOver does not run for this
                // drag.
                e.Handled = true;
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    var destination = ((NodeEntity)e.Data.GetData("NodeEntity"))?.DataContext as Node;
                    var paths = (string[])e.Data.GetData(DataFormats.FileDrop);

                    // The same three values checked in OnPreviewDragOver are handed to the engine
                    // to perform the drop.
                    LANRINIAEngineProvider.Instance.HandleDroppedNode((AsyncObservableCollection<Node>)NodeItemsControl.ItemsSource, destination, paths, null);
                }
                catch(Exception ex)
                {
                    // The error is logged and rethrown, and the finally block still marks the
                    // event handled.
                    m_Logger.DebugFormat("On Drop exception: {0}", ex.Message);
                    throw;
                }
                finally
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region NodeEntity drag and drop
        private void NodeEntity_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only while the left button is held and no override cursor is set.
            if (Mouse.OverrideCursor == null && e.LeftButton == MouseButtonState.Pressed)
            {
                NodeEntity nodeEntity = sender as NodeEntity; // Do not drag when edit is active
                if (!nodeEntity.Editing)
                {
                    nodeEntity.Dragging = true;

                    DataObject data = new DataObject();
                    data.SetData("NodeEntity", nodeEntity);

                    var source = sender as UIElement;
                    Point newDragPoint = e.GetPosition(this);
                    Vector dragDelta = m_StartPoint - newDragPoint;

                    // Any movement since the recorded point starts the drag: a start of (10,10)
                    // and a new point of (10,11) give a delta of (0,-1).
                    if (Math.Abs(dragDelta.X) > 0 || Math.Abs(dragDelta.Y) > 0)
                    {
                        // The adorner is placed at the mouse position inside the item, so the
                        // dragged image keeps the offset where the item was grabbed.
                        m_Adorner = new UserControlAdorner(nodeEntity, e.GetPosition(nodeEntity));
                        AdornerLayer.GetAdornerLayer(this).Add(m_Adorner);

                        // DoDragDrop blocks until the drag ends, so it runs in a later dispatcher
                        // callback after this handler returns, and the cleanup after it runs only
                        // once the drag is over.
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try {
                                DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
                            }
                            catch (COMException) {
                                // A COMException from the drag shows an alert, and the cleanup
                                // below still runs.
                                AlertDialog.ShowDialog(this,
                                                    title: Hedge.DragAlertTitle, 
                                                    description: Hedge.DragAlertDescription,
                                                    buttons: MessageBoxButton.OK, alertOptOut: null);
                            }

                            AdornerLayer.GetAdornerLayer(this).Remove(m_Adorner);
                            nodeEntity.Dragging = false;
                            nodeEntity.IsActive = false;
                        }), DispatcherPriority.Normal); // doesn't work without the dispatcher in this case
                    }

                    m_StartPoint = newDragPoint;
                }
            }
        }

        private void NodeEntity_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press point that the first mouse move compares against.
            m_StartPoint = e.GetPosition(this);
        }

        private void NodeEntity_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
           // Only update the adorners position if the source still exists in the window.
            // If the user scrolled away from where the original nodeEntity was present, the
            // adorner will be there
            if (m_Adorner != null)
            {
                NodeEntity nodeEntity = sender as NodeEntity;
                if (PresentationSource.FromVisual(nodeEntity) != null)
                {
                    // Screen coordinates are converted to the item's own coordinates, the same
                    // frame used when the adorner was created.
                    Point position = nodeEntity.PointFromScreen(global::Utilities.UserInterface.MousePosition.GetMousePosition());
                    m_Adorner.UpdatePosition(position);
                }
                // Forcing the arrow cursor and handling the event replaces the default drag
                // cursors.
                Mouse.SetCursor(Cursors.Arrow);
                e.Handled = true;
            }
        }
        #endregion

      
    }
}
