/*
 * Holds a CryptoAPI provider context in context.b and a key handle. AcquireContext releases
 * anything held, maps the provider name to a type and acquires a new context, retrying once with
 * an extra flag on one specific error; GenerateKey and ImportKey then set the key handle against
 * that context. Release, also run by the finalizer, frees the context and then the key.
 */
using System;
using System.IO;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    sealed class CryptoProvider
    {
        private IntPtr keyHandle = IntPtr.Zero;

        internal sealed class DigestBuffer
        {
            internal uint[] Words;

            internal int HighWord;

            internal int LowWord;
        }

        private Pt.ah context
          = new Pt.ah();

        internal CryptoProvider()
        {
            this.context.b = IntPtr.Zero;
            this.keyHandle = IntPtr.Zero;
        }

        ~CryptoProvider()
        {
            this.Release();
        }

        internal IntPtr GetHandle()
        {
            return this.context.b;
        }

        internal void Release()
        {
            this.ReleaseContext();
            this.DestroyKey();
        }

        /// <summary>
        /// Releases only when Keccak256.CompareHandles returns true for the handle against
        /// IntPtr.Zero, then resets the field to IntPtr.Zero; DestroyKey works the same way.
        /// </summary>
        private void ReleaseContext()
        {
            if (Keccak256.CompareHandles(this.context.b, IntPtr.Zero,
              '\u033F',
              '\u0345'))
            {
              WinSSL.CryptReleaseContext(this.context.b,
                0);
              this.context.b = IntPtr.Zero;
            }
        }

        private void DestroyKey()
        {
            if (Keccak256.CompareHandles(this.keyHandle, IntPtr.Zero, '\u0136',
              '\u014C'))
            {
              WinSSL.CryptDestroyKey(this.keyHandle);
              this.keyHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A null or empty name gives 1. "Name:24" returns 24 and, through ref, cuts the name to
        /// "Name"; the colon must not be the first character. If that conversion throws, the full
        /// name goes through the list below, and an unmatched name gives 1.
        /// </summary>
        public static uint GetProviderType(ref string providerName)
        {
            if (CertificateCodec.IsNullOrEmpty(providerName))
              return 1;
            else
            {
              int colon = EdiElementNode2.IndexOfChar(providerName, ':', 909,
                920);
              if (colon > 0)
              {
                try
                {
                  uint providerType = RsaPublicKeySpec.ParseUnsigned(SubstringHelper.GetSubstring(providerName, colon + 1,
                    723, 698), '\u03FB', 1006);
                  providerName = PatternScanner.ExtractSubstring(providerName, 0, colon,
                    472, 410);
                  return providerType;
                }
                catch (Exception) { }
              }
              // Names are compared with the ignore-case argument set to true; "Microsoft Enhanced
              // RSA and AES Cryptographic Provider", for example, gives 24.
              if
                (SspiNative.CompareText(
                providerName,
                "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider",
                true,
                68,
                106) == 0)
                return 13;
              if
                (SspiNative.CompareText(
                providerName,
                "Microsoft Base DSS Cryptographic Provider",
                true,
                994,
                972) == 0)
                return 3;
              if
                (SspiNative.CompareText(
                providerName,
                "Microsoft DH SChannel Cryptographic Provider",
                true,
                144,
                190) == 0)
                return 18;
              if
                (SspiNative.CompareText(
                 providerName,
                 "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider",
                 true, 780,
                 802) == 0)
                return 13;
              if
                (SspiNative.CompareText(
                providerName,
                "Microsoft Enhanced RSA and AES Cryptographic Provider",
                true,
                216,
                246) == 0)
                return 24;
              if
                (string.Compare(providerName,
                  "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
                return 12;
              return 1;
            }
        }

        internal void AcquireContext(string providerName, string container)
        {
            this.AcquireContextWithFlags(providerName, container, 0);
        }

        /// <summary>
        /// Release comes first so earlier handles are freed rather than overwritten; an empty name
        /// becomes null, and a ":type" suffix may be stripped before acquiring.
        /// </summary>
        internal void AcquireContextWithFlags(string providerName, string container,
          uint flags)
        {
            this.Release();
            if ((providerName != null) && (HashDeriveBytes.GetStringLength(providerName, '\u013A',
              '\u0129') == 0))
              providerName = null;
            uint providerType = CryptoProvider.GetProviderType(ref providerName);
            if
              (
              !WinSSL.CryptAcquireContext(ref this.context.b, container, providerName, providerType, flags))
            {
              // With flag 16 set, a failure throws nothing. Otherwise one specific last-error code
              // earns a single retry with flag 8 added, whose failure throws code 221 "Could not
              // create new keyset"; other errors throw code 221 "Could not acquire CSP".
              if ((flags & 16) != 16)
              {
                if (-2146893802 == NSSystem.GetLastError())
                {
                  if
                    (
                    !WinSSL.CryptAcquireContext(ref this.context.b, container, providerName, providerType, 8 | flags))
                    throw new ConnectorException2(221,
                      As2Exception.FormatMessage("Could not create new keyset: {0}",
                      NSSystem.FormatLastError(), 477,
                      505));
                }
                else
                  throw new ConnectorException2(221, As2Exception.FormatMessage("Could not acquire CSP: {0}",
                    NSSystem.FormatLastError(),
                    192, 228));
              }
            }
        }

        internal void GenerateKey(int algorithmId, uint keyLength)
        {
            this.GenerateKeyWithFlags(algorithmId, keyLength, 1);
        }

        /// <summary>
        /// The length fills the upper 16 bits and the flags the lower: 2048 with flags 1 gives
        /// 0x08000001. GenerateKey passes flags 1; the context must already be acquired.
        /// </summary>
        internal void GenerateKeyWithFlags(int algorithmId, uint keyLength, int flags)
        {
            if
              (!WinSSL.CryptGenKey(this.context.b, algorithmId, keyLength << 16
              | ((uint)(flags)), ref this.keyHandle))
              throw new ConnectorException2(222, "Could not generate key.");
        }

        /// <summary>
        /// Imports the whole blob with IntPtr.Zero as the import key; failure throws AddressParser
        /// with the last system error.
        /// </summary>
        internal void ImportKey(byte[] keyBlob, uint flags)
        {
            if
              (!WinSSL.CryptImportKey(this.context.b, keyBlob, keyBlob.Length, IntPtr.Zero, flags,
              ref this.keyHandle))
              throw new AddressParser(NSSystem.GetLastError(), "Could not import key.");
        }

        /// <summary>
        /// Key and check are ignored; a T0 that is not a string hands File.OpenText a null path,
        /// which throws.
        /// </summary>
        internal static StreamReader OpenReader<T0>(T0 path, int key,
          short check) where T0 : class
        {
            return File.OpenText(path as string);
        }
    }
}
