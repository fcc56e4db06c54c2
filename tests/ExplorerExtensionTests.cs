using ExplorerExtension;
using Localization;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ExplorerExtensionTests
    {
        [Fact]
        public void InstallWritesTheContextMenuAndUninstallRemovesIt()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Hedge", "InstallationPath", @"C:\Program Files\Hedge\");
            try
            {
                RegistryManager.Install();

                string directoryEntry = @"SOFTWARE\Classes\Directory\shell\" + Hedge.ContextSetAsDestination;
                using (RegistryKey command = Registry.CurrentUser.OpenSubKey(directoryEntry + @"\command"))
                {
                    Assert.Equal(@"""C:\Program Files\Hedge\Hedge.exe"" ""hedge://setDestination?path=""%v""""", command.GetValue(""));
                }
                using (RegistryKey fileEntry = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\*\shell\" + Hedge.ContextSetAsSource))
                {
                    Assert.Equal(@"""C:\Program Files\Hedge\Hedge.exe"",0", fileEntry.GetValue("Icon"));
                }
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\Directory\Background\shell\" + Hedge.ContextPasteFromClipboard));

                RegistryManager.Uninstall();

                Assert.Null(Registry.CurrentUser.OpenSubKey(directoryEntry));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\*\shell\" + Hedge.ContextSetAsSource));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\Directory\Background\shell\" + Hedge.ContextPasteFromClipboard));
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Hedge", true))
                {
                    key.DeleteValue("InstallationPath", false);
                }
            }
        }
    }
}
