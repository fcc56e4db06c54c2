using System.ComponentModel;

namespace BrateNix.Interfaces
{
    /// <summary>
    /// The Checkpoint type defines when a checkpoint should be used.
    /// </summary>
	public enum CheckpointType
	{
		/// <summary>
		/// The Description texts are the labels shown to users; the SOURCEMATCH label ends in an
		/// ellipsis.
		/// </summary>
		[Description("Off")]
		OFF,    //Don't use checkpoint
		[Description("On")]
		ON,    //Checkpoint always
		[Description("Only when Source matches...")]
		SOURCEMATCH   //Checkpoint only when source is similar i.e Shot->* will apply when Shot->SomeOtherShot
	}
}
