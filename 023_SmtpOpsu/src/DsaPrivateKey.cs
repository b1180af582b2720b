/*
 * Builds a DSA private key from .NET DSAParameters: each non-empty component (P, Q, G, Y, X)
 * becomes a BigNum on the key, and BuildKey from the base class then builds the key with the
 * password. CipherState only holds cipher settings.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal sealed class DsaPrivateKey : DsaKeyBase
    {
        public DsaPrivateKey(DSAParameters k, string password)
        {
            try
            {
                // Null or empty arrays are skipped, which leaves that component unset; any
                // conversion failure is rethrown as SmtpException 280.
                if (k.P != null && k.P.Length > 0) { Prime = new BigNum(1, k.P); }
                if (k.Q != null && k.Q.Length > 0) { SubPrime = new BigNum(1, k.Q); }
                if (k.G != null && k.G.Length > 0) { Generator = new BigNum(1, k.G); }
                if (k.Y != null && k.Y.Length > 0) { PublicValue = new BigNum(1, k.Y); }
                if (k.X != null && k.X.Length > 0) { PrivateValue = new BigNum(1, k.X); }
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            BuildKey(password);
        }

        internal sealed class CipherState
        {
            internal int BlockSize;
            internal int Rounds;
            internal int Mode;
            internal int Padding;
            internal HmacBase Header;
            internal byte[] Iv;
            internal SymmetricAlgorithm Algorithm;
            internal ICryptoTransform Transform;
            internal int Offset;
        }
    }
}
