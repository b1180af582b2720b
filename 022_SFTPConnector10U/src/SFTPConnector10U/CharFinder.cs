/*
 * Builds an RSA key from a .NET RSAParameters value. Each non-empty array among Exponent, Modulus,
 * D, P, Q and InverseQ is copied into the matching RsaKey field, then RsaKey.BuildKeys produces
 * the key objects. DP and DQ are never read, so when Exponent, D, P and Q are all present,
 * BuildKeys derives exponent1 and exponent2 itself.
 */
namespace SFTPConnector10U
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    internal sealed class CharFinder : RsaKey
    {
        public CharFinder(RSAParameters parameters, string provider)
        {
            try
            {
                // Null or zero-length arrays leave the field null. For example, parameters holding
                // only Modulus and Exponent leave privateExponent null, so BuildKeys produces a
                // public key and no private key.
                if ((parameters.Exponent != null) && (parameters.Exponent.Length > 0))
                {
                    base.publicExponent = new BigNumber(1, parameters.Exponent);
                }
                if ((parameters.Modulus != null) && (parameters.Modulus.Length > 0))
                {
                    this.modulus = new BigNumber(1, parameters.Modulus);
                }
                if ((parameters.D != null) && (parameters.D.Length > 0))
                {
                    this.privateExponent = new BigNumber(1, parameters.D);
                }
                if ((parameters.P != null) && (parameters.P.Length > 0))
                {
                    this.prime1 = new BigNumber(1, parameters.P);
                }
                if ((parameters.Q != null) && (parameters.Q.Length > 0))
                {
                    this.prime2 = new BigNumber(1, parameters.Q);
                }
                if ((parameters.InverseQ != null) && (parameters.InverseQ.Length > 0))
                {
                    this.coefficient = new BigNumber(1, parameters.InverseQ);
                }
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            // This call is outside the try, so a missing modulus or exponent reaches the caller
            // with BuildKeys' own message, not the decoding one.
            this.BuildKeys(provider);
        }

        /// <summary>
        /// text is cast to string, so a non-string argument throws InvalidCastException.
        /// </summary>
        internal static int IndexOf<T0>(T0 text, char value, short key1, short key2) where T0 : class
        {
            return ((string)(object)text).IndexOf(value);
        }

        internal static int LastIndexOf<T0>(T0 text, char value, int key1, short key2) where T0 : class
        {
            return ((string)(object)text).LastIndexOf(value);
        }

        internal sealed class EventBinding
        {
            internal WL listener;
            internal IRemoteEvents events;
        }
    }
}
