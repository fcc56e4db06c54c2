/*
 * Shows a modal alert window with a title, a description, up to four buttons and an optional
 * opt-out checkbox, and reports which button was pressed. The static helpers move onto the
 * application dispatcher and build the window through one of three public constructors. They then
 * either block until it closes and return a result (ShowDialog, ShowCustomDialog) or queue it and
 * return at once (Show). The private constructor tags the four fixed buttons 0 to 3, and
 * Button_Click uses that tag to run a per-button action or pick a per-button return value, then
 * stores the outcome in the static m_Result and closes the window. Because m_Result and
 * m_AlertDialog are static, every instance shares them, and a blocking helper reads m_Result only
 * after ShowDialog returns. Title or description text that begins with "md:" is rendered as styled
 * runs by ProcessMarkDownText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace RalvaRel.Dialogs
{
    /// <summary>
    /// Interaction logic for AlertDialog.xaml
    /// </summary>
    public partial class AlertDialog : Window
    {
        /// <summary>
        /// Results a custom button set can hand back: the MessageBoxResult codes of OK and Cancel.
        /// </summary>
        public enum EAlertResult
        {
            Ok = 1,
            Cancel = 2
        }

        /// <summary>
        /// The window most recently opened by a static helper; Button_Click closes whichever window
        /// this refers to and then clears it.
        /// </summary>
        private static AlertDialog m_AlertDialog;
        /// <summary>
        /// Outcome of the last click, shared by all instances: either a MessageBoxResult code or a
        /// caller-supplied int, read by the blocking helpers after ShowDialog returns.
        /// </summary>
        private static int m_Result;

        /// <summary>
        /// Per-button callbacks indexed by button Tag (0 Ok, 1 Cancel, 2 Yes, 3 No); only the
        /// action-array constructor fills it.
        /// </summary>
        private Action[] m_Actions;
        /// <summary>
        /// Per-button return values with the same Tag indexing; only the int-array constructor
        /// fills it, and when set it decides m_Result instead of the MessageBoxResult mapping.
        /// </summary>
        private int[] m_ReturnValues;

        /// <summary>
        /// Called on a button click, but only if the opt-out checkbox is ticked at that moment.
        /// </summary>
        private Action m_AlertOptOut;

        private string m_Title;
        /// <summary>
        /// Setting it raises PropertyChanged for "Title"; the constructors write TitleBlock
        /// directly and never go through this property.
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

        private string m_Description;
        /// <summary>
        /// Like Title, this only stores the value and raises PropertyChanged; DescriptionBlock is
        /// filled by the constructors.
        /// </summary>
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
        /// Standard button sets; title and description must be non-null because StartsWith is
        /// called on them, and alertOptOut pairs a label choice (Item1) with the opt-out callback
        /// (Item2).
        /// </summary>
        public AlertDialog(Window owner, string title, string description, MessageBoxButton buttons, Tuple<bool, Action> alertOptOut = null)
            : this()
        {
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // WPF throws InvalidOperationException for an owner it refuses, for example one
                // that has not been shown yet; the dialog then opens unowned and screen-centred
                // instead.
                try
                {
                    Owner = owner;
                }
                catch (InvalidOperationException)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            // The "md:" prefix switches from plain text to the inline-styling parser, which strips
            // the prefix itself.
            if (title.StartsWith("md:"))
            {
                ProcessMarkDownText(TitleBlock, title);
            }
            else
            {
                TitleBlock.Text = title;
            }
            if (description.StartsWith("md:"))
            {
                ProcessMarkDownText(DescriptionBlock, description);
            }
            else
            {
                DescriptionBlock.Text = description;
            }
            if (alertOptOut != null)
            {
                // Item1 true picks the per-session wording of the checkbox label, false the other
                // wording.
                AlertOptOut.Content = alertOptOut.Item1
                    ? Localization.Hedge.AlertDialogOptOutSession
                    : Localization.Hedge.AlertDialogOptOut;
                m_AlertOptOut = alertOptOut.Item2;
                AlertOptOut.Visibility = Visibility.Visible;
            }
            else
            {
                AlertOptOut.Visibility = Visibility.Collapsed;
            }
            // Each case hides the buttons that do not belong to the set and focuses one: OK alone,
            // Cancel for OKCancel and YesNoCancel, No for YesNo.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    ButtonYes.Visibility = Visibility.Collapsed;
                    ButtonNo.Visibility = Visibility.Collapsed;
                    ButtonCancel.Visibility = Visibility.Collapsed;
                    ButtonOk.Focus();
                    break;
                case MessageBoxButton.OKCancel:
                    ButtonYes.Visibility = Visibility.Collapsed;
                    ButtonNo.Visibility = Visibility.Collapsed;
                    ButtonCancel.Focus();
                    break;
                case MessageBoxButton.YesNoCancel:
                    ButtonOk.Visibility = Visibility.Collapsed;
                    ButtonCancel.Focus();
                    break;
                case MessageBoxButton.YesNo:
                    ButtonOk.Visibility = Visibility.Collapsed;
                    ButtonCancel.Visibility = Visibility.Collapsed;
                    ButtonNo.Focus();
                    break;
            }
        }

        // a = (text, focus, action)
        public AlertDialog(Window owner, string title, string description, Tuple<string, bool, Action>[] buttons, Tuple<bool, Action> alertOptOut = null)
            : this()
        {
            // A null array becomes empty so the length checks below run; with zero entries all
            // four buttons stay hidden and m_Actions stays null.
            buttons = buttons ?? new Tuple<string, bool, Action>[0];
            // Only four physical buttons exist, so a fifth entry has nowhere to go.
            if (buttons != null && buttons.Length > 4)
            {
                throw new ArgumentOutOfRangeException(nameof(buttons));
            }
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                try
                {
                    Owner = owner;
                }
                catch (InvalidOperationException)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            if (title.StartsWith("md:"))
            {
                ProcessMarkDownText(TitleBlock, title);
            }
            else
            {
                TitleBlock.Text = title;
            }
            if (description.StartsWith("md:"))
            {
                ProcessMarkDownText(DescriptionBlock, description);
            }
            else
            {
                DescriptionBlock.Text = description;
            }
            if (alertOptOut != null)
            {
                AlertOptOut.Content = alertOptOut.Item1
                    ? Localization.Hedge.AlertDialogOptOutSession
                    : Localization.Hedge.AlertDialogOptOut;
                m_AlertOptOut = alertOptOut.Item2;
                AlertOptOut.Visibility = Visibility.Visible;
            }
            else
            {
                AlertOptOut.Visibility = Visibility.Collapsed;
            }
            // Everything is hidden first, then entry 0 goes to ButtonOk, 1 to ButtonCancel, 2 to
            // ButtonYes and 3 to ButtonNo. For example ("Save", true, a) and ("Discard", false, b)
            // show Save on the Ok button with focus and Discard on the Cancel button.
            ButtonOk.Visibility = Visibility.Collapsed;
            ButtonCancel.Visibility = Visibility.Collapsed;
            ButtonYes.Visibility = Visibility.Collapsed;
            ButtonNo.Visibility = Visibility.Collapsed;
            if (buttons.Length > 0)
            {
                // Kept for Button_Click, which picks the callback by the clicked button's Tag.
                m_Actions = buttons.Select(b => b.Item3).ToArray();
                ButtonOk.Visibility = Visibility.Visible;
                ButtonOk.Content = buttons[0].Item1;
                // If several entries ask for focus, the last Focus call made wins.
                if (buttons[0].Item2)
                {
                    ButtonOk.Focus();
                }
            }
            if (buttons.Length > 1)
            {
                ButtonCancel.Visibility = Visibility.Visible;
                ButtonCancel.Content = buttons[1].Item1;
                if (buttons[1].Item2)
                {
                    ButtonCancel.Focus();
                }
            }
            if (buttons.Length > 2)
            {
                ButtonYes.Visibility = Visibility.Visible;
                ButtonYes.Content = buttons[2].Item1;
                if (buttons[2].Item2)
                {
                    ButtonYes.Focus();
                }
            }
            if (buttons.Length > 3)
            {
                ButtonNo.Visibility = Visibility.Visible;
                ButtonNo.Content = buttons[3].Item1;
                if (buttons[3].Item2)
                {
                    ButtonNo.Focus();
                }
            }
        }

        public AlertDialog(Window owner, string title, string description, Tuple<string, bool, int>[] buttons, Tuple<bool, Action> alertOptOut = null)
            : this()
        {
            // Unlike the action overload, a null array is not replaced here, so callers must pass
            // a non-null array.
            if (buttons != null && buttons.Length > 4)
            {
                throw new ArgumentOutOfRangeException(nameof(buttons));
            }
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                try
                {
                    Owner = owner;
                }
                catch (InvalidOperationException)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            if (title.StartsWith("md:"))
            {
                ProcessMarkDownText(TitleBlock, title);
            }
            else
            {
                TitleBlock.Text = title;
            }
            if (description.StartsWith("md:"))
            {
                ProcessMarkDownText(DescriptionBlock, description);
            }
            else
            {
                DescriptionBlock.Text = description;
            }
            if (alertOptOut != null)
            {
                AlertOptOut.Content = alertOptOut.Item1
                    ? Localization.Hedge.AlertDialogOptOutSession
                    : Localization.Hedge.AlertDialogOptOut;
                m_AlertOptOut = alertOptOut.Item2;
                AlertOptOut.Visibility = Visibility.Visible;
            }
            else
            {
                AlertOptOut.Visibility = Visibility.Collapsed;
            }
            ButtonOk.Visibility = Visibility.Collapsed;
            ButtonCancel.Visibility = Visibility.Collapsed;
            ButtonYes.Visibility = Visibility.Collapsed;
            ButtonNo.Visibility = Visibility.Collapsed;
            if (buttons.Length > 0)
            {
                // Button_Click copies the value at the clicked button's Tag into m_Result. For
                // example ("Retry", true, 5) as entry 0 makes a click on the Ok-position button
                // return 5 from ShowCustomDialog.
                m_ReturnValues = buttons.Select(b => b.Item3).ToArray();
                ButtonOk.Visibility = Visibility.Visible;
                ButtonOk.Content = buttons[0].Item1;
                if (buttons[0].Item2)
                {
                    ButtonOk.Focus();
                }
            }
            if (buttons.Length > 1)
            {
                ButtonCancel.Visibility = Visibility.Visible;
                ButtonCancel.Content = buttons[1].Item1;
                if (buttons[1].Item2)
                {
                    ButtonCancel.Focus();
                }
            }
            if (buttons.Length > 2)
            {
                ButtonYes.Visibility = Visibility.Visible;
                ButtonYes.Content = buttons[2].Item1;
                if (buttons[2].Item2)
                {
                    ButtonYes.Focus();
                }
            }
            if (buttons.Length > 3)
            {
                ButtonNo.Visibility = Visibility.Visible;
                ButtonNo.Content = buttons[3].Item1;
                if (buttons[3].Item2)
                {
                    ButtonNo.Focus();
                }
            }
        }

        /// <summary>
        /// Shared setup run first by every public constructor; those constructors switch to
        /// CenterScreen when there is no usable owner.
        /// </summary>
        private AlertDialog()
        {
            InitializeComponent();
            // These tags are the indexes Button_Click uses into m_Actions and m_ReturnValues, so
            // they must match the order the constructors assign entries.
            ButtonOk.Tag = 0;
            ButtonCancel.Tag = 1;
            ButtonYes.Tag = 2;
            ButtonNo.Tag = 3;
            m_Actions = null;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the whole dialog on the UI thread and waits, so this can be
        /// called from a worker thread and still blocks until the window closes.
        /// </summary>
        public static MessageBoxResult ShowDialog(DependencyObject owner, string title, string description, MessageBoxButton buttons, Tuple<bool, Action> alertOptOut = null)
        {
            if (Application.Current != null)
            {
                return (MessageBoxResult)Application.Current.Dispatcher.Invoke(() =>
                {
                    // Reset before showing, so closing the window without pressing a button
                    // returns None instead of a stale earlier result.
                    m_Result = (int)MessageBoxResult.None;
                    // Window.GetWindow maps any element inside a window to that window, which
                    // becomes the owner.
                    m_AlertDialog = new AlertDialog(owner == null ? null : Window.GetWindow(owner), title, description, buttons, alertOptOut);
                    m_AlertDialog.ShowDialog();
                    return m_Result;
                });
            }
            else
            {
                // Without a running application no window can be shown, and Cancel is reported.
                return MessageBoxResult.Cancel;
            }
        }
        public static int ShowCustomDialog(DependencyObject owner, string title, string description, Tuple<string, bool, int>[] buttons, Tuple<bool, Action> alertOptOut = null)
        {
            if (Application.Current != null)
            {
                return Application.Current.Dispatcher.Invoke(() =>
                {
                    // Reset to 0 so a close without a button click returns 0; -1 below means no
                    // application was running.
                    m_Result = 0;
                    m_AlertDialog = new AlertDialog(owner == null ? null : Window.GetWindow(owner), title, description, buttons, alertOptOut);
                    m_AlertDialog.ShowDialog();
                    return m_Result;
                });
            }
            else
            {
                return -1;
            }
        }

        public static void Show(DependencyObject owner, string title, string description, MessageBoxButton buttons, Tuple<bool, Action> alertOptOut = null)
        {
            // BeginInvoke only queues the dialog and returns immediately, so the caller gets no
            // result and m_Result is not reset here; nothing happens when there is no current
            // application.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_AlertDialog = new AlertDialog(owner == null ? null : Window.GetWindow(owner), title, description, buttons, alertOptOut);
                m_AlertDialog.ShowDialog();
            }), DispatcherPriority.Normal);
        }

        // a = (text, focus, action)
        public static void Show(DependencyObject owner, string title, string description, Tuple<string, bool, Action>[] buttons = null, Tuple<bool, Action> alertOptOut = null)
        {
            // With the default null buttons the constructor substitutes an empty array, so the
            // window shows no buttons at all.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_AlertDialog = new AlertDialog(owner == null ? null : Window.GetWindow(owner), title, description, buttons, alertOptOut);
                m_AlertDialog.ShowDialog();
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Shared by all four buttons, which identifies the clicked one by its Tag; the order is
        /// button action, then opt-out callback, then result, then close.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (m_Actions != null && (int)(sender as System.Windows.Controls.Button).Tag <= m_Actions.Length)
            {
                m_Actions[(int)(sender as System.Windows.Controls.Button).Tag]?.Invoke();
            }
            // IsChecked is a nullable bool, so the indeterminate state counts as not ticked.
            if (m_AlertOptOut != null)
            {
                if (AlertOptOut.IsChecked != null)
                {
                    if ((bool)AlertOptOut.IsChecked)
                    {
                        m_AlertOptOut();
                    }
                }
            }
            // Custom return values take precedence; otherwise the clicked button's own identity,
            // not its caller-given label, selects the MessageBoxResult code.
            if (m_ReturnValues != null)
            {
                m_Result = m_ReturnValues[(int)(sender as System.Windows.Controls.Button).Tag];
            }
            else if (sender == ButtonOk)
            {
                // The cast in ShowDialog turns these codes back into MessageBoxResult.
                m_Result = (int)MessageBoxResult.OK;
            }
            else if (sender == ButtonYes)
            {
                m_Result = (int)MessageBoxResult.Yes;
            }
            else if (sender == ButtonNo)
            {
                m_Result = (int)MessageBoxResult.No;
            }
            else if (sender == ButtonCancel)
            {
                m_Result = (int)MessageBoxResult.Cancel;
            }
            else
            {
                m_Result = (int)MessageBoxResult.None;
            }
            // Covers a window that was not opened through a static helper or whose field was
            // already cleared, so the clicked window itself is closed.
            if (m_AlertDialog == null)
            {
                m_AlertDialog = this;
            }
            m_AlertDialog.Close();
            // Cleared so the next helper call starts with no leftover window reference.
            m_AlertDialog = null;
        }

        /// <summary>
        /// Walks the text after the "md:" prefix one character at a time, gathering plain
        /// characters in interimText. When an opening marker (*bold*, *italic*, *underline* or
        /// *strikethrough*) appears with a matching closing marker later, it flushes the plain text
        /// and adds the enclosed text as one styled Run. For example "md:a *bold*b*bold* c" yields
        /// plain "a ", bold "b" and plain " c".
        /// </summary>
        private void ProcessMarkDownText(System.Windows.Controls.TextBlock textBlock, string text)
        {
            // Existing content is cleared because the styled pieces are appended to Inlines.
            textBlock.Text = string.Empty;
            text = text.Remove(0, 3);
            string interimText = string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                // An opening marker is only recognised when at least two characters follow it in
                // the text.
                if (i + 6 < text.Length - 1 && text.Substring(i, 6) == "*bold*")
                {
                    textBlock.Inlines.Add(interimText);
                    interimText = string.Empty;
                    if (text.IndexOf("*bold*", i + 6) > -1)
                    {
                        textBlock.Inlines.Add(new Run(text.Substring(i + 6, text.IndexOf("*bold*", i + 6) - i - 6)) { FontWeight = FontWeights.Bold });
                        // Moves i onto the last character of the closing marker (index plus length
                        // minus one), so the loop's increment resumes just after it; in the
                        // example the closing marker starts at 9, i becomes 14 and scanning
                        // resumes at 15.
                        i = text.IndexOf("*bold*", i + 6) + 5;
                    }
                    continue;
                }
                if (i + 8 < text.Length - 1 && text.Substring(i, 8) == "*italic*")
                {
                    textBlock.Inlines.Add(interimText);
                    interimText = string.Empty;
                    if (text.IndexOf("*italic*", i + 8) > -1)
                    {
                        textBlock.Inlines.Add(new Run(text.Substring(i + 8, text.IndexOf("*italic*", i + 8) - i - 8)) { FontStyle = FontStyles.Italic });
                        i = text.IndexOf("*italic*", i + 8) + 7;
                    }
                    continue;
                }
                if (i + 11 < text.Length - 1 && text.Substring(i, 11) == "*underline*")
                {
                    textBlock.Inlines.Add(interimText);
                    interimText = string.Empty;
                    if (text.IndexOf("*underline*", i + 11) > -1)
                    {
                        textBlock.Inlines.Add(new Run(text.Substring(i + 11, text.IndexOf("*underline*", i + 11) - i - 11)) { TextDecorations = TextDecorations.Underline });
                        i = text.IndexOf("*underline*", i + 11) + 10;
                    }
                    continue;
                }
                if (i + 15 < text.Length - 1 && text.Substring(i, 15) == "*strikethrough*")
                {
                    textBlock.Inlines.Add(interimText);
                    interimText = string.Empty;
                    if (text.IndexOf("*strikethrough*", i + 15) > -1)
                    {
                        textBlock.Inlines.Add(new Run(text.Substring(i + 15, text.IndexOf("*strikethrough*", i + 15) - i - 15)) { TextDecorations = TextDecorations.Strikethrough });
                        i = text.IndexOf("*strikethrough*", i + 15) + 14;
                    }
                    continue;
                }
                // Characters outside any marker pair build up until the next marker or the end of
                // the text.
                interimText += text[i].ToString();
            }
            // Flushes trailing plain text, which no marker would otherwise emit.
            if (interimText.Length > 0)
            {
                textBlock.Inlines.Add(interimText);
            }
        }

        #region Property Binder
        /// <summary>
        /// Raised by the Title and Description setters.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
