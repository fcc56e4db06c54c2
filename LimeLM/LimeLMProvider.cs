/*
 * Determines and maintains the application's license state by combining the TurboActivate
 * activation library with HTTP endpoints for trials, license records, migrations and purchases.
 * CheckLicense is the central routine. It rebuilds LicenseInformation from stored feature values,
 * asks TurboActivate whether the activation is genuine and fetches the published version list. It
 * then either evaluates the active license against those versions or falls back to migration or
 * unlicensed handling. Activation, deactivation, license updates and trial extension each finish
 * by calling CheckLicense again, so LicenseInformation, AllowedVersion and m_Versions are shared
 * state that each check rewrites. Library and HTTP failures are mostly recorded in
 * LicenseInformation.Error and LimeErrorDescription rather than thrown, and the pinned
 * AllowedVersion is stored encrypted in the "License" setting.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using Sparkle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using Utilities.Formatting;
using Utilities.Http;
using Utilities.StringExtensions;
using wyDay.TurboActivate;
using static Utilities.Collection.CollectionHelper;

namespace LimeLM
{
    public partial class LimeLMProvider : ILimeLMProvider
    {
        /// <summary>
        /// Status 422 (Unprocessable Entity), cast so it can be compared like the named
        /// HttpStatusCode values; EligableForTrial maps it to a general error and MigrateLicense
        /// treats it as the cue to create a migration with a POST.
        /// </summary>
        private const HttpStatusCode HttpStatusUnprocessableEntity = (HttpStatusCode)422;

        private static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazily created singleton behind Instance; it stays null if construction throws, so the
        /// next Instance access tries again.
        /// </summary>
        private static LimeLMProvider m_LimeLM = null;
        /// <summary>
        /// Activation handle used by every activation, trial and feature-value call below; assigned
        /// in the constructor.
        /// </summary>
        private static TurboActivate m_TurboActivate;
        /// <summary>
        /// Published versions fetched from SparkleProvider; CheckLicense and ActivateLicense
        /// refresh it before ProcessActiveLicense reads it, and ActivateLicense reports OFFLINE
        /// when it comes back empty.
        /// </summary>
        private List<VersionInformation> m_Versions;
        private bool m_TrialCallbackSubscription = false;
        /// <summary>
        /// One HttpClient shared by every endpoint call in this class; SetStandardHeaders gives it
        /// a default Accept header.
        /// </summary>
        private HttpClient m_HttpClient;
        /// <summary>
        /// Raised after a trial status change, a successful activation, a trial extension and each
        /// periodic check, so listeners can re-read LicenseInformation.
        /// </summary>
        public event EventHandler LicenseOrTrialChangedEvent;
        /// <summary>
        /// Replaced by a new instance at the start of every CheckLicense; the other methods write
        /// Error and state into whichever instance is current at the time.
        /// </summary>
        public LimeLicenseInformation LicenseInformation { get; private set; }
        /// <summary>
        /// Version window the license allows: the version it was last confirmed on, the newest
        /// available version and the newest one the update period covers; persisted through
        /// SaveAllowedVersion.
        /// </summary>
        public AllowedVersion AllowedVersion { get; private set; }

        public static ILimeLMProvider Instance
        {
            get
            {
                // Construction is attempted on first access. A TurboActivateException is logged,
                // the stored license state is set to Unknown and null is returned, so callers have
                // to handle a null provider.
                if (m_LimeLM == null)
                {
                    try
                    {
                        m_LimeLM = new LimeLMProvider();
                    }
                    catch (TurboActivateException ex)
                    {
                        m_Logger.Error($"TAException in Constructor: {ex.Message}");
                        BrateNix.SettingProvider.Instance.LicenseState = Resources.Types.LicenseState.Unknown;
                    }
                }
                return m_LimeLM;
            }
        }

        public ValidationRule ProductKeyValidation
        {
            get
            {
                // A new validation rule object is created on every read.
                return new ProductKeyValidationRule();
            }
        }

        public LimeLMProvider()
        {
            // Creates the activation handle for the product GUID; a failure here throws
            // TurboActivateException, which Instance catches.
            m_TurboActivate = new TurboActivate(Resources.Constants.LIMELM_GUID, null);

            // Adds TLS 1.1 and 1.2 to the process-wide enabled protocols with a bitwise OR,
            // keeping whatever protocols were already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            m_HttpClient = new HttpClient();
            SetStandardHeaders(m_HttpClient);
        }

        private void SetStandardHeaders(HttpClient httpClient)
        {
            // Every request through m_HttpClient asks for JSON, which MigrateLicense and the
            // buy-URL methods then parse.
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        }

        /// <summary>
        /// Returns the refreshed LicenseInformation on every path, including the caught
        /// TurboActivate errors. ApplyLicenseToSettings and SetCustomLicenseTags run at the end
        /// whichever branch was taken.
        /// </summary>
        public async Task<LimeLicenseInformation> CheckLicense()
        {
            // Starts from a fresh LicenseInformation filled from the stored activation data and
            // the saved AllowedVersion.
            GetStoredLicenseInformation();

            // Fallback used if the try block fails before the snapshot below is taken.
            Resources.Types.LicenseState licenseStateBeforeUpdate = Resources.Types.LicenseState.Unlicensed;

            try
            {
                m_Logger.Info($"Offline LicenseState {LicenseInformation.LicenseState}");

                // Snapshot of the offline state. It is restored if TurboActivate throws, so a
                // failed online check does not replace the stored result with a worse one.
                licenseStateBeforeUpdate = LicenseInformation.LicenseState;

                var result = m_TurboActivate.IsGenuine();
                var activated = m_TurboActivate.IsActivated();

                // An InternetError still counts as genuine when the machine is activated, so
                // activated users keep their license while offline. Example: InternetError with
                // activated true gives genuine true and online false; any result other than the
                // two genuine values and InternetError gives genuine false and online true.
                var genuineLicense = result.In(IsGenuineResult.Genuine, IsGenuineResult.GenuineFeaturesChanged) || (result == IsGenuineResult.InternetError && activated);
                var online = (result != IsGenuineResult.InternetError);

                m_Logger.Info((online ? "Online" : "Offline") + " and " + (genuineLicense ? "" : " not") + " genuine");

                // Loaded before either branch because ProcessActiveLicense reads m_Versions.
                m_Versions = await Sparkle.SparkleProvider.Instance.GetVersions();

                if (genuineLicense)
                {
                    // A genuine activation is evaluated against the version list; the online flag
                    // decides whether the pinned license version may be moved to the running
                    // version.
                    await ProcessActiveLicense(online);
                    
                }
                else if (!string.IsNullOrEmpty(BrateNix.SettingProvider.Instance.GetSetting("License").GetValue<string>("Information")))
                {
                    // Auto Migrate DevMate License
                    if (!await AutoMigrateDevMateLicense())
                    {
                        // Reached when the legacy "Information" value of the "License" setting
                        // exists but auto-migration did not activate a license.
                        ProcessUnlicensed(licenseStateBeforeUpdate);
                    }
                }
                else
                {
                    // No genuine activation and no stored legacy license data.
                    ProcessUnlicensed(licenseStateBeforeUpdate);
                }

                if (online)
                    m_Logger.Info($"Online LicenseState {LicenseInformation.LicenseState}");
            }
            catch (TrialExpiredException)
            {
                // Any TrialExpiredException from the steps above leaves the state as trial
                // expired.
                LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedTrialExpired;
            }
            catch (TurboActivateException ex)
            {
                m_Logger.Error($"TAException in CheckLicense: {ex.Message}");

                // Maps the exception to Error and LimeErrorDescription, then puts back the state
                // read before the online check.
                HandleTurboActivateException(ex);
                LicenseInformation.LicenseState = licenseStateBeforeUpdate;
            }

            // Runs on every path so the settings and the crash-reporting scope both match the
            // final state.
            ApplyLicenseToSettings();
            SetCustomLicenseTags();

            return LicenseInformation;
        }

        /// <summary>
        /// Resets LicenseInformation and fills it from stored activation data. Passing true keeps
        /// ProcessLicenseDates from contacting the server. It then loads the pinned AllowedVersion,
        /// which depends on the product key and email just read.
        /// </summary>
        private async void GetStoredLicenseInformation()
        {
            LicenseInformation = new LimeLicenseInformation();
            await ProcessLicenseFields(true);
            AllowedVersion = GetSavedAllowedVersion();
        }

        private void SetCustomLicenseTags()
        {
            // Attaches the license holder and state to the Sentry scope so later error reports
            // carry them. Username joins FirstName and LastName with a space, so two empty names
            // give a single space.
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser()
                {
                    Email = LicenseInformation.Email,
                    Username = LicenseInformation.FirstName + " " + LicenseInformation.LastName,
                };

                scope.SetTag("LicenseState", LicenseInformation.LicenseState.ToString());
                scope.SetTag("PaidUpdatesState", LicenseInformation.PaidUpdatesState.ToString());
                scope.SetTag("TrialDaysLeft", LicenseInformation.TrialDaysLeft.ToString());
            });
        }

        /// <summary>
        /// Handler for a TurboActivate trial status change. It ignores the event arguments, marks
        /// the trial expired, pushes that to settings and notifies listeners.
        /// </summary>
        private void TurboActivate_TrialChange(object sender, StatusArgs e)
        {
            LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedTrialExpired;
            ApplyLicenseToSettings();
            OnLicenseOrTrialChangedEvent();
        }

        /// <summary>
        /// Copies each feature value from the activation into LicenseInformation. Every read is
        /// isolated, so a missing or unparsable value falls back to its own default instead of
        /// stopping the remaining reads.
        /// </summary>
        private async Task ProcessLicenseFields(bool processingStoredLicense)
        {
            try
            {
                LicenseInformation.ProductKey = m_TurboActivate.GetPKey();
            }
            catch
            {
                // No stored product key leaves ProductKey null; GetSavedAllowedVersion and
                // SaveAllowedVersion build their secret from this value.
                LicenseInformation.ProductKey = null;
            }

            try
            {
                LicenseInformation.Email = m_TurboActivate.GetFeatureValue("Email");
            }
            catch
            {
                LicenseInformation.Email = string.Empty;
            }

            try
            {
                LicenseInformation.FirstName = m_TurboActivate.GetFeatureValue("FirstName");
            }
            catch
            {
                LicenseInformation.FirstName = string.Empty;
            }

            try
            {
                LicenseInformation.LastName = m_TurboActivate.GetFeatureValue("LastName");
            }
            catch
            {
                LicenseInformation.LastName = string.Empty;
            }

            try
            {
                // -1 means no license type, and the check at the end of this method relies on that
                // value.
                LicenseInformation.LicenseTypeId = Convert.ToInt32(m_TurboActivate.GetFeatureValue("LicenseTypeId"));
            }
            catch
            {
                LicenseInformation.LicenseTypeId = -1;
            }

            try
            {
                LicenseInformation.LicenseTypeDescription = m_TurboActivate.GetFeatureValue("LicenseTypeDescription");
            }
            catch
            {
                LicenseInformation.LicenseTypeDescription = string.Empty;
            }

            try
            {
                LicenseInformation.Seats = Convert.ToInt32(m_TurboActivate.GetFeatureValue("Seats"));
            }
            catch
            {
                // A missing or non-numeric seat count counts as a single seat.
                LicenseInformation.Seats = 1;
            }

            try
            {
                LicenseInformation.Validity = Convert.ToInt32(m_TurboActivate.GetFeatureValue("Validity"));
            }
            catch
            {
                LicenseInformation.Validity = -1; // Unlimited
            }

            try
            {
                LicenseInformation.UserMessage = m_TurboActivate.GetFeatureValue("UserMessage");
            }
            catch
            {
                LicenseInformation.UserMessage = string.Empty;
            }

            try
            {
                // Spaces are removed before splitting, so "12, 15" becomes ["12", "15"];
                // ProcessActiveLicense matches the running build's Revision against these strings.
                LicenseInformation.ClosedBeta = m_TurboActivate.GetFeatureValue("ClosedBeta").Replace(" ", "").Split(',');
            }
            catch
            {
                LicenseInformation.ClosedBeta = new string[] { };
            }

            try
            {
                // Only the exact value "1" turns Pro on; any other text, such as "true", leaves it
                // off.
                LicenseInformation.Pro = m_TurboActivate.GetFeatureValue("Pro") == "1";
            }
            catch
            {
                LicenseInformation.Pro = false;
            }

            // Without a license type the license counts as unlicensed and no dates are read.
            if (LicenseInformation.LicenseTypeId == -1)
            {
                LicenseInformation.LicenseState = Resources.Types.LicenseState.Unlicensed;
            }
            else
            {
                await ProcessLicenseDates(processingStoredLicense);
            }

            m_Logger.Info($"License email {LicenseInformation.Email}");
        }

        /// <summary>
        /// Derives LicenseState, and in some cases PaidUpdatesState, from the ExpirationDate and
        /// UpdatesUntil features. Validity above -1 means the license is meant to expire, so a
        /// missing ExpirationDate is tolerated for stored data or settled with the server on a
        /// fresh check.
        /// </summary>
        private async Task ProcessLicenseDates(bool processingStoredLicense)
        {
            string expirationDate = null;
            bool validExpirationDate = false;
            bool validUpdatesUntil = false;

            try
            {
                // An empty or absent value means the library holds no expiration date for this
                // key.
                expirationDate = m_TurboActivate.GetFeatureValue("ExpirationDate");
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(expirationDate))
            {
                if (LicenseInformation.Validity > -1)
                {
                    // Stored data is read without any network call, and LicenseState is left for
                    // the online pass to settle.
                    if (processingStoredLicense)
                    {
                        LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.ValidForOnlineUpdates;
                    }
                    else
                    {
                        // Asks the server to start the expiring license, then calls IsGenuine so
                        // that TurboActivate shows the new ExpirationDate.
                        await ActivateProjectLicense(LicenseInformation.ProductKey);
                        m_TurboActivate.IsGenuine(); // Required to Refresh ExpirationDate field

                        try
                        {
                            expirationDate = m_TurboActivate.GetFeatureValue("ExpirationDate");
                        }
                        catch
                        {
                        }

                        // If the server still issued no expiration date the activation is undone
                        // and the failure recorded; otherwise the now non-empty expirationDate is
                        // parsed by the block below.
                        if (LicenseInformation.Validity > -1 && string.IsNullOrEmpty(expirationDate))
                        {
                            await DeactivateLicense();
                            LicenseInformation.Error = LimeError.ACTIVATE_PROJECT_LICENSE_FAILED;
                        }
                        else
                        {
                            LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.ExpiredLicenseValidForOfflineOnly;
                        }
                    }
                }
                else
                {
                    // Unlimited
                    LicenseInformation.LicenseState = Resources.Types.LicenseState.Licensed;
                }
            }

            // Example: a parseable date that is still in the future gives Licensed, a past date
            // gives UnlicensedProjectExpired, and an unparseable string is logged and gives
            // Unknown.
            if (!string.IsNullOrEmpty(expirationDate))
            {
                try
                {
                    LicenseInformation.ExpirationDate = DateTime.Parse(expirationDate);
                    validExpirationDate = true;
                }
                catch
                {
                    m_Logger.Error($"Invalid date in ExpirationDate: {expirationDate}");
                    LicenseInformation.ExpirationDate = null;
                    LicenseInformation.LicenseState = Resources.Types.LicenseState.Unknown;
                }

                if (validExpirationDate)
                {
                    // Expiry is judged by TurboActivate's IsDateValid on the raw feature string,
                    // not by the parsed DateTime.
                    if (m_TurboActivate.IsDateValid(expirationDate, TA_DateCheckFlags.TA_HAS_NOT_EXPIRED))
                    {
                        LicenseInformation.LicenseState = Resources.Types.LicenseState.Licensed;
                    }
                    else
                    {
                        LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedProjectExpired;
                    }
                }
            }

            // Unknown means a date could not be read, so UpdatesUntil is not evaluated and keeps
            // its initial value.
            if (LicenseInformation.LicenseState != Resources.Types.LicenseState.Unknown)
            {
                string updatesUntil = null;

                try
                {
                    updatesUntil = m_TurboActivate.GetFeatureValue("UpdatesUntil");
                }
                catch
                {

                }

                if (string.IsNullOrEmpty(updatesUntil))
                {
                    // A null UpdatesUntil later makes every date comparison in
                    // ProcessActiveLicense false, because comparisons with a null DateTime? are
                    // false.
                    LicenseInformation.UpdatesUntil = null;
                }
                else
                {
                    try
                    {
                        LicenseInformation.UpdatesUntil = DateTime.Parse(updatesUntil);
                        validUpdatesUntil = true;
                    }
                    catch
                    {
                        m_Logger.Error($"Invalid date in UpdatesUntil: {updatesUntil}");
                        LicenseInformation.UpdatesUntil = null;
                        LicenseInformation.LicenseState = Resources.Types.LicenseState.Unknown;
                    }

                    if (validUpdatesUntil)
                    {
                        // An expired update period only lowers a Licensed state; an
                        // UnlicensedProjectExpired license keeps that state.
                        if (LicenseInformation.LicenseState == Resources.Types.LicenseState.Licensed && !m_TurboActivate.IsDateValid(updatesUntil, wyDay.TurboActivate.TA_DateCheckFlags.TA_HAS_NOT_EXPIRED))
                        {
                            LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedUpdatesExpired;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Settles PaidUpdatesState and the AllowedVersion window for an activated license, using
        /// m_Versions and the saved AllowedVersion. The migration-failure return and the offline
        /// path without a saved window do not save; every other path saves the window.
        /// </summary>
        private async Task ProcessActiveLicense(bool online)
        {
            await ProcessLicenseFields(false);

            // If an earlier step already set ValidForOnlineUpdates, nothing further runs here.
            if (LicenseInformation.PaidUpdatesState != Resources.Types.PaidUpdatesState.ValidForOnlineUpdates)
            {
                // Offline with no saved window: the running version is accepted for now and
                // nothing is saved, so the next online check builds the real window.
                if (!online && AllowedVersion == null)
                {
                    LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.ValidForOnlineUpdates;
                    AllowedVersion = new AllowedVersion();
                    AllowedVersion.LicenseVersion = BrateNix.SettingProvider.Instance.ApplicationVersion;
                }
                else
                {
                    if (AllowedVersion == null)
                    {
                        AllowedVersion = new AllowedVersion();
                    }

                    // Online, the license is pinned to the running version again; offline, the
                    // saved LicenseVersion is kept.
                    if (online)
                    {
                        AllowedVersion.LicenseVersion = BrateNix.SettingProvider.Instance.ApplicationVersion;
                    }

                    if (BrateNix.SettingProvider.Instance.AppReleaseType.In(Resources.Types.ReleaseTypeEnum.Release, Resources.Types.ReleaseTypeEnum.Beta))
                    {
                        // LicenseVersion was just set to the running version when online, so this
                        // test can only trip offline. Example: saved 5.2 with running 5.3 shares
                        // Major 5 and 2 < 3, so the state becomes LicenseMigrationFailed and
                        // nothing is saved. Alpha builds skip the test.
                        if (AllowedVersion.LicenseVersion.Major < BrateNix.SettingProvider.Instance.ApplicationVersion.Major ||
                            (AllowedVersion.LicenseVersion.Major == BrateNix.SettingProvider.Instance.ApplicationVersion.Major && AllowedVersion.LicenseVersion.Minor < BrateNix.SettingProvider.Instance.ApplicationVersion.Minor))
                        {
                            LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.LicenseMigrationFailed;
                            return;
                        }
                    }

                    // With an empty list, LatestVersion keeps whatever the saved window held.
                    if (m_Versions.Count > 0)
                    {
                        if (BrateNix.SettingProvider.Instance.GetSetting("BetaUpdatesEnabled").GetValue<bool>())
                        {
                            // OrderBy on Version followed by LastOrDefault picks the highest
                            // version. With beta updates enabled anything but alpha qualifies;
                            // otherwise only releases qualify.
                            AllowedVersion.LatestVersion = m_Versions.Where(v => v.ReleaseType != Resources.Types.ReleaseTypeEnum.Alpha).OrderBy(v => v.Version).LastOrDefault();
                        }
                        else
                        {
                            AllowedVersion.LatestVersion = m_Versions.Where(v => v.ReleaseType == Resources.Types.ReleaseTypeEnum.Release).OrderBy(v => v.Version).LastOrDefault();
                        }
                    }

                    // Example: an UpdatesUntil later than the newest version's PublishDate makes
                    // that newest version the rollback target. Otherwise the highest release
                    // published before UpdatesUntil is used, or null if there is none.
                    if (AllowedVersion.LatestVersion != null && LicenseInformation.UpdatesUntil > AllowedVersion.LatestVersion.PublishDate)
                    {
                        // UpdatesUntil extends to LatestVersion
                        AllowedVersion.RollbackVersion = AllowedVersion.LatestVersion;
                    }
                    else
                    {
                        // Last version that is version before UpdatesUntil
                        AllowedVersion.RollbackVersion = m_Versions.Where(v => v.ReleaseType == Resources.Types.ReleaseTypeEnum.Release && v.PublishDate < LicenseInformation.UpdatesUntil).OrderBy(v => v.Version).ToList().LastOrDefault();
                    }

                    Version minimumVersion = new Version(18, 1, 0, 0);

                    if (AllowedVersion.RollbackVersion == null || AllowedVersion.RollbackVersion.Version < minimumVersion)
                    {
                        if (m_Versions.Exists(version => version.Version == minimumVersion && version.ReleaseType == Resources.Types.ReleaseTypeEnum.Release))
                        {
                            try
                            {
                                AllowedVersion.RollbackVersion = m_Versions.First(version => version.Version == minimumVersion && version.ReleaseType == Resources.Types.ReleaseTypeEnum.Release);
                            }
                            catch
                            {

                            }
                        }                        
                    }

                    if (m_Versions.Count > 0)
                    {
                        if (m_Versions.FirstOrDefault(version => version.Version == BrateNix.SettingProvider.Instance.ApplicationVersion) == null)
                        {
                            if (BrateNix.SettingProvider.Instance.AppReleaseType == Resources.Types.ReleaseTypeEnum.Alpha ||
                                (BrateNix.SettingProvider.Instance.AppReleaseType == Resources.Types.ReleaseTypeEnum.Beta &&
                                LicenseInformation.ClosedBeta.ToList().Contains(BrateNix.SettingProvider.Instance.ApplicationVersion.Revision.ToString())))
                            {
                                LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.ValidLicense;
                            }
                            else
                            {
                                LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.CurrentVersionNotAvailable;
                            }
                            SaveAllowedVersion(AllowedVersion);
                            return;
                        }
                    }

                    // For release and beta builds the rollback target must reach the running
                    // major.minor; for example, rollback 19.1 under running 19.2 makes the current
                    // version unavailable.
                    if (AllowedVersion.RollbackVersion != null && BrateNix.SettingProvider.Instance.AppReleaseType.In(Resources.Types.ReleaseTypeEnum.Release, Resources.Types.ReleaseTypeEnum.Beta))
                    {
                        if (AllowedVersion.RollbackVersion.Version.Major < BrateNix.SettingProvider.Instance.ApplicationVersion.Major ||
                            (AllowedVersion.RollbackVersion.Version.Major == BrateNix.SettingProvider.Instance.ApplicationVersion.Major && AllowedVersion.RollbackVersion.Version.Minor < BrateNix.SettingProvider.Instance.ApplicationVersion.Minor))
                        {
                            LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.CurrentVersionNotAvailable;
                            SaveAllowedVersion(AllowedVersion);
                            return;
                        }
                    }

                    // A license without an ExpirationDate is fully valid; one that carries an
                    // expiration date is limited to offline use.
                    if (!LicenseInformation.ExpirationDate.HasValue)
                    {
                        LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.ValidLicense;
                    }
                    else
                    {
                        LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.ExpiredLicenseValidForOfflineOnly;
                    }

                    SaveAllowedVersion(AllowedVersion);
                }
            }
        }

        /// <summary>
        /// Turns a TurboActivate exception into Error plus a user-facing LimeErrorDescription.
        /// Error starts as LIME_ERROR and keeps that value for revoked keys, already-activated
        /// machines and unrecognised exceptions.
        /// </summary>
        private void HandleTurboActivateException(TurboActivateException taex)
        {
            LicenseInformation.Error = LimeError.LIME_ERROR;

            if (taex is InternetTimeoutException)
            {
                LicenseInformation.Error = LimeError.OFFLINE;
                LicenseInformation.LimeErrorDescription = "Make sure you are online and try again. If you keep getting this error, please contact us at support@company.example.";
            }
            else if (taex is InvalidProductKeyException)
            {
                LicenseInformation.Error = LimeError.INVALID_KEY;
                LicenseInformation.LimeErrorDescription = "You can find your activation number in the confirmation email you received after you purchased Hedge.";
            }
            else if (taex is PkeyMaxUsedException)
            {
                LicenseInformation.Error = LimeError.NO_ACTIVATIONS_LEFT;
                LicenseInformation.LimeErrorDescription = "You have reached the maximum amount of activations. Deactivate other computer(s) or buy additional activations.";
            }
            else if (taex is PkeyRevokedException)
            {
                LicenseInformation.LimeErrorDescription = "Your license has been blocked. If you are unsure why this happened, contact us at support@company.example";
            }
            else if (taex is AlreadyActivatedException)
            {
                LicenseInformation.LimeErrorDescription = "Please deactivate before activating your license.";
            }
            else if (taex.Message == "ExtendTrial general failure.")
            {
                // A general ExtendTrial failure, matched on the exact message text, is shown to
                // the user as an invalid key.
                LicenseInformation.Error = LimeError.INVALID_KEY;
                LicenseInformation.LimeErrorDescription = "You can find your activation number in the confirmation email you received after you purchased Hedge.";
            }
            else
            {
                // Puts the product's name in place of the library's name in the message, then
                // changes the data file name back, so a mention of TurboActivate.dat stays
                // correct.
                LicenseInformation.LimeErrorDescription = taex.Message.Replace("TurboActivate", "Hedge").Replace("Hedge.dat", "TurboActivate.dat");
            }
        }

        /// <summary>
        /// Records that the user supplied details for a trial. An empty email is not stored, but
        /// the state still moves to UnlicensedTrialNotActivated.
        /// </summary>
        public void SetTrialMailRequested(string email)
        {
            BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(Resources.Types.LicenseProgressState.TrialProcessProvidingInfo, "ProgressState");

            if (!string.IsNullOrEmpty(email))
            {
                BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(email, "Email");
                LicenseInformation.Email = email;
            }

            LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedTrialNotActivated;
            ApplyLicenseToSettings();

            m_Logger.Info($"Requested Trial on {email}");
        }

        /// <summary>
        /// Returns true only when the server reports eligibility and the local trial starts. The
        /// &amp;&amp; short-circuits, so no trial is attempted after EligableForTrial returns
        /// false. Any state other than Unlicensed or UnlicensedTrialNotActivated also returns false
        /// without changes.
        /// </summary>
        public async Task<bool> RequestTrial(string email)
        {
            return (await EligableForTrial(email)) && await Task.Run(() =>
            {
                if (LicenseInformation.LicenseState == Resources.Types.LicenseState.Unlicensed || LicenseInformation.LicenseState == Resources.Types.LicenseState.UnlicensedTrialNotActivated)
                {
                    LicenseInformation.Error = LimeError.NONE;
                    try
                    {
                        BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(Resources.Types.LicenseProgressState.TrialProcessActivating, "ProgressState");
                        // The email passed to the trial goes through Truncate with 255, while the
                        // full address is what gets stored in settings.
                        m_TurboActivate.UseTrial(TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL, StringFormatting.Truncate(email, 255));
                        // Read with the same flags used to start the trial, then cast to int.
                        LicenseInformation.TrialDaysLeft = (int)m_TurboActivate.TrialDaysRemaining(TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL);
                        LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedTrialActivated;
                        BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(email, "Email");

                        m_Logger.Info($"Activated Trial on {email}");
                        ApplyLicenseToSettings();

                        return true;
                    }
                    catch (TrialExpiredException)
                    {
                        LicenseInformation.LicenseState = Resources.Types.LicenseState.UnlicensedTrialExpired;
                        LicenseInformation.Error = LimeError.TRIAL_NOT_ELIGIBLE;

                        m_Logger.Error($"TrialExpiredException On Request Trial on {email}");
                    }
                    catch (TurboActivateException taex)
                    {
                        HandleTurboActivateException(taex);
                        m_Logger.Error($"TurboActivateException On Request Trial on {email}. Message: {taex.Message}");
                    }
                    // Reached after either catch, so settings reflect the error state.
                    ApplyLicenseToSettings();
                }

                return false;
            });
        }

        /// <summary>
        /// Queries the trials endpoint by email. The mapping runs the other way round from what
        /// might be expected: 404 or 500 mean eligible, 200 records TRIAL_NOT_ELIGIBLE, 422 records
        /// a general error, and any other code returns false with Error left at NONE.
        /// </summary>
        private async Task<bool> EligableForTrial(string email)
        {
            try
            {
                LicenseInformation.Error = LimeError.NONE;

                bool eligable = false;

                string url = HttpHelper.BuildGetRequest(BrateNix.SettingProvider.Instance.API_TRIALS, false, true, $"email", email);

                HttpResponseMessage response = await m_HttpClient.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    eligable = true;
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    LicenseInformation.Error = LimeError.TRIAL_NOT_ELIGIBLE;
                }
                else if (response.StatusCode == HttpStatusUnprocessableEntity)
                {
                    LicenseInformation.Error = LimeError.GENERAL;
                }

                m_Logger.Info($"{(eligable ? "Eligible" : "Not eligible")} for Trial ({response.StatusCode}) on {email}");

                return eligable;
            }
            catch (HttpRequestException ex)
            {
                // A network failure reports OFFLINE; any other exception is only logged before
                // returning false.
                m_Logger.Error($"HttpRequest Exception in EligableForTrial: {ex.Message}");
                LicenseInformation.Error = LimeError.OFFLINE;
                return false;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error($"Exception in EligableForTrial: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Applies an extension key to the trial, runs CheckLicense again, marks the trial process
        /// completed and notifies listeners. Failures are mapped by HandleTurboActivateException.
        /// </summary>
        private async Task<bool> ActivateTrialExtension(string productKey)
        {
            LicenseInformation.Error = LimeError.NONE;

            return await Task.Run(async () =>
            {
                try
                {
                    m_TurboActivate.ExtendTrial(productKey, TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL);
                    await CheckLicense();

                    BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(Resources.Types.LicenseProgressState.TrialProcessCompleted, "ProgressState");

                    m_Logger.Info($"Trial extended");

                    OnLicenseOrTrialChangedEvent();

                    return true;
                }
                catch (TurboActivateException taex)
                {
                    HandleTurboActivateException(taex);
                    m_Logger.Error($"TurboActivateException On ActivateTrialExtension. Message: {taex.Message}");
                }

                return false;
            });
        }

        /// <summary>
        /// Activates a product key from start to finish and returns true only when TurboActivate
        /// accepted it and the follow-up CheckLicense completed.
        /// </summary>
        public async Task<bool> ActivateLicense(string productKey)
        {
            // The version list has to be present before activating because CheckLicense evaluates
            // the license against it; an empty list is treated as being offline.
            m_Versions = await Sparkle.SparkleProvider.Instance.GetVersions();

            if (m_Versions.Count == 0)
            {
                m_Logger.Info($"Not able to retrieve versions during Activation");
                LicenseInformation.Error = LimeError.OFFLINE;
                return false;
            }

            // Keys in the legacy format are exchanged for a new key first. An empty result means
            // migration failed, and MigrateLicense has already set Error.
            if (IsDevMateProductKey(productKey))
            {
                productKey = await MigrateLicense(productKey);
            }

            if (!string.IsNullOrEmpty(productKey))
            {
                LicenseInformation.Error = LimeError.NONE;

                return await Task.Run(async () =>
                {
                    try
                    {
                        // The key is saved system-wide before activation; an invalid key throws
                        // here and is mapped below.
                        m_TurboActivate.CheckAndSavePKey(productKey, TA_Flags.TA_SYSTEM);
                        m_TurboActivate.Activate();
                        // Rebuilds LicenseInformation and AllowedVersion from the newly activated
                        // key.
                        await CheckLicense();
                        BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(Resources.Types.LicenseProgressState.LicenseProcessCompleted, "ProgressState");

                        m_Logger.Info($"Activated license");

                        OnLicenseOrTrialChangedEvent();

                        return true;
                    }
                    catch (TurboActivateException taex)
                    {
                        HandleTurboActivateException(taex);

                        m_Logger.Error($"TAException on ActivateLicense: {taex.Message}");
                    }
                    return false;
                });
            }

            return false;
        }

        /// <summary>
        /// Builds the field set for the license record. UpdatesUntil is added only when given,
        /// formatted as year-month-day with 24-hour time.
        /// </summary>
        public async Task<bool> UpdateLicenseInformation(string email, string firstName, string lastName, DateTime? updatesUntil)
        {
            m_Logger.Info($"Updating license with {email}, {firstName}, {lastName}");

            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("Email", email);
            fields.Add("FirstName", firstName);
            fields.Add("LastName", lastName);

            if  (updatesUntil.HasValue)
                fields.Add("UpdatesUntil", updatesUntil.Value.ToString("yyyy-MM-dd HH:mm:ss"));

            return await UpdateLicense(LicenseInformation.ProductKey, fields);
        }

        /// <summary>
        /// Sends a PUT with the fields as JSON and an X-Authorization header built from the same
        /// fields. Any status other than 204 No Content, or any non-network exception, deactivates
        /// the local license, while a network failure only sets OFFLINE. The result is read from
        /// the refreshed LicenseInformation.
        /// </summary>
        private async Task<bool> UpdateLicense(string productKey, Dictionary<string, string> fields)
        {
            LicenseInformation.Error = LimeError.NONE;

            try
            {
                // The product key is added as a path segment of the licenses endpoint.
                string url = HttpHelper.BuildGetRequest(string.Format("{0}/{1}", BrateNix.SettingProvider.Instance.API_LICENSES, productKey), false, true);

                using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Put, url))
                {
                    requestMessage.Headers.Add("X-Authorization", Resources.SecurityHelper.CreateAuthenticationHeader(fields));
                    requestMessage.Content = new StringContent(JsonConvert.SerializeObject(fields), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await m_HttpClient.SendAsync(requestMessage);

                    if (response.StatusCode != HttpStatusCode.NoContent)
                    {
                        m_Logger.Error(string.Format("Unable to update license. Message: {0} - {1}", (int)response.StatusCode, response.ReasonPhrase));
                        await DeactivateLicense();
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                m_Logger.Error($"HttpRequest Exception in UpdateLicenseInformation: {ex.Message}");
                LicenseInformation.Error = LimeError.OFFLINE;
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Exception in UpdateLicenseInformation: {ex.Message}");
                await DeactivateLicense();
            }

            await CheckLicense();

            // True only if AnyIsNullOrEmpty finds no gap among email, first and last name and
            // UpdatesUntil has a value after the refresh.
            return !new string[] { LicenseInformation.Email, LicenseInformation.FirstName, LicenseInformation.LastName }.AnyIsNullOrEmpty() && LicenseInformation.UpdatesUntil.HasValue;
        }

        /// <summary>
        /// Deactivates locally and removes the stored legacy Information value, so CheckLicense no
        /// longer takes the auto-migration branch. It then marks the license removed and rebuilds
        /// the state.
        /// </summary>
        public async Task<bool> DeactivateLicense()
        {
            LicenseInformation.Error = LimeError.NONE;

            return await Task.Run(async () =>
            {
                try
                {
                    m_TurboActivate.Deactivate(true);
                    BrateNix.SettingProvider.Instance.GetSetting("License").DeleteValue("Information");
                    BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(Resources.Types.LicenseProgressState.LicenseProcessRemoved, "ProgressState");
                    await CheckLicense();

                    m_Logger.Info($"Deactivated license");

                    return true;
                }
                catch (TurboActivateException taex)
                {
                    HandleTurboActivateException(taex);

                    m_Logger.Error($"TAException in DactivateLicense: {taex.Message}");
                }
                return false;
            });
        }

        /// <summary>
        /// Exchanges a legacy key or activation id for a new product key, returning an empty string
        /// on any failure with Error describing why. A GET looks for an existing migration; a 422
        /// from it triggers a POST that creates one. The key is read from result.key in either
        /// response.
        /// </summary>
        public async Task<string> MigrateLicense(string devMateKey)
        {
            m_Logger.Info("Migrating DevMate key");

            LicenseInformation.Error = LimeError.NONE;

            string limeProductKey = string.Empty;

            try
            {
                string url = string.Empty;
                // Values matching the legacy key pattern are sent as "key"; anything else is sent
                // as "activation_id".
                if (IsDevMateProductKey(devMateKey))
                {
                    url = HttpHelper.BuildGetRequest(BrateNix.SettingProvider.Instance.API_MIGRATIONS, false, true, $"key", devMateKey);
                }
                else
                {
                    url = HttpHelper.BuildGetRequest(BrateNix.SettingProvider.Instance.API_MIGRATIONS, false, true, $"activation_id", devMateKey);
                }

                HttpResponseMessage response = await m_HttpClient.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    LicenseInformation.Error = LimeError.KEY_NOT_FOUND;
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    LicenseInformation.Error = LimeError.GENERAL;
                }
                else if (response.StatusCode == HttpStatusCode.OK)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    try
                    {
                        // A body without result.key leaves limeProductKey empty, which callers
                        // read as failure.
                        JObject jsonResult = (JsonConvert.DeserializeObject(json) as JObject).SelectToken("result").ToObject<JObject>();
                        limeProductKey = jsonResult.SelectToken("key").ToObject<string>();
                    }
                    catch
                    {
                    }
                }
                else if (response.StatusCode == HttpStatusUnprocessableEntity)
                {
                    FormUrlEncodedContent formUrlEncodedContent = null;

                    if (IsDevMateProductKey(devMateKey))
                    {
                        formUrlEncodedContent = HttpHelper.BuildPostContent(new string[] { "key", devMateKey });
                    }
                    else
                    {
                        formUrlEncodedContent = HttpHelper.BuildPostContent(new string[] { "activation_id", devMateKey });
                    }

                    response = await m_HttpClient.PostAsync(BrateNix.SettingProvider.Instance.API_MIGRATIONS, formUrlEncodedContent);

                    // A 422 on the POST is read for a key in the same way as 201 Created.
                    if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusUnprocessableEntity)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        try
                        {
                            JObject jsonResult = (JsonConvert.DeserializeObject(json) as JObject).SelectToken("result").ToObject<JObject>();
                            limeProductKey = jsonResult.SelectToken("key").ToObject<string>();
                        }
                        catch { }

                        m_Logger.Info($"Migrated to Lime ({response.StatusCode})");
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        LicenseInformation.Error = LimeError.KEY_NOT_FOUND;
                    }
                    else if (response.StatusCode == HttpStatusCode.Gone)
                    {
                        LicenseInformation.Error = LimeError.EXPIRED;
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        LicenseInformation.Error = LimeError.BLOCKED;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotAcceptable)
                    {
                        LicenseInformation.Error = LimeError.INVALID_KEY;
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        LicenseInformation.Error = LimeError.GENERAL;
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                m_Logger.Error($"HttpRequest Exception in MigrateLicense: {ex.Message}");
                LicenseInformation.Error = LimeError.OFFLINE;
                // Setting this state makes AutoMigrateDevMateLicense keep LicenseMigrationFailed
                // instead of overwriting it.
                LicenseInformation.PaidUpdatesState = Resources.Types.PaidUpdatesState.LicenseMigrationFailed;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error($"Exception in MigrateLicense: {ex.Message}");
            }

            return limeProductKey;
        }

        /// <summary>
        /// Starts an expiring license on the server with an empty POST to the key's license URL.
        /// Any 2xx status counts as success, and 404, 406 and 500 map to specific errors.
        /// </summary>
        private async Task<bool> ActivateProjectLicense(string productKey)
        {
            LicenseInformation.Error = LimeError.NONE;

            try
            {
                HttpResponseMessage response = await m_HttpClient.PostAsync(BrateNix.SettingProvider.Instance.API_LICENSES + "/" + productKey, null);
                if (response.IsSuccessStatusCode)
                {
                    m_Logger.Info($"Activated Project License ({response.StatusCode})");

                    return true;
                }
                else
                {
                    m_Logger.Info($"Activating Project License failed ({response.StatusCode})");

                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        LicenseInformation.Error = LimeError.KEY_NOT_FOUND;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotAcceptable)
                    {
                        LicenseInformation.Error = LimeError.ALREADY_ACTIVATED;
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        LicenseInformation.Error = LimeError.GENERAL;
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                m_Logger.Error($"HttpRequest Exception in ActivateProjectLicense: {ex.Message}");
                LicenseInformation.Error = LimeError.OFFLINE;
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Exception in ActivateProjectLicense: {ex.Message}");
            }

            return false;
        }

        /// <summary>
        /// Legacy-format keys are accepted without asking TurboActivate. Other keys are checked
        /// with CheckAndSavePKey, which also saves a valid key, and any exception counts as
        /// invalid.
        /// </summary>
        public bool IsProductKeyValid(string productKey)
        {
            if (IsDevMateProductKey(productKey))
            {
                return true;
            }

            try
            {
                return (m_TurboActivate.CheckAndSavePKey(productKey, TA_Flags.TA_SYSTEM));
            }
            catch
            {
                return false;
            }
        }

        private bool IsDevMateProductKey(string productKey)
        {
            // Matches "id", twelve digits, then "odr" or "uks" anywhere in the string, since the
            // pattern is not anchored; "id123456789012uks" matches while "id12345uks" does not.
            Regex r = new Regex(@"id[0-9]{12}(odr|uks)");
            return r.Match(productKey).Success;
        }

        /// <summary>
        /// Starts the daily recheck loop on a thread-pool task and returns at once.
        /// </summary>
        public void CheckLicensePeriodically()
        {            
            try
            {
                Task.Run(() =>
                {
                    CheckLicenseAtInterval(TimeSpan.FromDays(1));
                });
            }
            catch (TaskCanceledException ex)
            {
                m_Logger.Error($"TaskCanceledException on CheckLicensePeriodically: {ex.Message}");
            }
        }

        /// <summary>
        /// Waits one interval, runs CheckLicense again and raises LicenseOrTrialChangedEvent,
        /// repeating with no exit condition.
        /// </summary>
        private async void CheckLicenseAtInterval(TimeSpan interval)
        {
            while (true)
            {
                await Task.Delay(interval);

                await CheckLicense();

                OnLicenseOrTrialChangedEvent();
            }
        }

        /// <summary>
        /// Reads the pinned window from the encrypted "Version" value, using the product key plus
        /// email as the secret and the product key as a further input. Any exception while
        /// decrypting or deserializing returns null, which ProcessActiveLicense treats as no saved
        /// window.
        /// </summary>
        private AllowedVersion GetSavedAllowedVersion()
        {
            try 
            {
                string secret = LicenseInformation.ProductKey + LicenseInformation.Email;
                return JsonConvert.DeserializeObject<AllowedVersion>(Resources.SecurityHelper.Decrypt(BrateNix.SettingProvider.Instance.GetSetting("License").GetValue<string>("Version"), secret, LicenseInformation.ProductKey, secret.Length, "SHA1", 256));
            }
            catch 
            { 
                return null;
            }
        }

        /// <summary>
        /// Builds the secret the same way as GetSavedAllowedVersion, so the two stay matched only
        /// while the product key and email are unchanged.
        /// </summary>
        private void SaveAllowedVersion(AllowedVersion allowedVersion)
        {
            string secret = LicenseInformation.ProductKey + LicenseInformation.Email;
            BrateNix.SettingProvider.Instance.GetSetting("License").SetValue(Resources.SecurityHelper.Encrypt(JsonConvert.SerializeObject(allowedVersion), secret, LicenseInformation.ProductKey, secret.Length, "SHA1", 256), "Version");
        }

        private void OnLicenseOrTrialChangedEvent()
        {
            // Passes an empty EventArgs; handlers read the new state from the provider itself.
            LicenseOrTrialChangedEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Recovers an activation left by the older DevMateKit framework: it configures the
        /// framework, asks it for the stored product identifier, migrates that to a new key and
        /// activates it. On success the legacy Information value is deleted so CheckLicense stops
        /// taking this path.
        /// </summary>
        private async Task<bool> AutoMigrateDevMateLicense()
        {
            bool migrated = false;

            DevMateKit.DMFramework.DMFrameworkSettings.CompanyName = Resources.Constants.DEVMATE_COMPANY_NAME;
            DevMateKit.DMFramework.DMFrameworkSettings.ApplicationName = "Hedge";
            DevMateKit.DMFramework.DMFrameworkSettings.ApplicationBundleId = Resources.Constants.DEVMATE_BUNDLE_ID;
            DevMateKit.DMFramework.DMFrameworkSettings.ApplicationVersion = BrateNix.SettingProvider.Instance.ApplicationVersion.ToFriendlyString(false);
            string dmOlProduct = string.Empty;
            // If the lookup yields no Func<int, object>, the as-cast gives null and the call below
            // throws inside the try, leaving dmOlProduct empty.
            var dmActivationDelegate = DevMateKit.DMActivation.API.ActivationFramework.Current.FindDelegate(2798078) as Func<int, object>;
            try
            {
                dmOlProduct = dmActivationDelegate(0x0).ToString();
            }
            catch (Exception)
            {

            }

            m_Logger.Info("Auto migrating DevMate License");

            string limeProductKey = string.Empty;

            if (!string.IsNullOrEmpty(dmOlProduct))
            {
                limeProductKey = await MigrateLicense(dmOlProduct);
            }

            if (!string.IsNullOrEmpty(limeProductKey))
            {
                // ActivateLicense also fetches versions and runs CheckLicense, so a success here
                // rebuilds the full state.
                migrated = await ActivateLicense(limeProductKey);
            }

            if (migrated)
            {
                BrateNix.SettingProvider.Instance.GetSetting("License").DeleteValue("Information");
                m_Logger.Info($"Auto migration succeeded");
            }
            else
            {
                LicenseInformation.LicenseState = Resources.Types.LicenseState.Unlicensed;
                // Keeps LicenseMigrationFailed if MigrateLicense set it after a network failure;
                // otherwise records that no migration took place.
                LicenseInformation.PaidUpdatesState = LicenseInformation.PaidUpdatesState == Resources.Types.PaidUpdatesState.LicenseMigrationFailed ? Resources.Types.PaidUpdatesState.LicenseMigrationFailed : Resources.Types.PaidUpdatesState.MigrationFromDevMateNotPerformed;
            }

            return migrated;
        }

        /// <summary>
        /// Requests a purchase link for a single-seat personal license for the given email. It
        /// returns result from the JSON body, or an empty string on any failure, with OFFLINE set
        /// after a network error.
        /// </summary>
        public async Task<string> GetBuyLicenseUrl(string email)
        {
            string url = string.Empty;

            try
            {
                FormUrlEncodedContent formUrlEncodedContent = HttpHelper.BuildPostContent(new string[] { "email", email, "license", "personal", "seats", "1" });

                HttpResponseMessage response = await m_HttpClient.PostAsync(BrateNix.SettingProvider.Instance.BUY_LICENSE, formUrlEncodedContent);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    try
                    {
                        url = (JsonConvert.DeserializeObject(json) as JObject).SelectToken("result").ToObject<string>();
                    }
                    catch { }
                }
            }
            catch (HttpRequestException ex)
            {
                m_Logger.Error($"HttpRequest Exception in GetBuyLicenseUrl: {ex.Message}");
                LicenseInformation.Error = LimeError.OFFLINE;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error($"Exception in GetBuyLicenseUrl: {ex.Message}");
            }

            return url;
        }

        /// <summary>
        /// Asks for an update-purchase link for the key with an empty PATCH. The link comes from
        /// result and is empty on any failure.
        /// </summary>
        public async Task<string> GetBuyUpdatesUrl(string productKey)
        {
            string url = string.Empty;

            try
            {
                HttpResponseMessage response = await m_HttpClient.PatchAsync(BrateNix.SettingProvider.Instance.BUY_UPDATES + "/" + productKey, null);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    try
                    {
                        url = (JsonConvert.DeserializeObject(json) as JObject).SelectToken("result").ToObject<string>();
                    }
                    catch { }
                }
            }
            catch (HttpRequestException ex)
            {
                m_Logger.Error($"HttpRequest Exception in GetBuyUpdatesUrl: {ex.Message}");
                LicenseInformation.Error = LimeError.OFFLINE;
            }
            catch (System.Exception ex)
            {
                m_Logger.Error($"Exception in GetBuyUpdatesUrl: {ex.Message}");
            }

            return url;
        }
    }
}
