/*
 * Holds one non-empty file name usable as both an IBlackList and an IWhiteList entry; null, empty
 * or whitespace input throws ArgumentException.
 */
using System;

namespace IBusinessLogic.Entities.BlackWhiteList
{
    public class FileName : IBlackList, IWhiteList
    {
        public string Value { get; private set; }

        public FileName(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) throw new ArgumentException("The provided filename may not be empty");

            Value = filename;
        }
    }
}
