/*
 * Holds RSA key parameters and converts them to and from a fixed-length byte form of 579 bytes for
 * a private key and 131 bytes for a public key. The byte form joins the fields at fixed offsets
 * with no length prefixes, so each field must have exactly the size shown, which fixes the modulus
 * at 128 bytes. GetPublic and ToByteArray(false) expose only the exponent and modulus.
 */
namespace FenriNor.Security
{
    using System;
    using System.Security.Cryptography;

    internal class RSAKey
    {
        private const int privateKeyLength = 579;
        private const int publicKeyLength = 131;

        /// <summary>
        /// Set only when private fields are present; GetPrivate and ToByteArray(true) refuse to
        /// work without it.
        /// </summary>
        private readonly bool isPrivateKey = false;
        protected RSAParameters parameters;

        /// <summary>
        /// A key of any other length matches neither branch, which leaves every parameter null and
        /// the key marked public.
        /// </summary>
        public RSAKey(byte[] key)
        {
            if (key.Length == privateKeyLength)
            {
                //  [d (128), dp (64), dq (64), exp (3), inverseq (64), modulus (128), p (64), q (64)] = 579
                // d 128
                byte[] d = new byte[128];
                Array.Copy(key, 0, d, 0, 128);
                this.parameters.D = d;

                // dp 64
                byte[] dp = new byte[64];
                Array.Copy(key, 128, dp, 0, 64);
                this.parameters.DP = dp;

                // dq 64
                byte[] dq = new byte[64];
                Array.Copy(key, 192, dq, 0, 64);
                this.parameters.DQ = dq;

                // exp 3
                byte[] exp = new byte[3];
                Array.Copy(key, 256, exp, 0, 3);
                this.parameters.Exponent = exp;

                // inverseq 64
                byte[] invq = new byte[64];
                // Offsets are the running sum of the field sizes: 128 + 64 + 64 + 3 = 259 for
                // InverseQ, and the last field, Q, starts at 515 and ends at 579.
                Array.Copy(key, 259, invq, 0, 64);
                this.parameters.InverseQ = invq;

                // modulus 128
                byte[] mod = new byte[128];
                Array.Copy(key, 323, mod, 0, 128);
                this.parameters.Modulus = mod;

                // p 64
                byte[] p = new byte[64];
                Array.Copy(key, 451, p, 0, 64);
                this.parameters.P = p;

                // q 64
                byte[] q = new byte[64];
                Array.Copy(key, 515, q, 0, 64);
                this.parameters.Q = q;

                this.isPrivateKey = true;
            }
            else if (key.Length == publicKeyLength)
            {
                // [exp (3), modulus (128)] = 131
                // exp 3
                byte[] exp = new byte[3];
                // The public form is just the exponent followed by the modulus, 3 + 128 = 131
                // bytes.
                Array.Copy(key, 0, exp, 0, 3);
                this.parameters.Exponent = exp;

                // modulus 128
                byte[] mod = new byte[128];
                Array.Copy(key, 3, mod, 0, 128);
                this.parameters.Modulus = mod;
            }
        }

        public RSAKey(RSAParameters parameters)
        {
            this.parameters = parameters;
            // A parameter set counts as private when D is present; the other private fields are
            // not checked.
            if (parameters.D != null)
            {
                this.isPrivateKey = true;
            }
        }

        public RSAParameters GetPrivate()
        {
            if (isPrivateKey)
            {
                return this.parameters;
            }
            else
            {
                // A public-only key throws here instead of returning parameters.
                throw new InvalidOperationException();
            }
        }

        public RSAParameters GetPublic()
        {
            // A fresh struct carrying only the exponent and modulus, so callers get no private
            // fields from it; the arrays themselves are shared, not copied.
            RSAParameters param = new RSAParameters();
            param.Exponent = this.parameters.Exponent;
            param.Modulus = this.parameters.Modulus;
            return param;
        }

        public byte[] ToByteArray(bool includePrivateKey)
        {
            // The public form is produced for either kind of key; Array.Copy throws if the
            // exponent or modulus is shorter than 3 or 128 bytes.
            if (!includePrivateKey)
            {
                byte[] keyArr = new byte[publicKeyLength];
                Array.Copy(this.parameters.Exponent, 0, keyArr, 0, 3);
                Array.Copy(this.parameters.Modulus, 0, keyArr, 3, 128);
                return keyArr;
            }
            else if (includePrivateKey && isPrivateKey)
            {
                byte[] keyArr = new byte[privateKeyLength];

                Array.Copy(this.parameters.D, 0, keyArr, 0, 128);
                Array.Copy(this.parameters.DP, 0, keyArr, 128, 64);
                Array.Copy(this.parameters.DQ, 0, keyArr, 192, 64);
                Array.Copy(this.parameters.Exponent, 0, keyArr, 256, 3);
                Array.Copy(this.parameters.InverseQ, 0, keyArr, 259, 64);
                Array.Copy(this.parameters.Modulus, 0, keyArr, 323, 128);
                Array.Copy(this.parameters.P, 0, keyArr, 451, 64);
                Array.Copy(this.parameters.Q, 0, keyArr, 515, 64);

                return keyArr;
            }
            else
            {
                throw new SecurityException("Invalid RSA Private Key.");
            }
        }

        public bool IsPrivateKey
        {
            get
            {
                return this.isPrivateKey;
            }
        }
    }
}
