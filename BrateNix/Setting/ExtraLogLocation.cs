using System;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving a user configurable extra log location setting.
    /// </summary>
    internal class ExtraLogLocation : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the extra log location setting. If the registry key does not exists, it will be added with an empty string.
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <returns>A string containing the extra log location path.</returns>
        public override T GetValue<T>()
        {
            ValidateIsString<T>();

            // On the first read, an empty string is written, so this getter creates the value if
            // it is missing.
            if (false == RegistryKeyExists())
            {
                SetValue(string.Empty);
            }

            // Returns the empty string unless a path has been set.
            return GetRegistryValue<T>((T)Convert.ChangeType(string.Empty, typeof(T)));
        }

        /// <summary>
        /// Handles setting the extra log location setting
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="newValue">A string indicating what the extra log location path should be changed to.</param>
        public override void SetValue<T>(T newValue)
        {
            ValidateIsString<T>();

            SetRegistryKeyValue(newValue);
        }

        #endregion
    }
}
