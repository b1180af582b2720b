/*
 * Supplies the 16-byte block step for CipherEncryptor: n.c receives the key and the 64-word array
 * adh, its result is stored in f, and each block passes adc, adh and f to n.J.
 */
using System.Security.Cryptography;
using shared30h;

// KeyedEncryptor Class
namespace shared30h {
	internal sealed class KeyedEncryptor:CipherEncryptor {
		internal KeyedEncryptor(byte[] key, byte[] vec, CipherMode mode, PaddingMode padMode)
		: base(vec, 16, 16, mode, padMode) {
			adh = new uint[64];
			
			this.f = n.c(key, adh, new uint[64]);
			
			t = true;
			ada = true;
		}
		
		protected override void EncryptBlock() {
			n.J(adc, adh, this.f);
		}
	}
}
