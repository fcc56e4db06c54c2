namespace FenleNex.Win.SharedDependencies.MHL.Interfaces
{
    /// <summary>
    /// A loaded manifest: HashListType (ASC MHL, "2.0") or Legacy.MediaHashList ("1.1").
    /// </summary>
    public interface IMhlType
    {
        string MhlVersion { get; }
    }
}
