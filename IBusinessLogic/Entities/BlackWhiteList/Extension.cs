/*
 * Holds one non-empty extension usable as both an IBlackList and an IWhiteList entry; null, empty
 * or whitespace input throws ArgumentException.
 */
using System;

namespace IBusinessLogic.Entities.BlackWhiteList
{
    public class Extension : IBlackList, IWhiteList
    {
        public string Value { get; private set; }

        public Extension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension)) throw new ArgumentException("The provided extension may not be empty");

            Value = extension;
        }
    }
}
