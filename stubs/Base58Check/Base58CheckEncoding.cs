// Stands in for the NuGet package "Base58Check" (namespace Base58Check, class Base58CheckEncoding),
// which no registry here serves. Only EncodePlain, the call the MHL part makes for c4 ids, is here:
// plain Base58 with the Bitcoin alphabet, no checksum.
using System.Text;

namespace Base58Check
{
    public static class Base58CheckEncoding
    {
        private const string Digits = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        /// <summary>
        /// Encodes the bytes as one big-endian number in base 58. Each leading zero byte becomes a
        /// leading '1'; the result is not padded otherwise.
        /// </summary>
        public static string EncodePlain(byte[] data)
        {
            var number = (byte[])data.Clone();
            var leadingZeros = 0;
            while (leadingZeros < number.Length && number[leadingZeros] == 0)
            {
                leadingZeros++;
            }

            var result = new StringBuilder();
            var start = leadingZeros;
            while (start < number.Length)
            {
                // Divide the number by 58 in place; the remainder is the next digit from the right.
                var remainder = 0;
                for (var i = start; i < number.Length; i++)
                {
                    var value = remainder * 256 + number[i];
                    number[i] = (byte)(value / 58);
                    remainder = value % 58;
                }
                result.Insert(0, Digits[remainder]);

                while (start < number.Length && number[start] == 0)
                {
                    start++;
                }
            }

            return new string('1', leadingZeros) + result;
        }
    }
}
