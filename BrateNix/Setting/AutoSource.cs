/*
 * Registry setting with three sub-values chosen by a case-insensitive detail string: RecentEnabled
 * (default false), Enabled (default true) and a search pattern string. Each sub-value is stored as
 * the class name plus the canonical detail, so reads and writes with any casing hit the same
 * value. Writing an empty pattern restores the default; other patterns are filtered before
 * storing.
 */
using Microsoft.Win32;
using System;
using Utilities.Formatting;

namespace BrateNix.Setting
{
    internal class AutoSource : SpecificSettingBase
    {
        /// <summary>
        /// Semicolon-separated default patterns, used both as the read default and as the value
        /// written when an empty pattern is set.
        /// </summary>
        private const string m_DefaultSearchPattern = @"UNTITLED\DCIM;ARRI UDF;A*_*;B*_*;CANON\CLIPS\REEL*";

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Example: "recentenabled" upper-cases to RECENTENABLED, reads value
            // AutoSourceRecentEnabled and yields false if it is absent.
            switch (settingDetail.ToUpper())
            {
                case "RECENTENABLED":
                    return GetRegistryValueSpecialization(defaultValue: (T)Convert.ChangeType(false, typeof(T)), specialization: "RecentEnabled");
                case "ENABLED":
                    return GetRegistryValueSpecialization(defaultValue: (T)Convert.ChangeType(true, typeof(T)), specialization: "Enabled");
                case "SEARCHPATTERN":
                    return GetRegistryValueSpecialization(defaultValue: (T)Convert.ChangeType(m_DefaultSearchPattern, typeof(T)), specialization: "SearchPattern");
                default:
                    // ThrowArgumentException always throws, so the return below is never reached.
                    ThrowArgumentException($"Setting Detail: {settingDetail} does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpper())
            {
                case "RECENTENABLED":
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "RecentEnabled");
                    break;
                case "ENABLED":
                    ValidateIsOfType<T>(typeof(bool));
                    SetRegistryKeyValue(newValue, "Enabled");
                    break;
                case "SEARCHPATTERN":
                    ValidateIsOfType<T>(typeof(string));
                    // A whitespace-only pattern is not empty here, so it goes through the filter
                    // below rather than restoring the default.
                    if (string.IsNullOrEmpty(newValue.ToString()))
                    {
                        SetRegistryKeyValue<string>(m_DefaultSearchPattern, "SearchPattern");
                    }
                    else
                    {
                        // Forbidden folder characters are removed, keeping wildcards, before the
                        // pattern is stored.
                        SetRegistryKeyValue(CharacterFormatting.RemoveForbiddenFolderCharactersExceptWildCard(newValue.ToString(), true), "SearchPattern");
                    }
                    break;
                default:
                    ThrowArgumentException($"Setting Detail: {settingDetail} does not exists");
                    break;
            }
        }
    }
}
