using System;
using System.Collections.Generic;
using Resources.Types;
using Utilities.Formatting;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable checkpoint settings
    /// </summary>
    internal class Checkpoint : SpecificSettingBase
    {
        #region Methods
        
        /// <summary>
        /// Handles getting the checkpoint settings
        /// </summary>
        /// <typeparam name="T">Expected to be the expected type of the retrieved value</typeparam>
        /// <param name="settingDetail">A case insensitive string indicating which checkpoint setting to retrieve</param>
        /// <returns>The value of the specificed checkpoint setting</returns>
        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpper())
            {
                #region Enabled

                case "ENABLED":
                    ValidateIsBoolean<T>();
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "Enabled");

                #endregion

                #region Mode

                case "MODE":
                    ValidateIsOfType<T>(typeof(CheckpointMode));
                    // Mode is stored as an int; a missing value gives CheckpointMode 0, and an
                    // out-of-range int is cast without a check.
                    return (T)Convert.ChangeType((CheckpointMode)GetRegistryValueSpecialization<int>(0, "Mode"), typeof(T));

                #endregion

                #region AutoEnabled

                case "AUTOENABLED":
                    ValidateIsBoolean<T>();
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "AutoEnabled");

                #endregion

                #region AutoEnabledSearchPattern

                case "AUTOENABLEDSEARCHPATTERN":
                    ValidateIsString<T>();
                    // The default search pattern is a semicolon-separated list of folder name
                    // patterns with * wildcards, for example "A*_*".
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType("UNTITLED;ARRI UDF;A*_*;B*_*", typeof(T)), "AutoEnabledSearchPattern");

                #endregion

                #region Legacy Checksums

                // The legacy checksum list is not read from the registry: it is always
                // XXHASH_128BITS then MD5, in that order.
                case "LEGACYCHECKSUMS":
                    ValidateIsOfType<T>(typeof(List<HashTypeEnum>));
                    // A new list is created on each call, so a caller can change its copy without
                    // affecting later reads.
                    return (T)Convert.ChangeType(new List<HashTypeEnum>() { HashTypeEnum.XXHASH_128BITS, HashTypeEnum.MD5 }, typeof(T));

                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));

                #endregion
            }
        }

        /// <summary>
        /// Handles setting the checkpoint settings
        /// </summary>
        /// <typeparam name="T">Expected to be the expected type of the new value</typeparam>
        /// <param name="newValue">The new value the specified checkpoint setting should be changed to. An empty auto enabled search pattern falls back to the default pattern.</param>
        /// <param name="settingDetail">A case insensitive string indicating which checkpoint setting to set</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpper())
            {
                #region Enabled

                case "ENABLED":
                    ValidateIsBoolean<T>();
                    SetRegistryKeyValue(newValue, "Enabled");
                    break;

                #endregion

                #region Mode

                case "MODE":
                    ValidateIsOfType<T>(typeof(CheckpointMode));
                    SetRegistryKeyValue(Convert.ToInt32(newValue), "Mode");
                    break;

                #endregion

                #region AutoEnabled

                case "AUTOENABLED":
                    ValidateIsBoolean<T>();
                    SetRegistryKeyValue(newValue, "AutoEnabled");
                    break;

                #endregion

                #region AutoEnabledSearchPattern

                case "AUTOENABLEDSEARCHPATTERN":
                    ValidateIsString<T>();
                    // An empty pattern puts the default list back instead of storing an empty
                    // string; calling ToString on a null value throws first.
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        SetRegistryKeyValue("UNTITLED;ARRI UDF;A*_*;B*_*", "AutoEnabledSearchPattern");
                    }
                    else
                    {
                        // Characters not allowed in folder names are removed, but wildcards are
                        // kept, so "A*_*" survives unchanged.
                        SetRegistryKeyValue(CharacterFormatting.RemoveForbiddenFolderCharactersExceptWildCard(newValue.ToString(), true), "AutoEnabledSearchPattern");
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

        #endregion
    }
}
