/*
 * FenriNor's RSA key byte layout, signing and checking, and the framework licence check, which
 * refuses while no valid licence is present.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FenriNor.Scanning;
using FenriNor.Security;
using Xunit;

namespace FenriNor.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void KeyBytesRoundTripAndSignaturesVerifyWithThePublicPart()
        {
            RSAParameters parameters;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                parameters = rsa.ExportParameters(true);

            byte[] privateKey = new RSAKey(parameters).ToByteArray(true);
            byte[] publicKey = new RSAKey(parameters).ToByteArray(false);
            Assert.Equal(579, privateKey.Length);
            Assert.Equal(131, publicKey.Length);
            Assert.Equal(parameters.Modulus, new RSAKey(privateKey).GetPrivate().Modulus);
            Assert.Equal(parameters.Q, new RSAKey(privateKey).GetPrivate().Q);
            Assert.Throws<InvalidOperationException>(() => new RSAKey(publicKey).GetPrivate());

            byte[] data = Encoding.UTF8.GetBytes("<license id=\"1\"/>");
            byte[] signature = RSAEncryption.SignData(data, privateKey);
            Assert.True(RSAEncryption.VerifyData(data, signature, publicKey));
            data[0] ^= 1;
            Assert.False(RSAEncryption.VerifyData(data, signature, publicKey));
            Assert.Null(RSAEncryption.SignData(data, publicKey));
        }

        [Fact]
        public void TheLicenceCheckRefusesAndComponentsDoNotStart()
        {
            // No licence file lies in the startup folder, and the built-in key is a placeholder.
            Assert.Throws<LicenseException>(() => FrameworkLicenseManager.Instance);
            Assert.Throws<LicenseException>(() => new ScanManager());
        }
    }
}
