/*
 * Runs the inverse direction of PaddedCipherTransform. Its CBC and CFB feed the input bytes, not
 * the output, back into the chain, and TransformFinalBlock removes padding instead of adding it.
 * Each mode loop loads cx, calls the subclass's EncryptBlock and reads the result from cx,
 * carrying the chaining value across calls in cy. After a final block, cy is restored from startIv
 * so the same instance can process another message with the same IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace shared30v
{
	internal abstract partial class FeedbackCipherTransform : CipherTransformBase
	{
		// The starting IV, put back in cy after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected FeedbackCipherTransform(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding)
		{
			startIv = (cy != null) ? (byte[])cy.Clone() : null;
		}

		protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Each pass consumes exactly cv bytes, so inputCount must be a multiple of cv.
			// TransformBlock trims to whole blocks and TransformFinalBlock rejects other lengths
			// for ECB.
			while (inputCount > 0)
			{
				BufferCopier.o(inputBuffer, inputOffset, cx, 0, cv);
				inputOffset += cv;
				EncryptBlock();
				BufferCopier.o(cx, 0, outputBuffer, outputOffset, cv);
				outputOffset += cv;
				inputCount -= cv;
			}
		}

		protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while (inputCount > 0)
			{
				BufferCopier.o(inputBuffer, inputOffset, cx, 0, cv);
				EncryptBlock();
				// The output is the transformed block XORed with cy, and cy then takes the
				// untransformed input block. With an IV and input blocks C1, C2, the outputs are
				// T(C1)^IV and T(C2)^C1.
				for (int i = 0; i < cv; i++)
				{
					cx[i] ^= cy[i];
					cy[i] = inputBuffer[inputOffset++];
				}
				BufferCopier.o(cx, 0, outputBuffer, outputOffset, cv);
				outputOffset += cv;
				inputCount -= cv;
			}
		}

		protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// OFB starts from cy and keeps re-transforming cx, so the keystream never depends on
			// the data. The last cx is saved to cy for the next call.
			BufferCopier.o(cy, 0, cx, 0, cv);
			while (inputCount > 0)
			{
				EncryptBlock();
				int num = DiffHelper.r(inputCount, cv, 721, 745);
				for (int i = 0; i < num; i++)
				{
					// inputCount drops by one for each byte written, which ends the outer loop
					// once every input byte has been XORed.
					outputBuffer[outputOffset++] = (byte)(cx[i] ^ inputBuffer[inputOffset++]);
					inputCount--;
				}
			}
			BufferCopier.o(cx, 0, cy, 0, cv);
		}

		protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			BufferCopier.o(cy, 0, cx, 0, cv);
			while (inputCount > 0)
			{
				EncryptBlock();
				int num = DiffHelper.r(inputCount, cv, 874, 850);
				for (int i = 0; i < num; i++)
				{
					byte b = (byte)(cx[i] ^ inputBuffer[inputOffset]);
					// The input byte, not the XOR result, goes back into cx, so the feedback is
					// the incoming data. PaddedCipherTransform feeds back its output instead,
					// which makes the two CFB loops inverses.
					cx[i] = inputBuffer[inputOffset++];
					outputBuffer[outputOffset++] = b;
					inputCount--;
				}
			}
			BufferCopier.o(cx, 0, cy, 0, cv);
		}

		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			// ECB and CBC need whole blocks here because this side adds no padding; CFB and OFB
			// accept any length.
			if (cz != CipherMode.CFB && cz != CipherMode.OFB && inputCount % cv != 0)
			{
				throw new Exception("Length must be a multiple of InputBlockSize.");
			}
			var array = new byte[inputCount];
			this.ProcessBlocks(inputBuffer, inputOffset, inputCount, array, 0);
			if (startIv != null)
			{
				// The reset happens before the padding is inspected, so even a padding error below
				// leaves cy at the starting IV.
				Array.Copy(startIv, 0, cy, 0, startIv.Length);
			}
			if (cz != CipherMode.CFB && cz != CipherMode.OFB)
			{
				int num = 0;
				switch (dc)
				{
				case PaddingMode.PKCS7:
					// PKCS7 takes the last byte as the pad length. For 16 output bytes ending in
					// 0x04, 12 are returned, and a last byte of 0 strips nothing.
					num = array.Length > 0 ? (int)array[array.Length - 1] : 0;
					break;
				case PaddingMode.Zeros:
					// Strips every trailing zero byte, so data that itself ends in zeros loses
					// them too, and an all-zero result becomes empty.
					while (num < array.Length && (int)array[array.Length - (1 + num)] == 0)
					{
						num++;
					}
					break;
				}
				// Only a PKCS7 length larger than the output can reach this check; for example, a
				// last byte of 20 on 16 bytes throws.
				if (num > array.Length)
				{
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				if (num > 0)
				{
					byte[] array2;
					Array.Copy(array, 0, array2 = new byte[array.Length - num], 0, array2.Length);
					array = array2;
				}
			}
			return array;
		}

		internal static StringBuilder AppendText(StringBuilder builder, string text, int token1, int token2)
		{
			// StringBuilder.Append with a null string leaves the builder unchanged and returns the
			// same builder.
			return builder.Append(text);
		}

		internal static int ApplyControlBuffer(ref nsoftware.Sys.Internal.Public.SecBuffer buffer, ref nsoftware.Sys.Internal.Public.SecHandle handle, int token1, int token2)
		{
			return nsoftware.Sys.Internal.Public.SSLSockFilter.ApplyControlToken(ref buffer, ref handle);
		}

		internal static bool IsLetterChar(char character, int token1, int token2)
		{
			// char.IsLetter is true for any Unicode letter category, not only ASCII letters.
			return char.IsLetter(character);
		}
	}
}
