/*
 * Static pass-throughs that forward to SSLSockFilter.SaveExtra and
 * CertLib.GetSubjectPublicKeyInfo; both methods ignore their trailing key1 and key2 arguments.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu {

internal sealed class CertificateHelper2 : SignatureAlgorithm {
  public CertificateHelper2() {
  }

  internal static void SaveExtraData(byte[] data, SecBuffer[] buffers, ref int length, int key1, short key2) {
    SSLSockFilter.SaveExtra(data, buffers, ref length);
  }

  internal static CERT_PUBLIC_KEY_INFO GetPublicKeyInfo(IntPtr certContext, int key1, short key2) {
    return CertLib.GetSubjectPublicKeyInfo(certContext);
  }
}
}
