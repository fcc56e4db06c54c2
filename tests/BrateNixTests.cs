using BrateNix;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using Utilities.Formatting;
using Xunit;

namespace Tests
{
    public class BrateNixTests
    {
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";

        private static void DeleteValues(params string[] names)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Hedge"))
            {
                foreach (string name in names)
                {
                    key.DeleteValue(name, false);
                }
            }
        }

        [Fact]
        public void SettingIsWrittenReadBackTypedAndDeleted()
        {
            var connect = SettingProvider.Instance.GetSetting("connect");
            try
            {
                connect.SetValue<int>(5, "SourceCounter");
                connect.SetValue<bool>(true, "Enabled");

                Assert.Equal(5, connect.GetValue<int>("SourceCounter"));
                Assert.True(connect.GetValue<bool>("Enabled"));
                Assert.Equal(5, Registry.GetValue(HedgeKey, "ConnectSourceCounter", null));

                connect.DeleteValue("SourceCounter");
                Assert.Equal(0, connect.GetValue<int>("SourceCounter"));
            }
            finally
            {
                DeleteValues("ConnectSourceCounter", "ConnectEnabled");
            }
        }

        [Fact]
        public void SettingRulesRefuseUnknownNamesDetailsAndTypes()
        {
            Assert.Throws<ArgumentException>(() => SettingProvider.Instance.GetSetting("NoSuchSetting"));
            Assert.Throws<ArgumentException>(() => SettingProvider.Instance.GetSetting(" "));
            Assert.Throws<ArgumentException>(() => SettingProvider.Instance.GetSetting("Connect").GetValue<string>("NoSuchDetail"));
            Assert.Throws<NotSupportedException>(() => SettingProvider.Instance.GetSetting("Connect").SetValue<string>("yes", "Enabled"));
        }

        [Fact]
        public void SettingsRequestedByOtherPartsAreRegistered()
        {
            Assert.Equal(Resources.Types.ReleaseTypeEnum.Official, SettingProvider.Instance.AppReleaseType);
            Assert.Equal("Official", SettingProvider.Instance.GetSetting("ReleaseType").GetValue<string>());
            Assert.False(SettingProvider.Instance.GetSetting("RDX").GetValue<bool>("AutoDropEnabled"));
            Assert.NotNull(SettingProvider.Instance.GetSetting("SourceReview"));
            Assert.Equal(SettingProvider.Instance.GetSetting("MixPanel").GetValue<string>("Identifier"), SettingProvider.Instance.GetSetting("MixPanel").GetValue<string>("Identifier"));
        }

        [Fact]
        public void RecentSourcesKeepTheNewestFirstAndStayCapped()
        {
            var provider = SettingProvider.Instance;
            provider.ClearRecentSources();
            provider.ClearRecentDestinations();
            try
            {
                for (int i = 0; i < 12; i++)
                {
                    provider.AddRecentSource("source" + i);
                }
                provider.AddRecentSource("source5");
                provider.AddRecentDestination("a");
                provider.AddRecentDestination("b");
                provider.AddRecentDestination("a");

                Assert.Equal(10, provider.RecentSources.Count);
                Assert.Equal("source5", provider.RecentSources[0]);
                Assert.Equal("source11", provider.RecentSources[1]);
                Assert.DoesNotContain("source1", provider.RecentSources);
                Assert.Equal(new[] { "a", "b" }, provider.RecentDestinations);
                Assert.Equal("a|b", provider.GetSetting("Recent").GetValue<string>("Destinations"));
            }
            finally
            {
                provider.ClearRecentSources();
                provider.ClearRecentDestinations();
            }
        }

        [Fact]
        public void VersionMigrationConvertsOldValuesAndWritesBuildVersion()
        {
            var provider = SettingProvider.Instance;
            string marker = Path.Combine(provider.HedgeApplicationDataFolder, SettingProvider.PRESETS_FOLDERNAME, SettingProvider.CREATE_FIRST_PRESET);
            try
            {
                Registry.SetValue(HedgeKey, "BuildVersion", "20.2 (12)", RegistryValueKind.String);
                Registry.SetValue(HedgeKey, "FolderFormatIncrementer", 7, RegistryValueKind.DWord);
                Registry.SetValue(HedgeKey, "FolderFormatPattern_V19.3", "{Source Name}", RegistryValueKind.String);
                typeof(SettingProvider).GetField("m_ApplicationVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, null);

                Version version = provider.ApplicationVersion;

                Assert.Equal("007", provider.GetSetting("FolderFormat").GetValue<string>("Incrementer"));
                Assert.Equal("{Source Name}", provider.GetSetting("FolderFormat").GetValue<string>("Pattern"));
                Assert.Null(Registry.GetValue(HedgeKey, "FolderFormatPattern_V19.3", null));
                Assert.True(File.Exists(marker));
                Assert.Equal($"{version.ToFriendlyString(false)} ({version.Revision})", provider.GetSetting("BuildVersion").GetValue<string>());

                // The migration has run: a value left in the old form now stays as it is.
                Registry.SetValue(HedgeKey, "FolderFormatIncrementer", 8, RegistryValueKind.DWord);
                Assert.Same(version, provider.ApplicationVersion);
                Assert.Equal(8, Registry.GetValue(HedgeKey, "FolderFormatIncrementer", null));
            }
            finally
            {
                DeleteValues("BuildVersion", "FolderFormatIncrementer", "FolderFormatPattern", "FolderFormatPattern_V19.3");
                File.Delete(marker);
            }
        }
    
        [Fact]
        public void VersionMigrationDoesNotRunAgainForTheProgramsVersion()
        {
            Version programVersion = typeof(SettingProvider).Assembly.GetName().Version;
            Assert.True(programVersion >= new Version(20, 3));
            var provider = SettingProvider.Instance;
            try
            {
                // As stored by the first start of this version; the next start migrates again only below it.
                Registry.SetValue(HedgeKey, "BuildVersion", $"{programVersion.ToFriendlyString(false)} ({programVersion.Revision})", RegistryValueKind.String);
                Registry.SetValue(HedgeKey, "FolderFormatIncrementer", 8, RegistryValueKind.DWord);
                typeof(SettingProvider).GetField("m_ApplicationVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, null);

                Assert.NotNull(provider.ApplicationVersion);

                Assert.Equal(8, Registry.GetValue(HedgeKey, "FolderFormatIncrementer", null));
            }
            finally
            {
                DeleteValues("BuildVersion", "FolderFormatIncrementer");
            }
        }
}
}
