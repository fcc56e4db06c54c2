/*
 * Exposes one string setting for reading only, with an empty string passed to the base class as
 * the default.
 */
#region

using System;

#endregion

namespace BrateNix.Setting {
    internal class AlternativeUpdateLocation : SpecificSettingBase {
        public override T GetValue<T>() {
            ValidateIsString<T>();
            return GetRegistryValue((T)Convert.ChangeType(string.Empty, typeof(T)));
        }
    }
}
