using System;

using FenriNor;

namespace FenriNor.Security
{
	// Represents a FenriNor Security exception.
	public class SecurityException : FrameworkException
	{
		#region Constructors

		// Initializes a new instance of the SecurityException class.
		public SecurityException() { }
		
		// Initializes a new instance of the SecurityException class.
		public SecurityException(string message) : base(message) { }
		
		// Initializes a new instance of the SecurityException class.
		public SecurityException(string message, System.Exception innerException) :	
				base(message, innerException) { }

		#endregion
	}
}
