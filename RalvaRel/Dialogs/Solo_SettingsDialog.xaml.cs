/*
 * Serves as the view model for the solo settings window: DataContext is the window itself, and
 * most bound properties read and write SettingProvider entries directly, writing and raising
 * PropertyChanged only when the stored value differs. Folder-format and incrementer input is
 * normalised in the property setters, and key, drag and drop handlers feed text into those
 * setters. The licence tab calls LimeLMProvider to request a trial, activate or deactivate. It
 * shows a LimeProcessState while each call is awaited, then reloads the licence fields and reports
 * any LimeError in a dialog. The Connect tab turns the Connect client on and creates or resets it
 * through ConnectClientProvider, rolling the setting back when creating the first client fails.
 */
using BrateNix;
using IBusinessLogic.Entities.WorkFlow;
using LimeLM;
using log4net;
using Localization;
using Resources.Types;
using Sentry;
using Utilities.Browser;
using Utilities.Enums;
using Utilities.Formatting;
using Utilities.Numbers;
using Utilities.UserInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using RalvaRel.Controls;
using RalvaRel.Dialogs;
using System.Linq;
using RalvaRel.Interface;
using RalvaRel.UiUtils;
using Connect;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Utilities.FileSystem.LongPath;

namespace RalvaRel.Dialogs;

public partial class Solo_SettingsDialog : Window, INotifyPropertyChanged, ISettingsDialog, IDisposable
{
	/// <summary>
	/// One logger for the declaring type, used for drop failures and Connect file-removal errors.
	/// </summary>
	private static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	
    public Solo_SettingsDialog()
    {
        InitializeComponent();

        // The window is its own binding source, so XAML bindings resolve against the properties
        // declared below.
        DataContext = this;

        // The hash combo box lists every HashTypeEnum value. Its current selection is set in the
        // Loaded handler, not here.
        HashTypes.ItemsSource = System.Enum.GetValues(typeof(HashTypeEnum));

        // Licence fields are filled before the window is shown, so the licence tab opens with
        // current data.
        SetLicenseInformation();

        // HashTypes_SelectionChanged is hooked only inside this Loaded handler, after the initial
        // selection is set. Setting the selection therefore never writes HashType back during
        // start-up.
        Loaded += SettingsDialog_Loaded;

        // Switching tabs takes keyboard focus off the current field.
        SettingTabs.SelectionChanged += SettingTabs_SelectionChanged;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters call this without
    /// arguments. Callers outside a property pass the name explicitly.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Holds the adorner for the variable label being dragged. It is created in
    /// OrganizeVariable_MouseMove, moved in GiveFeedback, and removed after DoDragDrop returns.
    /// </summary>
    private UserControlAdorner m_Adorner;

    private void ResetAlertOptOuts_Click(object sender, RoutedEventArgs e)
    {
        // Deletes the whole AlertOptOut setting in one step, rather than clearing each suppressed
        // alert separately.
        Action untickAllAlerts = delegate
                                 {
                                     SettingProvider.Instance.GetSetting("AlertOptOut").DeleteValue();
                                 };

        // Each tuple is a button caption, a flag and the action to run. Cancel carries a null
        // action, so only Reset runs untickAllAlerts.
        AlertDialog.Show(this, Hedge.WarningOnResetSuppressedAlertsTitle, Hedge.WarningOnResetSuppressedAlertsDescription, new List<Tuple<string, bool, Action>> { new(Hedge.AlertCancel, false, null), new(Hedge.AlertReset, true, untickAllAlerts) }.ToArray());
    }

    public bool Notification
    {
        get => SettingProvider.Instance.GetSetting("NotificationEnabled").GetValue<bool>();

        set
        {
            // The same compare-then-write pattern is used by the setting-backed properties below.
            // An unchanged value causes no write and no notification.
            if (value != SettingProvider.Instance.GetSetting("NotificationEnabled").GetValue<bool>())
            {
                SettingProvider.Instance.GetSetting("NotificationEnabled").SetValue(value);
                NotifyPropertyChanged();
            }
        }
    }

    public string FolderFormat
    {
        get => SettingProvider.Instance.GetSetting("FolderFormat").GetValue<string>("Pattern");

        set
        {
            // Forbidden folder characters are stripped first, then CleanupPattern runs, so the
            // text typed and the text stored can differ.
            value = WorkFlowHelper.CleanupPattern(CharacterFormatting.RemoveForbiddenFolderCharacters(value, true));

            if (value != SettingProvider.Instance.GetSetting("FolderFormat").GetValue<string>("Pattern"))
            {
                SettingProvider.Instance.GetSetting("FolderFormat").SetValue(value, "Pattern");
                // The getter rereads the stored pattern. If the pattern is just the source-name
                // variable (compared ignoring case), the setter re-enters with an empty string,
                // which stores an empty pattern and notifies.
                if (FolderFormat.Equals(SettingProvider.Instance.VAR_SOURCENAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    FolderFormat = string.Empty;
                }

                NotifyPropertyChanged();
            }
        }
    }

    public string Incrementer
    {
        get => SettingProvider.Instance.GetSetting("FolderFormat").GetValue<string>("Incrementer");

        set
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty entry resets the counter to 1 with at least three digits and keeps a
                // wider current width. For example, with a current value of "0042", D4 gives
                // "0001".
                value = 1.ToString("D" + Math.Max(3, Incrementer.Length));
            }
            else if (value.IsNumeric())
            {
                // A numeric zero is treated like an empty entry. For example, "000" becomes "001"
                // when the current value has three digits or fewer.
                if (Convert.ToInt64(value) == 0)
                {
                    value = 1.ToString("D" + Math.Max(3, Incrementer.Length));
                }
                else
                {
                    // Non-zero numbers are left-padded to three digits: "7" becomes "007", while
                    // "12345" stays as it is.
                    value = value.PadLeft(3, '0');
                }
            }
            else
            {
                // Non-numeric input falls back to the current value, so the comparison below finds
                // no change and nothing is written.
                value = Incrementer;
            }

            if (value != SettingProvider.Instance.GetSetting("FolderFormat").GetValue<string>("Incrementer"))
            {
                SettingProvider.Instance.GetSetting("FolderFormat").SetValue(value, "Incrementer");
                NotifyPropertyChanged();
            }
        }
    }

