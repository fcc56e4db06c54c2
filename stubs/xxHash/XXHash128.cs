// Stands in for an xxHash128 HashAlgorithm beside XXHash64 (namespace xxHash). The hashing is handed to XxHash128
// of the served System.IO.Hashing; the hash comes out in its byte order (big-endian).
using System.Security.Cryptography;

namespace xxHash
{
    /// <summary>
    /// xxHash128 (XXH3 128 bits) with seed 0 as a HashAlgorithm.
    /// </summary>
    public class XXHash128 : HashAlgorithm
    {
        private System.IO.Hashing.XxHash128 m_Hash = new System.IO.Hashing.XxHash128();

        private XXHash128()
        {
            HashSizeValue = 128;
        }

        public static new XXHash128 Create()
        {
            return new XXHash128();
        }

        public override void Initialize()
        {
            m_Hash.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            m_Hash.Append(new System.ReadOnlySpan<byte>(array, ibStart, cbSize));
        }

        protected override byte[] HashFinal()
        {
            return m_Hash.GetHashAndReset();
        }
    }
}
