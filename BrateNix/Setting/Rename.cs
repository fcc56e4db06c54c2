/*
 * Holds a single rename pattern string in the registry value "Pattern", addressed by the
 * case-insensitive name "PATTERN" in get, set and delete; any other name goes to
 * ThrowArgumentException.
 */
using System;
using Utilities;

namespace BrateNix.Setting
{
    public class Rename : SpecificSettingBase
    {
        #region Methods
        
        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // ToUpper makes the match case-insensitive, so "pattern" and "Pattern" both select
            // this setting.
            if (settingDetail.ToUpper() == "PATTERN")
            {
                // Reads do no type check; the default comes from string.Empty, so T should be
                // string.
                return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "Pattern");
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

            if (settingDetail.ToUpper() == "PATTERN")
            {
                // Writes accept only a string T, checked before the null test below.
                ValidateIsOfType<T>(typeof(string));
                // A null pattern is stored as string.Empty instead, so a later read gets an empty
                // string rather than nothing.
                if (null != newValue)
                {
                    SetRegistryKeyValue<T>(newValue, "Pattern");

                }
                else
                {
                    SetRegistryKeyValue(string.Empty, "Pattern");
                }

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

            if (settingDetail.ToUpper() == "PATTERN")
            {
                // Deleting removes the value itself, unlike setting null, which stores an empty
                // string.
                DeleteRegistryKeyValue("Pattern");
            }
            else
            {
                ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            }
        }
        #endregion
    }
}
