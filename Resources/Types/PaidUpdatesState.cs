namespace Resources.Types
{
    /// <summary>
    /// The update states. The upper-case members keep the values of the older
    /// BrateNix.Interfaces copy; the onboarding and licensing names are aliases of them or are
    /// added at the end. UNKNOWN is zero, so an unset value reads as UNKNOWN. Aliases are ordered
    /// so that ToString gives the licensing provider's names.
    /// </summary>
    public enum PaidUpdatesState
    {
        UNKNOWN = 0,
        INVALID = 1,
        OUTDATED = 2,
        INCOMPATIBLE = 3,
        CurrentVersionNotAvailable = INCOMPATIBLE,
        APPLICATION_UPDATE_AVAILABLE = INCOMPATIBLE,
        RENEW = 4,
        UPDATES_STOP_SOON = RENEW,
        PROJECT = 5,
        ValidLicense = ACTIVE,
        ACTIVE = 6,
        OK = ACTIVE,
        MIGRATIONERROR = 7,
        MIGRATION_ERROR = MIGRATIONERROR,
        LicenseMigrationFailed = MIGRATIONERROR,
        TRIAL_RUNNING = 8,
        TRIAL_ENDED = 9,
        ValidForOnlineUpdates = 10,
        ExpiredLicenseValidForOfflineOnly = 11,
        MigrationFromDevMateNotPerformed = 12
    }
}
