/*
 * Runs block-cipher modes in the inverse direction of ModeTransformBase, on top of the
 * ProcessBlock a subclass supplies, which transforms workBlock in place. TransformFinalBlock
 * checks bounds and length, hands CTS to FinalizeBlock, and otherwise runs TransformWithMode,
 * restores iv from initialIv and strips padding. The mode methods share workBlock and iv: the
 * feedback modes start their register from iv and write it back to iv at the end, and CBC updates
 * iv block by block. Pass-through input skips modes and padding.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal abstract class FeedbackTransformBase: TransformBase
	{
		/// <summary>The two texts joined.</summary>
		internal static string JoinParts<T0, T1>(T0 first, T1 second, int key1, int key2) where T0 : class where T1 : class
		{
			// Both arguments are cast through object to string, so a non-string argument throws
			// InvalidCastException at run time, and a null argument joins as empty text.
			return (string)(object)first + (string)(object)second;
		}

		internal byte[] IvBytes;

		internal uint[] ShadowWords;

		internal uint[] LaneWords2;

		internal uint[] MaskWords2;

		internal ChaCha20Cipher Engine;

		internal uint[] RoundKeys;

		internal int Phase;

		internal int Position2;

		internal uint[] TapWords;

		internal uint[] TempWords2;

		internal uint[] SpareWords;

		internal int Offset;

		protected abstract void ProcessBlock();

		protected FeedbackTransformBase(byte[] c, int d, int e, CipherMode i, PaddingMode j): base(c, d, e, i, j)
		{
			// Keeps a separate copy of the starting iv so TransformFinalBlock can put iv back
			// after the mode methods have advanced it; this stays null when there is no iv.
			this.initialIv = this.iv != null ? (byte[])this.iv.Clone() : null;
		}

		protected byte[] initialIv;

		protected override void ProcessEcb(byte[] c, int d, int e, byte[] i, int j)
		{
			// Each pass moves input offset d, output offset j and remaining count e on by one
			// blockSize, with no chaining between blocks.
			while (e > 0)
			{
				CertificateUtilities.o(c, d, this.workBlock, 0, this.blockSize, 880, '\u0379');
				d += this.blockSize;
				this.ProcessBlock();
				CertificateUtilities.o(this.workBlock, 0, i, j, this.blockSize, 2, '\u000b');
				j += this.blockSize;
				e -= this.blockSize;
			}
		}

		protected override void ProcessCbc(byte[] c, int d, int e, byte[] i, int j)
		{
			while (e > 0)
			{
				CertificateUtilities.o(c, d, this.workBlock, 0, this.blockSize, 547, 'Ȫ');
				this.ProcessBlock();
				// Each byte of the processed block is XORed with iv and that iv byte is then
				// replaced by the matching input byte, so after the block iv holds this input
				// block for the next one. At each index the XOR must come before the replacement.
				for (int num = 0; num < this.blockSize; num++)
				{
					this.workBlock[num] ^= this.iv[num];
					this.iv[num] = c[d++];
				}
				CertificateUtilities.o(this.workBlock, 0, i, j, this.blockSize, 860, '͕');
				j += this.blockSize;
				e -= this.blockSize;
			}
		}

		protected override void ProcessOfbEncrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 736, '˩');
			while (e > 0)
			{
				// The keystream comes from running ProcessBlock on its own previous output and
				// never depends on the input, so each output byte is workBlock XOR input; a short
				// last pass uses only the first num bytes.
				this.ProcessBlock();
				int num = ClampHelper.L(e, this.blockSize, 304, 'Œ');
				for (int num2 = 0; num2 < num; num2++)
				{
					i[j++] = (byte)(this.workBlock[num2] ^ c[d++]);
					e--;
				}
			}
			// Saves the register so a following call continues the keystream; TransformFinalBlock
			// later puts the starting iv back.
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessOfbDecrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 288, 'ĩ');
			byte[] array = new byte[this.blockSize];
			while (e > 0)
			{
				CertificateUtilities.o(this.workBlock, 0, array, 0, this.blockSize, 83, 'Z');
				this.ProcessBlock();
				// Works one byte per pass: only workBlock[0] of each ProcessBlock result is used,
				// XORed with one input byte, and that same keystream byte goes into the last
				// register slot, while the other slots take bytes of array from index 1.
				i[j++] = (byte)(this.workBlock[0] ^ c[d++]);
				e--;
				this.workBlock[this.blockSize - 1] = this.workBlock[0];
				CertificateUtilities.o(array, 1, this.workBlock, 0, this.blockSize - 1, 326, 'ŏ');
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessCfbDecrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 659, 'ʚ');
			byte[] array = new byte[this.blockSize];
			while (e > 0)
			{
				CertificateUtilities.o(this.workBlock, 0, array, 0, this.blockSize, 373, 'ż');
				this.ProcessBlock();
				// Unlike the routine above, the last register slot takes the input byte c[d]
				// rather than the keystream byte, so the register is fed by the incoming stream;
				// c[d] is read before d is advanced.
				byte b2 = (byte)(this.workBlock[0] ^ c[d]);
				this.workBlock[this.blockSize - 1] = c[d++];
				i[j++] = b2;
				e--;
				CertificateUtilities.o(array, 1, this.workBlock, 0, this.blockSize - 1, 450, 'ǋ');
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessCfbEncrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 83, 'Z');
			while (e > 0)
			{
				this.ProcessBlock();
				int num = ClampHelper.L(e, this.blockSize, 597, 'ȷ');
				for (int num2 = 0; num2 < num; num2++)
				{
					// The input byte, not the XOR result, replaces the register byte it was
					// combined with, so the next ProcessBlock runs on the input stream. On a short
					// last pass the rest of the register keeps its keystream bytes, and that
					// register goes into iv.
					byte b2 = (byte)(this.workBlock[num2] ^ c[d]);
					this.workBlock[num2] = c[d++];
					i[j++] = b2;
					e--;
				}
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessPassThrough(byte[] c, int d, int e, byte[] i, int j)
		{
			// Reallocates workBlock to exactly e bytes when its length differs, so ProcessBlock
			// sees the whole input as one block; the resized buffer stays in workBlock afterwards.
			if (this.workBlock == null || this.workBlock.Length != e)
			{
				this.workBlock = new byte[e];
			}
			CertificateUtilities.o(c, d, this.workBlock, 0, e, 300, 'ĥ');
			this.ProcessBlock();
			Buffer.BlockCopy(this.workBlock, 0, i, j, e);
		}

		protected override byte[] FinalizeBlock(byte[] c, int d, int e)
		{
			// Makes room for e new bytes plus what is still buffered; num, the value
			// BufferedTransform returns, is used below as the count of leading bytes taken from
			// array.
			byte[] array = new byte[e + this.bufferedCount];
			int num = this.BufferedTransform(c, d, e, array, 0);
			// The held-back tail must exceed one block: with blockSize 16, a bufferedCount of 16
			// throws, while 20 gives one full block and a 4-byte partial block.
			if (this.bufferedCount <= this.blockSize)
			{
				throw new Exception("CTS require the cipher text to be longer than one block.");
			}
			byte[] array6 = new byte[this.blockSize];
			CertificateUtilities.o(this.iv, 0, array6, 0, this.blockSize, 957, 'δ');
			CertificateUtilities.o(this.bufferedInput, this.blockSize, this.iv, 0, this.bufferedCount - this.blockSize, 216, 'Ñ');
			// With bufferedCount 20 and blockSize 16 this zeroes iv[4] through iv[15] before the
			// first ProcessCbc call uses iv.
			for (int num2 = this.bufferedCount - this.blockSize; num2 < this.blockSize; num2++)
			{
				this.iv[num2] = 0;
			}
			byte[] array2 = new byte[this.blockSize];
			// ProcessCbc overwrites iv as it runs, which is why iv is rebuilt from array6 before
			// the second call.
			this.ProcessCbc(this.bufferedInput, 0, this.blockSize, array2, 0);
			CertificateUtilities.o(array6, 0, this.iv, 0, this.blockSize, 529, 'Ș');
			byte[] array3 = new byte[this.blockSize];
			CertificateUtilities.o(this.bufferedInput, this.blockSize, array3, 0, this.bufferedCount - this.blockSize, 103, 'n');
			CertificateUtilities.o(array2, this.bufferedCount - this.blockSize, array3, this.bufferedCount - this.blockSize, 2 * this.blockSize - this.bufferedCount, 734, '˗');
			byte[] array4 = new byte[this.blockSize];
			this.ProcessCbc(array3, 0, this.blockSize, array4, 0);
			// Output is num + bufferedCount bytes: num from array, a full block from the second
			// ProcessCbc call, then the first bufferedCount - blockSize bytes of array2 (4 when
			// bufferedCount is 20), so the final two blocks come out in swapped order.
			byte[] array5 = new byte[num + this.bufferedCount];
			CertificateUtilities.o(array, 0, array5, 0, num, 912, 'Ι');
			CertificateUtilities.o(array4, 0, array5, num, array4.Length, 658, 'ʛ');
			Buffer.BlockCopy(array2, 0, array5, num + array4.Length, this.bufferedCount - this.blockSize);
			return array5;
		}

		public virtual void InitializeCounter(byte[] c, byte[] d, byte[] e, int i)
		{
		}

		public override byte[] TransformFinalBlock(byte[] c, int d, int e)
		{
			if (d + e > c.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			if (this.passThrough)
			{
				byte[] array4 = new byte[e];
				this.ProcessPassThrough(c, d, e, array4, 0);
				return array4;
			}
			if (this.cipherMode == CipherMode.CTS)
			{
				return this.FinalizeBlock(c, d, e);
			}
			// Only CFB and OFB accept a length that is not a multiple of blockSize: e = 20 with
			// CBC throws, while with CFB it passes.
			if (e % this.blockSize != 0 && this.cipherMode != CipherMode.CFB)
			{
				if (this.cipherMode != CipherMode.OFB)
				{
					throw new Exception("Length must be a multiple of InputBlockSize.");
				}
			}
			byte[] array8 = new byte[e];
			this.TransformWithMode(c, d, e, array8, 0);
			// Resets iv to its starting value once the whole message is done, so the next message
			// on this reusable transform starts from the same iv.
			if (this.initialIv != null)
				Array.Copy(this.initialIv, 0, this.iv, 0, this.initialIv.Length);
			if (this.cipherMode != CipherMode.CFB)
			{
				if (this.cipherMode != CipherMode.OFB)
				{
					int num3 = 0;
					switch (this.paddingMode)
					{
					case PaddingMode.PKCS7:
					case PaddingMode.ANSIX923:
					case PaddingMode.ISO10126:
						// For all three schemes only the last byte is read as the pad length; 0x04
						// at the end of 32 bytes leaves 28.
						num3 = array8.Length > 0 ? (int)array8[array8.Length - 1] : 0;
						break;
					case PaddingMode.Zeros:
						// Counts trailing zero bytes, bounded by array8.Length so an all-zero
						// result stops. Zeros that belong to the data are removed too, so 41 00 00
						// leaves one byte.
						while (array8.Length > num3 && array8[array8.Length - (1 + num3)] == 0)
						{
							num3++;
						}
						break;
					}
					// A count larger than the data, such as 0x20 ending a 16-byte result, throws;
					// a count of 0 leaves array8 as it is.
					if (num3 > array8.Length)
					{
						throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
					}
					if (num3 > 0)
					{
						byte[] array12 = new byte[array8.Length - num3];
						CertificateUtilities.o(array8, 0, array12, 0, array12.Length, 573, 'ȴ');
						array8 = array12;
					}
				}
			}
			return array8;
		}
	}
}
