/*
 * An ApplicationException that carries a LicenseExceptionType alongside the message and any inner
 * exception, so a catch block can branch on the kind of failure. The constructors that take no
 * type leave ExceptionType at the enum's default value.
 */
namespace Brareza.Barcoder.Synchronization
{
   using System;

   internal class SyncLicenseException : ApplicationException
   {
      /// <summary>
      /// Readonly, so it is set only by the two constructors that take a type.
      /// </summary>
      private readonly LicenseExceptionType m_ExceptionType;

      public LicenseExceptionType ExceptionType
      {
         get
         {
            return m_ExceptionType;
         }
      }

      public SyncLicenseException()
      {
      }

      public SyncLicenseException(string message)
         : base(message)
      {
      }

      public SyncLicenseException(string message, LicenseExceptionType exceptionType)
         : base(message)
      {
         m_ExceptionType = exceptionType;
      }

      public SyncLicenseException(string message, Exception innerException)
         : base(message, innerException)
      {
      }

      public SyncLicenseException(string message, Exception innerException, LicenseExceptionType exceptionType)
         : base(message, innerException)
      {
         m_ExceptionType = exceptionType;
      }
   }
}
