using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;
namespace shared30r {
	internal sealed class WideBlockCipher : CipherTransformBase {
		internal WideBlockCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding) {
			this.F = new uint[64];
			if ((bc == CipherMode.CFB) || (bc == CipherMode.OFB)) {
				bi = shared30r.BlockCipherCore.v(key, this.F, new uint[64]);
			} else {
				bi = shared30r.BlockCipherCore.v(key, new uint[64], this.F);
			}

			aq = true;
			ar = true;
		}

		protected override void ProcessBlock() {
			if ((bc == CipherMode.CFB) || (bc == CipherMode.OFB)) {
				shared30r.BlockCipherCore.k(ba, F, bi);
			} else {
				shared30r.BlockCipherCore.Q(ba, F, bi);
			}
		}

		static WideBlockCipher() {
			RuntimeInitializer.ve();
		}

		internal static AppDomain GetCurrentDomain(int keyA, int keyB) {
			while ((keyB ^ keyA) != 82) {
			}
			AppDomain result = AppDomain.CurrentDomain;
			return result;
		}

		internal static void SaveExtraBuffer(byte[] buffer, SecBuffer[] buffers, ref int extraCount, int keyA, int keyB) {
			while ((keyB ^ keyA) != 17) {
			}
			SSLSockFilter.SaveExtra(buffer, buffers, ref extraCount);
		}

		internal static void SetRealm(System.Net.HttpListener listener, string realm, int keyA, int keyB) {
			while ((keyB ^ keyA) != 52) {
			}
			listener.Realm = realm;
		}

		internal static void SetMenuIndex(System.Windows.Forms.MenuItem item, int index, int keyA, int keyB) {
			while ((keyB ^ keyA) != 26) {
			}
			item.Index = index;
		}
	}
}
