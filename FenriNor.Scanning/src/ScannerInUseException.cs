/*
 * A distinct ApplicationException type that callers can catch separately; its three constructors
 * forward the message and inner exception to the base unchanged.
 */
using System;

namespace FenriNor.Scanning
{
    public class ScannerInUseException : ApplicationException
    {
        public ScannerInUseException()
            : base()
        {
        }

        public ScannerInUseException(string message)
            : base(message)
        {
        }


        public ScannerInUseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
