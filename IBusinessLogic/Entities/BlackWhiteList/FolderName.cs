/*
 * Holds one non-empty folder name usable only as an IBlackList entry; null, empty or whitespace
 * input throws ArgumentException.
 */
using System;

namespace IBusinessLogic.Entities.BlackWhiteList
{
    public class FolderName : IBlackList
    {
        public string Value { get; private set; }

        public FolderName(string foldername)
        {
            if (string.IsNullOrWhiteSpace(foldername)) throw new ArgumentException("The provided foldername may not be empty");

            Value = foldername;
        }
    }
}
