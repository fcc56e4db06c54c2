/*
 * Reads and writes seven event script strings and an allow-scripting flag, each kept as a registry
 * value named after the setting. Script reads are lazy: a private string field per script starts
 * null, the first GetValue for that script loads it from the registry, and later reads return the
 * field. SetValue keeps each field in step with the registry: a non-empty string is written and
 * cached, while an empty one deletes the registry value and nulls the field so the next read loads
 * again. The allow-scripting flag goes to the registry on every call, with no field involved.
 */
using System;
using System.Linq;

namespace BrateNix.Setting
{
    /// <summary>
    /// Handles setting and retrieving the user configurable event scripts
    /// </summary>
    internal class EventScript : SpecificSettingBase
    {
        #region Variables

        /// <summary>
        /// Holds the reference for the DiskAdded script 
        /// </summary>
        private string m_DiskAdded = null;

        /// <summary>
        /// Holds the reference for the DiskRemoved script 
        /// </summary>
        private string m_DiskRemoved = null;

        /// <summary>
        /// Holds the reference for the DiskBusy script 
        /// </summary>
        private string m_DiskBusy = null;

        /// <summary>
        /// Holds the reference for the DiskIdle script 
        /// </summary>
        private string m_DiskIdle = null;

        /// <summary>
        /// Holds the reference for the AllDisksIdle script 
        /// </summary>
        private string m_AllDisksIdle = null;

        /// <summary>
        /// Holds the reference for the FileCopyCompleted script 
        /// </summary>
        private string m_FileCopyCompleted = null;

        /// <summary>
        /// Holds the reference for the CheckpointIssue script 
        /// </summary>
        private string m_CheckpointIssue = null;

        /// <summary>
        /// Holds the reference for the AllowScripting preference 
        /// </summary>
        private bool m_AllowScripting = false;

        #endregion

        #region Methods

        /// <summary>
        /// Handles getting a script from the respective area of the registry (where its name corresponds to the script name).
        /// Use the string arguments "DiskAdded", "DiskRemoved", "DiskBusy", "DiskIdle", "AllDisksIdle", "FileCopyCompleted", or "CheckpointIssue" to retrieve a specific script.
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="settingDetail">A case insensitive string indicating which script should be retrieved</param>
        /// <returns>A string indicating what the script should be changed to.</returns>
        public override T GetValue<T>(string settingDetail)
        {
            // A blank name throws before the switch, so no cache field is touched for it.
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Invariant upper-casing makes the lookup case-insensitive; "diskAdded" and
            // "DISKADDED" both reach the first case.
            switch (settingDetail.ToUpperInvariant())
            {
                #region DiskAdded

                case "DISKADDED":
                    // Each script case checks that T is a string before reading, since the cached
                    // field is a string and is converted back to T.
                    ValidateIsString<T>();
                    // Null means the script has not been loaded yet; once the field holds any
                    // non-null string, including an empty one, later reads return it without going
                    // to the registry.
                    if (m_DiskAdded == null)
                    {
                        // The read asks for a string with string.Empty beside the value name, and
                        // its result becomes the cached copy.
                        m_DiskAdded = GetRegistryValueSpecialization<string>(string.Empty, "DiskAdded");
                    }
                    // Convert.ChangeType from string to string returns the same value, so the
                    // caller gets the cached field.
                    return (T)Convert.ChangeType(m_DiskAdded, typeof(T));

                #endregion

                #region DiskRemoved

                case "DISKREMOVED":
                    ValidateIsString<T>();
                    if (m_DiskRemoved == null)
                    {
                        // Same lazy pattern as DiskAdded: load once into the field, then serve the
                        // field.
                        m_DiskRemoved = GetRegistryValueSpecialization<string>(string.Empty, "DiskRemoved");
                    }
                    return (T)Convert.ChangeType(m_DiskRemoved, typeof(T));

                #endregion

                #region DiskBusy

                case "DISKBUSY":
                    ValidateIsString<T>();
                    if (m_DiskBusy == null)
                    {
                        m_DiskBusy = GetRegistryValueSpecialization<string>(string.Empty, "DiskBusy");
                    }
                    return (T)Convert.ChangeType(m_DiskBusy, typeof(T));

                #endregion

                #region DiskIdle

                case "DISKIDLE":
                    ValidateIsString<T>();
                    if (m_DiskIdle == null)
                    {
                        // Each script has its own field, so loading one script does not load or
                        // refresh any other.
                        m_DiskIdle = GetRegistryValueSpecialization<string>(string.Empty, "DiskIdle");
                    }
                    return (T)Convert.ChangeType(m_DiskIdle, typeof(T));

                #endregion

                #region AllDisksIdle

                case "ALLDISKSIDLE":
                    ValidateIsString<T>();
                    if (m_AllDisksIdle == null)
                    {
                        m_AllDisksIdle = GetRegistryValueSpecialization<string>(string.Empty, "AllDisksIdle");
                    }
                    return (T)Convert.ChangeType(m_AllDisksIdle, typeof(T));

                #endregion

                #region FileCopyCompleted

                case "FILECOPYCOMPLETED":
                    ValidateIsString<T>();
                    if (m_FileCopyCompleted == null)
                    {
                        m_FileCopyCompleted = GetRegistryValueSpecialization<string>(string.Empty, "FileCopyCompleted");
                    }
                    return (T)Convert.ChangeType(m_FileCopyCompleted, typeof(T));

                #endregion

                #region CheckpointIssue

                case "CHECKPOINTISSUE":
                    ValidateIsString<T>();
                    if (m_CheckpointIssue == null)
                    {
                        // The registry value name matches the script name exactly, the same name
                        // SetValue writes and deletes.
                        m_CheckpointIssue = GetRegistryValueSpecialization<string>(string.Empty, "CheckpointIssue");
                    }
                    return (T)Convert.ChangeType(m_CheckpointIssue, typeof(T));

                #endregion

                #region AllowScripting

                // Unlike the scripts, this flag is not cached; each read goes to the registry.
                case "ALLOWSCRIPTING":
                    ValidateIsBoolean<T>();
                    // The default is false converted to T, which the boolean check above restricts
                    // to bool.
                    return GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "AllowScripting");

                #endregion

                #region Default

                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    // ThrowArgumentException is a method call the compiler cannot see as ending
                    // the path, so this return keeps every path returning a T.
                    return (T)Convert.ChangeType(string.Empty, typeof(T));

                #endregion
            }
        }

