// Stands in for DevMateKit, the kit of the program's older licence system, which no registry here serves. Its
// activation delegate gives the older licence recorded in the program's registry key (value LicenseInformation)
// as the activation id to migrate, or an empty text without one; it activates nothing.
using System;
using Microsoft.Win32;

namespace DevMateKit.DMFramework
{
    public static class DMFrameworkSettings
    {
        public static string CompanyName { get; set; }
        public static string ApplicationName { get; set; }
        public static string ApplicationBundleId { get; set; }
        public static string ApplicationVersion { get; set; }
    }
}

namespace DevMateKit.DMActivation.API
{
    public class ActivationFramework
    {
        public static ActivationFramework Current { get; } = new ActivationFramework();

        /// <summary>
        /// The activation delegate with the id: whatever it is asked, it gives the recorded older licence.
        /// </summary>
        public object FindDelegate(int id)
        {
            return new Func<int, object>(field => Registry.GetValue(@"HKEY_CURRENT_USER\Software\" + DMFramework.DMFrameworkSettings.ApplicationName, "LicenseInformation", null) ?? string.Empty);
        }
    }
}
