/*
 * Reads and writes a fixed set of named settings as registry values, mapping each setting name, in
 * any casing, to one registry value name. GetValue and SetValue accept the same six names. Five
 * are boolean flags, and AutoDropType is an RDXAutoDropType enum kept in the registry as an int.
 * Registry access, type checks and the unknown-name error come from helpers on
 * SpecificSettingBase.
 */
using Resources.Types;
using System;

namespace BrateNix.Setting
{
    internal class RDX : SpecificSettingBase
    {
        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }
            // ToUpper lets callers use any casing, so "autoDropType" matches AUTODROPTYPE.
            switch (settingDetail.ToUpper())
            {
                case "ENABLED":
                    // The value false converted to T is passed along with the value name, so T
                    // must be a type Convert can build from a bool, such as bool or string.
                    return this.GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "Enabled");
                case "AUTODROPENABLED":
                    return this.GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "AutoDropEnabled");
                case "AUTODROPTYPE":
                    // The enum is produced only when T is exactly RDXAutoDropType; any other T
                    // breaks out of the switch.
                    if(typeof(T).Equals(typeof(RDXAutoDropType)))
                    {
                        // The stored int is read with 0 as its fallback, cast to the enum, and
                        // then returned as T through ChangeType.
                        return (T)Convert.ChangeType((RDXAutoDropType)this.GetRegistryValueSpecialization<int>(0, "AutoDropType"), typeof(T));
                    }
                    break;
                case "AUTOSTARTENABLED":
                    return this.GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "AutoStartEnabled");
                case "AUTOLABELENABLED":
                    return this.GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "AutoLabelEnabled");
                case "AUTOEJECTENABLED":
                    return this.GetRegistryValueSpecialization<T>((T)Convert.ChangeType(false, typeof(T)), "AutoEjectEnabled");
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
            // Reached when AUTODROPTYPE is requested with another T; it returns an empty string
            // converted to T.
            return (T)Convert.ChangeType(string.Empty, typeof(T));
        }

        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }
            switch (settingDetail.ToUpper())
            {
                case "ENABLED":
                    // Each write checks T against the expected type before it touches the
                    // registry.
                    this.ValidateIsOfType<T>(typeof(bool));
                    this.SetRegistryKeyValue<T>(newValue, "Enabled");
                    break;
                case "AUTODROPENABLED":
                    this.ValidateIsOfType<T>(typeof(bool));
                    this.SetRegistryKeyValue<T>(newValue, "AutoDropEnabled");
                    break;
                case "AUTODROPTYPE":
                    this.ValidateIsOfType<T>(typeof(RDXAutoDropType));
                    // The enum is stored as its underlying number, which matches the int that
                    // GetValue reads back.
                    this.SetRegistryKeyValue<int>(Convert.ToInt32(newValue), "AutoDropType");
                    break;
                case "AUTOSTARTENABLED":
                    this.ValidateIsOfType<T>(typeof(bool));
                    this.SetRegistryKeyValue<T>(newValue, "AutoStartEnabled");
                    break;
                case "AUTOLABELENABLED":
                    this.ValidateIsOfType<T>(typeof(bool));
                    this.SetRegistryKeyValue<T>(newValue, "AutoLabelEnabled");
                    break;
                case "AUTOEJECTENABLED":
                    this.ValidateIsOfType<T>(typeof(bool));
                    this.SetRegistryKeyValue<T>(newValue, "AutoEjectEnabled");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
