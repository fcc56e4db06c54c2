using System.ComponentModel;

namespace BrateNix.Interfaces
{
    /// <summary>
    /// The different types of queues
    /// </summary>
	public enum QueuingType
	{
		/// <summary>
		/// ALLSOURCES is shown to users as "Off", even though its name differs.
		/// </summary>
		[Description("Off")]
		ALLSOURCES,   //All sources queued into one folder
		[Description("Single Source")]
		SINGLESOURCE, //All destinations queue for a single source
		[Description("Single Transfer")]
		SINGLETRANSFER
	}
}
