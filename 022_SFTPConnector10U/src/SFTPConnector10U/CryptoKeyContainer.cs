/*
 * Wraps a CryptoAPI provider context and one key handle for the WinSSL interop calls.
 * AcquireContext first releases any held handles, maps the provider name to a provider type and
 * opens the context. GenerateKey or ImportKey then fill keyHandle from that context. Release, also
 * run by the finalizer, frees the context before destroying the key, and each step zeroes its
 * handle so that a second call skips the native call.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U {
    internal sealed class CryptoKeyContainer
    {
        private nint keyHandle;

        /// <summary>
        /// The context handle lives in a field of this holder so it can be passed by ref to
        /// CryptAcquireContext.
        /// </summary>
        private XteaEncryptor.NativeHandleHolder handleHolder = new XteaEncryptor.NativeHandleHolder();
        internal CryptoKeyContainer()
        {
            CryptoKeyContainer b = this;
            nint a = IntPtr.Zero;
            b.handleHolder.Handle = a;
            keyHandle = IntPtr.Zero;
            
        }

        ~CryptoKeyContainer()
        {
            this.Release();
        }

        internal nint GetHandle()
        {
            nint a = handleHolder.Handle;
            return a;
        }

        internal void Release()
        {
            ReleaseContext();
            DestroyKey();
        }

        private void ReleaseContext()
        {
            if ( CachedSession.AreHandlesDifferent(handleHolder.Handle, 0, 213, '\u0091'))
                {
                WinSSL.CryptReleaseContext.Invoke(handleHolder.Handle, 0);
                CryptoKeyContainer c = this;
                nint b = IntPtr.Zero;
                c.handleHolder.Handle = b;
                }
        }

        private void DestroyKey()
        {
            if ( CachedSession.AreHandlesDifferent(keyHandle, 0, 147, '×'))
                {
                WinSSL.CryptDestroyKey.Invoke(keyHandle);
                keyHandle = 0;
                }
        }

        /// <summary>
        /// Returns the provider type for a provider name and rewrites a when it carries an explicit
        /// type. A name with a colon after its first character, such as "My CSP:24", yields 24 and
        /// leaves a as "My CSP". Otherwise, or when the text after the colon fails to parse, a few
        /// known provider names are compared; any other name, null or empty, gives 1.
        /// </summary>
        public static uint ProviderTypeFromName(ref string a)
        {
            int b;
            uint c;
            uint f = 1u;
            if ( PemCodec.IsNullOrEmpty(a))
                {
                f = 1u;
                }
            else
                {
                
                b = CharFinder.IndexOf<string>(a, ':', 715, 658);
                bool parsed = false;
                // A colon at index 0 is not treated as a type suffix, so ":24" goes to the name
                // comparisons below.
                if (b > 0)
                    {
                    try
                        {
                        c = XteaDecryptor.ParseUInt<string>(ConfigEntry.SubstringFrom<string>(a, b + 1, 's', '>'), 324, 335);
                        // a is shortened only after the parse succeeds, so a bad suffix leaves the
                        // whole string, colon included, for the name comparisons.
                        a = ContentInfosSerializer.ExtractSubstring<string>(a, 0, b, 945, 'φ');
                        f = c;
                        parsed = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                if (!parsed)
                    {
                if (AsnBitStringElement.CompareStrings<string, string>(a, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true, 982, 914) == 0)
                    {
                    f = 13u;
                    }
                else
                    {
                    
                    if (AsnBitStringElement.CompareStrings<string, string>(a, "Microsoft Base DSS Cryptographic Provider", true, 88, 28) == 0)
                        {
                        f = 3u;
                        }
                    else
                        {
                        
                        if (AsnBitStringElement.CompareStrings<string, string>(a, "Microsoft DH SChannel Cryptographic Provider", true, 800, 868) == 0)
                            {
                            f = 18u;
                            }
                        else
                            {
                            
                            if (AsnBitStringElement.CompareStrings<string, string>(a, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true, 902, 962) == 0)
                                {
                                f = 13u;
                                }
                            else
                                {
                                
                                if (AsnBitStringElement.CompareStrings<string, string>(a, "Microsoft Enhanced RSA and AES Cryptographic Provider", true, 807, 867) == 0)
                                    {
                                    f = 24u;
                                    }
                                else
                                    {
                                    
                                    if (String.Compare(a, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
                                        {
                                        f = 12u;
                                        }
                                    else
                                        {
                                        f = 1u;
                                        }
                                    }
                                }
                            }
                        }
                        }
                    }
                }
return f;
        }

        internal void AcquireDefaultContext(string a, string b)
        {
            AcquireContext(a, b, 0u);
        }

        /// <summary>
        /// Opens a provider context with container b, provider name a and flags c, replacing any
        /// held context and key. If the call fails and c lacks the 16 bit, error -2146893802
        /// triggers one retry with 8 OR-ed into the flags; that path reports failure as "Could not
        /// create new keyset". Any other error throws SftpException2 code 221. When c has the 16
        /// bit set, a failure returns without an exception.
        /// </summary>
        internal void AcquireContext(string a, string b, uint c)
        {
            this.Release();
            object d;
            uint f;
            // True only for a non-null empty string, which is then passed as null; null and
            // non-empty names pass through unchanged.
            if ( !((a == null) || HttpFileReceiver.GetStringLength<string>(a, 258, 'ŗ') != 0))
                {
                a = null;
                }
            // a is passed by ref, so a "name:type" string reaches CryptAcquireContext without its
            // suffix.
            f = ProviderTypeFromName(ref a);
            if ( !(WinSSL.CryptAcquireContext.Invoke(ref handleHolder.Handle, b, (string)a, f, c)))
                {
                if ( (c & 16u) != 16u)
                    {
                    if ( -2146893802 == NSSystem.GetLastError())
                        {
                        if ( !(WinSSL.CryptAcquireContext.Invoke(ref handleHolder.Handle, b, (string)a, f, 8u | c)))
                            {
                            d = FormatBase.FormatText<string, object>("Could not create new keyset: {0}", NSSystem.FormatLastError(), 'Ƙ', 504);
                            throw new SftpException2(221, d as string);
                            }
                        }
                    else
                        {
                        d = FormatBase.FormatText<string, object>("Could not acquire CSP: {0}", NSSystem.FormatLastError(), '\0', 96);
                        throw new SftpException2(221, d as string);
                        }
                    }
                }
        }

        internal void GenerateKey(int a, uint b)
        {
            GenerateKeyWithFlags(a, b, 1);
        }

        /// <summary>
        /// a selects the key algorithm, and the flags put b in the upper 16 bits above c: b = 2048
        /// with c = 1 gives 0x08000001. GenerateKey always passes c = 1.
        /// </summary>
        internal void GenerateKeyWithFlags(int a, uint b, int c)
        {
            if ( !(WinSSL.CryptGenKey.Invoke(handleHolder.Handle, a, b << 16 | (uint)c, ref keyHandle)))
                {
                throw new SftpException2(222, "Could not generate key.");
                }
        }

        internal void ImportKey(byte[] a, uint b)
        {
            // Imports blob a into the current context, so AcquireContext must have run first;
            // failure throws StringJoiner carrying the last system error code.
            if ( !(WinSSL.CryptImportKey.Invoke(handleHolder.Handle, a, a.Length, IntPtr.Zero, b, ref keyHandle)))
                {
                throw new StringJoiner(NSSystem.GetLastError(), "Could not import key.");
                }
        }
    }
}
