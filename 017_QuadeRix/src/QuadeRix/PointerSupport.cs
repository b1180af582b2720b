using System;

namespace QuadeRix {
    internal sealed class PointerSupport : ProtocolChannel {
        public PointerSupport(object first, object second) : base(first, second) {
        }

        // The component's SSL client certificate and accepted server certificate.
        public CertificateRecord GetKeyInfoCertificate() { return GetSslCertificate(); }
        public void SetKeyInfoCertificate(CertificateRecord certificate) { SetSslCertificate(certificate); }
        public CertificateRecord GetAcceptCertificate() { return GetTrustedCertificate(); }
        public void SetAcceptCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }

        /// <summary>
        /// Returns 15 instead of the pointer value unless key XOR salt equals 107.
        /// </summary>
        internal static long PointerToLong(ref IntPtr pointer, char key, short salt) {
            if ((key ^ salt) - 107 == 0) {
                return pointer.ToInt64();
            }
            return 15L;
        }

        /// <summary>
        /// Returns null unless key XOR salt equals 6.
        /// </summary>
        internal static byte[] GetDerEncoded(nint handle, int key, char salt) {
            if ((key ^ salt) - 6 == 0) {
                return nsoftware.Sys.Internal.Public.CertLib.GetDEREncoded(handle) as byte[];
            }
            return null;
        }
    }
}
