/*
 * Shows the bound nodes in an ItemsControl and accepts either dragged node tiles or dropped file
 * paths, passing both to the engine provider to validate and apply. An outline and center logo
 * switch between three looks: dashed while empty, highlighted while an allowed drag hovers over an
 * empty zone, and hidden once items exist. A listener on ItemsSource hooks the new collection's
 * change events, and each change re-checks emptiness on the dispatcher. Tiles use the mouse
 * handlers here to start a move: button-down records a point, mouse-move builds the data object
 * and ghost adorner, and give-feedback moves the ghost with the cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using RalvaRel.Dialogs;
using System.Collections.Specialized;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Exceptions;
using Utilities;
using Utilities.ExtendedClasses;
using System.Linq;
using System.Reflection;
using Utilities.UserInterface;
using BusinessLogic.Engine;
using System.Windows.Threading;

namespace RalvaRel
{
	public partial class DropZone : UserControl
	{
		private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Looks applied by SetDropzoneVisibility; Disabled hides the outline once the zone holds
		/// items.
		/// </summary>
		enum DropZoneVisibility
		{
			Disabled = 0,
			DottedGrey = 1,
			BlueSurrounded = 2
		}

		/// <summary>
		/// Pointer position relative to this control, set on left-button-down and overwritten on
		/// every pressed move, so movement is measured from the previous event.
		/// </summary>
		private Point m_StartPoint;

		/// <summary>
		/// Ghost for the current drag; its presence is what enables the custom cursor handling in
		/// NodeEntity_GiveFeedback.
		/// </summary>
		private UserControlAdorner m_Adorner;

		public DropZone()
		{
			this.InitializeComponent();

			// Binding to itself lets the XAML reach properties such as Description.
			this.DataContext = this;

			this.SetDropzoneVisibility(DropZoneVisibility.DottedGrey);

			// ItemsSource raises no change event of its own, so a property descriptor observes it.
			System.ComponentModel.DependencyPropertyDescriptor descriptor = System.ComponentModel.DependencyPropertyDescriptor.
				FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));

			descriptor?.AddValueChanged(this.NodeItemsControl, this.ItemsSourceChanged);
		}

		/// <summary>
		/// The new source must implement INotifyCollectionChanged or the cast throws.
		/// </summary>
		private void ItemsSourceChanged(object sender, EventArgs e)
		{
			((INotifyCollectionChanged)this.NodeItemsControl.ItemsSource).CollectionChanged += this.DropZone_CollectionChanged;
		}

		public DataTemplate ItemTemplate
		{
			get
			{
				return this.NodeItemsControl.ItemTemplate;
			}
			set
			{
				this.NodeItemsControl.ItemTemplate = value;
			}
		}

		/// <summary>
		/// The count is taken later on the application dispatcher rather than inside the change
		/// notification; if Application.Current is null nothing updates.
		/// </summary>
		public void DropZone_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Zero items hides the list and restores the dashed outline; one or more turns the
				// outline off and shows the list.
				var numberOfNodes = ((System.Collections.IEnumerable)this.NodeItemsControl.ItemsSource).OfType<object>().Count();
				if (numberOfNodes == 0)
				{
					this.ResetDropZoneVisibility();
				}
				else
				{
					this.SetDropzoneVisibility(DropZoneVisibility.Disabled);
					this.NodeItemsControl.Visibility = Visibility.Visible;
				}
			}));
		}

		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Only an empty zone returns to the dashed look, so a populated zone keeps its outline
		/// hidden after a drag passes over.
		/// </summary>
		protected override void OnDragLeave(DragEventArgs e)
		{
			if (e.Handled == false)
			{
				if (((System.Collections.IEnumerable)this.NodeItemsControl.ItemsSource).OfType<object>().Count() == 0)
				{
					this.SetDropzoneVisibility(DropZoneVisibility.DottedGrey);
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// The node comes from the "NodeEntity" format for tile moves and the paths from FileDrop
		/// for files; either may be null.
		/// </summary>
		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			bool isDropValid = false;

			if (e.Handled == false)
			{
				try
				{
					var node = ((NodeEntity)e.Data.GetData("NodeEntity"))?.DataContext as Node;
					var paths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
					isDropValid = LANRINIAEngineProvider.Instance.IsDropAllowed((AsyncObservableCollection<Node>)this.NodeItemsControl.ItemsSource, node, paths);
				}
				catch { }

				if (isDropValid == false)
				{
					e.Effects = DragDropEffects.None;
				}

				if (isDropValid && ((System.Collections.IEnumerable)this.NodeItemsControl.ItemsSource).OfType<object>().Count() == 0)
				{
					this.SetDropzoneVisibility(DropZoneVisibility.BlueSurrounded);
				}

				// The event is marked handled only when the drop is refused; valid drags keep
				// routing.
				e.Handled = !isDropValid;
			}
		}

		/// <summary>
		/// HandleDroppedNode receives the bound collection, which must be an
		/// AsyncObservableCollection&lt;Node&gt;. Each failure branch restores the dashed look if
		/// the zone is still empty and marks the event handled.
		/// </summary>
		protected override void OnDrop(DragEventArgs e)
		{
			if (e.Handled == false)
			{
				try
				{
					var node = ((NodeEntity)e.Data.GetData("NodeEntity"))?.DataContext as Node;
					var paths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
					LANRINIAEngineProvider.Instance.HandleDroppedNode((AsyncObservableCollection<Node>)this.NodeItemsControl.ItemsSource, node, paths);
				}
				catch (InvalidNodeException ivnEx)
				{
					if (((System.Collections.IEnumerable)this.NodeItemsControl.ItemsSource).OfType<object>().Count() == 0)
					{
						this.SetDropzoneVisibility(DropZoneVisibility.DottedGrey);
					}

					e.Handled = true;

					// The alert is queued, so it opens after the drop handler has returned.
					System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
					{
						AlertDialog.ShowDialog(this, Localization.Hedge.WindowErrorInvalidNodeTitle, UiUtils.UserMessageBuilder.HandleInvalidNodeException(ivnEx), MessageBoxButton.OK);
					}));
				}
				catch (System.IO.IOException ioEx)
				{
					if (((System.Collections.IEnumerable)this.NodeItemsControl.ItemsSource).OfType<object>().Count() == 0)
					{
						this.SetDropzoneVisibility(DropZoneVisibility.DottedGrey);
					}

					e.Handled = true;
					m_Logger.DebugFormat("On Drop io exception: {0}", ioEx.Message);
				}
				catch (Exception ex)
				{
					if (((System.Collections.IEnumerable)this.NodeItemsControl.ItemsSource).OfType<object>().Count() == 0)
					{
						this.SetDropzoneVisibility(DropZoneVisibility.DottedGrey);
					}

					e.Handled = true;
					m_Logger.DebugFormat("On Drop exception: {0}", ex.Message);
					// Unexpected exceptions are logged and rethrown, unlike invalid-node and IO
					// failures.
					throw;
				}
			}
		}

		private void ResetDropZoneVisibility()
		{
			this.NodeItemsControl.Visibility = Visibility.Hidden;

			this.SetDropzoneVisibility(DropZoneVisibility.DottedGrey);
		}

		/// <summary>
		/// Dispatcher.Invoke runs the change synchronously on the UI thread, so the look is applied
		/// before the caller continues.
		/// </summary>
		private void SetDropzoneVisibility(DropZoneVisibility visibility)
		{
			System.Action dispatcherAction = () =>
			{
				switch (visibility)
				{
					case DropZoneVisibility.Disabled:

						this.InnerStroke.Visibility = Visibility.Hidden;
						this.CenterLogo.SetCenterLogoVisibility(LogoVisibilty.Disabled);

						return;
					case DropZoneVisibility.DottedGrey:

						this.InnerStroke.Visibility = Visibility.Visible;
						this.InnerStroke.Stroke = UIDefines.TSFUISolidColorBrushWhite;
						this.InnerStroke.StrokeDashArray = new DoubleCollection { 6, 8 };
						this.CenterLogo.SetCenterLogoVisibility(LogoVisibilty.Arrow);

						return;
					case DropZoneVisibility.BlueSurrounded:

						this.InnerStroke.Visibility = Visibility.Visible;
						this.InnerStroke.Stroke = UIDefines.TSFUISolidColorBrushBlue1;
						this.InnerStroke.StrokeDashArray = new DoubleCollection { 0 };
						this.CenterLogo.SetCenterLogoVisibility(LogoVisibilty.Plus);

						return;
				}
			};

			this.Dispatcher.Invoke(DispatcherPriority.Normal, dispatcherAction);
		}

		/// <summary>
		/// Any nonzero movement since the last event starts a drag: a start of (10,10) and a
		/// position of (11,10) gives diff.X = -1. No drag starts while the tile's label is being
		/// edited.
		/// </summary>
		public void NodeEntity_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var nodeEntity = sender as NodeEntity;

				if (nodeEntity.Editing == false)
				{
					// Keeps the tile's OnMouseLeave from clearing its active state while the
					// pointer is outside it during the drag.
					nodeEntity.Dragging = true;

					var data = new DataObject();
					data.SetData("NodeEntity", nodeEntity);
					var source = sender as UIElement;

					Point mousePos = e.GetPosition(this);
					Vector diff = this.m_StartPoint - mousePos;

					if (Math.Abs(diff.X) > 0 ||
						Math.Abs(diff.Y) > 0)
					{
						// To give an effect when moving the mouse out of the row (ghost) when moving the node
						this.m_Adorner = new UserControlAdorner(nodeEntity, e.GetPosition(nodeEntity));

						AdornerLayer.GetAdornerLayer(this).Add(this.m_Adorner);

						//without the BeginInvoke the event is raised too soon while the user is still dragging causing huge delay
						System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
						{
							try
							{
								// DoDragDrop blocks until the drop completes or is cancelled.
								DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
							}
							catch (System.Runtime.InteropServices.COMException)
							{
								//this could fail because of no available clipboard for instance when performing a remote drag
								AlertDialog.ShowDialog(this, Localization.Hedge.DragAlertTitle, Localization.Hedge.DragAlertDescription, MessageBoxButton.OK);
							}

							// Runs whatever the drop outcome, removing the ghost and resetting the
							// tile's flags.
							AdornerLayer.GetAdornerLayer(this).Remove(this.m_Adorner);
							nodeEntity.Dragging = false;
							nodeEntity.IsActive = false;
						}));
					}
					// The next move is measured from here.
					this.m_StartPoint = mousePos;
				}
			}
		}

		public void NodeEntity_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.m_StartPoint = e.GetPosition(this);
		}

		/// <summary>
		/// The ghost moves only while the tile is still attached to a presentation source, which
		/// PointFromScreen needs. Forcing the arrow cursor and handling the event replaces the
		/// default drag cursors.
		/// </summary>
		public void NodeEntity_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (this.m_Adorner != null)
			{
				var elem = sender as NodeEntity;
				if (PresentationSource.FromVisual(elem) != null)
				{
					//calculate displacement of mouse capture
					var mouseLoc = elem.PointFromScreen(MousePosition.GetMousePosition());

					//set new visual cue location
					this.m_Adorner.UpdatePosition(mouseLoc);
				}

				Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

				e.Handled = true;
			}
		}
	}
}
