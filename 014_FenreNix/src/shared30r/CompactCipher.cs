using System.Security.Cryptography;
using System.Text;
namespace shared30r {
	internal sealed class CompactCipher : CipherModeTransform {
		internal CompactCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding) {
			cz = new uint[32];
			ShortKeyExpander.v(key, 0, cz);
			aq = true;
			ar = true;
		}

		protected override void ProcessKeyBlock() {
			ShortKeyExpander.k(ba, cz);
		}

		static CompactCipher() {
			RuntimeInitializer.ve();
		}

		internal static StringBuilder AppendText(StringBuilder builder, string text, int keyA, int keyB) {
			while ((keyB ^ keyA) != 67) {
			}
			StringBuilder result = builder.Append(text);
			return result;
		}
	}
}
