namespace BrateNix.Interfaces
{
    /// <summary>
    /// The Hedge mode
    /// </summary>
	public enum HedgeMode
	{
		/// <summary>
		/// Values are implicit, so reordering changes which mode a stored number maps to.
		/// </summary>
		ONE_GB,
		FULL
	}
}
