/*
 * Base for authentication mechanisms whose subclasses turn user, password and token into a
 * response string. Variant starts at -1, meaning no extra encoding, until SetVariant sets it. The
 * two static helpers forward to File.Open and a certificate-store add and ignore their key
 * arguments.
 */
using System;
using System.IO;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
  internal abstract class AuthMechanism
  {
    protected internal int Variant;

    public abstract string BuildResponse(string user, string password, string token);

    public void SetVariant(int c)
    {
      this.Variant = c;
    }

    protected AuthMechanism()
    {
      this.Variant = -1;
    }

    internal static FileStream OpenFileStream<T>(T path, FileMode mode, FileAccess access, FileShare share, int key1, short key2) where T : class
    {
      return File.Open(path as string, mode, access, share);
    }

    internal static void AddCertificate(IntPtr store, IntPtr certificate, int disposition, short key1, int key2)
    {
      CertLib.AddCertificateToStore(store, certificate, disposition);
    }
  }
}
