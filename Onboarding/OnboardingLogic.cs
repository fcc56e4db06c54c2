using BrateNix;
using log4net;
using MariGold.HtmlParser;
using LimeLM;
using Resources.Types;
using System;
using System.IO;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Utilities;
using Utilities.Browser;
using Utilities.Collection;
using Utilities.Formatting;
using Utilities.Http;

namespace Onboarding
{
    /// <summary>
    /// Logic for handling the onboarding process with calling the onboard technology 
    /// </summary>
    public class OnboardingLogic
    {
        #region Members...

        private static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Just for identifying the onboardingpage
        /// </summary>
        private const string GENERAL_URL = "http";

        // Introduction page with li_finish_introduction
        private const string INTRODUCTION = "#introduction?mode={0}";

        // What's new page with li_finish_whats_new
        private const string WHATSNEW = "#whatsnew?mode={0}";

        // Trial page with li_continue_trial, li_quit_hedge and li_request_pro_version_1
        private const string TRIAL = "#days-left?days={0}&mode={1}";

        // Trial when quitting the application in trial mode with li_install_latest_version_trial_page_at_quit and li_quit_hedge
        private const string TRIAL_QUIT = "#days-left-quit?days={0}&mode={1}";
        
        // Trial page when trial ended with with li_quit_limits, li_renew_license.htm and li_request_pro_version_1
        private const string TRIAL_END = "#trial-end?mode={0}";

        // Trial request page with li_request_trial_license
        private const string TRIAL_REQUEST = "#trial-request?mode={0}";

        // Indicates whether a trial mail had been requested (hidden field in onboarding page
        private const string TRIAL_REQUESTED = "trial-requested";

        // Email address (hidden field in onboarding page) 
        private const string TRIAL_EMAIL = "email";

        // License expired page with li_renew_license.htm and li_use_trial
        private const string EXPIRED = "#expired?mode={0}";

        // License deactivated page
        private const string DEACTIVATED = "#deactivated?mode={0}";

        // License invalid page with li_purchase_license and li_use_latest_version_application
        private const string INVALID = "#invalid?mode={0}";

        // Application outdated page with li_operating_system_not_supported.htm,  li_use_an_older_version and li_use_latest_version_build_version
        private const string OUTDATED = "#outdated?mode={0}";

        // Migration error page with li_use_migration_error.htm
        private const string MIGRATION_ERROR = "#migration-error?mode={0}";

        // Incompatible license page with li_renew_license.htm, li_use_an_older_version_1 and li_use_latest_version_build_version
        private const string INCOMPATIBLE = "#incompatible?key={0}&seats={1}&email={2}&dateKey={3}&licenseTypeID={4}&mode={5}&userID={6}&rollbackVersion={7}&rollbackURL={8}";

        // Renew page with li_renew_license.htm and li_use_current_version
        private const string RENEW = "#renew?key={0}&seats={1}&email={2}&dateKey={3}&licenseTypeID={4}&mode={5}&userID={6}&updateDays={7}";

        // Upgrade page with li_buy_update_now, li_use_current_version_2, li_update_application and current_version_is_build_version
        private const string UPGRADE = "#upgrade?key={0}&seats={1}&email={2}&dateKey={3}&licenseTypeID={4}&mode={5}&userID={6}&currentVersion={7}&rollbackVersion={8}&rollbackURL={9}&newVersion={10}";

        /// <summary>
        /// Index page to display onboarding content in. The single onboarding html pages will be parsed from this document by their IDs.
        /// </summary>
        private const string INDEX = "index.html";

        /// <summary>
        /// Node to find.
        /// </summary>
        private const string DOCTYPE = "!DOCTYPE html";

        /// <summary>
        /// Instance of the onboarding dialog
        /// </summary>
        private static OnboardingDialog m_OnboardingDialog = null;

        /// <summary>
        /// After onboarding dialog has been closed, the arguments to handle in onboarding mode will be parsed from the return value of the Onboarding.ShowOnboarding method.
        /// To distinguish between input from the user and hacks using composite URL e.g.: hxxp://localhost%23%69%6e%73%74%61%6c%6c%2d%72%65%6d%6f%76%65/#invalid, the arguments will be set by the app itself.
        /// </summary>
        private static string m_OnboardingArguments;

