namespace BrateNix.Interfaces
{
    /// <summary>
    /// The type of indicator
    /// </summary>
	public enum ProgressIndicationType
	{
		/// <summary>
		/// Values count up from zero; reordering would change what stored numbers mean.
		/// </summary>
		BYTESCOPIED = 0,
		SPEED,
		ETA
	}
}
