using System;
using System.Security.Cryptography;
using System.Web;
using nsoftware.Sys.Internal.Public;
namespace shared30r {
	internal sealed class ShortBlockCipher : CipherTransformBase {
		internal ShortBlockCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding) {
			this.F = new uint[32];
			ShortKeyExpander.v(key, 0, this.F);
			aq = true;
			ar = true;
		}

		protected override void ProcessBlock() {
			if ((bc == CipherMode.CFB) || (bc == CipherMode.OFB)) {
				ShortKeyExpander.k(ba, F);
			} else {
				ShortKeyExpander.x(ba, F);
			}
		}

		static ShortBlockCipher() {
			RuntimeInitializer.ve();
		}

		internal static SecHandle AcquireCredentialsHandle(int mode, bool firstOption, bool secondOption, bool thirdOption, int protocols, string principal, string package, IntPtr certificate, SecHandle handle, int keyA, int keyB) {
			while ((keyB ^ keyA) != 119) {
			}
			SecHandle result = CertLib.AcquireCredentials(mode, firstOption, secondOption, thirdOption, protocols, principal, package, certificate, handle);
			return result;
		}

		internal static string GetRequestString(HttpWorkerRequest request, int keyA, int keyB) {
			switch (keyB ^ keyA) {
			case 4:
				return request.GetQueryString();
			case 5:
				return request.GetServerName();
			default:
				while (true) {
				}
			}
		}
	}
}
