/*
 * Keeps the transfer progress indication as an int in the registry value "Transfer", exposed to
 * callers as ProgressIndicationType under the case-insensitive name "TRANSFER".
 */
using System;
using Resources.Types;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles getting and setting user configurable progress indication settings
    /// </summary>
    internal class ProgressIndication : SpecificSettingBase
    {
        #region Methods

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            if (settingDetail.ToUpper() == "TRANSFER")
            {
                // Only a request for ProgressIndicationType reads the registry; any other T skips
                // the read entirely.
                if (typeof(T).Equals(typeof(ProgressIndicationType)))
                {
                    // The stored int is cast to the enum, so a stored 2 becomes the member
                    // numbered 2 and is then converted to T; the 0 passed with the name is an int
                    // to match.
                    return (T)Convert.ChangeType((ProgressIndicationType)GetRegistryValueSpecialization<int>(0, "Transfer"), typeof(T));
                }
                else
                {
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
                }
            }

            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            if (settingDetail.ToUpper() == "TRANSFER")
            {
                ValidateIsOfType<T>(typeof(ProgressIndicationType));

                // The enum is written as its underlying int via Convert.ToInt32, the same form the
                // getter reads back and casts.
                SetRegistryKeyValue(Convert.ToInt32(newValue), "Transfer");
                return;
            }

            // Unmatched names reach ThrowArgumentException; SetValue writes nothing for them.
            ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
        }
        #endregion
    }
}
