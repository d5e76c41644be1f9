/*
 * An exception type for a server that has no templates; its three constructors pass the message
 * and inner exception through to ApplicationException.
 */
using System;

namespace Brareza.Barcoder.Synchronization
{
	/// <summary>
	/// Custom Exception representing known error of attempting to sync to a server which does not have any templates.
	/// </summary>
	class SyncNoTemplatesAvailableException: ApplicationException
	{
		public SyncNoTemplatesAvailableException()
		{
		}

		public SyncNoTemplatesAvailableException( string message )
			:base( message )
		{
		}

		public SyncNoTemplatesAvailableException( string message, Exception innerException)
			: base( message, innerException )
		{
		}
	}
}
