/*
 * Exception raised for synchronization failures; its three constructors pass the message and inner
 * exception on to ApplicationException.
 */
using System;

namespace Brareza.Barcoder.Synchronization
{
   internal class SynchronizationException : ApplicationException
   {
      public SynchronizationException()
      {
      }
      public SynchronizationException( string message )
         : base( message )
      {
      }
      public SynchronizationException( string message, Exception innerException )
         : base( message, innerException )
      {
      }
   }
}
