namespace Resources.Types
{
    /// <summary>
    /// The different release types. The upper-case members keep the values of the older
    /// BrateNix.Interfaces copy; Official (this build), Release and Public (a published version)
    /// all mean RELEASE. The names are ordered so that ToString gives Alpha, Beta and Official
    /// (the ReleaseType setting reports the name).
    /// </summary>
    public enum ReleaseTypeEnum
    {
        ALPHA = 0,
        Alpha = ALPHA,
        BETA = 1,
        Beta = BETA,
        RELEASE = 2,
        Official = RELEASE,
        Release = RELEASE,
        Public = RELEASE
    }
}
