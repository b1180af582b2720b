/*
 * Opens a native certificate store by name with the given flags and returns its handle; a zero
 * handle becomes a Command error carrying the system's last-error text.
 */
using System;
using nsoftware.Sys.Internal.Public;
namespace XmlOpsu
{
    internal sealed class CertificateStore2
    {
        internal static IntPtr OpenStore(int flags, string storeName)
        {
            IntPtr ph = Pkcs12KeyDerivation.OpenCertStore(10, 0, IntPtr.Zero, flags, storeName, 170, 233);
            if (ph == IntPtr.Zero) {
                string msg = "Cannot open certificate store: " + WideDecryptor.FormatLastErrorText(391, 475);
                throw new Command(271, msg);
            }
            IntPtr res = ph;
            return res;
        }
    }
}
