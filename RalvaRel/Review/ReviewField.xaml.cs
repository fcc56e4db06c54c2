using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IBusinessLogic.Entities.Review;
using Localization;
using Resources.Types;

namespace RalvaRel.Review
{
    /// <summary>
    /// The editor of one review field (DataContext: an IReviewField): a text box, a number box, a
    /// check box or a date picker by the kind of field. Its pin keeps the value for the next clip
    /// or source; unpinned, the value is cleared for each one. Hidden fields are not shown.
    /// </summary>
    public partial class ReviewField : UserControl
    {
        public ReviewField()
        {
            InitializeComponent();
            DataContextChanged += ReviewField_DataContextChanged;
        }

        private void ReviewField_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var field = DataContext as IReviewField;
            Visibility = field == null || field is ReviewFieldHidden ? Visibility.Collapsed : Visibility.Visible;
            if (field != null)
            {
                // A field that must be filled in is marked with a star.
                HeaderText.Text = field.Mandatory && field.Editable ? field.Header + " *" : field.Header;
                SetPinState(field);
            }
        }

        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IReviewField field)
            {
                field.Persistent = field.Persistent == PersistenceType.PERSISTENT ? PersistenceType.Current : PersistenceType.PERSISTENT;
                SetPinState(field);
            }
        }

        private void SetPinState(IReviewField field)
        {
            bool pinned = field.Persistent == PersistenceType.PERSISTENT;
            PinImage.Source = pinned ? UIDefines.BluePin : UIDefines.GreyPin;
            PinButton.ToolTip = pinned ? Hedge.ReviewFieldUnPinValue : Hedge.ReviewFieldPinValue;
        }

        /// <summary>
        /// While a text field is typed in, the node takes its value as it is (a source name field
        /// becomes the label as typed).
        /// </summary>
        private void StringField_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ReviewFieldString field)
            {
                field.Editing = true;
            }
        }

        private void StringField_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ReviewFieldString field)
            {
                field.Editing = false;
            }
        }
    }
}
