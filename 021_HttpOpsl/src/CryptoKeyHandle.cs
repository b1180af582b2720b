/*
 * Holds one crypto provider context handle and one key handle, both zero at construction.
 * AcquireContext or AcquireOrCreateContext first releases any earlier handles and then opens the
 * context. GenerateKey or ImportKey then fill keyHandle inside that context; calling them before a
 * context is acquired passes a zero context to the platform. Release, which the finalizer also
 * runs, frees the context and then the key, zeroing each field after freeing it.
 */
#define TRIAL
#define STANDARD
using System;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl {
    sealed class CryptoKeyHandle {
        IntPtr keyHandle;
        ConnectionOptions.G context;

        internal CryptoKeyHandle() {
            context.h = IntPtr.Zero;
            keyHandle = IntPtr.Zero;
        }

        ~CryptoKeyHandle() {
            Release();
        }

        internal IntPtr GetContextHandle() {
            var Functions_u = context.h;
            return Functions_u;
        }

        internal void Release() {
            ReleaseContext();
            DestroyKey();
        }

        void ReleaseContext() {
            if(ElGamalBase.CompareHandles(context.h, IntPtr.Zero, '\u0083', 180))
            {
                WinSSL.CryptReleaseContext.Invoke(context.h, 0);
                context.h = IntPtr.Zero;
            }
        }

        void DestroyKey() {
            if(ElGamalBase.CompareHandles(keyHandle, IntPtr.Zero, '\u0383', 948))
            {
                nsoftware.Sys.Internal.Public.WinSSL.CryptDestroyKey.Invoke(keyHandle);
                keyHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns a provider type number for a provider string. When a ":number" suffix follows at
        /// least one character, it returns that number and cuts a back to the name. For example,
        /// "MyCSP:24" returns 24 and leaves a as "MyCSP". If the suffix fails to parse, the
        /// exception is swallowed and the full string goes on to the name checks. Null, empty or
        /// unrecognised names yield 1.
        /// </summary>
        public static uint ParseProvider(ref string a) {
            if(CertificateCodec.IsNullOrEmpty(a))
            {
                var Functions_s = 1u;
                return Functions_s;
            }

            var Functions_r = EcKeyBase.IndexOfChar(a, ':', 680, 723);
            // A colon at index 0, or no colon at all, skips suffix parsing.
            if(Functions_r > 0)
            {
                try
                {
                    var Nql_n = AesCipher.ParseUInt(FirewallSettings.ExtractSubstring(a, Functions_r + 1, 'r', 'Q'), 416, 'ǥ');
                    a = SafeContentsSet.ExtractSubstring(a, 0, Functions_r, 114, 29);
                    var Functions_tx = Nql_n;
                    return Functions_tx;
                }
                catch
                {
                }
            }

            // Each known provider name maps to a fixed type number; both DSS and Diffie-Hellman
            // names map to 13.
            if(ElGamalCipher.CompareStrings(a, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true, 420, 509) == 0)
            {
                var Functions_u = 13u;
                return Functions_u;
            }

            if(ElGamalCipher.CompareStrings(a, "Microsoft Base DSS Cryptographic Provider", true, 386, 475) == 0)
            {
                var Functions_plj = 3u;
                return Functions_plj;
            }

            if(ElGamalCipher.CompareStrings(a, "Microsoft DH SChannel Cryptographic Provider", true, 998, 959) == 0)
            {
                var Functions_qp = 18u;
                return Functions_qp;
            }

            if(ElGamalCipher.CompareStrings(a, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true, 359, 318) == 0)
            {
                var Functions_xq = 13u;
                return Functions_xq;
            }

            if(ElGamalCipher.CompareStrings(a, "Microsoft Enhanced RSA and AES Cryptographic Provider", true, 759, 686) == 0)
            {
                var Nql_n2 = 24u;
                return Nql_n2;
            }

            // This comparison ignores case through the string.Compare ignoreCase flag.
            if(string.Compare(a, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
            {
                var Nql_h = 12u;
                return Nql_h;
            }

            var Functions_ehy = 1u;
            return Functions_ehy;
        }

        internal void AcquireContext(string a, string b) {
            AcquireOrCreateContext(a, b, 0);
        }

        internal void AcquireOrCreateContext(string a, string b, uint d) {
            // Releasing first means a failed acquire leaves no stale context or key behind.
            Release();
            // An empty name becomes null, so ParseProvider returns 1 and no provider name is
            // passed to the platform.
            if(a == null || FileReadStream.GetStringLength(a, 423, 'ƶ') == 0)
                a = null;
            // ParseProvider may strip a ":number" suffix from a, so only the bare name reaches
            // CryptAcquireContext.
            var Functions_cdi = ParseProvider(ref a);
            var Functions_uxay = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref context.h, b, a, Functions_cdi, d);
            if(!Functions_uxay)
            {
                // When bit 16 is set in d, a failed acquire returns without throwing.
                if((d & 16u) != 16u)
                {
                    // Only this one platform status leads to a retry with flag 8 added to d; any
                    // other failure throws with the last error text.
                    if(-2146893802 != LimitedStream.GetPlatformStatus(440, 456))
                    {
                        var Functions_qzx = string.Format("Could not acquire CSP: {0}", nsoftware.Sys.Internal.Public.NSSystem.FormatLastError());
                        throw new HttpOpsException(221, (string)Functions_qzx);
                    }

                    Functions_uxay = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref context.h, b, a, Functions_cdi, 8u | d);
                    if(!Functions_uxay)
                    {
                        var Functions_i = ElGamalCipher.FormatMessage("Could not create new keyset: {0}", ContentInfoSet.FormatSystemError(492, 457), 398, 'Ɛ');
                        throw new HttpOpsException(221, (string)Functions_i);
                    }
                }
            }
        }

        internal void GenerateKey(int a, uint b) {
            // Passes 1 as the low flag bits.
            GenerateKeyCore(a, b, 1);
        }

        internal void GenerateKeyCore(int a, uint b, int d) {
            // b fills the upper 16 bits of the flags and d the lower ones, e.g. b = 2048 and d = 1
            // give 0x08000001.
            var Functions_l = nsoftware.Sys.Internal.Public.WinSSL.CryptGenKey.Invoke(context.h, a, (b << 16) | (uint)d, ref keyHandle);
            if(!Functions_l)
            {
                var Functions_gq = new HttpOpsException(222, "Could not generate key.");
                throw Functions_gq;
            }
        }

        internal void ImportKey(byte[] a, uint b) {
            // Imports the whole array with a zero key handle as the fourth argument; a null array
            // throws before the platform call.
            var Functions_xzk = nsoftware.Sys.Internal.Public.WinSSL.CryptImportKey.Invoke(context.h, a, a.Length, IntPtr.Zero, b, ref keyHandle);
            if(!Functions_xzk)
            {
                // The thrown exception carries the platform status code read right after the
                // failed import.
                var Functions_xs = new vH(LimitedStream.GetPlatformStatus(586, 570), "Could not import key.");
                throw Functions_xs;
            }
        }

        /// <summary>
        /// Mutable holder for one DateTime, which starts at DateTime.MinValue.
        /// </summary>
        internal sealed class TimeHolder {
            internal DateTime Time = default;

            internal TimeHolder() {
            }
        }
    }
}
