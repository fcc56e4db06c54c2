namespace FenleNex.Win.SharedDependencies.MHL.Ignore
{
    /// <summary>
    /// A rule that keeps a path out of a manifest.
    /// </summary>
    public interface IIgnorePattern
    {
        /// <summary>
        /// True when the path is to be left out.
        /// </summary>
        bool Matches(string path);
    }
}
