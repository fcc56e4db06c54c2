using System.ComponentModel;

namespace BrateNix.Interfaces
{
    /// <summary>
    /// States for activation, status update, and other processes that connects to the licensing server. This indicates that there's a result from a current activation
    /// process in progress, initiated by the user, or if there is any feedback about any running process.
    /// This value is stored and retrieved during sessions.
    /// </summary>
	public enum LimeProcessState
	{
		/// <summary>
		/// NONE has an empty label, so nothing is shown when no process is running.
		/// </summary>
		[Description("")]
		NONE = 0,
		/// <summary>
		/// Since this state is stored across sessions, members must keep their order; add new ones
		/// only at the end.
		/// </summary>
		[Description("Requesting trial")]
		REQUEST_TRIAL_MAIL,
		[Description("Starting trial")]
		REQUEST_TRIAL,
		[Description("Activating")]
		ACTIVATING,
		[Description("Deactivating")]
		DEACTIVATING,
		[Description("Activating trial extension")]
		ACTIVATING_TRIAL_EXTENSION,
	}
}
