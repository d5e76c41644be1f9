/*
 * Stands in for the platform's exception (Brareza.NS.Exceptions.AeXException) made with its cause.
 */
using System;

namespace Brareza.NS.Exceptions
{
    public partial class AeXException
    {
        public AeXException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
