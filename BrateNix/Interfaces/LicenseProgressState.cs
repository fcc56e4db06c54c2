namespace BrateNix.Interfaces
{
    /// <summary>
    /// The content of the stored progress. Here we save a value that represents the current activation state/progress in the Licensing process
    /// </summary>
	public enum LicenseProgressState
	{
		/// <summary>
		/// Later members count up from zero; only add new ones at the end to keep stored values
		/// meaningful.
		/// </summary>
		NONE = 0,
		TRIALREQUESTED,
		TRIALSTARTED,
		TRIALEXTENDED,
		DEACTIVATED
	}
}
