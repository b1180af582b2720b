/*
 * Opens a certificate store through WinSSL.CertOpenStore with provider value 10, flags a and store
 * name b, and returns the native handle; when that handle compares equal to zero it throws
 * SftpException2 code 271, whose text includes the formatted last system error.
 */
using System;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace SFTPConnector10U {
    internal sealed class CertStoreOpener
    {
        internal static nint OpenCertStore(int a, string b)
        {
            nint c = WinSSL.CertOpenStore(10, 0, IntPtr.Zero, a, b);
            object d;
            nint e;
            if (HandleValidator.AreHandlesEqual(c, IntPtr.Zero, 1007, 978))
                {
                d = StringJoiner.JoinStrings<string, string>("Cannot open certificate store: ", NSSystem.FormatLastError(), 275, 'š');
                throw new SftpException2(271, d as string);
                }
            e = c;
return e;
        }
    }
}
