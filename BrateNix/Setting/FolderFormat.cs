using System;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable folder format settings.
    /// </summary>
    internal class FolderFormat : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the folder format settings
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="settingDetail">A case insensitive string indicating which folder format setting to retrieve</param>
        /// <returns>The specificed folder format setting</returns>
        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // The region labels differ from the setting names: INCREMENTER and PATTERN are the
            // names callers use.
            switch (settingDetail.ToUpperInvariant())
            {
                #region Iterator

                case "INCREMENTER":
                    // The default incrementer is the text "001", so leading zeros are kept because
                    // it is stored and returned as a string, not a number.
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType("001", typeof(T)), "Incrementer");

                #endregion

                #region NewName

                case "PATTERN":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "Pattern");

                #endregion

                #region Default 

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));

                #endregion
            }
        }

        /// <summary>
        /// Handles setting the folder format setting
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="newValue">A string of what the specified folder format setting should be changed to. Will default to string.Empty if a null value is found for a Pattern.</param>
        /// <param name="settingDetail">A case insensitive string indicating which folder format setting to set</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region Iterator

                case "INCREMENTER":
                    ValidateIsOfType<T>(typeof(string));
                    // Unlike Pattern, a null incrementer is not changed to empty before it is
                    // written.
                    SetRegistryKeyValue<T>(newValue, "Incrementer");
                    break;

                #endregion

                #region NewName

                case "PATTERN":
                    ValidateIsOfType<T>(typeof(string));
                    // A null pattern is stored as an empty string, which matches the default
                    // GetValue returns.
                    if (null == newValue)
                    {
                        SetRegistryKeyValue(string.Empty, "Pattern");
                    }
                    else
                    {
                        SetRegistryKeyValue<T>(newValue, "Pattern");
                    }
                    break;

                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;

                #endregion
            }
        }

        /// <summary>
        /// Handles deleting the specificed folder format setting
        /// </summary>
        /// <param name="settingDetail">A case insensitive string indicating which folder format setting to delete</param>
        public override void DeleteValue(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region NewName

                // After deletion, Pattern reads back as empty and Incrementer as "001".
                case "PATTERN":
                    DeleteRegistryKeyValue("Pattern");
                    break;

                #endregion

                #region Iterator

                case "INCREMENTER":
                    DeleteRegistryKeyValue("Incrementer");
                    break;

                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;

                #endregion
            }
        }

        #endregion
    }
}
