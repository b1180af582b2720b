/*
 * Wraps creation of a native certificate context: CreateCertificateHandle passes the pointer
 * argument, the byte buffer and its length to WinSSL.CertCreateCertificateContext and returns the
 * handle that call produces.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace EltaFen {
internal  sealed class CertificateContextHandle : AsnBinary
  {

    public CertificateContextHandle()
    {
    }

    internal static nint CreateCertificateHandle(
     int ptrCert,
      byte[] p,
      int n,
      char A_3,
      char A_4)
    {
      return WinSSL.CertCreateCertificateContext(ptrCert, p, n);
    }
}
}
