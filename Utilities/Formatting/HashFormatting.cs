using System.Text;

namespace Utilities.Formatting
{
    /// <summary>
    /// Helpers for hashes written as hex strings.
    /// </summary>
    public static class HashFormatting
    {
        /// <summary>
        /// The hex string with its bytes in the other order, turning a little-endian hash into the
        /// big-endian form and back: "0a1b2c" gives "2c1b0a". Null stays null.
        /// </summary>
        public static string ConvertEndianess(this string hex)
        {
            if (hex == null)
            {
                return null;
            }

            var builder = new StringBuilder(hex.Length);
            for (int i = hex.Length - 2; i >= 0; i -= 2)
            {
                builder.Append(hex, i, 2);
            }
            return builder.ToString();
        }
    }
}
