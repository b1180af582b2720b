using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// Decryptor that picks the key schedule by mode.
	/// </summary>
	internal sealed class CipherDecryptor : DecryptionModeBase
	{
		private int rounds;
		private uint[] keySchedule;

		internal CipherDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			keySchedule = new uint[64];
			// OFB and CFB need the forward cipher, so they keep the encryption schedule. ECB and
			// CBC keep the inverse schedule from ExpandKey's third argument.
			if (this.mode == CipherMode.CFB || this.mode == CipherMode.OFB)
			{
				rounds = RijndaelCore.ExpandKey(key, keySchedule, new uint[64]);
			}
			else
			{
				rounds = RijndaelCore.ExpandKey(key, new uint[64], keySchedule);
			}
			canTransformMultipleBlocks = true;
			canReuseTransform = true;
		}

		protected override void DecryptBlock()
		{
			if (mode == CipherMode.CFB || mode == CipherMode.OFB)
			{
				RijndaelCore.EncryptBlock(workBlock, keySchedule, rounds);
			}
			else
			{
				RijndaelCore.DecryptBlock(workBlock, keySchedule, rounds);
			}
		}

		/// <summary>
		/// Returns null unless keyA XOR keyB equals 64.
		/// </summary>
		internal static byte[] GetRawData<T0>(T0 data, char keyA, short keyB) where T0 : AsnEncodedData
		{
			if ((keyA ^ keyB) != 64)
			{
				return null;
			}
			return data.RawData;
		}
	}
}
