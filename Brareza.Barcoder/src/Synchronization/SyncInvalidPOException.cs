/*
 * Exception for an invalid purchase order during sync; SyncProgressState shows a dedicated message
 * for it.
 */
using System;

namespace Brareza.Barcoder.Synchronization
{
   internal class SyncInvalidPOException : ApplicationException
   {
      public SyncInvalidPOException()
      {
      }
      public SyncInvalidPOException( string message )
         : base( message )
      {
      }
   }
}
