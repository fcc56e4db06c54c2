namespace FenleNex.Win.SharedDependencies.MHL
{
    /// <summary>
    /// What the manifest records. COPY and TRANSFER are written as "transfer", IN_PLACE as
    /// "in-place" and FLATTEN as "flatten".
    /// </summary>
    public enum MhlProcess
    {
        COPY,
        TRANSFER,
        IN_PLACE,
        FLATTEN
    }
}