    public string LabelPattern
    {
        get => SettingProvider.Instance.GetSetting("Label").GetValue<string>("Pattern");

        set
        {
            value = WorkFlowHelper.CleanupPattern(value);

            if (value != SettingProvider.Instance.GetSetting("Label").GetValue<string>("Pattern"))
            {
                SettingProvider.Instance.GetSetting("Label").SetValue(value, "Pattern");
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The variables offered for the folder format.
    /// </summary>
    public string[] OrganizeVariableList => SettingProvider.Instance.DefaultVariables.Distinct().ToArray();

    /// <summary>
    /// Records whether the caret was at the end of the folder-format text before the text was
    /// rewritten, so it can be put back at the new end.
    /// </summary>
    private bool m_FolderFormatCursorAtEnd;
    /// <summary>
    /// The caret index taken before the text is rewritten. It is restored when the caret was not at
    /// the end.
    /// </summary>
    private int m_FolderFormatCursorPosition;

    private void Setting_FolderFormat_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Enter or Key.Return)
        {
            // Enter commits the text through the FolderFormat setter, which cleans and stores it.
            FolderFormat = WorkFlowHelper.CleanupPattern(CharacterFormatting.RemoveForbiddenFolderCharacters(Setting_FolderFormat.Text, true));
            ClearKeyboardFocus();
        }
        else if (e.Key == Key.Escape)
        {
            // Escape throws away the edit by reloading the stored pattern into the box.
            Setting_FolderFormat.Text = FolderFormat;
            ClearKeyboardFocus();
        }
        else
        {
            // Assigning TextBox.Text moves the caret, so its position is captured first and
            // restored after forbidden characters are removed.
            m_FolderFormatCursorPosition = Setting_FolderFormat.SelectionStart;
            m_FolderFormatCursorAtEnd = m_FolderFormatCursorPosition == Setting_FolderFormat.Text.Length;

            // Passes false here, while the commit paths pass true. The live filter and the
            // committed value can therefore differ.
            Setting_FolderFormat.Text = CharacterFormatting.RemoveForbiddenFolderCharacters(Setting_FolderFormat.Text, false);

            if (m_FolderFormatCursorAtEnd)
            {
                Setting_FolderFormat.SelectionStart = Setting_FolderFormat.Text.Length;
            }
            else
            {
                Setting_FolderFormat.SelectionStart = m_FolderFormatCursorPosition;
            }
        }
    }

    private void OrganizeVariable_MouseMove(object sender, MouseEventArgs e)
    {
        // A drag starts only while the left button is held during a mouse move over a variable
        // label.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            var label = sender as TextBlock;
            var data = new DataObject();
            // The label text travels under the custom "OrganizeVariable" format. The drop and
            // drag-over handlers of the folder-format box read this format.
            data.SetData("OrganizeVariable", label.Text);

            var source = sender as UIElement;
            // The adorner draws a copy of the label on the organize tab's adorner layer, so it
            // follows the pointer during the drag.
            m_Adorner = new UserControlAdorner(label, 1, 0.55);
            AdornerLayer.GetAdornerLayer(OrganizeTab).Add(m_Adorner);

            // DoDragDrop runs later through the dispatcher at Normal priority instead of inside
            // this mouse event.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // DoDragDrop blocks until the drop ends. Only then does the line after the try
                    // remove the adorner.
                    DragDrop.DoDragDrop(source, data, DragDropEffects.Move);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // A COM failure in the OLE drag is shown to the user, and the adorner is still
                    // removed afterwards.
                    AlertDialog.ShowDialog(this, Hedge.DragAlertTitle, Hedge.DragAlertDescription, MessageBoxButton.OK);
                }

                AdornerLayer.GetAdornerLayer(OrganizeTab).Remove(m_Adorner);
            }), DispatcherPriority.Normal);
        }
    }

    private void OrganizeVariable_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
        if (m_Adorner != null)
        {
            var label = sender as TextBlock;
            // PointFromScreen needs the label to be connected to a PresentationSource, so the
            // adorner is moved only when both the source and the label exist.
            if (PresentationSource.FromVisual(label) is { } && label is { })
            {
                var p = label.PointFromScreen(MousePosition.GetMousePosition());
                m_Adorner.UpdatePosition(p);
            }

            // The arrow cursor is forced and the event is marked handled, which stops the default
            // drag-effect cursors from replacing it.
            Mouse.SetCursor(Cursors.Arrow);
            e.Handled = true;
        }
    }

    private void Setting_FolderFormat_Drop(object sender, DragEventArgs e)
    {
        if (!e.Handled)
        {
            // Marking the event handled first stops other handlers from inserting the same drop
            // again.
            e.Handled = true;

            try
            {
                var txtBox = sender as TextBox;
                var itemEntry = e.Data.GetData("OrganizeVariable") as string;

                m_FolderFormatCursorPosition = txtBox.SelectionStart;
                m_FolderFormatCursorAtEnd = m_FolderFormatCursorPosition == txtBox.Text.Length;

                // The variable is spliced in at the caret. For "A|B" with the caret at 1 and "{x}"
                // dropped, the result is "A{x}B", which is then cleaned by the FolderFormat
                // setter.
                FolderFormat = txtBox.Text.Substring(0, txtBox.SelectionStart) + itemEntry + txtBox.Text.Substring(txtBox.SelectionStart, txtBox.Text.Length - txtBox.SelectionStart);

                // The caret goes back to the end, or to its old index, as in the key handler.
                if (m_FolderFormatCursorAtEnd)
                {
                    txtBox.SelectionStart = txtBox.Text.Length;
                }
                else
                {
                    txtBox.SelectionStart = m_FolderFormatCursorPosition;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the splice is logged, and the drop leaves the stored pattern
                // unchanged.
                m_Logger.ErrorFormat("On Drop exception: {0}", ex.Message);
            }
        }
    }

    private void Setting_FolderFormat_PreviewDragOver(object sender, DragEventArgs e)
    {
        var containsVariable = false;

        if (!e.Handled)
        {
            try
            {
                // Only a throw from reading the "OrganizeVariable" format clears the drop effect.
                // Otherwise the effect chosen by the drag source stays in place.
                e.Data.GetData("OrganizeVariable");
                containsVariable = true;
            }
            catch
            {
                //swallow
            }

            if (!containsVariable)
            {
                e.Effects = DragDropEffects.None;
            }

            // Handling the preview event stops the TextBox's own text drag-over handling from
            // overriding the effect set here.
            e.Handled = true;
        }
    }

    private void Setting_Incrementer_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Space is blocked at key level. PreviewTextInput below rejects any other non-numeric
        // text.
        e.Handled = e.Key == Key.Space;
    }

    private void Setting_Incrementer_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = !e.Text.IsNumeric();
    }

    private void Setting_Incrementer_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Enter or Key.Return)
        {
            // Enter sends the typed text through the Incrementer setter's normalisation, so "5" is
            // stored as "005".
            Incrementer = Setting_Incrementer.Text;
            ClearKeyboardFocus();
        }
        else if (e.Key == Key.Escape)
        {
            // Escape restores the stored counter.
            Setting_Incrementer.Text = Incrementer;
            ClearKeyboardFocus();
        }
    }

    private void ResetIncrementer_Click(object sender, RoutedEventArgs e)
    {
        // The reset keeps the current width with a minimum of three digits. For example, "00017"
        // becomes "00001". A null value counts as width 0 and gives "001".
        Incrementer = 1.ToString("D" + Math.Max(3, Incrementer?.Length ?? 0));
    }

    private void GeneralSettingsLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The tab switch is posted through the dispatcher, so it runs after this mouse event has
        // finished.
        Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
        {
            GeneralTab.IsSelected = true;
        }), DispatcherPriority.Normal);
    }

    public bool Checkpoint
    {
        get => SettingProvider.Instance.GetSetting("Checkpoint").GetValue<bool>("Enabled");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Checkpoint").GetValue<bool>("Enabled"))
            {
                SettingProvider.Instance.GetSetting("Checkpoint").SetValue(value, "Enabled");
                NotifyPropertyChanged();
            }
        }
    }
    
    public bool Logging
    {
        get => SettingProvider.Instance.GetSetting("LogEnabled").GetValue<bool>();

        set
        {
            if (value != SettingProvider.Instance.GetSetting("LogEnabled").GetValue<bool>())
            {
                SettingProvider.Instance.GetSetting("LogEnabled").SetValue(value);
                NotifyPropertyChanged();
            }
        }
    }

    private string m_Email;
    public string Email
    {
        get => m_Email;
        set
        {
            m_Email = value;
            NotifyPropertyChanged();
        }
    }

    private string m_LicenseType;
    public string LicenseType
    {
        get => m_LicenseType;
        set
        {
            m_LicenseType = value;
            NotifyPropertyChanged();
        }
    }

    private int m_DaysInTrial;
    public int DaysInTrial
    {
        get => m_DaysInTrial;
        set
        {
            m_DaysInTrial = value;
            NotifyPropertyChanged();
        }
    }

    private string m_LimeProcessStateDescription;
    public string LimeProcessStateDescription
    {
        get => m_LimeProcessStateDescription;
        set
        {
            m_LimeProcessStateDescription = value;
            NotifyPropertyChanged();
        }
    }

    private LimeProcessState m_LimeProcessState;
    public LimeProcessState LimeProcessState
    {
        get => m_LimeProcessState;
        set
        {
            // Setting the same state again does nothing, so the description below is not rebuilt.
            if (value == m_LimeProcessState) return;

            m_LimeProcessState = value;
            NotifyPropertyChanged();
            // The description shown in the licence tab comes from the enum value's description
            // text, so it changes with the state.
            LimeProcessStateDescription = m_LimeProcessState.GetEnumDescription();
        }
    }

    private void RequestTrialMailButton_Click(object sender, RoutedEventArgs e)
    {
        // The onboarding flow may change the licence, so the tab is refreshed after it returns.
        Onboarding.OnboardingLogic.ShowOnboardingTrialRequest(this);
        SetLicenseInformation();
    }

    private void RequestTrialExtensionButton_Click(object sender, RoutedEventArgs e)
    {
        // Opens a mail composed by the system's mailto handler, with a fixed subject and prefilled
        // body text.
        Process.Start(string.Format("mailto:hello@vendor.example?subject=Trial extension&body=" +
            "Hi guys!%0D%0A%0D%0A" +
            "Can I get a Solo trial extension please? My very very very good reason for not buying a license yet is%0D%0A" +
            "A. My mom did not give me any allowance this week:(%0D%0A" +
            "B. I spent all my money on sweets and candy:)%0D%0A" +
            "C. Other, namely:%0D%0A%0D%0A"));
    }

    private async void ActivateLicense_Click(object sender, RoutedEventArgs e)
    {
        // An empty key makes ActivateLicense prompt the user for one.
        await ActivateLicense(string.Empty);
    }

    private async void DeactivateLicense_Click(object sender, RoutedEventArgs e)
    {
        await DeactivateLicense();
    }

    private void BuyLicense_Click(object sender, RoutedEventArgs e)
    {
        // The store page link carries the licence e-mail, plus a ref parameter made from the
        // licence state in lower case.
        BrowserHelper.OpenInDefaultBrowser(SettingProvider.Instance.HEDGE_SERVER + "/store/solo?email=" + LimeLMProvider.Instance.LicenseInformation.Email + "&ref=sfw-" + LimeLMProvider.Instance.LicenseInformation.LicenseState.ToString().ToLowerInvariant());
    }

    /// <summary>
    /// Async void: callers cannot await the result. The outcome appears through the refreshed
    /// licence fields and the error dialog.
    /// </summary>
    public async void RequestTrialLicense(string email)
    {
        // The state shows the trial request while it is awaited, and is set back to Idle
        // afterwards.
        LimeProcessState = LimeProcessState.RequestingTrial;

        await LimeLMProvider.Instance.RequestTrial(email);
        LimeProcessState = LimeProcessState.Idle;

        SetLicenseInformation();

        ShowActivationErrorIfNeeded();
    }

    public async Task<bool> ActivateLicense(string key)
    {
        // The Activate button and the onboarding's activate link give no key: it is asked for.
        if (string.IsNullOrWhiteSpace(key))
        {
            key = InputDialog.ShowDialog(this, Hedge.ActivateDialogTitle, Hedge.ActivateDialogDescription, Hedge.ActivateDialogActivateButton, Hedge.AlertCancel,
                null, string.Empty, string.Empty, Hedge.CueBannerActivationNumber)?.Trim();
            // Cancelling returns null and whitespace-only input trims to empty. Both end the call
            // with false before any licensing state changes.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
        }

        // Remove possible connect keys

        var removeConnectLicense = false;

        // Holds the currently stored product key, or an empty string when there is no licence
        // information or no key.
        List<string> keys = new List<string> { LimeLMProvider.Instance.LicenseInformation?.ProductKey ?? string.Empty };

        // A key in place before, with the Connect files of an older installation beside the
        // program, marks those files for removal once the new licence proves valid.
        if ((keys is { Count: > 0 }) && keys[0].Trim().Length > 0 && LongPath.Directory.Exists(Path.Combine(SettingProvider.Instance.ExecutablePath, "res", "Connect")))
        {
            removeConnectLicense = true;
        }

        // The Activating state is shown only while the provider call is awaited.
        LimeProcessState = LimeProcessState.Activating;
        await LimeLMProvider.Instance.ActivateLicense(key);
        LimeProcessState = LimeProcessState.Idle;

        // The Connect files are removed only when the old key existed, the folder was present, and
        // the new activation left no error and a Licensed state.
        if (removeConnectLicense && (LimeLMProvider.Instance.LicenseInformation.Error == LimeError.None) &&
            (LimeLMProvider.Instance.LicenseInformation.LicenseState == LicenseState.Licensed))
        {
            try
            {
				// Deletes the folder recursively, then the updater executable if it exists. A
				// failure is logged and activation continues.
				LongPathDirectory.Delete(Path.Combine(SettingProvider.Instance.ExecutablePath, "res", "Connect"), true);
				if (LongPathFile.Exists(Path.Combine(SettingProvider.Instance.ExecutablePath, "res", "Connect_Updater.exe")))
				{
					LongPathFile.Delete(Path.Combine(SettingProvider.Instance.ExecutablePath, "res", "Connect_Updater.exe"));
				}
			}
            catch (Exception ex)
            {
              m_Logger.ErrorFormat("Connect removal error: {0}", ex.ToString());
            }
        }

        // The licence fields are refreshed and any error is reported whether or not activation
        // succeeded.
        SetLicenseInformation();

        ShowActivationErrorIfNeeded();

        // Returns true only when the provider reports no error after activation.
        return LimeLMProvider.Instance.LicenseInformation.Error == LimeError.None;;
    }

    public async Task<bool> DeactivateLicense()
    {
        var deactivated = false;

        // The custom dialog returns the int tied to the chosen button. 1 is Deactivate and 0 is
        // Cancel, so only Deactivate enters this block.
        if (AlertDialog.ShowCustomDialog(this, Hedge.DeactivateDialogTitle, Hedge.DeactivateDialogDescription, new List<Tuple<string, bool, int>> { new(Hedge.DeactivateDialogDeactivateButton, false, 1), new(Hedge.AlertCancel, true, 0) }.ToArray()) == 1)
        {
            LimeProcessState = LimeProcessState.Deactivating;
            // The returned value comes from the provider. When the user cancels, the method
            // returns false without calling it.
            deactivated = await LimeLMProvider.Instance.DeactivateLicense();
            LimeProcessState = LimeProcessState.Idle;

            SetLicenseInformation();

            ShowActivationErrorIfNeeded();
        }

        return deactivated;
    }

    private void ShowActivationErrorIfNeeded()
    {
        // Runs after each licence action, and shows a dialog only when the provider holds an
        // error.
        if (LimeLMProvider.Instance.LicenseInformation.Error != LimeError.None)
        {
            var title = string.Empty;
            var description = string.Empty;

            switch (LimeLMProvider.Instance.LicenseInformation.Error)
            {
                case LimeError.TrialNotEligible:
                    title = Hedge.LicenseTrialActivationError;
                    description = Hedge.LicenseErrorNotEligible;
                    break;
                // KeyNotFound and KeyNotValidAnymore show the same invalid-key title and text.
                case LimeError.KeyNotFound:
                    title = Hedge.LicenseInvalidKey;
                    description = Hedge.LicenseErrorInvalidKey;
                    break;
                case LimeError.KeyNotValidAnymore:
                    title = Hedge.LicenseInvalidKey;
                    description = Hedge.LicenseErrorInvalidKey;
                    break;
                case LimeError.KeyExpired:
                    title = Hedge.LicenseActivationError;
                    description = Hedge.LicenseErrorExpired;
                    break;
                case LimeError.KeyBlocked:
                    title = Hedge.LicenseActivationError;
                    description = Hedge.LicenseErrorBlocked;
                    break;
                case LimeError.KeyAlreadyActivated:
                    title = Hedge.LicenseActivationError;
                    description = Hedge.LicenseErrorAlreadyActivated;
                    break;
                case LimeError.NoActivationsLeft:
                    title = Hedge.LicenseActivationError;
                    description = Hedge.LicenseErrorNoActivationsLeft;
                    break;
                case LimeError.ActivateProjectLicenseFailed:
                    title = Hedge.LicenseActivationError;
                    description = Hedge.LicenseErrorActivateProjectLicenseFailed;
                    break;
                case LimeError.Unknown:
                    title = Hedge.LicenseGeneralError;
                    description = Hedge.LicenseErrorGeneral;
                    break;
                // SpecificError shows the provider's own error text instead of a resource string.
                case LimeError.SpecificError:
                    title = Hedge.LicenseActivationError;
                    description = LimeLMProvider.Instance.LicenseInformation.LimeErrorDescription;
                    break;
                case LimeError.OfflineError:
                    title = Hedge.LicenseOfflineError;
                    description = Hedge.LicenseErrorOffline;
                    break;
                case LimeError.None:
                    break;
            }

            // An error value the switch does not list leaves both title and description empty.
            if (LimeLMProvider.Instance.LicenseInformation.Error == LimeError.OfflineError)
            {
                // The offline case adds a More info button. Choosing it (result 1) opens the
                // activation documentation page in the default browser.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (AlertDialog.ShowCustomDialog(this, title, description,
                            new List<Tuple<string, bool, int>> { new(Hedge.AlertMoreInfo, false, 1), new(Hedge.AlertOk, true, 0) }.ToArray()) == 1)
                    {
                        BrowserHelper.OpenInDefaultBrowser("https://vendor.example/app/docs/activation");
                    }
                }), DispatcherPriority.Normal);
            }
            else
            {
                // The dialog is posted through the dispatcher, so the calling licence method
                // finishes before the alert appears.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() => AlertDialog.ShowDialog(this, title, description, MessageBoxButton.OK)),
                                                               DispatcherPriority.Normal);
            }
        }
    }

    /// <summary>
    /// This and the following IO flags are stored as separate values under the "IOParameters"
    /// setting.
    /// </summary>
    public bool AsyncIORead
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("AsyncIORead");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("AsyncIORead"))
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "AsyncIORead");
                NotifyPropertyChanged();
            }
        }
    }

    public bool AsyncIOWrite
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("AsyncIOWrite");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("AsyncIOWrite"))
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "AsyncIOWrite");
                NotifyPropertyChanged();
            }
        }
    }

    public bool FileLength
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("FileLength");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("FileLength"))
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "FileLength");
                NotifyPropertyChanged();
            }
        }
    }

    public bool UseReadCache
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("ReadCache");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("ReadCache"))
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "ReadCache");
                NotifyPropertyChanged();
            }
        }
    }

    public bool UseWriteCache
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("WriteCache");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("WriteCache"))
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "WriteCache");
                NotifyPropertyChanged();
            }
        }
    }

    public bool FlushImmediately
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("FlushImmediately");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<bool>("FlushImmediately"))
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "FlushImmediately");
                NotifyPropertyChanged();
            }
        }
    }

    public int BufferSize
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<int>("BufferSize");

        set
        {
            try
            {
                // Only multiples of 512 are accepted. For example, 4096 is stored, while 1000
                // resets the size to 1048576 (1024 × 1024). 0 also passes this check.
                if (value % 512 == 0)
                {
                    if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<int>("BufferSize"))
                    {
                        SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "BufferSize");
                    }
                }
                else
                {
                    // Any failure while checking or writing also stores 1048576.
                    SettingProvider.Instance.GetSetting("IOParameters").SetValue(1048576, "BufferSize");
                }
            }
            catch
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(1048576, "BufferSize");
            }

            // Raised even when nothing changed, so a bound field rereads the stored size. Typing
            // 1000, for example, shows 1048576.
            NotifyPropertyChanged();
        }
    }

    public int ThreadConcurrency
    {
        get => SettingProvider.Instance.GetSetting("IOParameters").GetValue<int>("ThreadConcurrency");

        set
        {
           try
            {
                // Negative values are stored as 0, and 0 itself is kept as given.
                if (value >= 0)
                {
                    if (value != SettingProvider.Instance.GetSetting("IOParameters").GetValue<int>("ThreadConcurrency"))
                    {
                        SettingProvider.Instance.GetSetting("IOParameters").SetValue(value, "ThreadConcurrency");
                    }
                }
                else
                {
                    SettingProvider.Instance.GetSetting("IOParameters").SetValue(0, "ThreadConcurrency");
                }
            }
            catch
            {
                SettingProvider.Instance.GetSetting("IOParameters").SetValue(0, "ThreadConcurrency");
            }

            // Raised even when nothing changed, so the control shows the value actually stored.
            NotifyPropertyChanged();
        }
    }

    public bool WriteFiles
    {
        get => SettingProvider.Instance.WriteFiles;
        set
        {
            if (value != SettingProvider.Instance.WriteFiles)
            {
                SettingProvider.Instance.WriteFiles = value;
                NotifyPropertyChanged();

                // Turning file writing off also turns off write hashing, file attributes and
                // verification, and sets the hash type to XXH64. Each of these goes through its
                // own setter and raises its own notification.
                if (!value)
                {
                    WriteHashing = false;
                    WriteFileAttributes = false;
                    Verification = false;
                    HashType = HashTypeEnum.XXH64;
                }
            }
        }
    }

    public bool WriteFileAttributes
    {
        get => SettingProvider.Instance.WriteFileAttributes;
        set
        {
            if (value != SettingProvider.Instance.WriteFileAttributes)
            {
                SettingProvider.Instance.WriteFileAttributes = value;
                NotifyPropertyChanged();
            }
        }
    }

    public bool ReadHashing
    {
        get => SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("ReadHashing");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("ReadHashing"))
            {
                SettingProvider.Instance.GetSetting("Hashing").SetValue(value, "ReadHashing");
                NotifyPropertyChanged();
            }
        }
    }

    public bool WriteHashing
    {
        get => SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("WriteHashing");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("WriteHashing"))
            {
                SettingProvider.Instance.GetSetting("Hashing").SetValue(value, "WriteHashing");
                NotifyPropertyChanged();
            }
        }
    }

    public bool Verification
    {
        get => SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("Verification");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Hashing").GetValue<bool>("Verification"))
            {
                SettingProvider.Instance.GetSetting("Hashing").SetValue(value, "Verification");
                NotifyPropertyChanged();
            }
        }
    }

    public HashTypeEnum HashType
    {
        get => SettingProvider.Instance.GetSetting("Hashing").GetValue<HashTypeEnum>("HashType");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Hashing").GetValue<HashTypeEnum>("HashType"))
            {
                SettingProvider.Instance.GetSetting("Hashing").SetValue(value, "HashType");
                NotifyPropertyChanged();
            }
        }
    }

    private void HashTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The pattern matches only a non-null ComboBox. An item that is not a HashTypeEnum leaves
        // HashType unchanged.
        if (sender is { } and ComboBox comboBox)
        {
            if (comboBox.SelectedItem is HashTypeEnum selectedHashType)
            {
                HashType = selectedHashType;
            }
        }
    }

    /// <summary>
    /// Plain backing property for the displayed client name. It is filled when the Connect tab
    /// becomes visible or a client is created.
    /// </summary>
    public string ConnectClientName
    {
        get => m_ConnectClientName;
        set
        {
            if (value != m_ConnectClientName)
            {
                m_ConnectClientName = value;
                NotifyPropertyChanged();
            }
        }
    }
    private string m_ConnectClientName;

    public string ConnectClientId
    {
        get => m_ConnectClientId;
        set
        {
            if (value != m_ConnectClientId)
            {
                m_ConnectClientId = value;
                NotifyPropertyChanged();
            }
        }
    }
    private string m_ConnectClientId;

    /// <summary>
    /// True while a client is being created or reset, and cleared at the end of CreateNewClient on
    /// both the success and failure paths.
    /// </summary>
    public bool ConnectProcessingRequest
    {
        get => m_ConnectProcessingRequest;
        set
        {
            if (value != m_ConnectProcessingRequest)
            {
                m_ConnectProcessingRequest = value;
                NotifyPropertyChanged();
            }
        }
    }
    private bool m_ConnectProcessingRequest;

    public bool ConnectEnabled
    {
        get => SettingProvider.Instance.GetSetting("Connect").GetValue<bool>("Enabled");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Connect").GetValue<bool>("Enabled"))
            {
                // Enabling without a stored client ID asks for a client name first. An empty or
                // cancelled entry leaves Connect disabled and raises no notification.
                if (value)
                {
                    if (string.IsNullOrEmpty(SettingProvider.Instance.GetSetting("Connect").GetValue<string>("ClientId")))
                    {
                        var clientName = InputDialog.ShowDialog(this, Hedge.ConnectClientNameInputTitle, Hedge.ConnectClientNameInputDescription, validationRule: null, validationHelpText: string.Empty);

                        if (!string.IsNullOrEmpty(clientName))
                        {
                            // The setting and the provider's Enabled flag are both updated before
                            // the client is created.
                            SettingProvider.Instance.GetSetting("Connect").SetValue(value, "Enabled");
                            ConnectClientProvider.Enabled = value;
                            NotifyPropertyChanged();

                            ConnectProcessingRequest = true;
                            // Dispatcher.Invoke returns the Task from CreateNewClient and the
                            // result is discarded, so the setter returns before the client exists.
                            _ = Application.Current?.Dispatcher.Invoke(() => CreateNewClient(clientName, false), DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        // A client ID is already stored, so Connect is switched on without asking
                        // for a name.
                        SettingProvider.Instance.GetSetting("Connect").SetValue(value, "Enabled");
                        ConnectClientProvider.Enabled = value;
                        NotifyPropertyChanged();
                    }
                }
                else
                {
                    // Turning Connect off updates only the setting and the provider flag. The
                    // stored client ID is left in place.
                    SettingProvider.Instance.GetSetting("Connect").SetValue(value, "Enabled");
                    ConnectClientProvider.Enabled = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }

    public bool ConnectResetCode
    {
        get => SettingProvider.Instance.GetSetting("Connect").GetValue<bool>("ResetCode");

        set
        {
            if (value != SettingProvider.Instance.GetSetting("Connect").GetValue<bool>("ResetCode"))
            {
                SettingProvider.Instance.GetSetting("Connect").SetValue(value, "ResetCode");
                NotifyPropertyChanged();
            }
        }
    }

    private async void GenerateConnectAccessCode_Click(object sender, RoutedEventArgs e)
    {
        // The name prompt starts with the stored client name. Cancelling or entering an empty name
        // creates nothing.
        var clientName = InputDialog.ShowDialog(this, Hedge.ConnectClientNameInputTitle, Hedge.ConnectClientNameInputDescription, Hedge.AlertOk, Hedge.AlertCancel, null, string.Empty, SettingProvider.Instance.GetSetting("Connect").GetValue<string>("ClientName"));

        if (!string.IsNullOrEmpty(clientName))
        {
            ConnectProcessingRequest = true;
            // Passing true resets the current client before a new one is created.
            await Application.Current?.Dispatcher.Invoke(() => CreateNewClient(clientName, true), DispatcherPriority.Normal);
        }
    }

    private async Task CreateNewClient(string clientName, bool resetCurrentClient)
    {
        if (resetCurrentClient)
        {
            // Without a client (Connect off, or none could be made) there is nothing to reset.
            await (ConnectClientProvider.Instance?.ResetClient() ?? Task.CompletedTask);
        }

        // The new name is set on the provider before Instance is read below.
        ConnectClientProvider.NewClientName = clientName;

        try
        {
            // ClientId is read on a thread-pool thread through Task.Run. Its exceptions come back
            // at this await and reach the catch.
            await Task.Run(() =>
            {
                ConnectClientId = ConnectClientProvider.Instance.ClientId;
                ConnectClientName = clientName;
            });

            ConnectProcessingRequest = false;
        }
        catch (Exception ex)
        {
            // Only a failure on first enabling rolls Connect back off. A failed reset leaves the
            // setting as it was.
            if (!resetCurrentClient)
            {
                SettingProvider.Instance.GetSetting("Connect").SetValue(false, "Enabled");
                ConnectClientProvider.Enabled = false;
                // The name is passed explicitly because the call sits outside the ConnectEnabled
                // property.
                NotifyPropertyChanged("ConnectEnabled");
            }
            // Failures whose message begins with the remote-server connection text are not sent to
            // Sentry. All other exceptions are captured there.
            if (!ex.Message.StartsWith("Unable to connect to the remote server", StringComparison.CurrentCultureIgnoreCase))
            {
                SentrySdk.CaptureException(ex);
            }
            // The same no-internet warning is shown for every failure, posted through the
            // dispatcher.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => AlertDialog.ShowDialog(this, Hedge.WarningConnectNoInternetTitle, Hedge.WarningConnectNoInternetDescription, MessageBoxButton.OK)), DispatcherPriority.Normal);
        }

        ConnectProcessingRequest = false;
    }

    private void ConnectLearnMore_Click(object sender, RoutedEventArgs e)
    {
        BrowserHelper.OpenInDefaultBrowser("https://vendor.example/app/docs/connect");
    }

    private void DownloadConnect_Click(object sender, RoutedEventArgs e)
    {
        BrowserHelper.OpenInDefaultBrowser("https://vendor.example/connect");
    }

    private void Button_CloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void SettingsDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // The stored hash type is selected before the handler is attached, so this initial
        // selection writes nothing.
        HashTypes.SelectedItem = HashType;
        HashTypes.SelectionChanged += HashTypes_SelectionChanged;
    }

    private void ConnectTab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Each time the Connect tab becomes visible, the client name and ID are reloaded from the
        // stored settings.
        if ((bool)e.NewValue)
        {
            ConnectClientName = SettingProvider.Instance.GetSetting("Connect").GetValue<string>("ClientName");
            ConnectClientId = SettingProvider.Instance.GetSetting("Connect").GetValue<string>("ClientId");
        }
    }

    private void SettingTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ClearKeyboardFocus();
    }

    private void SettingsDialog_Activated(object sender, EventArgs e)
    {
        // Raises a change notification for the name "CurrentDate" each time the window is
        // activated, so bindings to that name refresh.
        NotifyPropertyChanged("CurrentDate");
    }

    private void SettingsDialog_Deactivated(object sender, EventArgs e)
    {
        ClearKeyboardFocus();
    }

    private void ClearKeyboardFocus()
    {
        // Moves focus to the tabs' parent, which takes it away from any text box being edited.
        UIHelper.SetFocusToParent(SettingTabs);
    }

    /// <summary>
    /// The licence tab shows what the licensing reports: the licence e-mail, the licence type and
    /// state, and the days of trial left. Only a licence can be deactivated.
    /// </summary>
    private void SetLicenseInformation()
    {
        LimeLicenseInformation license = LimeLMProvider.Instance.LicenseInformation;
        Email = license?.Email;
        // Combines the provider's licence type with the state in parentheses. Missing licence
        // information shows the Unknown state.
        LicenseType = $"{SettingProvider.Instance.LicenseType} ({license?.LicenseState ?? LicenseState.Unknown})";
        // Missing licence information shows 0 days.
        DaysInTrial = license?.TrialDaysLeft ?? 0;
        DeactivateLicenseButton.IsEnabled = license?.LicenseState == LicenseState.Licensed;
    }

    public void SelectTab(string name)
    {
        // The tab is found by appending "Tab" to the given name, so "Connect" selects ConnectTab.
        // A name with no matching tab leaves the selection unchanged.
        TabItem tab = SettingTabs.Items.OfType<TabItem>().FirstOrDefault(item => item.Name == name + "Tab");
        if (tab != null)
        {
            tab.IsSelected = true;
        }
    }

    public void Dispose()
    {
    }
}
