/*
 * Wraps a NetSparkle instance for the main application, created once behind a lazily built static
 * instance. The constructor picks the appcast feed from the release type and settings. GetVersions
 * fetches every feed entry, turns each into a VersionInformation, and stores how many count as
 * newer through GetNewVersions. GetMediaEngineUpdater builds a separate updater for another feed.
 */
using log4net;
using NetSparkle;
using NetSparkle.Enums;
using Resources.Types;
using Sentry;
using Sparkle.Updaters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using BrateNix;
using Utilities.Formatting;
using Utilities.UserInterface;

namespace Sparkle
{

    public class SparkleProvider : ISparkleProvider
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static ISparkleProvider m_Sparkle = null;

        /// <summary>
        /// Gets a singleton instance of <see cref="ISparkleProvider"/>.
        /// </summary>
        public static ISparkleProvider Instance
        {
            get
            {
                if (m_Sparkle == null)
                {
                    m_Sparkle = new SparkleProvider();
                }
                return m_Sparkle;
            }
        }

        private NetSparkle.Sparkle m_NetSparkle;

        /// <summary>
        /// Create instance of the <see cref="SparkleProvider"/>.
        /// </summary>
        public SparkleProvider()
        {
            // The feed is chosen by successive overrides, so the last matching rule wins: public
            // by default, then alpha, then beta, then any non-empty AlternativeUpdateLocation. For
            // example, an alpha build with BetaUpdatesEnabled set ends on the beta feed.
            string appCastToUse = Resources.Constants.SPARKLE_APPCAST;
            if (SettingProvider.Instance.AppReleaseType == ReleaseTypeEnum.Alpha)
            {
                appCastToUse = Resources.Constants.SPARKLE_APPCAST_ALPHA;
            }

            if (SettingProvider.Instance.AppReleaseType == ReleaseTypeEnum.Beta || SettingProvider.Instance.GetSetting("BetaUpdatesEnabled").GetValue<bool>())
            {
                appCastToUse = Resources.Constants.SPARKLE_APPCAST_BETA;
            }

            if (!string.IsNullOrEmpty(SettingProvider.Instance.GetSetting("AlternativeUpdateLocation").GetValue<string>()))
            {
                appCastToUse = SettingProvider.Instance.GetSetting("AlternativeUpdateLocation").GetValue<string>();
                m_Logger.Debug($"Using alternative update location: '{appCastToUse}'");
            }

            // Entries use DSA mode with the bundled public key, connections use TLS 1.2, and SSL
            // certificates are not trusted blindly.
            m_NetSparkle = new NetSparkle.Sparkle(appCastToUse, IconHelper.GetIcon(SettingProvider.Instance.CompleteIconPath), SecurityMode.DSA, Resources.Constants.SPARKLE_PUB_KEY);
            m_NetSparkle.SecurityProtocolType = SecurityProtocolType.Tls12;

            m_NetSparkle.TrustEverySSLConnection = false;
        }

        /// <summary>
        /// Gets a listing of all versions from a Sparkle (AppCast) server.
        /// </summary>
        public async Task<List<VersionInformation>> GetVersions()
        {
            List<VersionInformation> versionList = new List<VersionInformation>();

            try
            {
                // No installed version, so every release of the feed comes back, not only the newer ones.
                var configuration = new RegistryConfiguration(null);
                configuration.SetVersionToSkip("0.0.0.0");

                var updateInfo = await m_NetSparkle.GetUpdateStatus(configuration);

                // Used only for the log line below: the friendly version, the revision in
                // parentheses, and an alpha or beta sign for those release types.
                string buildText = $"{BrateNix.SettingProvider.Instance.ApplicationVersion.ToFriendlyString(false)} ({BrateNix.SettingProvider.Instance.ApplicationVersion.Revision}){(BrateNix.SettingProvider.Instance.AppReleaseType == ReleaseTypeEnum.Alpha ? " - α" : BrateNix.SettingProvider.Instance.AppReleaseType == ReleaseTypeEnum.Beta ? " - β" : string.Empty)}";
                m_Logger.Debug(buildText + " Update info state: " + (updateInfo != null ? updateInfo.Status.ToString() : "null"));

                // A null status or a null update list leaves versionList empty, so an empty list
                // is returned.
                if (updateInfo != null && updateInfo.Updates != null)
                {
                    foreach (AppCastItem update in updateInfo.Updates)
                    {
                        // The letters a, b, r and c are trimmed from both ends before parsing, and
                        // the release type comes from the last letter. For example, "1.4.0b" gives
                        // 1.4.0 and Beta, and "1.4.0rc" gives 1.4.0 and Public. A string that
                        // still fails to parse throws into the catch, which keeps the entries
                        // already added.
                        versionList.Add(new VersionInformation
                        {
                            DownloadUrl = update.DownloadLink,
                            Version = new Version(update.Version.Trim('a', 'A', 'b', 'B', 'r', 'R', 'c', 'C')),
                            PublicVersion = update.Version,
                            PublishDate = update.PublicationDate,
                            ReleaseType = update.Version.EndsWith("a", StringComparison.InvariantCultureIgnoreCase) ? ReleaseTypeEnum.Alpha : update.Version.EndsWith("b", StringComparison.InvariantCultureIgnoreCase) ? ReleaseTypeEnum.Beta : ReleaseTypeEnum.Public
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported and logged but not rethrown, so callers still get a list,
                // which may be partial or empty.
                SentrySdk.CaptureException(ex);
                m_Logger.Error("Exception occured on getting version information from Sparkle. Message: " + ex.Message);
            }
            // Runs even after a failure, filtering whatever list was built against the running
            // version and the beta setting.
            BrateNix.SettingProvider.Instance.AvailableUpdatesCount = GetNewVersions(BrateNix.SettingProvider.Instance.ApplicationVersion, versionList, BrateNix.SettingProvider.Instance.GetSetting("BetaUpdatesEnabled").GetValue<bool>()).Count;
            m_Logger.Debug($"Returning {versionList.Count} versions");

            return versionList;
        }

        /// <summary>
        /// Keeps only entries strictly newer than currentVersion; includeBetas drops alpha entries,
        /// and otherwise only public ones stay. For current 1.2.0 with 1.3.0 alpha, 1.2.5 beta and
        /// 1.2.1 public, includeBetas yields 1.2.5 and 1.2.1, and without it only 1.2.1.
        /// </summary>
        public static List<VersionInformation> GetNewVersions(Version currentVersion, List<VersionInformation> versions, bool includeBetas)
        {
            if (includeBetas)
            {
                return versions.Where(v => v.Version > currentVersion && v.ReleaseType != ReleaseTypeEnum.Alpha).ToList();
            }
            else
            {
                return versions.Where(v => v.Version > currentVersion && v.ReleaseType == ReleaseTypeEnum.Public).ToList();
            }
        }

        public async void UpdateToLatestVersion(Dispatcher dispatcher)
        {
            await m_NetSparkle.CheckForUpdatesAtUserRequest();
        }

        /// <summary>
        /// Each call builds a new updater with its own NetSparkle instance; a null
        /// referenceAssembly is resolved in the SparkleUpdater constructor.
        /// </summary>
        public ISparkleUpdater GetMediaEngineUpdater(string referenceAssembly = null)
        {
            return new MediaEngineUpdater(referenceAssembly);
        }
    }
}
