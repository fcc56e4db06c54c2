/*
 * Single string setting kept in the registry under the class name; reads return an empty string
 * when nothing is stored, and non-string or null values are rejected.
 */
using Microsoft.Win32;
using System;

namespace BrateNix.Setting
{
    internal class CurrentLanguage : SpecificSettingBase
    {
        public override T GetValue<T>()
        {
            ValidateIsString<T>();
            return GetRegistryValue(defaultValue: (T)Convert.ChangeType(string.Empty, typeof(T)));
        }

        public override void SetValue<T>(T newValue)
        {
            ValidateIsString(newValue);
            SetRegistryKeyValue(newValue);
        }
    }
}
