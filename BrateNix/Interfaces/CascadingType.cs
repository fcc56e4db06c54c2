using System.ComponentModel;

namespace BrateNix.Interfaces
{
    /// <summary>
    /// Defines the different types of cascade
    /// </summary>
	public enum CascadingType
	{
		/// <summary>
		/// The Description texts are the labels shown to users, so renaming a member does not
		/// change what they see.
		/// </summary>
		[Description("Off")]
		OFF,    //No cascading, files transferred in parallel
		[Description("Top Down")]
		TOPDOWN,    //System will transfer dirs first, then files
		[Description("Waterfall")]
		WATERFALL   //Cascade sorted by like files
	}
}
