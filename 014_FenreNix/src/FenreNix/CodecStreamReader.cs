using System;

namespace FenreNix {
    /// <summary>
    /// A read-only .NET stream over a decompressing input stream; closing it closes that stream.
    /// </summary>
    internal sealed class CodecStreamReader : BlockCipherStream {
        internal static int l(IntPtr certContext, int key1, int key2) {
            return nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateContext(certContext);
        }

        internal CodecStreamReader(CompressionInputStream input) : base(input) {
        }
    }
}
