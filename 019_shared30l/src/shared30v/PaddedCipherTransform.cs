/*
 * Runs the encrypting direction shared by the padded transforms. Each mode loop loads input into
 * the working block cx, calls the subclass's EncryptBlock and writes cx out, and CBC, CFB and OFB
 * keep the chaining value in cy between calls. TransformFinalBlock pads the last data for ECB and
 * CBC, runs it through ProcessBlocks, and then puts the starting IV back into cy.
 * FeedbackCipherTransform holds the matching inverse loops.
 */
using System;
using System.Security.Cryptography;

namespace shared30v
{
	internal abstract partial class PaddedCipherTransform : CipherTransformBase
	{
		// The starting IV, put back in cy after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected PaddedCipherTransform(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding)
		{
			startIv = (cy != null) ? (byte[])cy.Clone() : null;
		}

		protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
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
			// Each plaintext block is XORed into the previous output still held in cx, starting
			// from cy, so output block n is T(P_n ^ C_{n-1}). The last output block is saved to cy
			// so the chain continues on the next call.
			BufferCopier.o(cy, 0, cx, 0, cv);
			while (inputCount > 0)
			{
				for (int i = 0; i < cv; i++)
				{
					cx[i] ^= inputBuffer[inputOffset++];
				}
				EncryptBlock();
				BufferCopier.o(cx, 0, outputBuffer, outputOffset, cv);
				outputOffset += cv;
				inputCount -= cv;
			}
			BufferCopier.o(cx, 0, cy, 0, cv);
		}

		protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// The OFB keystream comes only from re-transforming cx, starting at cy, and
			// FeedbackCipherTransform runs the same loop.
			BufferCopier.o(cy, 0, cx, 0, cv);
			while (inputCount > 0)
			{
				EncryptBlock();
				int num = DiffHelper.r(inputCount, cv, 17, 41);
				for (int i = 0; i < num; i++)
				{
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
				int num = DiffHelper.r(inputCount, cv, 179, 139);
				for (int i = 0; i < num; i++)
				{
					byte b = (byte)(cx[i] ^ inputBuffer[inputOffset++]);
					// The output byte goes back into cx as feedback, whereas the inverse loop in
					// FeedbackCipherTransform stores the input byte.
					cx[i] = b;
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
			// num is the size of the partial last block; with cv 8 and inputCount 13, num is 5.
			int num = inputCount % cv;
			if (cz != CipherMode.CFB && cz != CipherMode.OFB)
			{
				if (num > 0 && dc == PaddingMode.None)
				{
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				if (dc != PaddingMode.None)
				{
					// A length that is an exact multiple of cv gets a whole extra block of
					// padding, except with Zeros, which then adds nothing.
					int num2 = (num == 0 && dc == PaddingMode.Zeros) ? 0 : cv - num;
					// With PKCS7 and cv 8, 13 bytes give num2 3 and end in 03 03 03. 16 bytes give
					// num2 8 and a whole block of 08, for 24 bytes in all.
					if (num2 > 0)
					{
						byte[] array = new byte[inputCount + num2];
						BufferCopier.o(inputBuffer, inputOffset, array, 0, inputCount);
						byte b = 0;
						// The switch only chooses the filler byte. ANSIX923 and ISO10126 keep
						// filler 0 and get the count in the last byte just below.
						switch (dc)
						{
						case PaddingMode.PKCS7:
							b = (byte)num2;
							break;
						case PaddingMode.Zeros:
							b = 0;
							break;
						}
						for (int i = inputCount; i < inputCount + num2; i++)
						{
							array[i] = b;
						}
						if (dc == PaddingMode.ANSIX923 || dc == PaddingMode.ISO10126)
						{
							array[inputCount + num2 - 1] = (byte)num2;
						}
						// The padded copy stands in for the caller's buffer from here on, so
						// ProcessBlocks sees whole blocks starting at offset 0.
						inputBuffer = array;
						inputOffset = 0;
						inputCount += num2;
					}
				}
			}
			// For CFB and OFB no padding is added, and the output length equals the input length,
			// whatever its size.
			var array2 = new byte[inputCount];
			this.ProcessBlocks(inputBuffer, inputOffset, inputCount, array2, 0);
			if (startIv != null)
			{
				Array.Copy(startIv, 0, cy, 0, startIv.Length);
			}
			return array2;
		}
	}
}
