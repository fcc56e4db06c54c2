/*
 * Stores one string setting under the case-insensitive name "RULES" as the registry value "Rules",
 * with get, set and delete; any other name goes to ThrowArgumentException.
 */
using System;

namespace BrateNix.Setting
{
    public class Filter : SpecificSettingBase
    {
        #region Methods

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // ToUpper makes "rules", "Rules" and "RULES" all select the one supported setting.
            if (settingDetail.ToUpper() == "RULES")
            {
                // Reads do no type check; the default is built from string.Empty, so T should be
                // string, since types such as bool or int cannot be parsed from an empty string.
                return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "Rules");
            }

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            // This return follows a method call the compiler cannot see as throwing, so every path
            // still returns a T.
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            if (settingDetail.ToUpper() == "RULES")
            {
                ValidateIsOfType<T>(typeof(string));
                // The value is stored through ToString, so the string form of newValue is what
                // reaches the registry.
                SetRegistryKeyValue(newValue.ToString(), "Rules");
                return;
            }

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }

        public override void DeleteValue(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            if (settingDetail.ToUpper() == "RULES")
            {
                // Only "Rules" can be removed; any other name is passed to ThrowArgumentException
                // instead.
                DeleteRegistryKeyValue("Rules");
            }
            else
            {
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            }
        }

        #endregion
    }
}
