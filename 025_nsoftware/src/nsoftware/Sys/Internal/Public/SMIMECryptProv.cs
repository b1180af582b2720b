/*
 * SMIMECryptProv holds one CryptoAPI provider handle in Prov. The constructor splits a provider
 * string into a name and a provider type with GetProvType, then calls CryptAcquireContext with a
 * null container name, which selects the default key container. Deref hands out the raw handle,
 * and Release frees it through CryptReleaseContext. The PROV_ constants and NTE_BAD_KEYSET name
 * the values that GetProvType and the constructor use as literals.
 */
namespace nsoftware.Sys.Internal.Public
{
    using System;

    public class SMIMECryptProv
    {
        /// <summary>
        /// Whether the first time lies after the second.
        /// </summary>
        internal static bool e(DateTime first, DateTime second, int reserved1, char reserved2)
        {
            return first > second;
        }

        private const uint NTE_BAD_KEYSET = 0x80090016;
        private const int PROV_DH_SCHANNEL = 0x12;
        private const int PROV_DSS = 3;
        private const int PROV_DSS_DH = 13;
        private const int PROV_EC_ECDSA_FULL = 0x10;
        private const int PROV_EC_ECDSA_SIG = 14;
        private const int PROV_EC_ECNRA_FULL = 0x11;
        private const int PROV_EC_ECNRA_SIG = 15;
        private const int PROV_FORTEZZA = 4;
        private const int PROV_INTEL_SEC = 0x16;
        private const int PROV_MS_EXCHANGE = 5;
        /// <summary>
        /// Zero until a context is acquired, and Zero again after Release.
        /// </summary>
        private IntPtr Prov = IntPtr.Zero;
        private const int PROV_REPLACE_OWF = 0x17;
        private const int PROV_RNG = 0x15;
        private const int PROV_RSA_AES = 0x18;
        private const int PROV_RSA_FULL = 1;
        private const int PROV_RSA_SCHANNEL = 12;
        private const int PROV_RSA_SIG = 2;
        private const int PROV_SPYRUS_LYNKS = 20;
        private const int PROV_SSL = 6;

        public IntPtr Deref()
        {
            return this.Prov;
        }

        public static uint GetProvType(ref string provider)
        {
            // Null or empty gives 1, the value of PROV_RSA_FULL; the same value is the fallback
            // for unknown names at the end.
            if (provider == null || string.Compare(provider, "") == 0)
            {
                return 1;
            }
            // A "name:type" string returns the number after the colon and cuts provider back to
            // the name, so "MyCSP:24" leaves provider as "MyCSP" and returns 24. A colon at index
            // 0 is ignored, and a suffix that does not parse as uint leaves provider whole for the
            // name checks below.
            int index = provider.IndexOf(':');
            if (index > 0)
            {
                try
                {
                    uint num = uint.Parse(provider.Substring(index + 1));
                    provider = provider.Substring(0, index);
                    return num;
                }
                catch (Exception)
                {
                }
            }
            // Names are matched ignoring case; both the Base and the Enhanced DSS and
            // Diffie-Hellman names map to 13, which is PROV_DSS_DH.
            if (string.Compare(provider, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
            {
                return 13;
            }
            if (string.Compare(provider, "Microsoft Base DSS Cryptographic Provider", true) == 0)
            {
                return 3;
            }
            if (string.Compare(provider, "Microsoft DH SChannel Cryptographic Provider", true) == 0)
            {
                return 0x12;
            }
            if (string.Compare(provider, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true) == 0)
            {
                return 13;
            }
            if (string.Compare(provider, "Microsoft Enhanced RSA and AES Cryptographic Provider", true) == 0)
            {
                return 0x18;
            }

            if (string.Compare(provider, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
            {
                return 12;
            }
            return 1;
        }

        public void Release()
        {
            // Clearing Prov after the release makes a second call do nothing.
            if (this.Prov != IntPtr.Zero)
            {
                WinSSL.CryptReleaseContext(this.Prov, 0);
                this.Prov = IntPtr.Zero;
            }
        }

        public SMIMECryptProv(string lpProvider) : this(lpProvider, 0)
        {
        }

        public SMIMECryptProv(string lpProvider, uint dwFlags)
        {
            uint provType = GetProvType(ref lpProvider);
            string pszContainer = null;
            this.Release();
            // With a null or empty provider nothing is acquired and Prov stays Zero, so no
            // exception is thrown.
            if ((lpProvider != null) && (string.Compare(lpProvider, "") != 0))
            {
                if (!WinSSL.CryptAcquireContext(ref this.Prov, pszContainer, lpProvider, provType, dwFlags))
                {
                    // The literal is NTE_BAD_KEYSET read as a signed int. Only that error leads to
                    // one retry with bit 8 added to dwFlags; any other failure, or a failed retry,
                    // throws.
                    if (RtlLib.GetLastError() == -2146893802)
                    {
                        if (!WinSSL.CryptAcquireContext(ref this.Prov, pszContainer, lpProvider, provType, 8 | dwFlags))
                        {
                            throw new NSSystemException("Could not acquire CSP.");
                        }
                    }
                    else
                    {
                        throw new NSSystemException("Could not acquire CSP.");
                    }
                }
            }
        }
    }
}
