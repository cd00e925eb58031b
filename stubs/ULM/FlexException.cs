// Stand-in for the FlexNet licensing library's error, which can't be had here.
using System;

namespace ULM.FlexNet
{
    public class FlexException : Exception
    {
        public FlexException(string message, string errorName) : base(message)
        {
            ErrorName = errorName;
        }

        public string ErrorName { get; }
    }
}
