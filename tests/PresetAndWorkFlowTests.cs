using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrateNix;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Preset;
using IBusinessLogic.Entities.WorkFlow;
using Xunit;

namespace Tests
{
    public class PresetAndWorkFlowTests : IDisposable
    {
        private readonly string m_PresetFolder = Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, SettingProvider.PRESETS_FOLDERNAME);
        private readonly List<string> m_Files = new List<string>();

        private string PresetFile(string name, string content = null)
        {
            Directory.CreateDirectory(m_PresetFolder);
            string file = Path.Combine(m_PresetFolder, name);
            m_Files.Add(file);
            if (content != null)
            {
                File.WriteAllText(file, content);
            }
            return file;
        }

        public void Dispose()
        {
            m_Files.ForEach(File.Delete);
        }

        [Fact]
        public void PresetsAreLoadedUpgradedAndSavedOneFilePerFileName()
        {
            string old = PresetFile("TestOld.hedge", "[{\"name\":\"Old\",\"folderPattern\":\"{Source Name}\",\"sourceReviewParameters\":[{\"parameterName\":\"Camera\",\"defaultValue\":\"true\"}]}]");
            PresetFile("TestNew.hedge", "[{\"version\":\"1.0\",\"name\":\"New\",\"renamePattern\":\"{Filename}\"},{\"version\":\"1.0\",\"name\":\"New\"}]");

            List<Preset> presets = PresetHelper.LoadPresets(m_PresetFolder);

            Preset upgraded = presets.Single(preset => preset.Name == "Old");
            Assert.Equal("1.0", upgraded.Version);
            Assert.Equal(Resources.Types.ReviewElementType.Boolean, upgraded.SourceReviewElements[0].Type);
            Assert.Contains("\"version\": \"1.0\"", File.ReadAllText(old));
            Assert.Single(presets, preset => preset.Name == "New");
            Assert.Equal("001", presets.Single(preset => preset.Name == "New").SourceCounter);

            PresetFile("TestA.hedge");
            PresetFile("TestB.hedge");
            PresetHelper.SavePresets(new List<Preset>
            {
                new Preset { Name = "A1", FileName = "TestA.hedge" },
                new Preset { Name = "A2", FileName = "TestA.hedge" },
                new Preset { Name = "B1", FileName = "TestB.hedge" },
                new Preset { Name = "Unsaved" }
            });
            Assert.Equal(new[] { "A1", "A2" }, PresetHelper.LoadPresets(Path.Combine(m_PresetFolder, "TestA.hedge")).Select(preset => preset.Name));
            Assert.Equal(new[] { "B1" }, PresetHelper.LoadPresets(Path.Combine(m_PresetFolder, "TestB.hedge")).Select(preset => preset.Name));
        }

        [Fact]
        public void FirstPresetMarkerBecomesMyFirstPresetFromTheSettings()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string myFirst = PresetFile(SettingProvider.MY_FIRST_PRESET + SettingProvider.PRESET_EXT);
            var folderFormat = SettingProvider.Instance.GetSetting("FolderFormat");
            try
            {
                File.WriteAllText(Path.Combine(folder, SettingProvider.CREATE_FIRST_PRESET), "");
                folderFormat.SetValue<string>("{YYYY}\\{Source Name}", "Pattern");
                SettingProvider.Instance.GetSetting("Filter").SetValue<string>("[{\"comparisonType\":\"!=\",\"extensions\":[\".xml\"]}]", "Rules");

                Preset preset = PresetHelper.LoadPresets(folder).Single();

                Assert.Equal(SettingProvider.MY_FIRST_PRESET, preset.Name);
                Assert.Equal("{YYYY}\\{Source Name}", preset.FolderPattern);
                Assert.Equal(new[] { ".xml" }, preset.DoNotCopyFiles);
                Assert.True(File.Exists(myFirst));
            }
            finally
            {
                folderFormat.DeleteValue("Pattern");
                SettingProvider.Instance.GetSetting("Filter").DeleteValue("Rules");
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WorkFlowIsSelectedByNameAndLabelsASourceNode()
        {
            PresetFile("TestLabel.hedge", "[{\"version\":\"1.0\",\"name\":\"Label Preset\",\"labelPattern\":\"Day_{YYYY}_{Source Name}\"},{\"version\":\"1.0\",\"name\":\"Plain\"}]");
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "CARD01")).FullName;
            try
            {
                WorkFlowProvider.Instance.LoadWorkFlows("Label Preset");
                Assert.Equal("Label Preset", WorkFlowProvider.Instance.SelectedPreset.Name);
                WorkFlowProvider.Instance.SelectPreset("Plain");
                Assert.Equal("Plain", WorkFlowProvider.Instance.SelectedPreset.Name);
                WorkFlowProvider.Instance.SelectPreset("Label Preset");

                var node = new Node(new Drive(Path.GetPathRoot(folder), false), NodeLocation.SOURCES, new[] { folder });
                node.WorkFlow = WorkFlowProvider.Instance.SelectedPreset.DeepCopy();

                Assert.Equal($"Day_{node.LocationSet.ToString("yyyy")}_CARD01", node.AutoLabel);
                Assert.Equal(node.AutoLabel, node.DisplayLabel);
                Assert.Equal(LabelType.AUTO, node.LabelType);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
                SettingProvider.Instance.ClearRecentSources();
            }
        }

        [Fact]
        public void ReviewVisibilityIsStoredAndReadUnderATurkishCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
                WorkFlowProvider.Instance.ReviewVisible = true;
                Assert.True(WorkFlowProvider.Instance.ReviewVisible);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                SettingProvider.Instance.GetSetting("SessionVariable").DeleteValue("ReviewVisible");
            }
        }

        [Fact]
        public void OldPresetWithAReviewParameterWithoutDefaultValueStillLoads()
        {
            PresetFile("TestNoDefault.hedge", "[{\"name\":\"No Default\",\"sourceReviewParameters\":[{\"parameterName\":\"Notes\"}]}]");

            Preset preset = Assert.Single(PresetHelper.LoadPresets(m_PresetFolder), loaded => loaded.Name == "No Default");

            Assert.Equal("Notes", preset.SourceReviewElements[0].Name);
            Assert.Null(preset.SourceReviewElements[0].DefaultValue);
        }
    }
}
