/*
 * Stores one boolean under the case-insensitive name "MHL" and registry value "MHL", with get and
 * set; any other name goes to ThrowArgumentException.
 */
using System;
using Resources;
using Utilities;

namespace BrateNix.Setting
{
    internal class Sidecar : SpecificSettingBase
    {
        #region Methods

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Invariant upper-casing makes "mhl" and "Mhl" select this setting regardless of
            // culture.
            if (settingDetail.ToUpperInvariant() == "MHL") 
            {
                // Reads do no type check; the default is false converted to T, so T must be a type
                // a bool converts to.
                return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "MHL");
            }
            
            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        public override void SetValue<T>(T newValue, string settingDetail) 
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            if (settingDetail.ToUpperInvariant() == "MHL")
            {
                // Writes accept only a bool T, checked before the value is stored.
                ValidateIsOfType<T>(typeof(bool));
                SetRegistryKeyValue<T>(newValue, "MHL");

                return;
            }

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }
        #endregion
    }
}
