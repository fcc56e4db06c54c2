/*
 * Shared base for registry-backed settings: every ISpecificSetting member throws
 * NotImplementedException until a subclass overrides the shapes it supports, and protected helpers
 * read, write and delete values under one per-user key. A value's name is the runtime class name
 * followed by an optional specialization. Writes pick the registry kind from T and, when a handler
 * is attached, compare with the stored value first so PropertyChanged fires only on a real change.
 * Validation helpers throw NotSupportedException, ArgumentException or ArgumentNullException for
 * unsupported types or empty input.
 */
using BrateNix.Interfaces;
using log4net;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BrateNix.Setting
{
    /// <summary>
    /// This class is able to define Registry values
    /// from which the specifing setting can be requested
    /// and set. In order to inherit from this class
    /// 'SettingName' needs to be defined in a new class.
    /// 
    /// Example:
    /// HKEY_CURRENT_USER\Software\Hedge\SettingName
    /// </summary>
    public abstract class SpecificSettingBase : ISpecificSetting
    {
        #region Public Members

        /// <summary>
        /// SubKey is relative to HKEY_CURRENT_USER for OpenSubKey; RegistryKey is the full path
        /// that Registry.GetValue and SetValue need.
        /// </summary>
        public const string SubKey = @"Software\Hedge";
        public const string RegistryKey = @"HKEY_CURRENT_USER\" + SubKey;

        public string SettingName
        {
            get
            {
                // Uses the runtime type, so a subclass's class name is its storage name; renaming
                // a class moves its values to a new name.
                return this.GetType().Name;
            }
        }

        #endregion Public Members

        #region Protected Members

        /// <summary>
        /// DeclaringType here is SpecificSettingBase, so all subclasses share one logger.
        /// </summary>
        protected static readonly ILog m_Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Protected Members

        #region ISetting Methods

        /// <summary>
        /// Defaults for all six members throw; a subclass supporting only details overrides the
        /// string overloads, leaving the others to throw.
        /// </summary>
        public virtual T GetValue<T>()
        {
            throw new NotImplementedException("This Setting does not support retrieval of a single value");
        }

        public virtual T GetValue<T>(string settingDetail)
        {
            throw new NotImplementedException("This Setting does not support retrieval of a multiple values");
        }

        public virtual void SetValue<T>(T newValue)
        {
            throw new NotImplementedException("This value cannot be set");
        }

        public virtual void SetValue<T>(T newValue, string settingDetail)
        {
            throw new NotImplementedException("This value cannot be set");
        }

        public virtual void DeleteValue()
        {
            throw new NotImplementedException("This value can not be deleted");
        }

        public virtual void DeleteValue(string settingDetail)
        {
            throw new NotImplementedException("This value can not be deleted");
        }

        #endregion ISetting Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region RegistryMethods

        /// <summary>
        /// Empty specialization means the value name is just SettingName.
        /// </summary>
        protected T GetRegistryValue<T>(T defaultValue)
        {
            return GetRegistryValueSpecialization(defaultValue: defaultValue, specialization: string.Empty);
        }

        /// <summary>
        /// The value name is SettingName + specialization, e.g. AutoSource + Enabled =
        /// AutoSourceEnabled. The default applies when the value is missing. If the Hedge key
        /// itself is missing, GetValue returns null, and the default applies as well.
        /// </summary>
        protected T GetRegistryValueSpecialization<T>(T defaultValue, string specialization)
        {
            // ChangeType converts the stored data: a DWORD comes back as int, so a stored 1 read
            // as bool gives true, and read as string gives "1".
            return (T)Convert.ChangeType(Registry.GetValue(RegistryKey, SettingName + specialization, defaultValue) ?? defaultValue, typeof(T));
        }

        protected bool RegistryKeyExists()
        {
            return RegistryKeyExists(string.Empty);
        }

        protected bool RegistryKeyExists(string specialization)
        {
            // A null default makes null mean absent; a stored empty string still counts as
            // existing.
            return Registry.GetValue(RegistryKey, SettingName + specialization, null) != null;
        }

        protected void SetRegistryKeyValue<T>(T registryValue)
        {
            SetRegistryKeyValue(registryValue, string.Empty);
        }

        protected void SetRegistryKeyValue<T>(T registryValue, string specialization)
        {
            // Example: HedgeConnect with "Topic" gives HedgeConnectTopic.
            string storageName = SettingName + specialization;

            // Must run before the write, since it compares the new value with what is stored now.
            bool notifyChange = NotifyOnValueChange(registryValue, storageName);

            // Registry.SetValue creates the key if missing; a bool becomes a DWORD of 1 or 0.
            if (typeof(T).Equals(typeof(bool)))
            {
                m_Logger.Debug($"Updating {storageName} to value {registryValue}");
                Registry.SetValue(RegistryKey, storageName, registryValue, RegistryValueKind.DWord);
            }
            else if (typeof(T).Equals(typeof(int)))
            {
                m_Logger.Debug($"Updating {storageName} to value {registryValue}");
                if (PropertyChanged != null)
                {
                    // Force CurrentUser RegistryValue Cache update, neccessary if other source has changed.
                    Registry.GetValue(RegistryKey, storageName, null);
                }

                Registry.SetValue(RegistryKey, storageName, registryValue, RegistryValueKind.DWord);
            }
            else if (typeof(T).Equals(typeof(string)))
            {
                m_Logger.Debug($"Updating {storageName} to value {registryValue}");
                Registry.SetValue(RegistryKey, storageName, registryValue, RegistryValueKind.String);
            }
            else if (typeof(T).Equals(typeof(byte[])))
            {
                m_Logger.Debug($"Updating {storageName} to value {registryValue}");
                Registry.SetValue(RegistryKey, storageName, registryValue, RegistryValueKind.Binary);
            }
            else
            {
                // Other types throw after the change check but before any write, so nothing is
                // stored and no event fires.
                throw new NotSupportedException($"This setting does not support type: {typeof(T)}");
            }

            if (notifyChange)
            {
                // The event name is the specialization, so single-value settings raise it with an
                // empty name.
                NotifyPropertyChanged(specialization);
            }
        }

        /// <summary>
        /// Returns true only when a handler is attached and the stored value is absent or differs
        /// after conversion.
        /// </summary>
        private bool NotifyOnValueChange<T>(T newValue, string storageName)
        {
            if (PropertyChanged == null)
                return false;

            // Force CurrentUser RegistryValue Cache update.
            // Notification should only be raised between processes
            // and not re-entrant. We need to read to make sure there
            // is an actual change and not just non-equivalent types.
            var val = Registry.GetValue(RegistryKey, storageName, null);

            if (typeof(T).Equals(typeof(bool)))
            {
                // Stored DWORDs come back as int, so Convert.ToBoolean turns 0 into false and any
                // other number into true before comparing.
                if (val == null || Convert.ToBoolean(val) != (bool)(object)newValue)
                    return true;
            }
            else if (typeof(T).Equals(typeof(int)))
            {
                if (val == null || (int)val != (int)(object)newValue)
                    return true;
            }
            else if (typeof(T).Equals(typeof(string)))
            {
                // Strings compare by text, so writing the same text again raises no event.
                if (val == null || val.ToString() != newValue.ToString())
                    return true;
            }
            else if (typeof(T).Equals(typeof(byte[])))
            {
                if (val == null || ((byte[])val) != ((byte[])(object)newValue))
                    return true;
            }
            // Types outside the four branches never notify.
            return false;
        }

        protected void DeleteRegistryKeyValue()
        {
            if (RegistryKeyExists())
            {
                // Opened writable; if the subkey is gone between the existence check and here,
                // nothing is deleted but the event is still raised.
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(SubKey, true))
                {
                    if (subkey != null)
                    {
                        subkey.DeleteValue(SettingName);
                    }
                }

                NotifyPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Same as above for SettingName + specialization, with the event named after the
        /// specialization.
        /// </summary>
        protected virtual void DeleteRegistryKeyValue(string specialization)
        {
            string storageName = SettingName + specialization;
            if (RegistryKeyExists(specialization))
            {
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(SubKey, true))
                {
                    if (subkey != null)
                    {
                        subkey.DeleteValue(storageName);
                    }
                }
                
                NotifyPropertyChanged(specialization);
            }
        }

        #endregion RegistryMethods

        #region ValidationMethods

        /// <summary>
        /// Null check first, so a null value throws ArgumentNullException before the type check.
        /// </summary>
        protected void ValidateIsBoolean<T>(T genericType)
        {
            ValidateNotNull(genericType);
            ValidateIsBoolean<T>();
        }

        protected void ValidateIsBoolean<T>()
        {
            if (!typeof(T).Equals(typeof(bool)))
            {
                throw new NotSupportedException("This setting does not support Boolean");
            }
        }

        protected void ValidateIsString<T>()
        {
            if (!typeof(T).Equals(typeof(string)))
            {
                throw new NotSupportedException("This setting does not support String");
            }
        }

        protected void ValidateIsString<T>(T genericType)
        {
            ValidateNotNull(genericType);
            ValidateIsString<T>();
        }

        /// <summary>
        /// Checks T is string and that detail is not null, empty or whitespace; it does not look at
        /// any value.
        /// </summary>
        protected void ValidateIsStringAndNotNullOrEmpty<T>(string detail)
        {
            ValidateIsString<T>();
            if (string.IsNullOrWhiteSpace(detail))
            {
                throw new ArgumentException("The provided string is empty");
            }
        }

        protected void ThrowArgumentException(string message)
        {
            throw new ArgumentException(message);
        }

        protected void ValidateNotNull<T>(T genericType)
        {
            if (genericType == null)
            {
                throw new ArgumentNullException("The provided type is null");
            }
        }

        /// <summary>
        /// Checks only the static type T; the argument's value is not inspected.
        /// </summary>
        protected void ValidateIsEnum<T>(T genericType)
        {
            if (!typeof(T).IsEnum)
            {
                throw new NotSupportedException("This setting does not support Enum");
            }
        }

        /// <summary>
        /// Requires T to be exactly the given type; derived or nullable types fail.
        /// </summary>
        protected void ValidateIsOfType<T>(Type type)
        {
            if (typeof(T) != type)
            {
                throw new NotSupportedException("This setting does not support Type '" + type.ToString() + "'");
            }
        }

        #endregion ValidationMethods

        #region EventFunctions

        /// <summary>
        /// Callers always pass a name, so CallerMemberName fills it only when the argument is left
        /// out.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
