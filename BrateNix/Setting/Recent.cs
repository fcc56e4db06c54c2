using System;
using System.Linq;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable recent location settings.
    /// </summary>
    internal class Recent : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the recent location settings
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="settingDetail">A case insensitive string indicating which recent location setting to retrieve</param>
        /// <returns>A string containing the recent location paths</returns>
        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Sources and Destinations are each a single string value, and both default to empty.
            switch (settingDetail.ToUpperInvariant())
            {
                #region Sources

                case "SOURCES":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "Sources");

                #endregion

                #region Destinations

                case "DESTINATIONS":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "Destinations");

                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));

                #endregion
            }
        }

        /// <summary>
        /// Handles setting the recent location settings
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="newValue">A string containing what the recent location path should be changed to</param>
        /// <param name="settingDetail">A case insensitive flag indicating which recent location setting to set</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region Sources

                case "SOURCES":
                    // Only T is checked here, not the value itself, so a null string goes to
                    // SetRegistryKeyValue as it is.
                    ValidateIsString<T>();
                    SetRegistryKeyValue(newValue, "Sources");
                    break;

                #endregion

                #region Destinations

                case "DESTINATIONS":
                    ValidateIsString<T>();
                    SetRegistryKeyValue(newValue, "Destinations");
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
        /// Handles deleting a value from the recent location settings
        /// </summary>
        /// <param name="settingDetail">A case insensitive flag indicating which recent location setting to delete</param>
        public override void DeleteValue(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Deleting a value makes the next read return the empty-string default.
            switch (settingDetail.ToUpperInvariant())
            {
                #region Sources

                case "SOURCES":
                    DeleteRegistryKeyValue("Sources");
                    break;

                #endregion

                #region Destinations

                case "DESTINATIONS":
                    DeleteRegistryKeyValue("Destinations");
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
