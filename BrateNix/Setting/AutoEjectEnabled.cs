using System;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving a user configurable is auto eject setting.
    /// </summary>
    internal class AutoEjectEnabled : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the auto eject setting
        /// </summary>
        /// <typeparam name="T">Expected to be a boolean</typeparam>
        /// <returns>A boolean indicating whether auto eject is enabled.</returns>
        public override T GetValue<T>()
        {
            ValidateIsBoolean<T>();

            // Unlike ForceUnderscores, a missing value is not written; reads simply return false.
            return GetRegistryValue<T>((T)Convert.ChangeType(false, typeof(T)));
        }

        /// <summary>
        /// Handles setting the is auto eject setting
        /// </summary>
        /// <typeparam name="T">Expected to be a boolean</typeparam>
        /// <param name="newValue">A boolean indicating whether auto eject should be enabled</param>
        public override void SetValue<T>(T newValue)
        {
            ValidateIsBoolean<T>(newValue);

            SetRegistryKeyValue(newValue);
        }

        #endregion
    }
}
