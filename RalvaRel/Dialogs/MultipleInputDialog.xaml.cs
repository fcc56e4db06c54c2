/*
 * Builds a modal dialog that collects any number of text inputs and checkboxes and returns their
 * values as strings. Callers chain AddInput and AddCheckbox, then call a public ShowDialog
 * overload. Each InputField is shown through an InputFieldControl that has the field as its
 * DataContext. The control pushes typed text into InputField.Value, which revalidates and raises
 * PropertyChanged. The dialog listens to that to decide whether OK is enabled, while Enter or
 * Escape in a single-line box raise Confirmed to close the dialog. Results are the input texts in
 * the order added, then one "True" or "False" per checkbox, or null if OK was not chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Bindable checkbox row whose Value is added to the dialog's results as text after all input
    /// values.
    /// </summary>
    public class InputCheckbox : INotifyPropertyChanged
    {
        private string m_Header;

        public string Header
        {
            get { return m_Header; }
            set
            {
                if (value != m_Header)
                {
                    m_Header = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool m_Value;

        public bool Value
        {
            get { return m_Value; }
            set
            {
                if (value != m_Value)
                {
                    m_Value = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Assigns through the properties, but no handler can be subscribed yet, so nothing is
        /// notified during construction.
        /// </summary>
        public InputCheckbox(string header, bool defaultValue)
        {
            Header = header;
            Value = defaultValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// View model for one text input: holds the entered text, whether it is valid, and the settings
    /// the bound control reads when it takes this field as its DataContext.
    /// </summary>
    public class InputField : INotifyPropertyChanged
    {
        #region Members and Accessors

        /// <summary>
        /// Used as both MinLines and MaxLines of the text box; a value above 1 also lets Enter
        /// insert new lines and stops Enter from confirming the dialog.
        /// </summary>
        public int NumberOfLines;

        public string Value
        {
            get { return m_Value; }
            // Unlike the other setters, this one always revalidates and notifies, even when the
            // text is unchanged, so InputValid is recomputed after every key release and text
            // change.
            set
            {
                m_Value = value;
                ValidateInput();
                NotifyPropertyChanged();
            }
        }

        private string m_Value;

        private bool m_InputValid;

        public bool InputValid
        {
            get { return m_InputValid; }
            // Notifies only on a real change; both the control and the dialog react to the
            // "InputValid" notification.
            set
            {
                if (value != m_InputValid)
                {
                    m_InputValid = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool Mandatory;

        public string CueBanner;
        /// <summary>
        /// Copied into Value when a control receives this field; an empty default also makes the
        /// field a candidate for initial focus in Window_Loaded.
        /// </summary>
        public string DefaultValue;

        public ValidationRule ValidationRule;
        public string ValidationHelpText;

        #endregion Members and Accessors

        #region Custom Event(Handlers)

        /// <summary>
        /// Raised with true for Enter and false for Escape; the dialog subscribes only while
        /// ShowDialog is running.
        /// </summary>
        public event EventHandler<bool> Confirmed;

        #endregion

        #region ctor
        public InputField(int numberOfLines, string cueBanner, string defaultValue, ValidationRule validationRule, string validationHelpText, bool mandatory)
        {
            NumberOfLines = numberOfLines;
            CueBanner = cueBanner;
            DefaultValue = defaultValue;
            ValidationRule = validationRule;
            ValidationHelpText = validationHelpText;
            Mandatory = mandatory;
        }
        #endregion ctor

        /// <summary>
        /// Starts from the mandatory check (text is non-empty, or the field is not mandatory), but
        /// when a ValidationRule is set its result replaces that check entirely. Example: a
        /// mandatory field with empty text and no rule is invalid; the same field with a rule that
        /// accepts empty text is valid.
        /// </summary>
        private void ValidateInput()
        {
            var isValid = !string.IsNullOrEmpty(m_Value) || !Mandatory;
            if (ValidationRule != null)
                isValid = ValidationRule.Validate(m_Value, null).IsValid;
            InputValid = isValid;
        }

        /// <summary>
        /// Forwards the choice to Confirmed subscribers; with none attached, nothing happens.
        /// </summary>
        public void Confirm(bool confirmed)
        {
            Confirmed?.Invoke(this, confirmed);
        }

        /// <summary>
        /// Has no focus logic of its own: it raises a pseudo property named "Focus", which
        /// InputFieldControl answers by moving keyboard focus into its text box.
        /// </summary>
        public void Focus()
        {
            NotifyPropertyChanged("Focus");
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for InputFieldControl.xaml
    /// </summary>
    public partial class InputFieldControl : UserControl
    {
        /// <summary>
        /// Keeps the border brush set in XAML so it can be shown again for an invalid state; the
        /// border itself starts transparent.
        /// </summary>
        private Brush m_ValidationBorderBrush;
        /// <summary>
        /// True while the text box has focus and before it first loses focus; while true, the error
        /// border and help text stay hidden.
        /// </summary>
        private bool m_IsPristine = true;

        public InputFieldControl()
        {
            InitializeComponent();
            m_ValidationBorderBrush = ValidationBorder.BorderBrush;
            ValidationBorder.BorderBrush = Brushes.Transparent;
            DataContextChanged += InputField_DataContextChanged;
            txtInput.GotKeyboardFocus += TxtInput_GotKeyboardFocus;
            txtInput.LostKeyboardFocus += TxtInput_LostKeyboardFocus;
        }

        /// <summary>
        /// On leaving the box, errors may appear: the saved border brush and the help text are
        /// shown unless the input is valid, and the help text stays hidden when it is empty.
        /// </summary>
        private void TxtInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared before recomputing, so the two expressions below depend only on InputValid
            // and the help text.
            m_IsPristine = false;
            ValidationBorder.BorderBrush = (DataContext as InputField).InputValid || m_IsPristine ? Brushes.Transparent : m_ValidationBorderBrush;
            ValidationHelpText.Visibility = (DataContext as InputField).InputValid || m_IsPristine || string.IsNullOrEmpty(ValidationHelpText.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Entering the box sets the pristine flag again, which hides the border and help text
        /// while the user types.
        /// </summary>
        private void TxtInput_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            m_IsPristine = true;
            ValidationBorder.BorderBrush = (DataContext as InputField).InputValid || m_IsPristine ? Brushes.Transparent : m_ValidationBorderBrush;
            ValidationHelpText.Visibility = (DataContext as InputField).InputValid || m_IsPristine || string.IsNullOrEmpty(ValidationHelpText.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Copies the field's settings into the text box when the field becomes the DataContext;
        /// other DataContext types are ignored.
        /// </summary>
        private void InputField_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is InputField)
            {
                var inputField = (DataContext as InputField);
                inputField.PropertyChanged += InputDetails_PropertyChanged;
                // Subscribing before this assignment means the validation it triggers already
                // reaches InputDetails_PropertyChanged, so InputValid matches the default text
                // before any typing.
                inputField.Value = inputField.DefaultValue;
                txtInput.CueBanner = inputField.CueBanner;
                txtInput.Text = inputField.DefaultValue;
                ValidationHelpText.Text = inputField.ValidationHelpText;
                // Puts the caret after the default text.
                txtInput.CaretIndex = txtInput.Text.Length;
                txtInput.MinLines = inputField.NumberOfLines;
                txtInput.MaxLines = inputField.NumberOfLines;
                // Multi-line fields accept Enter as a newline.
                if (inputField.NumberOfLines > 1)
                    txtInput.AcceptsReturn = true;
            }
        }

        /// <summary>
        /// Validity changes redraw the error state with the current pristine flag, and the "Focus"
        /// pseudo property moves keyboard focus into the text box.
        /// </summary>
        private void InputDetails_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InputValid")
            {
                ValidationBorder.BorderBrush = (sender as InputField).InputValid || m_IsPristine ? Brushes.Transparent : m_ValidationBorderBrush;
                ValidationHelpText.Visibility = (sender as InputField).InputValid || m_IsPristine || string.IsNullOrEmpty(ValidationHelpText.Text) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (e.PropertyName == "Focus")
            {
                Keyboard.Focus(txtInput);
            }
        }

        /// <summary>
        /// Copies the text into the field first, so the validity checked for Enter reflects the
        /// latest input.
        /// </summary>
        private void TxtInput_KeyUp(object sender, KeyEventArgs e)
        {
            (DataContext as InputField).Value = txtInput.Text;
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Enter confirms only a single-line field that is valid; in multi-line fields it
                // is left to insert a newline.
                if ((DataContext as InputField).NumberOfLines == 1 && (DataContext as InputField).InputValid)
                    (DataContext as InputField).Confirm(true);
            }
            else if (e.Key == Key.Escape)
            {
                (DataContext as InputField).Confirm(false);
            }
            // Leaves the event unhandled so it keeps routing to other handlers.
            e.Handled = false;
        }

        /// <summary>
        /// Keeps Value updated on every text change, including changes that are not followed by a
        /// key release.
        /// </summary>
        private void txtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as InputField).Value = txtInput.Text;
        }
    }

    /// <summary>
    /// Interaction logic for MultipleInputDialog.xaml
    /// </summary>
    public partial class MultipleInputDialog : Window
    {
        #region Members/Accessors

        /// <summary>
        /// Result of the current ShowDialog call; null unless OK was chosen.
        /// </summary>
        private List<string> m_ReturnValues;
        /// <summary>
        /// Inputs in the order added; this list is also the ItemsSource of the input area.
        /// </summary>
        private List<InputField> m_InputDetails;
        private List<InputCheckbox> m_checkBoxes;

        private bool m_InputValid;
        private string m_Title;
        private string m_Description;

        public bool InputValid
        {
            get { return m_InputValid; }
            set
            {
                m_InputValid = value;
                NotifyPropertyChanged();
            }
        }

        public string Title
        {
            get { return m_Title; }
            set
            {
                m_Title = value;
                NotifyPropertyChanged();
            }
        }

        public string Description
        {
            get { return m_Description; }
            set
            {
                m_Description = value;
                NotifyPropertyChanged();
            }
        }

        #endregion Members/Accessors

        #region ctor

        public MultipleInputDialog()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            m_InputDetails = new List<InputField>();
            m_checkBoxes = new List<InputCheckbox>();

            // Both lists are plain List<T> and raise no change notifications, so inputs and
            // checkboxes need to be added before the window is shown to appear in it.
            InputFieldsControl.ItemsSource = m_InputDetails;
            InputCheckboxesControl.ItemsSource = m_checkBoxes;
            PreviewKeyDown += MultipleInputDialog_PreviewKeyDown;
        }
        #endregion ctor

        #region Event-Handlers

        /// <summary>
        /// Marks Escape handled always, and Enter or Return only when no input is multi-line, so
        /// multi-line boxes still receive Enter for new lines; the keys are acted on in
        /// InputFieldControl's KeyUp handler, which still runs.
        /// </summary>
        private void MultipleInputDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (m_InputDetails.Any(input => input.NumberOfLines > 1))
            {
                e.Handled = e.Key == Key.Escape;
                return;
            }

            e.Handled = e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Escape;
        }

        #endregion Event-Handlers

        #region Functions/Methods

        /// <summary>
        /// Uses the localized OK and Cancel texts.
        /// </summary>
        public List<string> ShowDialog(Window owner, string title, string description, MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            return ShowDialog(owner, title, description, buttons, Localization.Hedge.AlertOk, Localization.Hedge.AlertCancel);
        }

        public List<string> ShowDialog(Window owner, string title, string description, string buttonOkText, string buttonCancelText)
        {
            return ShowDialog(owner, title, description, MessageBoxButton.OKCancel, buttonOkText, buttonCancelText);
        }

        /// <summary>
        /// Sets the button texts, owner and text, subscribes to every input, shows the window
        /// modally, then unsubscribes and returns the collected values.
        /// </summary>
        private List<string> ShowDialog(DependencyObject owner, string title, string description, MessageBoxButton buttons, string buttonOkText, string buttonCancelText)
        {
            ButtonOk.Content = buttonOkText;
            ButtonCancel.Content = buttonCancelText;

            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Setting Owner can fail with InvalidOperationException, for example when the
                // owner window has not been shown yet; the dialog then centres on the screen
                // instead.
                try
                {
                    Owner = Window.GetWindow(owner);
                }
                catch (System.InvalidOperationException)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            TitleBlock.Text = title;
            DescriptionBlock.Text = description;
            if (string.IsNullOrEmpty(description))
                DescriptionBlock.Visibility = Visibility.Collapsed;

            // Only OK hides the Cancel button; any other MessageBoxButton value falls through to
            // the OK/Cancel layout.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    ButtonOk.IsDefault = true;
                    ButtonCancel.Visibility = Visibility.Collapsed;
                    break;

                default:
                case MessageBoxButton.OKCancel:
                    ButtonOk.IsDefault = true;
                    break;
            }

            // Reset so that closing the window any way other than OK returns null.
            m_ReturnValues = null;
            m_InputDetails.ForEach(inputField =>
            {
                inputField.PropertyChanged += InputField_PropertyChanged;
                inputField.Confirmed += InputField_Confirmed;
            });

            // Blocks until the window closes.
            ShowDialog();
            m_InputDetails.ForEach(inputField =>
            {
                inputField.PropertyChanged -= InputField_PropertyChanged;
                inputField.Confirmed -= InputField_Confirmed;
            });

            m_InputDetails.Clear();
            m_InputDetails = null;
            return m_ReturnValues;
        }

        /// <summary>
        /// Enter closes with OK only if every input is valid; otherwise focus moves to the first
        /// invalid input so the user can correct it. Escape always cancels.
        /// </summary>
        private void InputField_Confirmed(object sender, bool e)
        {
            if (e)
            {
                if (m_InputDetails.All(inputField => inputField.InputValid))
                {
                    Button_Click(ButtonOk, new RoutedEventArgs());
                }
                else
                {
                    m_InputDetails.First(inputField => !inputField.InputValid).Focus();
                }
            }
            else
            {
                Button_Click(ButtonCancel, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Returns the dialog so calls can be chained, e.g. new
        /// MultipleInputDialog().AddInput(1).AddCheckbox("x").ShowDialog(owner, title, text); by
        /// default the input is mandatory and has no validation rule.
        /// </summary>
        public MultipleInputDialog AddInput(int numberOfLines, string cueBanner = "", string defaultValue = "",
            ValidationRule validationRule = null, string validationHelpText = "", bool mandatory = true)
        {
            m_InputDetails.Add(new InputField(numberOfLines, cueBanner, defaultValue, validationRule, validationHelpText, mandatory));
            return this;
        }

        public MultipleInputDialog AddCheckbox(string header, bool defaultValue = false) {
            m_checkBoxes.Add(new InputCheckbox(header, defaultValue));
            return this;
        }

        /// <summary>
        /// Any notification from any input recomputes overall validity, so OK is enabled only while
        /// all inputs are valid.
        /// </summary>
        private void InputField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ButtonOk.IsEnabled = InputValid = m_InputDetails.All(inputField => inputField.InputValid);
        }

        /// <summary>
        /// Only OK collects results: each input's Value in order, then each checkbox's bool text.
        /// Example: inputs "a" and "b" with one unchecked box give ["a", "b", "False"].
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == ButtonOk)
            {
                m_ReturnValues = m_InputDetails.Select(input => input.Value).ToList();
                m_checkBoxes.ForEach(cb => m_ReturnValues.Add(cb.Value.ToString()));
            }

            Close();
        }

        #endregion Functions/Methods

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Focuses the first input that has no default value; if every input has a default, none is
        /// focused.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var focusedField = m_InputDetails.FirstOrDefault(field => string.IsNullOrEmpty(field.DefaultValue));
            focusedField?.Focus();
        }
    }
}
