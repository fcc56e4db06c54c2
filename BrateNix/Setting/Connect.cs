/*
 * Reads, writes and deletes a fixed set of connect values under this setting's registry location,
 * each picked by a case-insensitive name. Each public method rejects a blank name, upper-cases it
 * with the invariant culture and switches to a case that maps it to a registry value name; an
 * unmatched name goes to ThrowArgumentException. Reads build a per-value default converted to T
 * and pass it with the value name, and writes check T against the value's type before storing.
 */
using System;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving user configurable connect settings.
    /// </summary>
    internal class Connect : SpecificSettingBase
    {
        #region Methods

        /// <summary>
        /// Handles getting the connect settings
        /// </summary>
        /// <typeparam name="T">Expected to be the type of the requested connect setting</typeparam>
        /// <param name="settingDetail">A case insensitive string indicating which connect setting to retrieve</param>
        /// <returns>The value of the specified connect setting</returns>
        public override T GetValue<T>(string settingDetail)
        {
            // A null, empty or whitespace-only name throws here, before any upper-casing, so the
            // switch below never sees null.
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Invariant upper-casing makes the match independent of the current culture; for
            // example "clientId" becomes "CLIENTID" and selects the "ClientId" value.
            switch (settingDetail.ToUpperInvariant())
            {
                #region Enabled

                case "ENABLED":
                    // Reads do no type check; the default comes from Convert.ChangeType(false,
                    // typeof(T)), so T must be a type a bool converts to, such as bool or string,
                    // or the call throws before the registry is touched.
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "Enabled");

                #endregion

                #region ClientName

                case "CLIENTNAME":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "ClientName");

                #endregion

                #region ClientID

                case "CLIENTID":
                    // The label is upper case but the registry value name is "ClientId", the same
                    // name the setter and DeleteValue use for this case.
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "ClientId");

                #endregion

                #region ResetCode

                case "RESETCODE":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "ResetCode");

                #endregion

                #region Cookie

                case "COOKIES":
                    // A byte array does not implement IConvertible, so Convert.ChangeType accepts
                    // it only when T is exactly byte[]; any other T throws InvalidCastException
                    // here.
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(new byte[0], typeof(T)), "Cookies");

                #endregion

                #region UpdateSettings

                case "UPDATESETTINGS":
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(string.Empty, typeof(T)), "UpdateSettings");

                #endregion

                #region SourceCounter

                case "SOURCECOUNTER":
                    // The default is the int 0, which converts to numeric types and to the string
                    // "0".
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(0, typeof(T)), "SourceCounter");

                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    // ThrowArgumentException is a method call, so the compiler cannot tell this
                    // path ends there; this return keeps every path returning a T.
                    return (T)Convert.ChangeType(string.Empty, typeof(T));

                #endregion
            }
        }

        /// <summary>
        /// Handles setting the connect settings
        /// </summary>
        /// <typeparam name="T">Expected to be the type of the specified connect setting</typeparam>
        /// <param name="newValue">The value the specified connect setting should be changed to</param>
        /// <param name="settingDetail">A case insensitive flag indicating which connect setting to set</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region Enabled

                case "ENABLED":
                    // Every write checks T before calling SetRegistryKeyValue, so the type check
                    // runs ahead of the registry write.
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "Enabled");
                    break;

                #endregion

                #region ClientName

                case "CLIENTNAME":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "ClientName");
                    break;

                #endregion

                #region ClientID

                case "CLIENTID":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "ClientId");
                    break;

                #endregion

                #region ResetCode

                case "RESETCODE":
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "ResetCode");
                    break;

                #endregion

                #region Cookie

                case "COOKIES":
                    // The cookies value takes raw bytes, matching the byte[] default the getter
                    // converts.
                    ValidateIsOfType<T>(typeof(byte[]));
                    SetRegistryKeyValue(newValue, "Cookies");
                    break;

                #endregion

                #region UpdateSettings

                case "UPDATESETTINGS":
                    ValidateIsOfType<T>(typeof(string));
                    SetRegistryKeyValue(newValue, "UpdateSettings");
                    break;

                #endregion

                #region SourceCounter

                case "SOURCECOUNTER":
                    // The counter is written only for an int T, the same type as the getter's
                    // default of 0.
                    ValidateIsOfType<T>(typeof(int));
                    SetRegistryKeyValue(newValue, "SourceCounter");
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
        /// Removes one named value; only COOKIES, CLIENTNAME, CLIENTID and SOURCECOUNTER have cases
        /// here, so ENABLED, RESETCODE and UPDATESETTINGS fall to the default branch even though
        /// they can be read and written.
        /// </summary>
        public override void DeleteValue(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region Cookie

                case "COOKIES":
                    DeleteRegistryKeyValue("Cookies");
                    break;

                #endregion

                #region ClientName

                case "CLIENTNAME":
                    DeleteRegistryKeyValue("ClientName");
                    break;

                #endregion

                #region ClientID

                case "CLIENTID":
                    DeleteRegistryKeyValue("ClientId");
                    break;

                #endregion

                #region SourceCounter

                case "SOURCECOUNTER":
                    DeleteRegistryKeyValue("SourceCounter");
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
