using System;

namespace FenriNor
{
	// Represents a FenriNor exception.
	public class FrameworkException : System.ApplicationException
	{
		#region Constructors

		// Initializes a new instance of the FrameworkException class.
		public FrameworkException() { }
		
		// Initializes a new instance of the FrameworkException class.
		public FrameworkException(string message) : base(message) { }
		
		// Initializes a new instance of the FrameworkException class.
		public FrameworkException(string message, System.Exception innerException) :	
				base(message, innerException) { }

		#endregion
	}
}
