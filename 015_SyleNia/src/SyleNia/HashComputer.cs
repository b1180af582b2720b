/*
 * Runs a block transform keyed from up to three 8-byte parts of the byte key. For each block,
 * RunCipher hands the buffer in ce and the three key schedules to CipherHelper.EncryptBlock. The
 * remaining static methods wrap HashAlgorithm, Encoding, DateTime and TextBox members behind a
 * guard: each runs its call only when its two key arguments XOR to a fixed number, and otherwise
 * returns a default.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class HashComputer : CipherTransformWithBlocks
	{
		internal HashComputer(byte[] byteKey, byte[] iv, CipherMode mode, PaddingMode pad)
			: base(iv, 8, 8, mode, pad)
		{
			this.firstKey = new uint[32];
			this.secondKey = new uint[32];
			this.thirdKey = new uint[32];
			// Each part of the key at offsets 0, 8 and 16 is passed to BlockMixer.P together with
			// its own 32-entry array.
			BlockMixer.P(byteKey, 0, this.firstKey);
			BlockMixer.P(byteKey, 8, this.secondKey);
			// A 24-byte key gives three distinct parts. Any other length reuses the first schedule
			// as the third, so a 16-byte key K1K2 is applied as K1, K2, K1.
			bool flag = byteKey.Length == 24;
			if (flag)
			{
				this.thirdKey = new uint[32];
				BlockMixer.P(byteKey, 16, this.thirdKey);
			}
			else
			{
				this.thirdKey = this.firstKey;
			}
			this.E = true;
			this.I = true;
		}

		internal static byte[] ComputeHashBytes<T0>(T0 algorithm, byte[] data, int callKey, short callCheck) where T0 : HashAlgorithm
		{
			byte[] hash = null;
			if ((callCheck ^ callKey) - 94 == 0)
			{
				hash = algorithm.ComputeHash(data);
			}
			return hash;
		}

		protected override void RunCipher()
		{
			CipherHelper.EncryptBlock(this.ce, this.firstKey, this.secondKey, this.thirdKey);
		}

		static HashComputer()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static int TransformHashBlock<T0>(T0 algorithm, byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, int callKey, short callCheck) where T0 : HashAlgorithm
		{
			// When the XOR of the keys is not 94, the result is 14 rather than a real byte count.
			int result = 14;
			if ((callCheck ^ callKey) - 94 == 0)
			{
				result = algorithm.TransformBlock(input, inputOffset, inputCount, output, outputOffset);
			}
			return result;
		}

		internal static int CalculateMaxCharCount<T0>(T0 encoding, int byteCount, short callCheck, char callKey) where T0 : Encoding
		{
			// When callCheck XOR callKey is not 84, the result is 10; this is not the encoding's
			// answer.
			int result = 10;
			if ((callCheck ^ callKey) - 84 == 0)
			{
				result = encoding.GetMaxCharCount(byteCount);
			}
			return result;
		}

		internal static DayOfWeek GetDayOfWeek(ref DateTime date, int callKey, short callCheck)
		{
			// Sunday is returned whenever the guard fails, so it cannot be told apart from a real
			// Sunday.
			DayOfWeek wk = DayOfWeek.Sunday;
			if ((callCheck ^ callKey) - 94 == 0)
			{
				wk = date.DayOfWeek;
			}
			return wk;
		}

		internal static void ApplyScrollBars<T0>(T0 textBox, ScrollBars scrollBars, int callKey, char callCheck) where T0 : TextBox
		{
			// On a failed guard the TextBox is left unchanged and nothing signals it.
			if ((callCheck ^ callKey) - 81 == 0)
			{
				textBox.ScrollBars = scrollBars;
			}
		}

		private uint[] firstKey;

		private uint[] secondKey;

		private uint[] thirdKey;
	}
}
