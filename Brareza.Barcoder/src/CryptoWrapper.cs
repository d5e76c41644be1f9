/*
 * Checks license signatures against the RSA public key of a certificate that is embedded as a
 * resource. VerifySignature decodes both base64 inputs, obtains the key through GetPublicKey, and
 * verifies the data with SHA1. It answers false when no RSA key can be obtained.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Brareza.Barcoder.CYDETORLicensing;

namespace Brareza.Barcoder
{
   public static class CryptoWrapper
   {
      private const string Algorithm = "SHA1";
      private const string ContainerName = "LicensingSolution";

      private static X509Certificate2 GetPublicKeyFromFile()
      {
         return new X509Certificate2( CYDETORLicensing.PKI.LicensingSolution_DLK );
      }

      private static RSACryptoServiceProvider GetPublicKey()
      {
         X509Certificate2 cert = GetPublicKeyFromFile();
         if ( cert == null )
         {
            return null;
         }

         // The as cast yields null when the key is not an RSACryptoServiceProvider, and
         // VerifySignature turns that into false.
         return cert.PublicKey.Key as RSACryptoServiceProvider;
      }

      // open certificate from local machine

      private static X509Certificate2 GetCertificateFromkeyStore()
      {
         X509Store store = new X509Store( StoreName.My, StoreLocation.LocalMachine );
         store.Open( OpenFlags.ReadOnly );

         try
         {
            // Matches certificates whose subject name contains ContainerName. Because validOnly is
            // false, expired or untrusted ones count as well. Only the first match is returned.
            X509Certificate2Collection certificates = store.Certificates.Find( X509FindType.FindBySubjectName,
                                                                               ContainerName, false );
            if ( certificates.Count > 0 )
            {
               return certificates[0];
            }

            return null;
         }
         finally
         {
            // The finally block closes the store on every path, including when a match is returned
            // early or Find throws.
            store.Close();
         }
      }

      // Verify signatures w/ public key

      public static bool VerifySignature( string b64message, string b64signature )
      {
         // convert data to be verified into byte 
         byte[] signature = Convert.FromBase64String( b64signature );
         // Bad base64 in either argument throws FormatException here, before any key is loaded.
         byte[] data = Convert.FromBase64String( b64message );

         // retrieve public key from file
         RSACryptoServiceProvider publicKey = GetPublicKey();
         if ( publicKey == null )
         {
            return false;
         }

         // MapNameToOID turns "SHA1" into its OID, so VerifyData hashes data with SHA1 before
         // checking the signature against it.
         return publicKey.VerifyData( data, CryptoConfig.MapNameToOID( Algorithm ), signature );
      }

   }
}
