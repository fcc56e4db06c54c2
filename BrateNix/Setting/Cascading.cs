using System;
using Resources.Types;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving a user configurable cascading setting
    /// </summary>
    public class Cascading : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Overriden method. Handles getting the cascading setting.
        /// </summary>
        /// <typeparam name="T">Expected to be a CascadingType</typeparam>
        /// <returns>The current cascading setting.</returns>
        public override T GetValue<T>()
        {
            ValidateIsOfType<T>(typeof(CascadingType));

            // Stored as an int and cast to CascadingType with no range check, so an unknown int
            // comes back as an undefined enum value; a missing value gives 0.
            return (T)Convert.ChangeType((CascadingType)GetRegistryValue<int>(0), typeof(T));
        }

        /// <summary>
        /// Overriden method. Handles setting the cascading setting
        /// </summary>
        /// <typeparam name="T">Expected to be a CascadingType</typeparam>
        /// <param name="newValue">The new value of CascadingType to set.</param>
        public override void SetValue<T>(T newValue)
        {
            ValidateIsOfType<T>(typeof(CascadingType));

            // The enum is stored as its int value, matching the int read in GetValue.
            SetRegistryKeyValue(Convert.ToInt32(newValue));
        }
        #endregion
    }
}
