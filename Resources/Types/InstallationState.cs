namespace Resources.Types
{
    /// <summary>
    /// The steps an update installation reports through UpdateInstalledStateChanged.
    /// </summary>
    public enum InstallationState
    {
        Start = 0,
        Progress = 1,
        Installed = 2,
        Cancelled = 3,
        Error = 4
    }
}
