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
		ERROR
	}

}
