using System;

namespace Utilities.Numbers
{
    /// <summary>
    /// Number helpers shared by the parts.
    /// </summary>
    public static class NumbersHelper
    {
        private static readonly Random m_Random = new Random();

        /// <summary>
        /// A random number from min up to and including max.
        /// </summary>
        public static int GetRandomNumber(int min, int max)
        {
            lock (m_Random)
            {
                return m_Random.Next(min, max + 1);
            }
        }

        /// <summary>
        /// Whether the text is a whole number without sign: one or more of the digits 0 to 9.
        /// </summary>
        public static bool IsNumeric(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            foreach (char character in text)
            {
                if (character < '0' || character > '9')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
