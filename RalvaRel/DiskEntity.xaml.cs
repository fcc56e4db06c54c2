/*
 * Code-behind for a user control that shows one Drive taken from its DataContext, with an editable
 * label, a size summary and a context menu. When the DataContext changes, the control hands the
 * drive to DiskEntityMenu and listens to the drive's PropertyChanged. It turns those drive changes
 * into its own notifications for DisplayLabel, DiskImage and DriveContentInfo. Mouse enter and
 * leave toggle IsActive and refresh the size text, while clicks, label focus and double-clicks
 * clear the drive's IsNewDrive flag. Pressing Enter in the label commits a cleaned label to the
 * drive and moves keyboard focus away, which ends Editing.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.Drive;
using Utilities.Formatting;

namespace RalvaRel
{
    public partial class DiskEntity : UserControl, INotifyPropertyChanged
    {
        private const int CONTENT_INFO_MAX_LENGTH = 26;
        private const string CONTENT_INFO_REPLACE_DOTS = "...";

        /// <summary>
        /// Set while DiskLabel has keyboard focus.
        /// </summary>
        public bool Editing;
        /// <summary>
        /// Read by OnMouseLeave: while true, leaving the control keeps it active.
        /// </summary>
        public bool Dragging;

        private bool m_IsActive;

        private string m_DriveContentInfo;

        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event PropertyChangedEventHandler PropertyChanged;

        public DiskEntity()
        {
            InitializeComponent();

            // Cancels drag-and-drop copies started from the label text, while keyboard copy still
            // works.
            DataObject.AddCopyingHandler(DiskLabel, (sender, e) =>
            {
                if (e.IsDragDrop)
                {
                    e.CancelCommand();
                }
            });

            DataContextChanged += DiskEntity_DataContextChanged;
            IsActive = false;
        }

        protected virtual void DiskEntity_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var drive = DataContext as Drive;
            DiskEntityMenu.AttachedDrive = drive;
            DiskEntityMenu.EditDiskLabelClicked += DiskEntityMenu_EditDiskLabelClicked;
            DiskEntityMenu.MouseMove += DiskEntityMenu_MouseMove;
            if (drive != null)
            {
                drive.PropertyChanged += Drive_PropertyChanged;
                // Fills the size text at once for the new drive instead of waiting for its next
                // property change.
                SetDriveContentInfo(IsActive);
            }
        }

        protected void DiskEntityMenu_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks the menu's mouse moves as handled, so handlers higher up the tree that skip
            // handled events do not see them.
            e.Handled = true;
        }

        private void DiskEntityMenu_EditDiskLabelClicked(object sender, EventArgs e)
        {
            // Starting a label edit from the menu focuses the text box and selects all its text,
            // so typing replaces the old label.
            DiskLabel.Focus();
            DiskLabel.SelectAll();
        }

        protected void Drive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            var property = e.PropertyName;
            // DisplayLabel is re-announced for every drive property change, whatever its name.
            NotifyPropertyChanged("DisplayLabel");
            if (property == "DriveCollectionType")
            {
                NotifyPropertyChanged("DiskImage");
            }
            else if (property == "PathToProcess" || property == "BytesAvailable" || property == "TotalBytesToCopy")
            {
                // The refresh is queued on the application dispatcher rather than run inline; if
                // Application.Current is null, nothing is queued.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() => { SetDriveContentInfo(IsActive); }),
                                                                        DispatcherPriority.Normal);
            }
        }

        public bool IsActive
        {
            get { return m_IsActive; }
            set
            {
                m_IsActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }

        public BitmapImage DiskImage => DetermineDiskImage();

        public string DriveContentInfo
        {
            get { return m_DriveContentInfo; }
            set
            {
                m_DriveContentInfo = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Strings longer than maxLength keep their first maxLength characters plus "...". With the
        /// default of 26, a 30-character text becomes 26 characters plus dots, 29 in all. Null,
        /// blank or short strings come back unchanged.
        /// </summary>
        protected static string TruncateAndReplaceWithDots(string displayString, int maxLength = CONTENT_INFO_MAX_LENGTH)
        {
            if (!String.IsNullOrWhiteSpace(displayString) && displayString.Length > maxLength)
            {
                return displayString.Remove(maxLength) + CONTENT_INFO_REPLACE_DOTS;
            }

            return displayString;
        }

        protected virtual BitmapImage DetermineDiskImage()
        {
            // A recycled or detached container has DisconnectedSource as its DataContext, so no
            // image is produced.
            if (DataContext == BindingOperations.DisconnectedSource)
            {
                return null;
            }

            var drive = DataContext as Drive;
            return UIDefines.DetermineDiskImage(drive);
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local so a listener that unsubscribes between the check
            // and the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void SetDriveContentInfo(bool isActive)
        {
            // Leaves DriveContentInfo untouched when the control's container has been
            // disconnected.
            if (DataContext == BindingOperations.DisconnectedSource)
            {
                return;
            }

            var drive = DataContext as Drive;

            // A TotalBytesToCopy of -1 shows the "calculating" text instead of a size.
            if (drive.TotalBytesToCopy == -1)
            {
                DriveContentInfo = RalvaRel.Localization.Hedge.SizeCalculating;
                return;
            }

            // Joins the formatted size with the in-use text and caps the result at
            // CONTENT_INFO_MAX_LENGTH characters.
            DriveContentInfo = TruncateAndReplaceWithDots(String.Format("{0} {1}",
                                                                            ByteFormatting.FormatAsExplorerFileSize(
                                                                                drive.TotalBytesToCopy),
                                                                            RalvaRel.Localization.Hedge.DiskEntityInUse),
                                                                            CONTENT_INFO_MAX_LENGTH);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (!e.Handled)
            {
                // The event is handled only once, so nested elements raising it again do not
                // repeat the refresh.
                IsActive = true;
                SetDriveContentInfo(IsActive);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (!e.Handled && !Dragging)
            {
                IsActive = false;
                SetDriveContentInfo(IsActive);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            RemoveNewLabel();
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            RemoveNewLabel();
        }

        /// <summary>
        /// Any click, label focus or label double-click clears the drive's new-drive flag.
        /// </summary>
        private void RemoveNewLabel()
        {
            ((Drive)DataContext).IsNewDrive = false;
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A left double-click opens the drive in Explorer, but not while the label is being
            // edited.
            if(e.ChangedButton == MouseButton.Left && !DiskLabel.IsFocused)
            {
                ((Drive)DataContext).ShowInExplorer();
            }
        }

        private void EjectDrive_Click(object sender, RoutedEventArgs e)
        {
            ((Drive)DataContext).Eject();
        }

        protected virtual void DiskLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (DataContext != null)
                {
                    // The Tag records whether the text equals the drive's StandardLabel,
                    // "Default", or differs from it, "Custom".
                    if (DiskLabel.Text == ((Drive)DataContext).StandardLabel)
                    {
                        DiskLabel.Tag = "Default";
                    }
                    else
                    {
                        DiskLabel.Tag = "Custom";
                    }
                }
            }
            catch (InvalidCastException)
            {
                // when the DataContext is not Drive object, during the start of the application.
            }
        }

        private void DiskLabel_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RemoveNewLabel();
            Editing = true;
        }

        private void DiskLabel_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Editing = false;
        }

        private void DiskLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RemoveNewLabel();
            TextBox textBox = sender as TextBox;
            textBox?.SelectAll();
        }

        private void DiskLabel_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter or Return commits an edit; other keys just type into the box.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(DiskLabel.Text))
                {
                    // An empty label falls back to the drive's standard label without writing
                    // DisplayLabel.
                    DiskLabel.Text = (DataContext as Drive).StandardLabel;
                }
                else
                {
                    // Forbidden folder characters are replaced before the text is stored as
                    // DisplayLabel, and the drive is flagged to move to the source automatically.
                    DiskLabel.Text = CharacterFormatting.ReplaceForbiddenFolderCharactersForUI(DiskLabel.Text);

                    ((Drive)DataContext).DisplayLabel = DiskLabel.Text;
                    ((Drive)DataContext).AutoMoveToSource = true;
                }
                // Moving focus off the label fires LostKeyboardFocus, which resets Editing.
                ClearKeyBoardFocus();
            }
        }

        private void ClearKeyBoardFocus()
        {
            // Focus is parked on a separate text box so DiskLabel loses keyboard focus.
            Keyboard.Focus(ClearFocusTextBox);
        }
    }
}
