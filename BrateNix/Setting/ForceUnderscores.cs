using System;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving a user configurable force underscores setting.
    /// </summary>
    internal class ForceUnderscores : SpecificSettingBase
    {
        #region Methods
         
        /// <summary>
        /// Handles getting the force underscores setting. If the registry key does not exists, it will be added with a default value of false.
        /// </summary>
        /// <typeparam name="T">Expected to be a boolean</typeparam>
        /// <returns>A boolean indicating whether spaces should be forced to underscores to created recent locations.</returns>
        public override T GetValue<T>()
        {
            ValidateIsBoolean<T>();

            // On the first read, the default false is written to the registry, so this getter can
            // create the value.
            if (false == RegistryKeyExists())
            {
                // SetValue(false) infers T as bool and so passes its own validation.
                SetValue(false);
            }

            // The fallback false only applies if the value still cannot be read after the write
            // above.
            return GetRegistryValue<T>((T)Convert.ChangeType(false, typeof(T)));
        }

        /// <summary>
        /// Handles setting the force underscores setting
        /// </summary>
        /// <typeparam name="T">Expected to be a boolean</typeparam>
        /// <param name="newValue">A boolean indicating whether spaces should be forced to underscores to created recent locations.</param>
        public override void SetValue<T>(T newValue)
        {
            ValidateIsBoolean(newValue);
            SetRegistryKeyValue(newValue);
        }

        #endregion
    }
}
