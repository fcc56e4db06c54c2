using System;
using Resources.Types;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable hashing settings
    /// </summary>
    internal class Hashing : SpecificSettingBase
    {
        #region Variables

        /// <summary>
        /// Holds the reference to the UseReadHashing option. Defaults to true
        /// </summary>
        private bool m_UseReadHashing = true;

        /// <summary>
        /// Holds the reference to the UseWriteHashing option. Defaults to true
        /// </summary>
        private bool m_UseWriteHashing = true;

        /// <summary>
        /// Holds the reference to the UseDestinationVerification option. Defaults to true
        /// </summary>
        private bool m_UseDestinationVerification = true;

        /// <summary>
        /// Holds the reference to the HashType option.
        /// </summary>
        private HashTypeEnum m_HashType = HashTypeEnum.XXHASH_64BITS_BE;
        

        #endregion

        #region Methods

        /// <summary>
        /// Handles getting the specified hashing setting
        /// </summary>
        /// <typeparam name="T">Expected to be a boolean or HashTypeEnum.</typeparam>
        /// <param name="settingDetail">A case insensitive string specifying which hashing setting to retrieve</param>
        /// <returns>The specified hashing setting</returns>
        public override T GetValue<T>(string settingDetail)
        {
            // None of the hashing settings touch the registry: they live only in this instance's
            // fields and go back to their defaults when a new instance is created.
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region ShouldReadHash

                case "READHASHING":
                    // T is not checked on read; a type that a bool cannot convert to makes
                    // Convert.ChangeType throw.
                    return (T)Convert.ChangeType(m_UseReadHashing, typeof(T));

                #endregion

                #region ShouldWriteHash

                case "WRITEHASHING":
                    return (T)Convert.ChangeType(m_UseWriteHashing, typeof(T));

                #endregion

                #region ShouldVerify
                
                case "VERIFICATION":
                    return (T)Convert.ChangeType(m_UseDestinationVerification, typeof(T));
                
                #endregion

                #region HashType
                
                case "HASHTYPE":
                    // Convert.ChangeType on an enum only succeeds for T equal to HashTypeEnum, or
                    // for types the enum's IConvertible supports, such as string.
                    return (T)Convert.ChangeType(m_HashType, typeof(T));
                
                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));

                #endregion
            }
        }

        /// <summary>
        /// Handles setting the specified hashing setting
        /// </summary>
        /// <typeparam name="T">Expected to be a boolean or HashTypeEnum</typeparam>
        /// <param name="newValue">The new value to set the specified hashing setting to.</param>
        /// <param name="settingDetail">A case insensitive string indicating which hashing setting to set</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region ShouldReadHash
                
                case "READHASHING":
                    // Only a bool value passes, so Convert.ToBoolean never needs to parse text.
                    ValidateIsBoolean<T>(newValue);
                    m_UseReadHashing = Convert.ToBoolean(newValue);
                    break;

                #endregion

                #region ShouldWriteHash

                case "WRITEHASHING":
                    ValidateIsBoolean<T>(newValue);
                    m_UseWriteHashing = Convert.ToBoolean(newValue);
                    break;

                #endregion

                #region ShouldVerify
                
                case "VERIFICATION":
                    ValidateIsBoolean<T>(newValue);
                    m_UseDestinationVerification = Convert.ToBoolean(newValue);
                    break;
               
                #endregion

                #region HashType
                
                case "HASHTYPE":
                    // Any enum passes the check, and its int value is cast to HashTypeEnum, so
                    // another enum's value gets a new meaning rather than being rejected; for
                    // example, an enum value of 2 becomes HashTypeEnum 2.
                    ValidateIsEnum<T>(newValue);
                    m_HashType = (HashTypeEnum)(Convert.ToInt32(newValue));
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