        /// <summary>
        /// URI to local onboarding content
        /// </summary>
        private static Uri m_BaseUri = new Uri(SettingProvider.Instance.CompleteOnboardingPath);

        /// <summary>
        /// Html content to grep the Node Attributes from, in order to determine whether to show introduction, what's new, trial ended or trial running screen.
        /// </summary>
        private static string m_Html;

        /// <summary>
        ///  Current navigation state to determine activation results after returning  from browser navigating.
        /// </summary>
        private static string m_CurrentUrl;

        /// <summary>
        /// Is license activation in progress? Then don't handle Url clicking.
        /// </summary>
        private static bool m_ActivationInProgress;

        /// <summary>
        /// Corresponding navigation state during activation.
        /// </summary>
        private static string m_UrlDuringActivation;

        /// <summary>
        /// The method to call in case of license activation.
        /// </summary>
        private static Func<string, Task<bool>> m_ActivateLicenseMethod;

        #endregion

        #region Events...

        /// <summary>
        /// Handle the action needs of the clicks to Urls inside the onboarding dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static async void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Runs for every navigation, including the first load of the local index page. Local
            // pages are neither cancelled nor redirected, so they load in place.
            m_Logger.Debug("WebView navigates to " + e.Uri);

            // Links with the hedge scheme are commands to the app and are never loaded. Setting
            // DialogResult closes the modal dialog, so the user's choice is handed back to
            // NavigateToUrl.
            if (e.Uri.ToString().StartsWith("hedge://", StringComparison.InvariantCultureIgnoreCase))
            {
                e.Cancel = true;

                // Activate license effectively
                if (e.Uri.ToString().StartsWith(SettingProvider.GetUrlString("activate")))
                {
                    // The flag is set before the await. When the dialog closes, NavigateToUrl
                    // reads it, skips the quit result and shows the page again through
                    // ShowCurrentUrlOrIncompatible. While the flag is set, NavigateToUrl also
                    // refuses to open a second dialog.
                    m_ActivationInProgress = true;
                    // Remembers the page that was showing, so it can be shown again after
                    // activation.
                    m_UrlDuringActivation = m_CurrentUrl;
                    bool activationSuccessful = false;
                    if (m_ActivateLicenseMethod != null)
                    {
                        // A null activation method, or a failed activation, leaves the dialog open
                        // on the same page.
                        activationSuccessful = await m_ActivateLicenseMethod(string.Empty);
                    }
                    // Only a successful activation keeps the flag; after a failed one the next
                    // close of the dialog is the user's own choice again (Quit quits at once).
                    m_ActivationInProgress = activationSuccessful;
                    if (activationSuccessful)
                    {
                        // A successful activation returns no arguments, which callers read as
                        // proceed.
                        m_OnboardingArguments = string.Empty;
                        m_OnboardingDialog.DialogResult = true;
                    }
                }

                // Regular navigating
                else
                {
                    // The full hedge URL, including its query, becomes the result. Callers read
                    // values such as trial-requested and email from it.
                    m_OnboardingArguments = e.Uri.ToString();
                    m_OnboardingDialog.DialogResult = true;
                }
            }
            else if (e.Uri.ToString().StartsWith(GENERAL_URL, StringComparison.InvariantCultureIgnoreCase))
            {
                e.Cancel = true;
                BrowserHelper.OpenInDefaultBrowser(e.Uri.ToString());
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Quit application with dialog
        /// </summary>
        /// <param name="owner">The owner for the dialog</param>
        public static string ShowOnboardingOnQuit(System.Windows.Window owner)
        {
            string relativeUri = null;
            // Outside both trial states relativeUri stays null, so no dialog appears and the
            // method returns an empty string.
            if (SettingProvider.Instance.LicenseState == LicenseState.TRIAL_RUNNING || SettingProvider.Instance.LicenseState == LicenseState.TRIAL_ENDED)
            {
                relativeUri = String.Format(TRIAL_QUIT, SettingProvider.Instance.TrialDaysLeft, (SettingProvider.Instance.LicenseType == LicenseType.PRO) ? "pro" : "normal");
            }
            // activateOwner is false, so an owner hidden for this dialog stays hidden afterwards.
            return NavigateToUrl(relativeUri, owner, false);
        }

        /// <summary>
        /// Request trial within license request dialog
        /// </summary>
        /// <param name="owner">The owner for the dialog</param>
        public static string ShowOnboardingTrialRequest(System.Windows.Window owner)
        {
            // The owner argument is not passed on, so no window is hidden or shown again around
            // this dialog.
            string result = NavigateToUrl(String.Format(TRIAL_REQUEST, (SettingProvider.Instance.LicenseType == LicenseType.PRO) ? "pro" : "normal"), null);
            // The trial mail is recorded only when the page sent trial-requested=true, compared
            // without regard to case.
            if (HttpHelper.GetUrlParameter(result, TRIAL_REQUESTED).Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                LimeLMProvider.Instance.SetTrialMailRequested(HttpHelper.GetUrlParameter(result, TRIAL_EMAIL));
            }
            return result;
        }

        /// <summary>
        /// Start-up with onboarding notifications, renewal request or trial request dialog
        /// </summary>
        /// <param name="license">The license</param>
        /// <param name="allowedVersion">The allowed version</param>
        /// <param name="arguments">The arguments as output parameter</param>
        /// <param name="activateLicenseMethod">The method to call an activation attempt</param>
        /// <returns>True if the user wants to proceed, otherwise false</returns>
        public static bool ShowOnboardingOnStartup(
            LimeLicenseInformation license,
            AllowedVersion allowedVersion,
            out string arguments,
            Func<string, Task<bool>> activateLicenseMethod)
        {
            m_ActivateLicenseMethod = activateLicenseMethod;
            string relativeUri = null;
            // The notification screens are chosen only when the paid updates state is fine. Every
            // other state goes to the error and renewal screens below.
            if (CollectionHelper.In<PaidUpdatesState>(license.PaidUpdatesState,
                PaidUpdatesState.OK,
                PaidUpdatesState.TRIAL_RUNNING,
                PaidUpdatesState.TRIAL_ENDED))
            {
                // Show onboarding notifications

                // Analyze whether to show the introduction, what's new or trial screen
                string version = GetNodeAttribute("whatsnew", "version");
                // No stored version means a first start, so the introduction is shown. The version
                // is stored before the dialog opens, so each screen appears at most once for a
                // given version.
                if (String.IsNullOrWhiteSpace(SettingProvider.Instance.GetSetting("Onboarding").GetValue<string>("WhatsNewVersion")))
                {
                    SettingProvider.Instance.GetSetting("Onboarding").SetValue<string>(version, "WhatsNewVersion");
                    relativeUri = String.Format(INTRODUCTION, (license.Pro) ? "pro" : "normal");
                }
                else if (SettingProvider.Instance.GetSetting("Onboarding").GetValue<string>("WhatsNewVersion") != version)
                {
                    SettingProvider.Instance.GetSetting("Onboarding").SetValue<string>(version, "WhatsNewVersion");
                    relativeUri = String.Format(WHATSNEW, (license.Pro) ? "pro" : "normal");
                }
                else if (SettingProvider.Instance.LicenseState == LicenseState.TRIAL_RUNNING)
                {
                    relativeUri = String.Format(TRIAL, SettingProvider.Instance.TrialDaysLeft, (license.Pro) ? "pro" : "normal");
                }
                else if (SettingProvider.Instance.LicenseState == LicenseState.TRIAL_ENDED)
                {
                    relativeUri = String.Format(TRIAL_END, (license.Pro) ? "pro" : "normal");
                }
                else if (SettingProvider.Instance.LicenseState == LicenseState.LICENSE_EXPIRED)
                {
                    relativeUri = String.Format(EXPIRED, (license.Pro) ? "pro" : "normal");
                }
                else if (SettingProvider.Instance.LicenseState == LicenseState.LICENSE_DEACTIVATED_EXTERNALLY)
                {
                    relativeUri = String.Format(DEACTIVATED, (license.Pro) ? "pro" : "normal");
                }
            }
            else
            {
                // OK and the trial states were already handled above, so only the error, renewal
                // and migration states lead to a screen here.
                switch (license.PaidUpdatesState)
                {
                    case PaidUpdatesState.OK:
                    case PaidUpdatesState.TRIAL_RUNNING:
                    case PaidUpdatesState.TRIAL_ENDED:
                    default:
                        {
                            relativeUri = null;
                            break;
                        }

                    // Show error screen
                    case PaidUpdatesState.INVALID:
                        {
                            relativeUri = String.Format(INVALID, (license.Pro) ? "pro" : "normal");
                            break;
                        }

                    // Show error screen
                    case PaidUpdatesState.OUTDATED:
                        {
                            relativeUri = String.Format(OUTDATED, (license.Pro) ? "pro" : "normal");
                            break;
                        }

                    // Show error screen
                    case PaidUpdatesState.APPLICATION_UPDATE_AVAILABLE:
                        {
                            // The date is passed as eight digits, year month day, or as empty when
                            // there is no end date. The rollback fields are empty when there is no
                            // rollback version.
                            relativeUri = String.Format(
                                INCOMPATIBLE,
                                license.ProductKey,
                                license.Seats,
                                license.Email,
                                (license.UpdatesUntil != null) ? license.UpdatesUntil.Value.ToString("yyyyMMdd") : string.Empty,
                                license.LicenseTypeId,
                                (license.Pro) ? "pro" : "normal",
                                -1,
                                allowedVersion.RollbackVersion != null ? allowedVersion.RollbackVersion.Version.ToFriendlyString() : string.Empty,
                                allowedVersion.RollbackVersion != null ? allowedVersion.RollbackVersion.DownloadUrl : string.Empty);
                            break;
                        }

                    // Update warning
                    case PaidUpdatesState.UPDATES_STOP_SOON:
                        {
                            relativeUri = String.Format(
                                RENEW,
                                license.ProductKey,
                                license.Seats,
                                license.Email,
                                (license.UpdatesUntil != null) ? license.UpdatesUntil.Value.ToString("yyyyMMdd") : string.Empty,
                                license.LicenseTypeId,
                                (license.Pro) ? "pro" : "normal",
                                -1,
                                license.DaysWithUpdates);
                            // The days until expiry are stored every time the renewal screen is
                            // chosen, whatever the user then clicks.
                            SettingProvider.Instance.GetSetting("Onboarding").SetValue<int>(license.DaysUntilExpired, "LicenseExpires");
                            break;
                        }

                    // Show error screen
                    case PaidUpdatesState.MIGRATION_ERROR:
                        {
                            relativeUri = String.Format(MIGRATION_ERROR, (license.Pro) ? "pro" : "normal");
                            break;
                        }
                }
            }

            // With a null relativeUri no dialog is shown and arguments is an empty string.
            arguments = NavigateToUrl(relativeUri, null);

            // Check for trial mail request
            if (HttpHelper.GetUrlParameter(arguments, TRIAL_REQUESTED).Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                LimeLMProvider.Instance.SetTrialMailRequested(HttpHelper.GetUrlParameter(arguments, TRIAL_EMAIL));
            }
            // The result is false only when the arguments equal the quit URL exactly. Any other
            // result, including hedge links the page sends, counts as proceed.
            return arguments != SettingProvider.GetUrlString("quit");
        }

        /// <summary>
        /// Open license request dialog properly filled, e.g.: Entering incompatible license or license expired
        /// </summary>
        /// <param name="license">The license</param>
        /// <param name="allowedVersion">The allowed version</param>
        /// <param name="owner">Window owning the dialog</param>
        /// <param name="activateLicenseMethod">The method to call an activation attempt</param>
        /// <returns>Empty string if the user wants to proceed, otherwise "quit"</returns>
        public static string ShowOnboardingForLicense(LimeLicenseInformation license, AllowedVersion allowedVersion, System.Windows.Window owner, Func<string, Task<bool>> activateLicenseMethod)
        {
            m_ActivateLicenseMethod = activateLicenseMethod;
            string relativeUri = null;

            // Expired and deactivated licences take precedence over the paid updates state.
            if (license.LicenseState == LicenseState.LICENSE_EXPIRED)
            {
                relativeUri = String.Format(EXPIRED, (license.Pro) ? "pro" : "normal");
            }
            else if (license.LicenseState == LicenseState.LICENSE_DEACTIVATED_EXTERNALLY)
            {
                relativeUri = String.Format(DEACTIVATED, (license.Pro) ? "pro" : "normal");
            }
            else
            {
                // States without their own case leave relativeUri null, and the method returns an
                // empty string without showing a dialog.
                switch (license.PaidUpdatesState)
                {
                    case PaidUpdatesState.OK:
                    case PaidUpdatesState.TRIAL_RUNNING:
                    case PaidUpdatesState.TRIAL_ENDED:
                    default:
                        {
                            relativeUri = null;
                            break;
                        }

                    case PaidUpdatesState.INVALID:
                        {
                            relativeUri = String.Format(INVALID, (license.Pro) ? "pro" : "normal");
                            break;
                        }

                    case PaidUpdatesState.OUTDATED:
                        {
                            relativeUri = String.Format(OUTDATED, (license.Pro) ? "pro" : "normal");
                            break;
                        }

                    case PaidUpdatesState.APPLICATION_UPDATE_AVAILABLE:
                        {
                            relativeUri = String.Format(
                                INCOMPATIBLE,
                                license.ProductKey,
                                license.Seats,
                                license.Email,
                                (license.UpdatesUntil != null) ? license.UpdatesUntil.Value.ToString("yyyyMMdd") : string.Empty,
                                license.LicenseTypeId, 
                                (license.Pro) ? "pro" : "normal",
                                -1,
                                allowedVersion.RollbackVersion != null ? allowedVersion.RollbackVersion.Version.ToFriendlyString() : string.Empty,
                                allowedVersion.RollbackVersion != null ? allowedVersion.RollbackVersion.DownloadUrl : string.Empty);
                            break;
                        }

                    case PaidUpdatesState.UPDATES_STOP_SOON:
                        {
                            relativeUri = String.Format(
                                RENEW,
                                license.ProductKey,
                                license.Seats,
                                license.Email,
                                (license.UpdatesUntil != null) ? license.UpdatesUntil.Value.ToString("yyyyMMdd") : string.Empty,
                                license.LicenseTypeId,
                                (license.Pro) ? "pro" : "normal",
                                -1,
                                license.DaysWithUpdates);
                            SettingProvider.Instance.GetSetting("Onboarding").SetValue<int>(license.DaysUntilExpired, "LicenseExpires");
                            break;
                        }
                }
            }

            return NavigateToUrl(relativeUri, owner);
        }

        /// <summary>
        /// Open license request dialog properly filled to offer an update to a new version
        /// </summary>
        /// <param name="license">The license</param>
        /// <param name="allowedVersion">The allowed version</param>
        /// <param name="owner">Window owning the dialog</param>
        /// <param name="activateLicenseMethod">The method to call an activation attempt</param>
        /// <returns>Empty string if the user wants to proceed, otherwise "quit"</returns>
        public static string ShowOnboardingForUpdates(LimeLicenseInformation license, AllowedVersion allowedVersion, System.Windows.Window owner, Func<string, Task<bool>> activateLicenseMethod)
        {
            m_ActivateLicenseMethod = activateLicenseMethod;
            string relativeUri = null;

            // The upgrade screen appears only for UPDATE_AVAILABLE, and only when the newest
            // release was published after updates ended.
            if (license.LicenseState == LicenseState.UPDATE_AVAILABLE)
            {
                // This compares against a nullable date. If UpdatesUntil is null the comparison is
                // false, so no dialog appears.
                if (allowedVersion?.LatestVersion != null && allowedVersion.LatestVersion.PublishDate > license.UpdatesUntil)
                {
                    relativeUri = String.Format(
                        UPGRADE,
                        license.ProductKey,
                        license.Seats,
                        license.Email,
                        (license.UpdatesUntil != null) ? license.UpdatesUntil.Value.ToString("yyyyMMdd") : string.Empty,
                        license.LicenseTypeId,
                        (license.Pro) ? "pro" : "normal",
                        -1,
                        SettingProvider.Instance.ApplicationVersion.ToFriendlyString(true),
                        allowedVersion.RollbackVersion != null ? allowedVersion.RollbackVersion.Version.ToFriendlyString(true) : string.Empty,
                        allowedVersion.RollbackVersion != null ? allowedVersion.RollbackVersion.DownloadUrl : string.Empty,
                        allowedVersion.LatestVersion.Version.ToFriendlyString());
                }
            }

            return NavigateToUrl(relativeUri, owner);
        }

        /// <summary>
        /// Show the onboarding dialog and navigate to the destination url
        /// </summary>
        /// <param name="relativeUri">The navigation destination url</param>
        /// <param name="owner">Window owning the dialog</param>
        /// <param name="activateOwner">Hide/show of owner window</param>
        /// <returns>Empty string if the user wants to proceed, otherwise "quit"</returns>
        private static string NavigateToUrl(String relativeUri, System.Windows.Window owner, bool activateOwner = true)
        {
            // Returns null while an activation is running. This blocks a second dialog opened from
            // inside the activation method.
            if (!m_ActivationInProgress)
            {
                // Cleared on every call so that a result left over from an earlier dialog cannot
                // leak into this one.
                m_OnboardingArguments = string.Empty;

                if (relativeUri != null)
                {
                    // Init dialog and link it to navigation events
                    m_OnboardingDialog = new OnboardingDialog();
                    // The browser stays hidden until Browser_Navigated fires for the first loaded
                    // page.
                    m_OnboardingDialog.Browser.Visibility = Visibility.Hidden;
                    m_OnboardingDialog.Browser.Navigated += Browser_Navigated;
                    // The handlers are static, so they must be removed again after the dialog
                    // closes. Otherwise they would keep references to dead dialogs.
                    m_OnboardingDialog.Browser.Navigating += Browser_Navigating;

                    // Attach parameters if given, since parameters persist the history, both via browser or POST and prevent caching
                    m_Logger.Debug("Navigating WebView to " + m_BaseUri + INDEX + relativeUri);
                    // relativeUri is a fragment with a query, which the page reads to pick its
                    // screen. Example: index.html#days-left?days=5&mode=pro.
                    m_OnboardingDialog.Browser.Navigate(m_BaseUri + INDEX + relativeUri);
                    // Stored so that the activation handler can remember which page it
                    // interrupted.
                    m_CurrentUrl = relativeUri;

                    // Hide main window
                    if (owner != null)
                    {
                        owner.Hide();
                    }

                    // Blocks until a hedge link sets DialogResult or the user closes the window.
                    m_OnboardingDialog.ShowDialog();

                    // Restore main window
                    if (owner != null && activateOwner)
                    {
                        owner.Show();
                    }

                    // Closing the window without a choice counts as quit, except when the close
                    // came from activation.
                    if (m_OnboardingDialog.DialogResult == false && !m_ActivationInProgress)
                    {
                        m_OnboardingArguments = SettingProvider.GetUrlString("quit");
                    }
                    m_OnboardingDialog.Browser.Navigated -= Browser_Navigated;
                    m_OnboardingDialog.Browser.Navigating -= Browser_Navigating;
                    // Cleared before a new dialog can be opened, so Browser_Navigated can check
                    // for null once the dialog is gone.
                    m_OnboardingDialog = null;

                    // The flag is cleared first, or the nested NavigateToUrl call would return at
                    // once. The nested dialog then overwrites m_OnboardingArguments, so its choice
                    // becomes this call's result.
                    if (m_ActivationInProgress)
                    {
                        m_ActivationInProgress = false;
                        ShowCurrentUrlOrIncompatible(owner, activateOwner);
                    }
                }
                // Applied even when no dialog was shown. For a null relativeUri the empty
                // arguments pass through unchanged.
                return PreventHacking(relativeUri, m_OnboardingArguments);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shows the current url or - in case of the activation revealing an incompatible license - then the incompatible screen.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="activateOwner">if set to <c>true</c> [activate owner].</param>
        private static void ShowCurrentUrlOrIncompatible(System.Windows.Window owner, bool activateOwner)
        {
            // After a successful activation, the interrupted page is shown again only if the new
            // licence is usable. Otherwise the matching licence error screen follows.
            if (CollectionHelper.In<LicenseState>(LimeLMProvider.Instance.LicenseInformation.LicenseState, LicenseState.LICENSED, LicenseState.UPDATE_AVAILABLE) &&
                    CollectionHelper.In<PaidUpdatesState>(LimeLMProvider.Instance.LicenseInformation.PaidUpdatesState,
                PaidUpdatesState.OK,
                PaidUpdatesState.TRIAL_RUNNING,
                PaidUpdatesState.TRIAL_ENDED))
            {
                NavigateToUrl(m_UrlDuringActivation, owner, activateOwner);
            }
            else
            {
                // The owner passed here is null, so the nested dialog does not hide or show the
                // main window again.
                ShowOnboardingForLicense(LimeLMProvider.Instance.LicenseInformation, LimeLMProvider.Instance.AllowedVersion, null, m_ActivateLicenseMethod);
            }
        }

        /// <summary>
        /// Prevent hacking by returning "quit" if license is invalid, out dated or incompatible
        /// </summary>
        /// <param name="relativeUri">The navigation destination url</param>
        /// <param name="arguments">The arguments to return as need</param>
        /// <returns>Empty string if the user wants to proceed, otherwise the arguments</returns>
        private static string PreventHacking(string relativeUri, string arguments)
        {
            // Hackers change OutDatedAndNoMigratePossible to DoUpdateLater by navigating to http://localhost/#outdated?mode=pro or to another than onboarding URL path. Prevent this to happen.
            if (relativeUri != null)
            {
                // Mode is taken from the stored licence type, not from the license object used to
                // build the URL. The two must agree for this to match.
                if (relativeUri == String.Format(INVALID, (BrateNix.SettingProvider.Instance.LicenseType == LicenseType.PRO) ? "pro" : "normal") ||
                    relativeUri == String.Format(OUTDATED, (BrateNix.SettingProvider.Instance.LicenseType == LicenseType.PRO) ? "pro" : "normal") ||
                    relativeUri.StartsWith("#incompatible", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (arguments != SettingProvider.GetUrlString("restart"))
                    {
                        arguments = SettingProvider.GetUrlString("quit");
                    }
                }
            }
            return arguments; 
        }

        /// <summary>
        /// Show WebView after navigation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            // Navigated can still fire after the dialog was closed and the field cleared.
            if (m_OnboardingDialog != null)
            {
                m_OnboardingDialog.Browser.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Get an attribute of a specific node inside local html content
        /// </summary>
        /// <param name="node">The requested node</param>
        /// <param name="attribute">The name of a requested attribute</param>
        /// <returns>The value of requested attribute if existent, otherwise an empty string</returns>
        private static string GetNodeAttribute(string node, string attribute)
        {
            string result = string.Empty;
            try
            {
                // Request content with only one call to file system
                if (m_Html == null )
                {
                    m_Html = LongPath.File.ReadAllText(BrateNix.SettingProvider.Instance.CompleteOnboardingPath + INDEX);
                }
                HtmlTextParser htmlHtmlTextParser = new HtmlTextParser(m_Html);

                // Find node
                bool ok = true;
                // Parsing starts at the doctype node and walks forward until it finds an element
                // whose id equals the requested node.
                htmlHtmlTextParser.FindFirst(DOCTYPE);
                string id;
                // Nodes without an id, and a null current node, are skipped. The loop ends when
                // Traverse reports the end of the document.
                while (ok && (htmlHtmlTextParser.Current == null 
                    || !htmlHtmlTextParser.Current.Attributes.TryGetValue("id", out id) 
                    || id != node))
                {
                    ok = htmlHtmlTextParser.Traverse();
                }
                if (htmlHtmlTextParser.Current != null)
                {
                    // TryGetValue sets result to null when the attribute is missing. The check
                    // below turns that into an empty string.
                    htmlHtmlTextParser.Current.Attributes.TryGetValue(attribute, out result);
                }
                if (result == null)
                {
                    result = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or a parse error, is only logged. The caller
                // gets the empty string set at the start.
                m_Logger.Debug("Exception occured on getting Node Attribute. Message: " + ex.Message);
            }
            return result;
        }

        #endregion
    }
}
