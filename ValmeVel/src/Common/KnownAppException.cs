/*
 * Serializable ApplicationException with the usual constructor set, plus overloads that build the
 * message with String.Format from a format string and arguments. It declares no fields, so it
 * carries only a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ValmeVel.Common
{
    [Serializable]
    public class KnownAppException : ApplicationException
    {
        public KnownAppException()
        {
        }

        public KnownAppException(string message)
            : base(message)
        {
        }

        public KnownAppException(string format, params object[] args)
            : base(String.Format(format, args))
        {
        }

        public KnownAppException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public KnownAppException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor required for a [Serializable] exception; it restores only
        /// base state because the class adds none.
        /// </summary>
        protected KnownAppException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
