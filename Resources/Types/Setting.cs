namespace Resources.Types
{
    /// <summary>
    /// The names under which SettingProvider.GetSetting and GetValue find a setting group and a value in it.
    /// </summary>
    public static class Setting
    {
        public static class SettingsGroup
        {
            public const string Hashing = "Hashing";
            public const string Checkpoint = "Checkpoint";
            public const string Sidecar = "Sidecar";
            public const string LogEnabled = "LogEnabled";
        }

        public static class SettingsValues
        {
            public const string HashType = "HashType";
            public const string LegacyChecksums = "LegacyChecksums";
            public const string MHL = "MHL";
            public const string AutoEnabled = "AutoEnabled";
            public const string AutoEnabledSearchPattern = "AutoEnabledSearchPattern";
        }
    }
}
