namespace BrateNix.Interfaces
{
    /// <summary>
    /// The Hedge Update states
    /// </summary>
	public enum PaidUpdatesState
	{
		/// <summary>
		/// UNKNOWN is zero, so an unset value reads as UNKNOWN.
		/// </summary>
		UNKNOWN = 0,
		INVALID,
		OUTDATED,
		INCOMPATIBLE,
		RENEW,
		PROJECT,
		ACTIVE,
		MIGRATIONERROR
	}
}
