// Stands in for the equation tokenizer of QuickConverter (namespace QuickConverter), which no registry here
// serves. The program's views hold no QuickConverter bindings, so nothing parses an equation: the namespaces
// given are only kept.
using System;
using System.Collections.Generic;

namespace QuickConverter
{
    public static class EquationTokenizer
    {
        private static readonly List<string> m_Namespaces = new List<string>();

        /// <summary>
        /// Makes the types of the given type's namespace known to the equations.
        /// </summary>
        public static void AddNamespace(Type type)
        {
            lock (m_Namespaces)
            {
                if (!m_Namespaces.Contains(type.Namespace))
                {
                    m_Namespaces.Add(type.Namespace);
                }
            }
        }
    }
}
