/*
 * Displays one node as a tile with labels, disk image, size text and two menus, all bound to a
 * Node DataContext and to the tile's own notifying properties. When the DataContext becomes a Node
 * it wires both menus and subscribes to the node's PropertyChanged and Disposed events. Node
 * changes become tile notifications, tooltip rebuilds or a queued refresh of the size text. Hover
 * toggles IsActive, though leaving is ignored while DropZone has set Dragging. Clicking the
 * automatic or standard label copies a value into CustomLabel and focuses it; Editing is held
 * while it has focus, and the text is validated when focus leaves.
 */
using IBusinessLogic.Entities.Nodes;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;
using RalvaRel.Converters;
using RalvaRel.Dialogs;
using Localization;
using IBusinessLogic.Entities.WorkFlow;
using BusinessLogic.Engine;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows.Media.Imaging;

namespace RalvaRel
{
	public partial class NodeEntity : UserControl, INotifyPropertyChanged
	{
		private readonly static log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// True while CustomLabel has keyboard focus; DropZone starts no drag from the tile while
		/// it is set.
		/// </summary>
		public bool Editing = false;
		
		/// <summary>
		/// Set by DropZone for the length of a drag; while true, OnMouseLeave does not clear
		/// IsActive.
		/// </summary>
		public bool Dragging = false;

		/// <summary>
		/// Detaches Node_PropertyChanged from the last node subscribed; stays null until a Node is
		/// first assigned.
		/// </summary>
		protected Action UnsubscribePropertyChanged;

		/// <summary>
		/// Cutoff passed to EllipsisConverter when deciding whether the label needs a full-text
		/// tooltip.
		/// </summary>
		protected const int EllipsisCutoffLength = 26;

		private bool m_IsActive;

		private string m_NodeContentInfo;

		private EllipsisConverter m_EllipsisConverter = new EllipsisConverter();

		public event PropertyChangedEventHandler PropertyChanged;

		public NodeEntity()
		{
			this.InitializeComponent();

			// Don't allow user to change the content of the CustomLabel box
			// Except when we explicitly call CustomLabel.Copy()
			DataObject.AddCopyingHandler(CustomLabel, (sender, e) =>
			{
				// Only a copy made by dragging is cancelled; ordinary copies go through.
				if (e.IsDragDrop)
				{
					e.CancelCommand();
				}
			});

			this.DataContextChanged += NodeEntity_DataContextChanged;

			this.IsActive = false;
		}

		/// <summary>
		/// Menu and node handlers are attached with += on each Node assignment.
		/// </summary>
		protected virtual void NodeEntity_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var diskNode = this.DataContext as Node;

			// A tile whose item left its list gets the disconnected placeholder; it only lets go of
			// its node.
			if (diskNode == null)
			{
				this.UnsubscribePropertyChanged?.Invoke();
				return;
			}

			NodeEntityMenu.DataContext = diskNode;

			NodeEntityMenu.EditDiskLabelClicked += NodeEntityMenu_EditDiskLabelClicked;
			NodeEntityMenu.MouseMove += this.NodeEntityMenu_MouseMove;

			// The right-click copy acts as a context menu and is opened by OnMouseRightButtonDown.
			NodeEntityMenuRightClick.SetAsContextMenu();
			NodeEntityMenuRightClick.DataContext = diskNode;
			NodeEntityMenuRightClick.EditDiskLabelClicked += NodeEntityMenu_EditDiskLabelClicked;
			NodeEntityMenuRightClick.MouseMove += this.NodeEntityMenu_MouseMove;

			diskNode.PropertyChanged += this.Node_PropertyChanged;
			// The closure captures this diskNode, so a later call detaches from it even after
			// DataContext has moved on.
			this.UnsubscribePropertyChanged = () =>
			{
				diskNode.PropertyChanged -= this.Node_PropertyChanged;
			};
			diskNode.Disposed += Node_Disposed;

			this.SetNodeContentInfo(this.IsActive);
		}

		/// <summary>
		/// Uses sender, not DataContext, because the tile may already hold a different item; sender
		/// must be a Node.
		/// </summary>
		protected void Node_Disposed(object sender, EventArgs e)
		{
			(sender as Node).PropertyChanged -= this.Node_PropertyChanged;
		}

		/// <summary>
		/// Handling menu moves keeps them from bubbling to the tile's own mouse-move handlers.
		/// </summary>
		protected void NodeEntityMenu_MouseMove(object sender, MouseEventArgs e)
		{
			//move the event from control to parent.
			e.Handled = true;
		}

