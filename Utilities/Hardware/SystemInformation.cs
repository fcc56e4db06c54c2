using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using log4net;

namespace Utilities.Hardware
{
    /// <summary>
    /// Reads what the computer reports about itself. Written for Windows, where WMI holds the model and maker.
    /// </summary>
    public static class SystemInformation
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(typeof(SystemInformation));

        /// <summary>
        /// The model and maker from WMI (Win32_ComputerSystem) and whether a wireless adapter is connected. Null
        /// when they cannot be read, as on any system other than Windows.
        /// </summary>
        public static HardwareInformation GetHardWareInformation()
        {
            // WMI is not even touched elsewhere: a ManagementObjectSearcher made under Mono ends the process
            // when it is finalized.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return null;
            }

            try
            {
                return ReadFromWmi();
            }
            catch (Exception e)
            {
                m_Logger.Warn("Could not read the hardware information", e);
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HardwareInformation ReadFromWmi()
        {
            string modelName = null;
            string manufacturer = null;

            using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
            using (var computerSystems = searcher.Get())
            {
                foreach (ManagementBaseObject computerSystem in computerSystems)
                {
                    using (computerSystem)
                    {
                        modelName = (computerSystem["Model"] as string)?.Trim();
                        manufacturer = (computerSystem["Manufacturer"] as string)?.Trim();
                    }
                }
            }

            bool wifi = NetworkInterface.GetAllNetworkInterfaces().Any(networkInterface =>
                networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                networkInterface.OperationalStatus == OperationalStatus.Up);

            return new HardwareInformation(modelName, manufacturer, wifi);
        }
    }
}
