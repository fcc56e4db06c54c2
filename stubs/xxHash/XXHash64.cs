// Stands in for XXHash64 of the xxHash package (namespace xxHash), which no registry here serves. The hashing
// is handed to XxHash64 of the served System.IO.Hashing; the hash comes out in its byte order (big-endian).
using System.Security.Cryptography;

namespace xxHash
{
    /// <summary>
    /// xxHash64 with seed 0 as a HashAlgorithm.
    /// </summary>
    public class XXHash64 : HashAlgorithm
    {
        private System.IO.Hashing.XxHash64 m_Hash = new System.IO.Hashing.XxHash64();

        private XXHash64()
        {
            HashSizeValue = 64;
        }

        public static new XXHash64 Create()
        {
            return new XXHash64();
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
