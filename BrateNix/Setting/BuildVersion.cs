using System;
using Resources;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving the current build version
    /// </summary>
    internal class BuildVersion : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the build number
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <returns>A string representing the current build number.</returns>
        public override T GetValue<T>()
        {
            ValidateIsString<T>();

            // When the value is absent, this literal is what the getter returns, and it is never
            // written back here.
            return GetRegistryValue<T>((T)Convert.ChangeType("17.0 (500)", typeof(T)));
        }

        /// <summary>
        /// Handles updatin the current build number
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="newValue">A string representing the current build number.</param>
        public override void SetValue<T>(T newValue)
        {
            ValidateIsString<T>(newValue);

            // The build number is replaced exactly as given.
            SetRegistryKeyValue(newValue);
        }

        #endregion
    }
}
