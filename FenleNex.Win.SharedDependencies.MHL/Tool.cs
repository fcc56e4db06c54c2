namespace FenleNex.Win.SharedDependencies.MHL
{
    /// <summary>
    /// The program that writes a manifest, written as the tool element with its version.
    /// </summary>
    public class Tool
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
