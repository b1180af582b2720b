using System.Security.Cryptography;
using System.Text;
namespace shared30r {
	internal sealed class ByteArrayCipher : CipherModeTransform {
		internal ByteArrayCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding) {
			fp = KeyScheduleHelper.R(key);
			aq = true;
			ar = true;
		}

		protected override void ApplyKeySchedule() {
			KeyScheduleHelper.e(ba, fp);
		}

		static ByteArrayCipher() {
			RuntimeInitializer.ve();
		}

		internal static char[] DecodeChars(Encoding encoding, byte[] bytes, int index, int count, int keyA, int keyB) {
			while ((keyB ^ keyA) != 62) {
			}
			char[] result = encoding.GetChars(bytes, index, count);
			return result;
		}
	}
}
