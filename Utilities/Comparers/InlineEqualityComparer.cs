using System;
using System.Collections.Generic;

namespace Utilities.Comparers
{
    /// <summary>
    /// An equality comparer made of a function, for LINQ calls that take one (SequenceEqual,
    /// Distinct). All items share one hash code, so every pair reaches the function.
    /// </summary>
    public class InlineEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> m_Equals;

        public InlineEqualityComparer(Func<T, T, bool> equals)
        {
            m_Equals = equals;
        }

        public bool Equals(T x, T y)
        {
            return m_Equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
