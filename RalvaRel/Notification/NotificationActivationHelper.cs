namespace RalvaRel.Notification {
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using LongPath;

    /// <summary>
    /// This class registers the app for notification.
    /// </summary>
    internal class NotificationActivationHelper {
        public static void RegisterAppForNotificationSupport() {
            // Create a shortcut to indicate we support notifications. This isn't required anymore with packaged apps, 
            // but if the user does a system refresh and the start menu is wiped, the app won't be reinstalled like 
            // it would be with a normal MSI so we have a bit more robustness with this here. 
            var shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                @"\Microsoft\Windows\Start Menu\Programs\" +
                @"Hedge.lnk";
            // Both the shortcut and the COM registration are written only when the shortcut file
            // is missing. If Hedge.lnk already exists, the LocalServer32 entry is not rewritten
            // either.
            if (!File.Exists(shortcutPath)) {
                // Get the EXE path
                var exePath = Process.GetCurrentProcess().MainModule.FileName;

                // Install the shortcut with the special property indicating we're an enhanced notification app
                InstallShortcut(shortcutPath, exePath);

                // Register the COM server
                RegisterComServer(exePath);
            }
        }

        /// <summary>
        /// Registers the COM server.
        /// </summary>
        /// <param name="exePath">The exe path.</param>
        private static void RegisterComServer(string exePath) {
            // We register the EXE to start up when the notification is activated
            var regString = string.Format(@"SOFTWARE\Classes\CLSID\{{{0}}}\LocalServer32", typeof(NotificationActivator).GUID);
            // This writes the key's default (unnamed) value under the current user's hive. The
            // CLSID here is the same activator GUID written onto the shortcut, so both must come
            // from the same type.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString).SetValue(null, exePath);
        }

        /// <summary>
        /// Installs the shortcut.
        /// </summary>
        /// <param name="shortcutPath">The shortcut path.</param>
        /// <param name="exePath">The exe path.</param>
        private static void InstallShortcut(string shortcutPath, string exePath) {
            var newShortcut = (IShellLinkW)new CShellLink();

            // Create a shortcut to the exe
            newShortcut.SetPath(exePath);

            // Open the shortcut property store, set the AppUserModelId property
            var newShortcutProperties = (IPropertyStore)newShortcut;

            var appIdPropVar = new PropVariantHelper();
            // This is the AppUserModelId stored on the shortcut. It is written before the
            // activator CLSID; both properties go into the same property store before the single
            // save below.
            appIdPropVar.SetValue("Hedge");
            var appIdKey = PROPERTYKEY.AppUserModel_ID;
            var appIdValue = appIdPropVar.Propvariant;
            newShortcutProperties.SetValue(ref appIdKey, ref appIdValue);

            var toastActivatorPropVar = new PropVariantHelper();
            // The type is set to VT_CLSID so the GUID passed next goes in as a CLSID value, not a
            // string. It must be the GUID registered under LocalServer32 in RegisterComServer.
            toastActivatorPropVar.VarType = VarEnum.VT_CLSID;
            toastActivatorPropVar.SetValue(typeof(NotificationActivator).GUID);
            var toastActivatorKey = PROPERTYKEY.AppUserModel_ToastActivatorCLSID;
            var toastActivatorValue = toastActivatorPropVar.Propvariant;
            newShortcutProperties.SetValue(ref toastActivatorKey, ref toastActivatorValue);

            // Commit the shortcut to disk
            var newShortcutSave = (IPersistFile)newShortcut;

            // Saving creates the file checked at the top of RegisterAppForNotificationSupport, so
            // later starts skip registration.
            newShortcutSave.Save(shortcutPath, true);
        }
    }
}
