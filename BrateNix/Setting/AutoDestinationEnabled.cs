/*
 * Single boolean setting kept in the registry under the class name; reads return true when nothing
 * is stored, and any type but bool is rejected.
 */
using Microsoft.Win32;
using System;

namespace BrateNix.Setting
{
    internal class AutoDestinationEnabled : SpecificSettingBase
    {
        public override T GetValue<T>()
        {
            ValidateIsBoolean<T>();
            return GetRegistryValue(defaultValue: (T)Convert.ChangeType(true, typeof(T)));
        }

        public override void SetValue<T>(T newValue)
        {
            ValidateIsBoolean(newValue);
            SetRegistryKeyValue(newValue);
        }
    }
}
