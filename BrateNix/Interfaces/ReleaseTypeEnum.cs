namespace BrateNix.Interfaces
{
    /// <summary>
    /// The different release types
    /// </summary>
	public enum ReleaseTypeEnum
	{
		/// <summary>
		/// Only BETA and RELEASE select the production analytics token.
		/// </summary>
		ALPHA,
		BETA,
		RELEASE
	}
}
