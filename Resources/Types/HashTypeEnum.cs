using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// The different types of hashes supported. The upper-case members keep the values of the
    /// older BrateNix.Interfaces copy (0 to 4); the other names are aliases of them. The transfer
    /// log prints the Description, which every alias shares with its member; the names are ordered
    /// so that ToString gives the execution logic's names (None, xxHash64, xxHash64BE).
    /// </summary>
    public enum HashTypeEnum
    {
        [Description("None")]
        UNKNOWN = 0,
        [Description("None")]
        Unknown = UNKNOWN,
        [Description("None")]
        None = UNKNOWN,
        [Description("MD5")]
        MD5 = 1,
        [Description("SHA1")]
        SHA1 = 2,
        [Description("xxHash64")]
        XXH64 = 3,
        [Description("xxHash64")]
        xxHash64 = XXH64,
        [Description("xxHash64BE")]
        XXH64BE = 4,
        [Description("xxHash64BE")]
        XXHASH_64BITS_BE = XXH64BE,
        [Description("xxHash64BE")]
        xxHash64BE = XXH64BE,
        [Description("xxHash128")]
        XXHASH_128BITS = 5,
        [Description("ADLER32l")]
        ADLER32l = 6,
        [Description("ADLER32lr")]
        ADLER32lr = 7
    }
}
