/*
 * Holds a loose set of public certificate and key fields with default values, plus two static
 * wrappers that call native certificate-store functions only when a pair of their arguments passes
 * an XOR check.
 */
using System;

namespace SmtpOpsu
{
  internal sealed class CertificateHelper
  {
    public byte[] Prime = (byte[]) null;
    public byte[] Remainder = (byte[]) null;
    public byte[] Wrapped = (byte[]) null;
    public byte[] Certificate = (byte[]) null;
    public uint Flags = 0;
    public int Counter = 0;
    public bool IsEnabled = true;
    public ulong Mask = 0;
    public ulong Handle = 0;
    public ulong[] Digests = (ulong[]) null;
    public ulong[] Tags = (ulong[]) null;
    public byte[] Payload = (byte[]) null;
    public uint[] Hashes = (uint[]) null;
    public int Offset = 0;
    public int Index = -1;

    internal static bool AddCertToStore(
      IntPtr b,
      IntPtr c,
      int d,
      char e,
      char h)
    {
      // Proceeds only when h XOR e equals 118; any other pair returns false without touching the
      // store.
      if ((h ^ e) - 118 != 0)
        return false;
      return nsoftware.Sys.Internal.Public.WinSSL.CertAddCertificateContextToStore(b, c, d);
    }

    internal static void SetCertProperty<T0, T1>(
      T0 b,
      T1 c,
      uint d,
      int e,
      IntPtr h,
      char j,
      int l)
      where T0 : class
      where T1 : class
    {
      // Returns silently unless j XOR l equals 123; b and c must be strings at run time because of
      // the casts below.
      if ((j ^ l) - 123 != 0)
        return;
      nsoftware.Sys.Internal.Public.CertMgrLib.CertSetCertificateContextProperty((string) (object) b, (string) (object) c, d, e, h);
    }
  }
}
