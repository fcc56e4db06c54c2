namespace BrateNix.Interfaces
{
    /// <summary>
    /// The Hedge Production License states
    /// </summary>
	public enum LicenseState
	{
		/// <summary>
		/// INVALID is zero, so an unset value reads as INVALID.
		/// </summary>
		INVALID = 0,
		UNLICENSED,
		TRIALREQUESTED,
		TRIAL,
		TRIALEXTENDED,
		TRIALEXPIRED,
		LICENSED,
		UPDATESEXPIRED,
		LICENSEEXPIRED,
		DEACTIVATED,
		REVOKED
	}
}
