/*
 * Sets up an algorithm identifier whose OID is the PKCS #1 MGF1 mask-generation identifier and
 * whose parameters are a SHA-1 digest identifier. It also nests a CipherState holder for symmetric
 * cipher settings.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    internal sealed class SignerInfo : SignatureAlgorithm
    {
        internal DigestAlgorithmIdentifier2 DigestAlgorithm = new DigestAlgorithmIdentifier2();
        public SignerInfo()
        {
            Identifier.Oid = "1.2.840.113549.1.1.8";
            Parameters = this.DigestAlgorithm;
            this.DigestAlgorithm.Parameters.SetAllowEmpty(false);
            this.DigestAlgorithm.Identifier.Oid = "1.3.14.3.2.26";
        }

        internal static int QueryConnectionInfo<T0>(T0 handle, ref SecPkgContext_ConnectionInfo info, char keyA, short keyB) where T0 : SecHandle
        {
            // The handle is cast back to SecHandle before the query, and the query's return code
            // is passed through unchanged.
            return SSLSockFilter.QueryContextAttributes((SecHandle)handle, ref info);
        }

        internal sealed class CipherState
        {
            internal byte[] Key;
            internal byte[] InitializationVector;
            internal bool IsEncryptor;
            internal int BlockSize;
            internal int FeedbackSize;
            internal PaddingMode Padding;
            internal int BufferOffset;
            internal byte[] Buffer;
            internal CipherState()
            {
            }
        }
    }
}
