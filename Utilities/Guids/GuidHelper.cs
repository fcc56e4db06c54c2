using System;
using System.Linq;
using System.Security.Cryptography;

namespace Utilities.Guids
{
    /// <summary>
    /// Guid helpers shared by the parts.
    /// </summary>
    public static class GuidHelper
    {
        /// <summary>
        /// One id for an ordered pair of ids, such as a source and a destination: the MD5 of the
        /// first id's bytes followed by the second's. The same pair always gives the same id.
        /// </summary>
        public static Guid CombineGuids(Guid first, Guid second)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(first.ToByteArray().Concat(second.ToByteArray()).ToArray()));
            }
        }
    }
}
