/*
 * Supplies the 16-byte block step for CipherDecryptor. n.c is called with the key and the 64-word
 * array G and returns V, and each block then passes adc, G and V to n.J or n.a.
 */
using System.Security.Cryptography;

// KeyedDecryptor Class
namespace shared30h {
	internal sealed class KeyedDecryptor:CipherDecryptor {
		internal KeyedDecryptor(byte[] key, byte[] vec, CipherMode mode, PaddingMode padMode)
		: base(vec, 16, 16, mode, padMode) {
			G = new uint[64];

			// In CFB and OFB, G takes the argument position that adh takes in KeyedEncryptor, and
			// DecryptBlock makes the same n.J call, because these modes decrypt with the forward
			// transform.
			if((adf == CipherMode.CFB) || (adf == CipherMode.OFB)) {
				V = shared30h.n.c(key,G,new uint[64]);
			}
			else {
				V = shared30h.n.c(key,new uint[64],G);
			}
			
			t = true;
			ada = true;
		}
		
		protected override void DecryptBlock() {
			if((adf == CipherMode.CFB) || (adf == CipherMode.OFB)) {
				shared30h.n.J(adc, G, V);
			}
			else {
				shared30h.n.a(adc, G, V);
			}
		}

		internal static void BindControl<T0>(T0 control, short keyShort, int keyInt) where T0:global::System.Web.UI.Control {
			control.DataBind();
		}

		internal static void FlushWriter<T0>(T0 writer, char keyChar, char otherKeyChar) where T0:global::System.IO.TextWriter {
			writer.Flush();
		}

		internal sealed class Sentinel {
			internal Sentinel() {
			}
		}
	}
}
