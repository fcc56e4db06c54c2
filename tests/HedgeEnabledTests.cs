using HedgeEnabled;
using System.IO;
using Xunit;

namespace Tests
{
    public class HedgeEnabledTests
    {
        [Fact]
        public void DriveModelIsSavedReadBackAndRebuiltWhenBroken()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string jsonFile = Path.Combine(root, "HedgeEnabled", "HedgeEnabled.json");
            try
            {
                var model = HedgeEnabledProvider.GetHedgeEnabledModel(root);
                Assert.False(File.Exists(jsonFile));

                model.AutoDestinationEnabled = true;
                model.SelectedPath = "Backups";

                Assert.Contains("\"AutoDestination\":true", File.ReadAllText(jsonFile));
                var reloaded = HedgeEnabledProvider.GetHedgeEnabledModel(root);
                Assert.True(reloaded.AutoDestinationEnabled);
                Assert.Equal("Backups", reloaded.SelectedPath);
                Assert.Equal(root, reloaded.RootPath);

                File.WriteAllText(jsonFile, "{\"AutoDestination\":true}");
                var rebuilt = HedgeEnabledProvider.GetHedgeEnabledModel(root);
                Assert.False(rebuilt.AutoDestinationEnabled);
                Assert.Equal(string.Empty, rebuilt.SelectedPath);
                Assert.False(File.Exists(jsonFile));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
