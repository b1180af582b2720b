/*
 * Defines an SmtpException subtype carrying a numeric code and message, plus static helpers that
 * return the result of a credentials-free call, Stream.CanWrite, and a certificate private-key
 * lookup.
 */
using System;
using System.IO;

using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    internal sealed class SecurityError : SmtpException
    {
        public SecurityError(int code, string message) : base(code, message) { }

        internal static int FreeCredentials<T0>(T0 handle, char b, short c) where T0 : SecHandle
        {
            return SecurityBase.FreeCredentialsHandle(handle);
        }

        internal static bool CanWriteStream<T0>(T0 stream, short b, int c) where T0 : Stream
        {
            return stream.CanWrite;
        }

        /// <summary>
        /// On success, keyHandle, keySpec and callerFree are filled in by the Windows call, and
        /// callerFree tells whether this caller must release the key handle.
        /// </summary>
        internal static bool AcquireCertificateKey(IntPtr certContext, int flags, ref IntPtr keyHandle, ref int keySpec, ref bool callerFree, short g, char h)
        {
            return WinSSL.CryptAcquireCertificatePrivateKey(certContext, flags, ref keyHandle, ref keySpec, ref callerFree);
        }
    }
}
