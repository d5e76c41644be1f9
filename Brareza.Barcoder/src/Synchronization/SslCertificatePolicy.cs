/*
 * Decides, through System.Net's ICertificatePolicy hook, whether an HTTPS connection that reports
 * a certificate problem may go on. Certificates with no error pass at once. Otherwise the problem
 * is logged, and a certificate whose hash equals the last one a listener accepted passes without
 * asking again. Any other certificate goes to the UntrustedCertificateReceived listeners: only an
 * Accept set to true lets it through, and it then becomes the remembered certificate.
 */
using System;
using System.Net;
using D = System.Diagnostics;
using S = System.Security.Cryptography.X509Certificates;

namespace Brareza.Barcoder.Synchronization
{
   /// <summary>
   /// Certificate policy which allows self-certificate web requests and raises an event that allows other code to accept
   /// or reject self-signed certificates.
   /// Accepted certificates are cached until the certificate values change.
   /// </summary>
   /// <remarks>
   /// Use sparingly, because assigning a custom permission policy to <see cref="ServicePointManager"/> is not documented in any 
   /// way to work fully with multi-threaded environments. Could lead to unexpected and unnecessary security risks.
   /// </remarks>
   public class SslCertificatePolicy : ICertificatePolicy
   {
      /// <summary>
      /// Base64 of the last accepted certificate hash. It is static and holds a single value, so it
      /// is shared by every instance. Accepting a second certificate therefore makes the first one
      /// prompt again.
      /// </summary>
      private static string lastAcceptedSSLCertificateHash;

      /// <summary>
      /// Gets called up to raise an event when an invalid SSL server certificate is received. Event listeners may decide to
      /// allow the connection to continue by setting <see cref="UntrustedCertificateReceivedEventArgs.Accept"/> to true.
      /// </summary>
      public event EventHandler<UntrustedCertificateReceivedEventArgs> UntrustedCertificateReceived;

      /// <summary>
      /// Checks validation results and permits problems already accepted by the user.
      /// </summary>
      public bool CheckValidationResult( ServicePoint srvPoint, S.X509Certificate certificate, WebRequest request, int certificateProblem )
      {
         // The raw problem code is cast only for the comparison and the log; a code with no enum
         // name is logged as its number.
         CertificateProblem problem = (CertificateProblem) certificateProblem;
         if ( problem == CertificateProblem.None )
            return true;

         // request may be null, so the URI is read conditionally and can appear empty in the log.
         Uri requestUri = request == null ? null : request.RequestUri;
         // Raise an event to allow the client to react to this unexpected certificate
         LogFile.Write( "Synchronization", string.Format( "SSL certificate error {0} received from URL '{1}'", problem, requestUri ) );

         // Comparing hash text rather than certificate objects lets the same certificate pass
         // again on later connections.
         string certHash = Convert.ToBase64String( certificate.GetCertHash() );
         if ( certHash == lastAcceptedSSLCertificateHash )
            return true;

         UntrustedCertificateReceivedEventArgs args = new UntrustedCertificateReceivedEventArgs( certificate, requestUri );
         // Copying the delegate to a local means a listener that unsubscribes between the null
         // check and the call cannot cause a null invocation.
         EventHandler<UntrustedCertificateReceivedEventArgs> eventHandler = UntrustedCertificateReceived;
         if ( eventHandler != null )
         {
            eventHandler( this, args );
            // All listeners see the same args, so with several listeners the last one to set
            // Accept decides.
            if ( args.Accept )
            {
               lastAcceptedSSLCertificateHash = certHash;
               return true;
            }
         }

         // Rejects the connection when there are no listeners or none accepted.
         return false;
      }

      /// <summary>
      /// Event arguments class for <see cref="SslCertificatePolicy.UntrustedCertificateReceived"/> event.
      /// </summary>
      public class UntrustedCertificateReceivedEventArgs : EventArgs
      {
         /// <summary>
         /// Creates a new instance of this class with both set properties.
         /// </summary>
         /// <param name="certificate">The certificate.</param>
         /// <param name="url">The requested URL.</param>
         public UntrustedCertificateReceivedEventArgs( S.X509Certificate certificate, Uri url ) : this( certificate, url, false )
         {
         }

         /// <summary>
         /// Creates a new instance of this class with all set properties.
         /// </summary>
         /// <param name="certificate">The certificate.</param>
         /// <param name="url">The requested URL.</param>
         /// <param name="accept"><see langword="true"/> to continue connection to an otherwise not trusted host; <see langword="false"/> otherwise.</param>
         public UntrustedCertificateReceivedEventArgs( S.X509Certificate certificate, Uri url, bool accept )
         {
            Certificate = certificate;
            Url = url;
            // The two-argument constructor passes false, so a listener must set Accept explicitly
            // to let a connection through.
            Accept = accept;
         }

         /// <summary>
         /// Gets or sets a value that determines whether to continue the connection to an otherwise not trusted host.
         /// </summary>
         public bool Accept { get; set; }

         /// <summary>
         /// Gets the certificate.
         /// </summary>
         public S.X509Certificate Certificate { get; protected set; }

         /// <summary>
         /// Gets the requested URL.
         /// </summary>
         public Uri Url { get; protected set; }
      }
   }
}
