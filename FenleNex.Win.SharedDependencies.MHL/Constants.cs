/*
 * Names the schema and chain files used when saving and validating the chain. Also holds the
 * default ignore patterns that CreateManifestWithInfo merges into every manifest.
 */
namespace FenleNex.Win.SharedDependencies.MHL
{
    internal static class Constants
    {
        public static readonly string ASCMHL_XSD = "ASCMHL.xsd";
        public static readonly string CHAIN_XSD = "ASCMHLDirectory.xsd";
        public static readonly string CHAIN_FILE = "ascmhl_chain.xml";

        public static readonly string ASCMHL_FOLDER = "ascmhl";
        public static readonly string IGNORE_DS_STORE = ".DS_Store";
        public static readonly string IGNORE_ASCMHL = "ascmhl";

        public static readonly string[] DEFAULTIGNOREPATTERNS = new string[]
        {
            IGNORE_DS_STORE,
            IGNORE_ASCMHL
        };
    }
}
