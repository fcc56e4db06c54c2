/*
 * Registry helpers that keep each setting in its own subkey named after the class and use the
 * specialization alone as the value name, so Enabled is stored as Enabled inside that subkey
 * instead of SettingName + Enabled. These writes and deletes raise no PropertyChanged.
 */
using Microsoft.Win32;
using System;

namespace BrateNix.Setting
{
    /// <summary>
    /// This class is able to define Registry subkeys
    /// from which the specifing setting can be requested
    /// and set. In order to inherit from this class
    /// 'SettingName' needs to be defined in a new class.
    /// 
    /// Example:
    /// HKEY_CURRENT_USER\Software\Hedge\SettingName
    /// </summary>
    public abstract class SpecificSettingKeyBase : SpecificSettingBase
    {
        /// <summary>
        /// Hides rather than overrides the base method, so base helpers such as GetRegistryValue
        /// still reach the flat base version.
        /// </summary>
        protected T GetRegistryValueSpecialization<T>(T defaultValue, string specialization)
        {
            // A missing subkey makes Registry.GetValue return null, and the default applies.
            return (T)Convert.ChangeType(Registry.GetValue(RegistryKey + @"\" + SettingName, specialization, defaultValue) ?? defaultValue, typeof(T));
        }

        protected bool RegistryKeyExists(string specialization)
        {
            return Registry.GetValue(RegistryKey + @"\" + SettingName, specialization, null) != null;
        }

        /// <summary>
        /// bool and int share the DWORD branch; unlike the base method, there is no change check or
        /// event.
        /// </summary>
        protected void SetRegistryKeyValue<T>(T registryValue, string specialization)
        {
            if (typeof(T).Equals(typeof(bool)) || typeof(T).Equals(typeof(int)))
            {
                m_Logger.Debug($"Updating {SettingName}\\{specialization} to value {registryValue}");
                Registry.SetValue(RegistryKey + @"\" + SettingName, specialization, registryValue, RegistryValueKind.DWord);
            }
            else if (typeof(T).Equals(typeof(string)))
            {
                m_Logger.Debug($"Updating {SettingName}\\{specialization} to value {registryValue}");
                Registry.SetValue(RegistryKey + @"\" + SettingName, specialization, registryValue, RegistryValueKind.String);
            }
            else if (typeof(T).Equals(typeof(byte[])))
            {
                m_Logger.Debug($"Updating {SettingName}\\{specialization} to value {registryValue}");
                Registry.SetValue(RegistryKey + @"\" + SettingName, specialization, registryValue, RegistryValueKind.Binary);
            }
            else
            {
                throw new NotSupportedException($"This setting does not support type: {typeof(T)}");
            }
        }

        /// <summary>
        /// Declared virtual again, so it hides the base method; a call through a
        /// SpecificSettingBase reference runs the base version.
        /// </summary>
        protected virtual void DeleteRegistryKeyValue(string specialization)
        {
            if (RegistryKeyExists(specialization))
            {
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(SubKey + @"\" + SettingName, true))
                {
                    if (subkey != null)
                    {
                        subkey.DeleteValue(specialization);
                    }
                }
            }
        }
    }
}
