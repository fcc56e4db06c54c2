using System;
using Resources.Types;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable queing settings
    /// </summary>
    public class Queuing : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Overriden method. Handles getting the queing setting.
        /// </summary>
        /// <typeparam name="T">Expected to be a QueuingType</typeparam>
        /// <returns>The current queing setting.</returns>
        public override T GetValue<T>()
        {
            ValidateIsOfType<T>(typeof(QueuingType));

            // Stored as an int and cast to QueuingType with no range check; a missing value gives
            // 0.
            return (T)Convert.ChangeType((QueuingType)GetRegistryValue<int>(0), typeof(T));
        }

        /// <summary>
        /// Overriden method. Handles setting the queing setting
        /// </summary>
        /// <typeparam name="T">Expected to be a QueuingType</typeparam>
        /// <param name="newValue">The new value of QueuingType to set.</param>
        public override void SetValue<T>(T newValue)
        {
            ValidateIsOfType<T>(typeof(QueuingType));

            // The enum is stored as its int value.
            SetRegistryKeyValue(Convert.ToInt32(newValue));
        }
        #endregion
    }
}
