using BrateNix.Interfaces;
using Resources;
using System;

namespace BrateNix.Setting {
    /// <summary>
    /// Source review setting wrapper
    /// </summary>
    class SourceReview : SpecificSettingBase {

        /// <summary>
        /// Retrieves the saved value
        /// </summary>
        /// <typeparam name="T">The data type to cast to</typeparam>
        /// <returns></returns>
        public override T GetValue<T>() {
            // Only string-typed reads are allowed; other types are rejected before the registry is
            // touched.
            ValidateIsString<T>();
            // An empty string is the default handed to the registry read when no value has been
            // saved.
            return GetRegistryValue((T)Convert.ChangeType(string.Empty, typeof(T)));
        }

        /// <summary>
        /// Updates the saved value
        /// </summary>
        /// <typeparam name="T">The data type of the value</typeparam>
        /// <param name="newValue"></param>
        public override void SetValue<T>(T newValue) {
            ValidateIsString(newValue);
            SetRegistryKeyValue(newValue);
        }
    }
}
