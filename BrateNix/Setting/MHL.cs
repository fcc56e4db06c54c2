/*
 * Stores an MHLType choice as an integer and casts it back to the enum on read. The default handed
 * to the base class is 1 rather than 0.
 */
#region

using Resources.Types;
using System;

#endregion

namespace BrateNix.Setting {
    public class MHL : SpecificSettingBase {
        public override T GetValue<T>() {
            ValidateIsOfType<T>(typeof (MHLType));
            return (T)Convert.ChangeType((MHLType)GetRegistryValue(1), typeof (T));
        }

        public override void SetValue<T>(T newValue) {
            ValidateIsOfType<T>(typeof (MHLType));
            SetRegistryKeyValue(Convert.ToInt32(newValue));
        }
    }
}
