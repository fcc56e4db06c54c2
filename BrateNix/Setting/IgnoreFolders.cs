/*
 * Stores an IgnoreFoldersType choice as its integer value and casts it back to the enum on read,
 * with 0 as the default.
 */
#region

using Resources.Types;
using System;

#endregion

namespace BrateNix.Setting {
    public class IgnoreFolders : SpecificSettingBase {
        public override T GetValue<T>() {
            ValidateIsOfType<T>(typeof (IgnoreFoldersType));
            return (T)Convert.ChangeType((IgnoreFoldersType)GetRegistryValue(0), typeof (T));
        }

        public override void SetValue<T>(T newValue) {
            ValidateIsOfType<T>(typeof (IgnoreFoldersType));
            // Convert.ToInt32 on an enum gives its underlying number, which is the form the getter
            // reads back.
            SetRegistryKeyValue(Convert.ToInt32(newValue));
        }

        public override void DeleteValue() {
            DeleteRegistryKeyValue();
        }
    }
}
