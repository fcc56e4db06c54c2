/*
 * Passes the caller's name straight through as the registry value name, so any non-blank name can
 * be read or written, with no fixed list of names and string values only.
 */
using System;
using Resources;

namespace BrateNix.Setting
{
    internal class WorkFlowData : SpecificSettingKeyBase
    {
        #region Methods

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // The name is used as given, with no upper-casing, so "Step" and "STEP" are passed as
            // different names.
            return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), settingDetail);
        }

        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            this.ValidateIsOfType<T>(typeof(string));
            // A null value is stored as string.Empty; anything else is stored through ToString.
            if (null == newValue)
            {
                SetRegistryKeyValue(string.Empty, settingDetail);
            }
            else
            {
                SetRegistryKeyValue(newValue.ToString(), settingDetail);
            }
        }

        #endregion
    }
}