        /// <summary>
        /// Handles setting a script to the respective area of the registry (where its name corresponds to the script name).
        /// Use the string arguments "DiskAdded", "DiskRemoved", "DiskBusy", "DiskIdle", "AllDisksIdle", "FileCopyCompleted", or "CheckpointIssue" to set a specific script.
        /// </summary>
        /// <typeparam name="T">Expected to be a string</typeparam>
        /// <param name="newValue">The new value to set. Preferably a string</param>
        /// <param name="settingDetail">The script to set new values for</param>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            // The blank-name check comes first, so an empty name never reaches a case that could
            // delete a value.
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                #region DiskAdded

                case "DISKADDED":
                    // Script writes check T against string before anything is written or deleted.
                    ValidateIsOfType<T>(typeof(string));
                    // An empty string clears the script: for example setting "" deletes the
                    // DiskAdded value and nulls the field, so the next GetValue reads the registry
                    // again instead of returning a stale copy.
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        DeleteRegistryKeyValue("DiskAdded");
                        m_DiskAdded = null;
                    }
                    else
                    {
                        // The registry is written before the field, so the cached copy is updated
                        // only after SetRegistryKeyValue returns without throwing.
                        SetRegistryKeyValue(newValue.ToString(), "DiskAdded");
                        m_DiskAdded = newValue.ToString();
                    }
                    break;

                #endregion

                #region DiskRemoved

                case "DISKREMOVED":
                    ValidateIsOfType<T>(typeof(string));
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        // Clearing follows the same order: delete in the registry, then reset the
                        // field to its not-loaded state.
                        DeleteRegistryKeyValue("DiskRemoved");
                        m_DiskRemoved = null;
                    }
                    else
                    {
                        SetRegistryKeyValue(newValue.ToString(), "DiskRemoved");
                        m_DiskRemoved = newValue.ToString();
                    }
                    break;

                #endregion

                #region DiskBusy

                case "DISKBUSY":
                    ValidateIsOfType<T>(typeof(string));
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        DeleteRegistryKeyValue("DiskBusy");
                        m_DiskBusy = null;
                    }
                    else
                    {
                        SetRegistryKeyValue(newValue.ToString(), "DiskBusy");
                        // The field takes the same string that was written, so a following read
                        // returns it with no registry access.
                        m_DiskBusy = newValue.ToString();
                    }
                    break;

                #endregion

                #region DiskIdle

                case "DISKIDLE":
                    ValidateIsOfType<T>(typeof(string));
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        DeleteRegistryKeyValue("DiskIdle");
                        m_DiskIdle = null;
                    }
                    else
                    {
                        SetRegistryKeyValue(newValue.ToString(), "DiskIdle");
                        m_DiskIdle = newValue.ToString();
                    }
                    break;

                #endregion

                #region AllDisksIdle

                case "ALLDISKSIDLE":
                    ValidateIsOfType<T>(typeof(string));
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        DeleteRegistryKeyValue("AllDisksIdle");
                        m_AllDisksIdle = null;
                    }
                    else
                    {
                        SetRegistryKeyValue(newValue.ToString(), "AllDisksIdle");
                        // Writing a new script replaces the cached value directly, so the next
                        // read returns the new text without a reload.
                        m_AllDisksIdle = newValue.ToString();
                    }
                    break;

                #endregion

                #region FileCopyCompleted

                case "FILECOPYCOMPLETED":
                    ValidateIsOfType<T>(typeof(string));
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        DeleteRegistryKeyValue("FileCopyCompleted");
                        m_FileCopyCompleted = null;
                    }
                    else
                    {
                        SetRegistryKeyValue(newValue.ToString(), "FileCopyCompleted");
                        m_FileCopyCompleted = newValue.ToString();
                    }
                    break;

                #endregion

                #region CheckpointIssue

                case "CHECKPOINTISSUE":
                    ValidateIsOfType<T>(typeof(string));
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        DeleteRegistryKeyValue("CheckpointIssue");
                        m_CheckpointIssue = null;
                    }
                    else
                    {
                        SetRegistryKeyValue(newValue.ToString(), "CheckpointIssue");
                        // Each script case writes and caches only its own value; the other fields
                        // are left as they are.
                        m_CheckpointIssue = newValue.ToString();
                    }
                    break;

                #endregion

                #region AllowScripting

                case "ALLOWSCRIPTING":
                    // The flag only accepts a bool T and is written as is, with no cache to
                    // update.
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "AllowScripting");
                    break;

                #endregion

                #region Default

                default:
                    // Unmatched names reach ThrowArgumentException with the original, not
                    // upper-cased, name in the message.
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;

                #endregion
            }
        }

        #endregion
    }
}
