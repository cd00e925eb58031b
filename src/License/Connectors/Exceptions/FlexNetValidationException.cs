/*
 * An exception that carries a FlexNet error code string alongside its message and inner exception,
 * creatable only inside this assembly.
 */
using System;

namespace Rendario.Applications.Perseus.Licensing.License.Connectors.Exceptions
{
    internal class FlexNetValidationException : Exception
    {
        public string ErrorCode { get; private set; }

        internal FlexNetValidationException(string message, string errorCode, Exception e) : base(message,e)
        {
            ErrorCode = errorCode;
        }
    }
}
