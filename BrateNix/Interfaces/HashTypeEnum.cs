namespace BrateNix.Interfaces
{
    /// <summary>
    /// The different types of Hashes supported.
    /// </summary>
	public enum HashTypeEnum
	{
		/// <summary>
		/// Values are set explicitly, so the stored numbers stay fixed if members are reordered.
		/// </summary>
		UNKNOWN = 0,
		MD5 = 1,
		SHA1 = 2,
		XXH64 = 3,
		XXH64BE = 4
	}
}