		/// <summary>
		/// A STANDARD label type clears CustomLabel. Otherwise it takes AutoLabel if non-empty,
		/// else StandardLabel.
		/// </summary>
		private void NodeEntityMenu_EditDiskLabelClicked(object sender, EventArgs e)
		{
			// When called outside of DataContext, sender returns "{DisconnectedItem}"
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				if (((Node)this.DataContext).LabelType == LabelType.STANDARD)
				{
					((Node)this.DataContext).CustomLabel = null;
				}
				else if (!String.IsNullOrEmpty(((Node)this.DataContext).AutoLabel))
				{
					((Node)this.DataContext).CustomLabel = ((Node)this.DataContext).AutoLabel;
				}
				else
				{
					((Node)this.DataContext).CustomLabel = ((Node)this.DataContext).StandardLabel;
				}

				// Set focus on Custom Label
				// Call the GotKeyboardFocus event handler to Select all text
				Keyboard.Focus(CustomLabel);
			}
		}


		/// <summary>
		/// Node property names map to tile updates: NodeType re-reads DiskImage, label changes
		/// rebuild tooltips, and path or byte counts queue a size-text and ConvertedStandardLabel
		/// refresh on the dispatcher.
		/// </summary>
		protected void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender != null)
			{
				switch (e.PropertyName)
				{
					case "NodeType":
						this.NotifyPropertyChanged("DiskImage");
						break;
					case "AutoLabel":
					case "CustomLabel":
						this.SetToolTips();
						break;
					case "Paths":
					case "BytesAvailable":
					case "TotalBytesToCopy":
						System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
						{
							this.SetNodeContentInfo(this.IsActive);
							this.NotifyPropertyChanged(nameof(ConvertedStandardLabel));
						}));
						break;
				}
			}
		}

		/// <summary>
		/// Raising "IsActive" lets XAML bindings follow the hover state.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return this.m_IsActive;
			}
			set
			{
				this.m_IsActive = value;
				this.NotifyPropertyChanged("IsActive");
			}
		}

		/// <summary>
		/// Computed on each read, so a new image appears only after a "DiskImage" notification.
		/// </summary>
		public BitmapImage DiskImage
		{
			get
			{
				return this.DetermineDiskImage();
			}
		}

		public string NodeContentInfo
		{
			get
			{
				return this.m_NodeContentInfo;
			}
			set
			{
				this.m_NodeContentInfo = value;
				this.NotifyPropertyChanged("NodeContentInfo");
			}
		}

		/// <summary>
		/// Adds the drive letter in parentheses after StandardLabel when the node is in
		/// DESTINATIONS or on a network drive; otherwise returns StandardLabel alone.
		/// </summary>
		public string ConvertedStandardLabel
		{
			get
			{
				if (this.DataContext != BindingOperations.DisconnectedSource)
				{
					Node node = this.DataContext as Node;
					return node.Location != NodeLocation.DESTINATIONS && node.Drive.StorageType != System.IO.DriveType.Network ? node.StandardLabel : node.StandardLabel + $" ({node.Drive.DriveLetter})";
				}

				return null;
			}
		}

		protected virtual BitmapImage DetermineDiskImage()
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				return UIDefines.DetermineDiskImage(this.DataContext as Node);
			}
			return null;
		}

		/// <summary>
		/// Every call here passes the property name explicitly, so the CallerMemberName default is
		/// not used.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// A TotalBytesToCopy of -1 shows the localized calculating text; any other value is
		/// formatted as an Explorer-style size. With Paths null, a tooltip with StandardLabel is
		/// set only when the truncated DisplayLabel differs from StandardLabel. For the
		/// disconnected placeholder, the tile stops listening to its former node instead.
		/// </summary>
		protected virtual void SetNodeContentInfo(bool isActive)
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				var node = this.DataContext as Node;
				if (node.TotalBytesToCopy == -1)
				{
					NodeContentInfo = Hedge.SizeCalculating;
				}
				else
				{
					NodeContentInfo = global::Utilities.Formatting.ByteFormatting.FormatAsExplorerFileSize(node.TotalBytesToCopy);
				}

				if (node.Paths == null)
				{
					var truncatedLabel = TruncateWithEllipsis(node.DisplayLabel);
					if (truncatedLabel != node.StandardLabel)
					{
						ToolTip = new ToolTip()
						{
							Content = node.StandardLabel
						};
					}
				}
			}
			else
			{
				// When called outside of DataContext, sender returns "{DisconnectedItem}"
				this.UnsubscribePropertyChanged();
			}
		}

		/// <summary>
		/// Rebuilt from the node's current values so the tooltips show the full AutoLabel and
		/// CustomLabel.
		/// </summary>
		protected virtual void SetToolTips()
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				var node = this.DataContext as Node;
				this.AutoLabel.ToolTip = new ToolTip()
				{
					Content = node.AutoLabel
				};

				this.CustomLabel.ToolTip = new ToolTip()
				{
					Content = node.CustomLabel
				};
			}
		}

		/// <summary>
		/// Hover marks the tile active and refreshes its size text and tooltips.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			if (!e.Handled)
			{
				this.IsActive = true;
				this.SetNodeContentInfo(this.IsActive);
				this.SetToolTips();

				e.Handled = true;
			}
		}

		/// <summary>
		/// Ignored while dragging, so the tile stays active while the drag is in progress.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			if (!e.Handled && !this.Dragging)
			{
				this.IsActive = false;
				this.SetNodeContentInfo(this.IsActive);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Either button clears the drive's IsNewDrive flag.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			RemoveNewLabel();
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			RemoveNewLabel();

			this.NodeEntityMenuRightClick.ShowMenu();
		}

		private void RemoveNewLabel()
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				((Node)this.DataContext).Drive.IsNewDrive = false;
			}
		}

		/// <summary>
		/// Opens the node in Explorer unless the label box has focus; any exception is ignored.
		/// </summary>
		private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				if (e.ChangedButton == MouseButton.Left && !CustomLabel.IsFocused)
				{
					try
					{
						((Node)this.DataContext).ShowInExplorer();
					}
					catch
					{
					}
				}
			}
		}

		private void EjectDrive_Click(object sender, RoutedEventArgs e)
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				((Node)this.DataContext).Drive.Eject(out _);
			}
		}

		/// <summary>
		/// The cutoff goes in as the converter parameter, and the result is turned back into a
		/// string.
		/// </summary>
		protected string TruncateWithEllipsis(string value)
		{
			return this.m_EllipsisConverter.Convert(value, null, EllipsisCutoffLength, null).ToString();
		}

		/// <summary>
		/// Moving focus away makes CustomLabel lose focus, which runs its validation.
		/// </summary>
		private void ClearKeyBoardFocus()
		{
			Keyboard.Focus(this.ClearFocusTextBox);
		}

		/// <summary>
		/// Without SourceReview, or when no label pattern is used, AutoLabel is copied into
		/// CustomLabel and focused. Otherwise the review panel is opened through ReviewVisible.
		/// </summary>
		protected virtual void AutoLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				// Workflow is not yet implemented if source review panel is not used or label pattern is not used
				if (((Node)this.DataContext).WorkFlow?.SourceReview == null || !((Node)this.DataContext).WorkFlow.LabelPatternIsUsed)
				{
					((Node)this.DataContext).CustomLabel = ((Node)this.DataContext).AutoLabel;

					// Set focus on Custom Label
					// Call the GotKeyboardFocus event handler to Select all text
					Keyboard.Focus(CustomLabel);
				}
				else if (((Node)this.DataContext).WorkFlow != null)
				{
					WorkFlowProvider.Instance.ReviewVisible = true;
				}
			}

			//move the event from control to parent.
			e.Handled = true;
		}

		/// <summary>
		/// Prefers CalculatedSourceLabel when it is non-empty, falling back to StandardLabel.
		/// </summary>
		protected virtual void StandardLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				// Workflow is not yet implemented if source review panel is not used
				if (((Node)this.DataContext).WorkFlow?.SourceReview == null || !((Node)this.DataContext).WorkFlow.LabelPatternIsUsed)
				{
					((Node)this.DataContext).CustomLabel = !string.IsNullOrEmpty(((Node)this.DataContext).CalculatedSourceLabel) ?
						((Node)this.DataContext).CalculatedSourceLabel :
						((Node)this.DataContext).StandardLabel;

					// Set focus on Custom Label
					// Call the GotKeyboardFocus event handler to Select all text
					Keyboard.Focus(CustomLabel);
				}
			}

			//move the event from control to parent.
			e.Handled = true;
		}

		private void CustomLabel_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			Editing = true;
			var textbox = sender as TextBox;

			if (textbox != null)
			{
				// Select all text
				textbox.SelectAll();
			}
		}

		/// <summary>
		/// The typed text is checked by the node before any edit is accepted.
		/// </summary>
		private void CustomLabel_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			Editing = false;
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				((Node)this.DataContext).ValidateCustomLabelAgainstStandardLabel(CustomLabel.Text);
			}
		}

		/// <summary>
		/// Enter clears focus, which runs validation, then sets AutoMoveToSource if CustomLabel is
		/// not blank. Escape restores the node's value before clearing focus, so validation sees
		/// the original text.
		/// </summary>
		private void CustomLabel_KeyDown(object sender, KeyEventArgs e)
		{
			if (this.DataContext != BindingOperations.DisconnectedSource)
			{
				// Remove keyboard focus
				if (e.Key == Key.Enter || e.Key == Key.Return)
				{
					this.ClearKeyBoardFocus();
					// If target name has been changed to a label automatically move to source view
					if (!String.IsNullOrWhiteSpace(((Node)this.DataContext).CustomLabel))
					{
						((Node)this.DataContext).AutoMoveToSource = true;
					}
				}
				else if (e.Key == Key.Escape)
				{
					// Undo any changes (must first undo change in Custom Label as Standard Label is bound to it)
					this.CustomLabel.Text = ((Node)this.DataContext).CustomLabel;
					this.ClearKeyBoardFocus();
				}
			}
		}

		/// <summary>
		/// Handling key-up during the preview phase stops KeyUp from reaching bubbling handlers.
		/// </summary>
		private void CustomLabel_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}
	}
}
