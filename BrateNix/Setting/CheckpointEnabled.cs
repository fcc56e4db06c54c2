using System;

namespace BrateNix.Setting {
    /// <summary>
    /// Checkpoint setting wrapper
    /// </summary>
    class CheckpointEnabled : SpecificSettingBase {

        /// <summary>
        /// Retrieves the saved value
        /// </summary>
        /// <typeparam name="T">The data type to cast to</typeparam>
        /// <returns></returns>
        public override T GetValue<T>() {
            // Reads are limited to boolean types; anything else is rejected first.
            ValidateIsBoolean<T>();
            // A missing value reads as false, so checkpoints count as disabled until set.
            return GetRegistryValue((T)Convert.ChangeType(false, typeof(T)));
        }

        /// <summary>
        /// Updates the saved value
        /// </summary>
        /// <typeparam name="T">The data type of the value</typeparam>
        /// <param name="newValue"></param>
        public override void SetValue<T>(T newValue) {
            ValidateIsBoolean(newValue);
            SetRegistryKeyValue(newValue);
        }
    }
}
