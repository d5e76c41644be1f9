/*
 * Stands in for the platform's own exception type (Brareza.NS.Exceptions.AeXException).
 */
using System;

namespace Brareza.NS.Exceptions
{
    public partial class AeXException : Exception
    {
        public AeXException(string message) : base(message)
        {
        }
    }
}
