namespace Utilities.Hardware
{
    /// <summary>
    /// What the computer reports about itself: its model, its maker and whether it is on a wireless network.
    /// </summary>
    public class HardwareInformation
    {
        public HardwareInformation(string modelName, string manufacturer, bool wifi)
        {
            ModelName = modelName;
            Manufacturer = manufacturer;
            Wifi = wifi;
        }

        public string ModelName { get; private set; }

        public string Manufacturer { get; private set; }

        /// <summary>
        /// True when a wireless network adapter is connected.
        /// </summary>
        public bool Wifi { get; private set; }
    }
}
