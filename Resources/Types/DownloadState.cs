namespace Resources.Types
{
    /// <summary>
    /// The state of an update download. The updater and the download dialog use different names
    /// for the same states; these are aliases.
    /// </summary>
    public enum DownloadState
    {
        NotStarted = 0,
        Detected = 1,
        ReadyToCheck = Detected,
        InProgress = 2,
        Downloading = InProgress,
        Ready = 3,
        Verified = Ready,
        Error = 4,
        Failed = Error,
        Cancelled = 5,
        FinishedSuccessfully = 6
    }
}
