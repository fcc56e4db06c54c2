/*
 * Asks the user for one line of text in a modal window and returns it, or null when the window is
 * closed without OK. The static ShowDialog overloads reset a shared static result, build a dialog
 * through a private constructor chain that ends in the public one, and block until it closes.
 * Button_Click writes the text into that result only for the OK button, then closes the window.
 * Validation runs on load, on text change, on focus change and on key release. It enables OK at
 * once, but shows the error border and help text only after the field has lost focus. The result,
 * the current instance, the button mode and the error brush are static fields shared by every
 * instance.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        /// <summary>
        /// Only ValidateInput sets this, and only when a validation rule was supplied; it raises
        /// PropertyChanged on every set.
        /// </summary>
        public bool InputValid
        {
            get => m_InputValid;
            set
            {
                m_InputValid = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored and notified only; the constructors write the heading into TitleBlock, not into
        /// this property.
        /// </summary>
        public string Title
        {
            get => m_Title;
            set
            {
                m_Title = value;
                NotifyPropertyChanged();
            }
        }

        public string Description
        {
            get => m_Description;
            set
            {
                m_Description = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The dialog most recently opened by a ShowDialog overload; Button_Click closes it and
        /// sets it back to null.
        /// </summary>
        private static InputDialog m_InputDialog;
        /// <summary>
        /// Passes everything else to the full constructor with OKCancel, then overwrites the
        /// captions from the XAML with the given texts once the controls exist.
        /// </summary>
        private InputDialog(Window owner, string title, string description,
            string buttonOkText, string buttonCancelText,
            ValidationRule validationRule = null,
            string validationHelpText = "",
            string defaultValue = "",
            string cueBanner = "",
            Func<string, string> replaceFunc = null) : this(owner, title, description, validationRule,
                validationHelpText, defaultValue, cueBanner, replaceFunc, MessageBoxButton.OKCancel)
        {
            ButtonOk.Content = buttonOkText;
            ButtonCancel.Content = buttonCancelText;
        }

        /// <summary>
        /// `: this()` runs InitializeComponent first, so the named controls below already exist.
        /// </summary>
        private InputDialog(Window owner, string title, string description = "", ValidationRule validationRule = null,
            string validationHelpText = "", string defaultValue = "", string cueBanner = "",
            Func<string, string> replaceFunc = null, MessageBoxButton buttons = MessageBoxButton.OKCancel) : this()
        {
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Setting Owner throws InvalidOperationException, for example for a window that
                // has not been shown yet. In that case the dialog centers on the screen instead of
                // on the owner.
                try
                {
                    Owner = owner;
                }
                catch (InvalidOperationException)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            TitleBlock.Text = title;
            DescriptionBlock.Text = description;
            txtInput.Text = defaultValue;
            m_MessageBoxButton = buttons;
            m_ValidationRule = validationRule;
            ValidationHelpText.Text = validationHelpText;
            txtInput.CueBanner = cueBanner;
            // Puts the caret after the default value so typing appends to it.
            txtInput.CaretIndex = txtInput.Text.Length;
            m_ReplaceFunc = replaceFunc;
            if (string.IsNullOrEmpty(description))
            {
                DescriptionBlock.Visibility = Visibility.Collapsed;
            }
            // Either way OK is the default button for Enter; with OK alone, Cancel is hidden and
            // Escape does nothing.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    ButtonOk.IsDefault = true;
                    ButtonCancel.Visibility = Visibility.Collapsed;
                    break;
                default:
                    ButtonOk.IsDefault = true;
                    break;
            }
        }

        public InputDialog()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The error brush comes from the XAML border before ValidateInput first replaces the
            // border with Transparent. It is static, so the last constructed dialog sets it for
            // all.
            m_ValidationBorderBrush = ValidationBorder.BorderBrush;
            txtInput.Focus();
            txtInput.GotKeyboardFocus += TxtInput_GotKeyboardFocus;
            txtInput.LostKeyboardFocus += TxtInput_LostKeyboardFocus;
        }

        /// <summary>
        /// Leaving the field ends the pristine state, so errors become visible. Example: an empty
        /// field with a rule that rejects it keeps OK disabled but shows no red border while
        /// focused; after tabbing away, the border and help text appear.
        /// </summary>
        private void TxtInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            m_IsPristine = false;
            ValidateInput(txtInput.Text);
        }

        /// <summary>
        /// Returning focus hides the error visuals again until the field is left.
        /// </summary>
        private void TxtInput_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            m_IsPristine = true;
            ValidateInput(txtInput.Text);
        }

        private bool m_IsPristine = true;

        /// <summary>
        /// Display a dialog for asking for an input
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="buttonOkText"></param>
        /// <param name="buttonCancelText"></param>
        /// <param name="validationRule"></param>
        /// <param name="validationHelpText"></param>
        /// <param name="defaultValue"></param>
        /// <param name="cueBanner"></param>
        /// <param name="replaceFunc">Every typed character from the input textbox will be filtered by this function</param>
        /// <returns></returns>
        public static string ShowDialog(Window owner, string title, string description, string buttonOkText, string buttonCancelText,
            ValidationRule validationRule = null,
            string validationHelpText = "",
            string defaultValue = "",
            string cueBanner = "",
            Func<string, string> replaceFunc = null)
        {
            // Reset first so a result from an earlier dialog is not returned when this one is
            // closed through the title bar.
            m_ReturnValue = null;
            m_InputDialog = new InputDialog(owner == null ? null : GetWindow(owner), title, description, buttonOkText, buttonCancelText,
                validationRule, validationHelpText, defaultValue, cueBanner, replaceFunc);
            // Blocks until Button_Click or the user closes the window; m_ReturnValue is read only
            // after that.
            m_InputDialog.ShowDialog();
            return m_ReturnValue;
        }

        /// <summary>
        /// Uses the captions from the XAML; `buttons` decides whether Cancel is shown and whether
        /// Enter on invalid input or Escape cancels.
        /// </summary>
        public static string ShowDialog(DependencyObject owner, string title, string description = "",
            ValidationRule validationRule = null,
            string validationHelpText = "",
            string defaultValue = "",
            string cueBanner = "",
            Func<string, string> replaceFunc = null,
            MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            m_ReturnValue = null;
            m_InputDialog = new InputDialog(owner == null ? null : GetWindow(owner), title, description,
                validationRule, validationHelpText, defaultValue, cueBanner, replaceFunc, buttons);
            m_InputDialog.ShowDialog();
            return m_ReturnValue;
        }

        private static string m_ReturnValue;
        /// <summary>
        /// OK copies the text into the shared result; Cancel leaves it null. If no current instance
        /// is recorded, this window is closed instead.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == ButtonOk)
            {
                m_ReturnValue = txtInput.Text;
            }
            if (m_InputDialog == null)
            {
                m_InputDialog = this;
            }
            m_InputDialog.Close();
            m_InputDialog = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Static and read by TxtInput_KeyUp; the constructor of the most recent dialog sets it.
        /// </summary>
        private static MessageBoxButton m_MessageBoxButton;
        private ValidationRule m_ValidationRule;
        private Func<string, string> m_ReplaceFunc;

        /// <summary>
        /// After every key release, the optional replaceFunc rewrites the whole text. If the caret
        /// was at the end, it moves to the new end; otherwise it keeps its old index. Example:
        /// replaceFunc uppercases, "ab|c" becomes "AB|C" with the caret still at 2.
        /// </summary>
        private void TxtInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_ReplaceFunc != null)
            {
                var caretIndex = txtInput.SelectionStart;
                var isSelectionAtEnd = caretIndex == txtInput.Text.Length;
                txtInput.Text = m_ReplaceFunc(txtInput.Text);
                txtInput.SelectionStart = isSelectionAtEnd ? txtInput.Text.Length : caretIndex;
            }

            var validationResult = ValidateInput(txtInput.Text);
            // On Enter, valid input confirms. Invalid input cancels only in OKCancel mode; with OK
            // alone the dialog stays open.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (validationResult) // validation is valid and OK button is active
                {
                    Button_Click(ButtonOk, new RoutedEventArgs());
                }
                else
                {
                    if (m_MessageBoxButton == MessageBoxButton.OKCancel)
                    {
                        Button_Click(ButtonCancel, new RoutedEventArgs());
                    }
                }
            }
            if (e.Key == Key.Escape && m_MessageBoxButton == MessageBoxButton.OKCancel)
            {
                Button_Click(ButtonCancel, new RoutedEventArgs());
            }
        }

        private static Brush m_ValidationBorderBrush;
        private bool m_InputValid;
        private string m_Title;
        private string m_Description;

        /// <summary>
        /// Without a rule, any non-empty text is valid. A rule replaces that check entirely and
        /// receives the text with a null culture. OK is enabled from the result even while the
        /// field is pristine; only the border and help text wait for m_IsPristine to turn false.
        /// </summary>
        private bool ValidateInput(string input)
        {
            bool isValid = !string.IsNullOrEmpty(input);
            if (m_ValidationRule != null)
            {
                isValid = m_ValidationRule.Validate(input, null).IsValid;
                InputValid = isValid;
            }
            ValidationBorder.BorderBrush = (isValid || m_IsPristine) ? Brushes.Transparent : m_ValidationBorderBrush;
            ValidationHelpText.Visibility = (isValid || m_IsPristine) ? Visibility.Hidden : Visibility.Visible;
            ButtonOk.IsEnabled = isValid;
            return isValid;
        }

        /// <summary>
        /// First validation once the window is shown, so OK starts disabled for an empty or
        /// rejected default value.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ValidateInput(txtInput.Text);
        }

        private void txtInput_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ValidateInput(txtInput.Text);
        }
    }
}
