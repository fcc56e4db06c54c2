/*
 * Two black list wild card entries that reject null, empty or whitespace text but store it
 * differently.
 */
using System;

namespace IBusinessLogic.Entities.BlackWhiteList
{
    public class WildCardStart : IBlackList
    {
        public string Value { get; private set; }

        public WildCardStart(string wildCard)
        {
            if (string.IsNullOrWhiteSpace(wildCard)) throw new ArgumentException("The provided wild card may not be empty");

            Value = wildCard;
        }
    }

    public class WildCardEnd : IBlackList
    {
        public string Value { get; private set; }

        public WildCardEnd(string wildCard)
        {
            if (string.IsNullOrWhiteSpace(wildCard)) throw new ArgumentException("The provided wild card may not be empty");
            
            // Only leading asterisks are removed, so "*.tmp" is stored as ".tmp"; WildCardStart
            // keeps its text unchanged.
            Value = wildCard.TrimStart('*');
        }
    }
}
