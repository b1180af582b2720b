/*
 * Passes store, name and data to CertLib.FindCert and returns the handle it gives back. A non-null
 * name whose type is not String fails the cast.
 */
using System;

namespace SmtpOpsu
{
    internal sealed class CertificateLookup
    {
        internal static IntPtr FindCertificate<T0>(IntPtr store, T0 name, byte[] data, int seed, char check) where T0 : class
        {
            IntPtr handle = nsoftware.Sys.Internal.Public.CertLib.FindCert(store, (String)(object)name, data);
            return handle;
        }
    }
}
