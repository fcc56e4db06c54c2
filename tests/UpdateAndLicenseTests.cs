using BrateNix;
using ConnectServer;
using LicenseServer;
using LimeLM;
using Microsoft.Win32;
using Resources.Types;
using Sparkle;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UpdateServer;
using Utilities.Http;
using Xunit;

namespace Tests
{
    public class UpdateAndLicenseTests
    {
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";

        private static readonly string[] m_Values = { "AlternativeUpdateLocation", "LicenseApiServer", "LicenseEmail", "LicenseProgressState", "LicenseInformation" };

        /// <summary>
        /// Points the update feed and the licence API at the addresses (or at nothing) and starts the
        /// program's update side afresh, as a restart does: the feed is read from the settings again.
        /// </summary>
        private static void Start(string feed, string apiServer)
        {
            CleanUp();
            if (feed != null)
            {
                Registry.SetValue(HedgeKey, "AlternativeUpdateLocation", feed, RegistryValueKind.String);
            }
            if (apiServer != null)
            {
                Registry.SetValue(HedgeKey, "LicenseApiServer", apiServer, RegistryValueKind.String);
            }
        }

        private static void CleanUp()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Hedge"))
            {
                foreach (string name in m_Values)
                {
                    key.DeleteValue(name, false);
                }
            }
            typeof(SettingProvider).GetField("m_HedgeServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SettingProvider.Instance, string.Empty);
            typeof(SparkleProvider).GetField("m_Sparkle", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The program starts unlimited until the licence check has run.
            SettingProvider.Instance.HedgeMode = HedgeMode.FULL;
        }

        private static AppcastServer ThreeVersionFeed()
        {
            return new AppcastServer(
                Tuple.Create("21.1.0.10", new DateTime(2020, 5, 4, 12, 0, 0, DateTimeKind.Utc)),
                Tuple.Create("21.2.0.20b", new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc)),
                Tuple.Create("21.3.0.30a", new DateTime(2020, 7, 1, 12, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public async Task UpdateFeedGivesItsVersionsWithTheirReleaseTypes()
        {
            using (AppcastServer feed = ThreeVersionFeed())
            {
                try
                {
                    Start(feed.Address, null);

                    var versions = await SparkleProvider.Instance.GetVersions();

                    Assert.Equal(new[] { Tuple.Create(new Version(21, 1, 0, 10), ReleaseTypeEnum.Release), Tuple.Create(new Version(21, 2, 0, 20), ReleaseTypeEnum.Beta), Tuple.Create(new Version(21, 3, 0, 30), ReleaseTypeEnum.Alpha) },
                        versions.Select(v => Tuple.Create(v.Version, v.ReleaseType)).OrderBy(v => v.Item1).ToArray());
                    VersionInformation beta = versions.Single(v => v.ReleaseType == ReleaseTypeEnum.Beta);
                    Assert.Equal("21.2.0.20b", beta.PublicVersion);
                    Assert.Equal(new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc), beta.PublishDate.ToUniversalTime());
                    Assert.EndsWith("/download/21.2.0.20b", beta.DownloadUrl);

                    Assert.Single(SparkleProvider.GetNewVersions(new Version(21, 0), versions, false));
                    Assert.Equal(2, SparkleProvider.GetNewVersions(new Version(21, 0), versions, true).Count);
                    Assert.Single(SparkleProvider.GetNewVersions(new Version(21, 1, 0, 10), versions, true));
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        /// <summary>
        /// A feed of the versions, all published on one day.
        /// </summary>
        private static AppcastServer Feed(params string[] versions)
        {
            return new AppcastServer(versions.Select(v => Tuple.Create(v, new DateTime(2020, 5, 4, 12, 0, 0, DateTimeKind.Utc))).ToArray());
        }

        [Fact]
        public async Task UpdateFeedListsEveryReleaseButCountsOnlyNewerPublicOnes()
        {
            string[] releases = { "19.4.0.12", "20.2.0.30", "20.3.0.0", "20.3.1.44", "20.4.0.51b", "21.0.0.7a", "21.1.0.60" };
            using (AppcastServer feed = Feed(releases))
            {
                try
                {
                    Start(feed.Address, null);

                    var versions = await SparkleProvider.Instance.GetVersions();

                    Assert.Equal(releases, versions.OrderBy(v => v.Version).Select(v => v.PublicVersion).ToArray());
                    Assert.Equal(new Version(20, 3, 0, 0), SettingProvider.Instance.ApplicationVersion);
                    Assert.Equal(2, SettingProvider.Instance.AvailableUpdatesCount);
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        [Fact]
        public async Task KeyIsRefusedNotOfflineWhenTheNewestReleaseIsTheProgramsOwn()
        {
            using (AppcastServer feed = Feed("20.2.0.30", "20.3.0.0"))
            {
                try
                {
                    Start(feed.Address, null);
                    await LimeLMProvider.Instance.CheckLicense();

                    Assert.False(await LimeLMProvider.Instance.ActivateLicense("HX4Q-7P2M-KD9T-R3WZ"));
                    Assert.Equal(LimeError.INVALID_KEY, LimeLMProvider.Instance.LicenseInformation.Error);
                    Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        [Fact]
        public async Task LicenseCheckWithoutALicenceRunsTheProgramFree()
        {
            try
            {
                Start(null, null);

                LimeLicenseInformation license = await LimeLMProvider.Instance.CheckLicense();

                Assert.Equal(LicenseState.Unlicensed, license.LicenseState);
                Assert.Equal(LicenseState.Unlicensed, SettingProvider.Instance.LicenseState);
                Assert.Equal(LicenseType.Free, SettingProvider.Instance.LicenseType);
                Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);
                Assert.Equal(0, SettingProvider.Instance.TrialDaysLeft);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public async Task MadeUpKeyAndTrialAreRefusedAndTheProgramStaysFree()
        {
            using (AppcastServer feed = ThreeVersionFeed())
            using (var api = new LicenseApiServer())
            {
                try
                {
                    Start(feed.Address, api.Address);
                    await LimeLMProvider.Instance.CheckLicense();

                    Assert.False(await LimeLMProvider.Instance.ActivateLicense("HX4Q-7P2M-KD9T-R3WZ"));
                    Assert.Equal(LimeError.INVALID_KEY, LimeLMProvider.Instance.LicenseInformation.Error);
                    Assert.Equal(LicenseState.Unlicensed, SettingProvider.Instance.LicenseState);
                    Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);

                    Assert.False(await LimeLMProvider.Instance.RequestTrial("someone@example.com"));
                    Assert.Equal(LimeError.TrialNotEligible, LimeLMProvider.Instance.LicenseInformation.Error);
                    Assert.Equal(LicenseState.Unlicensed, SettingProvider.Instance.LicenseState);
                    Assert.Equal(LicenseType.Free, SettingProvider.Instance.LicenseType);
                    Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        [Fact]
        public async Task OlderLicenceThatCannotBeMigratedLeavesTheMigrationErrorAndTheProgramFree()
        {
            try
            {
                Start(null, "http://127.0.0.1:" + ConnectApiServer.FreePort());
                Registry.SetValue(HedgeKey, "LicenseInformation", "older licence", RegistryValueKind.String);

                LimeLicenseInformation license = await LimeLMProvider.Instance.CheckLicense();

                Assert.Equal(PaidUpdatesState.MIGRATION_ERROR, license.PaidUpdatesState);
                Assert.Equal(LicenseType.Free, SettingProvider.Instance.LicenseType);
                Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public async Task TrialMailRequestIsStoredAndReadAgainByTheNextCheck()
        {
            try
            {
                Start(null, null);
                await LimeLMProvider.Instance.CheckLicense();

                LimeLMProvider.Instance.SetTrialMailRequested("someone@example.com");

                Assert.Equal("someone@example.com", Registry.GetValue(HedgeKey, "LicenseEmail", null));
                Assert.Equal((int)LicenseProgressState.TrialProcessProvidingInfo, Registry.GetValue(HedgeKey, "LicenseProgressState", null));
                Assert.Equal(LicenseState.UnlicensedTrialNotActivated, SettingProvider.Instance.LicenseState);

                await LimeLMProvider.Instance.CheckLicense();
                Assert.Equal(LicenseState.UnlicensedTrialNotActivated, SettingProvider.Instance.LicenseState);
                Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public async Task TrialStartRecordedInTheSettingsRunsNoTrial()
        {
            try
            {
                Start(null, null);
                Registry.SetValue(HedgeKey, "LicenseProgressState", (int)LicenseProgressState.TrialProcessActivating, RegistryValueKind.DWord);

                await LimeLMProvider.Instance.CheckLicense();

                Assert.Equal(LicenseState.UnlicensedTrialExpired, SettingProvider.Instance.LicenseState);
                Assert.Equal(0, SettingProvider.Instance.TrialDaysLeft);
                Assert.Equal(LicenseType.Free, SettingProvider.Instance.LicenseType);
                Assert.Equal(HedgeMode.Free, SettingProvider.Instance.HedgeMode);
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void TrialRequestOfTheOnboardingPageIsReadFromItsLink()
        {
            string link = "hedge://mainview/?trial-requested=true&email=some.one%2Btrial%40example.com";

            Assert.Equal("true", HttpHelper.GetUrlParameter(link, "trial-requested"));
            Assert.Equal("some.one+trial@example.com", HttpHelper.GetUrlParameter(link, "email"));
            Assert.Equal(string.Empty, HttpHelper.GetUrlParameter("hedge://quit/", "trial-requested"));
            Assert.Equal(string.Empty, HttpHelper.GetUrlParameter(null, "trial-requested"));
        }
    }
}
