using System.ComponentModel;

namespace BrateNix.Interfaces
{
    /// <summary>
    /// The different types of eject settings
    /// </summary>
	public enum RDXAutoDropType
	{
		/// <summary>
		/// Values are explicit, so stored numbers stay fixed.
		/// </summary>
		[Description("Source")]
		Source = 0,
		[Description("Destination")]
		Destination = 1,
	}
}
