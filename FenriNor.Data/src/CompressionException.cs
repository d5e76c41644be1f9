using System;

namespace FenriNor.Data
{
    /// <summary>
    /// Compression Exception
    /// </summary>
    public class CompressionException : FrameworkException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public CompressionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">The cause inner exception.</param>
        public CompressionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
