/*
 * Supplies engine settings by detail name: Port plus five still-image values with numeric, text or
 * flag defaults. All six can be read, but only Port can be written here. Port is also the only
 * detail whose read checks T.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class MediaEngine : SpecificSettingBase {
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpperInvariant()) {
                case "PORT":
                    // Port is checked to be int before reading, so its 43343 default is converted
                    // to int unchanged.
                    ValidateIsOfType<T>(typeof (int));
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(43343, typeof (T)), "Port");
                case "NUMBEROFSTILLS":
                    // The other details skip the type check, so the default is converted to
                    // whatever T the caller asks for; reading NumberOfStills as a string gives
                    // "3".
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(3, typeof(T)), "NumberOfStills");
                case "OFFSETSTILLS":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(5, typeof(T)), "OffsetStills");
                case "STILLRESOLUTION":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(1024, typeof(T)), "StillResolution");
                case "STILLFORMAT":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType("jpg", typeof(T)), "StillFormat");
                case "CLEARCACHE":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(true, typeof(T)), "ClearCache");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof (T));
            }       
        }

        /// <summary>
        /// Any detail other than Port, including the five readable still settings, goes to
        /// ThrowArgumentException.
        /// </summary>
        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            if (settingDetail.ToUpperInvariant() == "PORT") {
                ValidateIsOfType<T>(typeof (int));
                SetRegistryKeyValue(newValue, "Port");
            } else
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }
    }
}
