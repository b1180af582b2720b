/*
 * Supplies the 8-byte block step for CipherEncryptor by running KP.H on adc in place with the
 * 32-word array h, which KP.v receives along with the key.
 */
using System.Security.Cryptography;
using shared30h;

// EightByteEncryptor Class
namespace shared30h {
	internal sealed class EightByteEncryptor:CipherEncryptor {
		internal EightByteEncryptor(byte[] key, byte[] vec, System.Security.Cryptography.CipherMode mode, PaddingMode padMode)
		: base(vec, 8, 8, mode, padMode) {
			h = new uint[32];
			
			KP.v(key, 0, h);

			t = true;
			ada = true;
		}
		
		protected override void EncryptBlock() {
			KP.H(adc, h);
		}

		internal static void CloseStream<T0>(T0 stream, int keyInt, char keyChar) where T0:global::System.IO.Stream {
			stream.Close();
		}
	}
}
