namespace MediaEngine.Interfaces
{
	/// <summary>
	/// Values of IMediaEngine.InitializationState, reported while the engine is being brought up.
	/// </summary>
	public enum InitializationState
	{
		IDLE,
		INITIALIZING,
		INITIALIZED,
		ERROR,

		// The names the application's views use.
		NotInitialized = IDLE,
		Initializing = INITIALIZING,
		Initialized = INITIALIZED,
		Failed = ERROR
	}

}
