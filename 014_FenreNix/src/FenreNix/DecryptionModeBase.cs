using System;
using System.Security.Cryptography;
using System.Web;

namespace FenreNix
{
	/// <summary>
	/// Decryption side. OFB and CFB still rely on a forward cipher that DecryptBlock supplies.
	/// </summary>
	internal abstract class DecryptionModeBase : SymmetricTransformBase
	{
		protected DecryptionModeBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
			: base(iv, inputBlockSize, outputBlockSize, mode, padding)
		{
		}

		protected abstract void DecryptBlock();

		protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			while (count > 0)
			{
				ByteHelper.CopyArray(input, inputOffset, workBlock, 0, inputBlockSize);
				inputOffset += inputBlockSize;
				DecryptBlock();
				ByteHelper.CopyArray(workBlock, 0, output, outputOffset, inputBlockSize);
				outputOffset += inputBlockSize;
				count -= inputBlockSize;
			}
		}

		/// <summary>
		/// Before a ciphertext block is consumed, it is saved as the next IV. So the IV is carried
		/// across calls, and it is changed in place block by block.
		/// </summary>
		protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			while (count > 0)
			{
				ByteHelper.CopyArray(input, inputOffset, workBlock, 0, inputBlockSize);
				DecryptBlock();
				for (int i = 0; i < inputBlockSize; i++)
				{
					workBlock[i] ^= iv[i];
					iv[i] = input[inputOffset++];
				}
				ByteHelper.CopyArray(workBlock, 0, output, outputOffset, inputBlockSize);
				outputOffset += inputBlockSize;
				count -= inputBlockSize;
			}
		}

		protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ByteHelper.CopyArray(iv, 0, workBlock, 0, inputBlockSize);
			while (count > 0)
			{
				DecryptBlock();
				int chunk = DecryptStream.ClampToLimit(count, inputBlockSize, '\u0340', 853);
				for (int i = 0; i < chunk; i++)
				{
					output[outputOffset++] = (byte)(workBlock[i] ^ input[inputOffset++]);
					count--;
				}
			}
			ByteHelper.CopyArray(workBlock, 0, iv, 0, inputBlockSize);
		}

		protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ByteHelper.CopyArray(iv, 0, workBlock, 0, inputBlockSize);
			while (count > 0)
			{
				DecryptBlock();
				// Unlike encryption, the register takes the incoming ciphertext byte, not the
				// output byte.
				int chunk = DecryptStream.ClampToLimit(count, inputBlockSize, '\u02FD', 744);
				for (int i = 0; i < chunk; i++)
				{
					byte value = (byte)(workBlock[i] ^ input[inputOffset]);
					workBlock[i] = input[inputOffset++];
					output[outputOffset++] = value;
					count--;
				}
			}
			ByteHelper.CopyArray(workBlock, 0, iv, 0, inputBlockSize);
		}

		public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
		{
			if (inputOffset + count > input.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			// Padding is removed only for ECB and CBC; stream modes return the bytes as they are.
			bool streamMode = mode == CipherMode.CFB || mode == CipherMode.OFB;
			if (!streamMode && count % inputBlockSize != 0)
			{
				throw new Exception("Length must be a multiple of InputBlockSize.");
			}
			byte[] output = new byte[count];
			TransformByMode(input, inputOffset, count, output, 0);
			if (startIv != null)
			{
				Array.Copy(startIv, 0, iv, 0, startIv.Length);
			}
			if (!streamMode)
			{
				int padLength = 0;
				switch (padding)
				{
					case PaddingMode.PKCS7:
					case PaddingMode.ANSIX923:
					case PaddingMode.ISO10126:
						if (output.Length > 0)
						{
							// The PKCS7 pad length is taken from the last byte alone; the other
							// pad bytes are not checked. A value of 0 leaves the output unchanged.
							padLength = output[output.Length - 1];
						}
						break;
					case PaddingMode.Zeros:
						// Zeros padding strips every trailing zero, so plaintext that really ends
						// in zero bytes is shortened too.
						while (padLength < output.Length && output[output.Length - (1 + padLength)] == 0)
						{
							padLength++;
						}
						break;
				}
				if (padLength > output.Length)
				{
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				if (padLength > 0)
				{
					byte[] trimmed = new byte[output.Length - padLength];
					ByteHelper.CopyArray(output, 0, trimmed, 0, trimmed.Length);
					output = trimmed;
				}
			}
			return output;
		}

		internal static int ReadEntityBody<T0>(T0 request, byte[] buffer, int offset, int size, short keyA, int keyB) where T0 : HttpWorkerRequest
		{
			// Returns 14 unless keyB XOR keyA equals 83; otherwise the number of body bytes read.
			if ((keyB ^ keyA) != 83)
			{
				return 14;
			}
			return request.ReadEntityBody(buffer, offset, size);
		}
	}
}
