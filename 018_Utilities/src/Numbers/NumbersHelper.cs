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
    }
}
