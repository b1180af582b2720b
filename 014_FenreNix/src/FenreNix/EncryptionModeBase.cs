using System;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// Encryption side of the modes: every mode runs the forward block function.
	/// </summary>
	internal abstract class EncryptionModeBase : SymmetricTransformBase
	{
		protected EncryptionModeBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
			: base(iv, inputBlockSize, outputBlockSize, mode, padding)
		{
		}

		protected abstract void EncryptBlock();

		/// <summary>
		/// Relies on count being a multiple of the block size; otherwise the last copy reads past
		/// the input.
		/// </summary>
		protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			while (count > 0)
			{
				ByteHelper.CopyArray(input, inputOffset, workBlock, 0, inputBlockSize);
				inputOffset += inputBlockSize;
				EncryptBlock();
				ByteHelper.CopyArray(workBlock, 0, output, outputOffset, inputBlockSize);
				outputOffset += inputBlockSize;
				count -= inputBlockSize;
			}
		}

		/// <summary>
		/// Each plaintext block is XORed into the previous ciphertext, starting from the IV. The
		/// last ciphertext is saved as the IV, so the next call continues the chain.
		/// </summary>
		protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ByteHelper.CopyArray(iv, 0, workBlock, 0, inputBlockSize);
			while (count > 0)
			{
				for (int i = 0; i < inputBlockSize; i++)
				{
					workBlock[i] ^= input[inputOffset++];
				}
				EncryptBlock();
				ByteHelper.CopyArray(workBlock, 0, output, outputOffset, inputBlockSize);
				outputOffset += inputBlockSize;
				count -= inputBlockSize;
			}
			ByteHelper.CopyArray(workBlock, 0, iv, 0, inputBlockSize);
		}

		/// <summary>
		/// Keystream comes from encrypting the register again and again, and does not depend on the
		/// data. A short last chunk uses only part of the keystream block, but the whole register
		/// is still stored back as the IV.
		/// </summary>
		protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ByteHelper.CopyArray(iv, 0, workBlock, 0, inputBlockSize);
			while (count > 0)
			{
				EncryptBlock();
				int chunk = DecryptStream.ClampToLimit(count, inputBlockSize, '\u03A5', 944);
				for (int i = 0; i < chunk; i++)
				{
					output[outputOffset++] = (byte)(workBlock[i] ^ input[inputOffset++]);
					count--;
				}
			}
			ByteHelper.CopyArray(workBlock, 0, iv, 0, inputBlockSize);
		}

		/// <summary>
		/// The ciphertext bytes are written back into the register, so the next keystream block
		/// depends on them.
		/// </summary>
		protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ByteHelper.CopyArray(iv, 0, workBlock, 0, inputBlockSize);
			while (count > 0)
			{
				EncryptBlock();
				int chunk = DecryptStream.ClampToLimit(count, inputBlockSize, '\u03DA', 975);
				for (int i = 0; i < chunk; i++)
				{
					byte value = (byte)(workBlock[i] ^ input[inputOffset++]);
					workBlock[i] = value;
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
			// Padding is added only for ECB and CBC; OFB and CFB keep their length.
			int remainder = count % inputBlockSize;
			if (mode != CipherMode.CFB && mode != CipherMode.OFB)
			{
				if (remainder > 0 && padding == PaddingMode.None)
				{
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				if (padding != PaddingMode.None)
				{
					// With remainder 0 and padding on, padLength equals a full block (16). So
					// PKCS7 adds a whole block of 0x10 bytes, and Zeros adds none.
					int padLength = (remainder == 0 && padding == PaddingMode.Zeros) ? 0 : inputBlockSize - remainder;
					if (padLength > 0)
					{
						byte[] padded = new byte[count + padLength];
						ByteHelper.CopyArray(input, inputOffset, padded, 0, count);
						byte padByte = 0;
						// Padding modes other than PKCS7 fill the pad with zeros; ANSI X9.23 and ISO 10126 end it with the pad length.
						switch (padding)
						{
							case PaddingMode.PKCS7:
								padByte = (byte)padLength;
								break;
							case PaddingMode.Zeros:
								padByte = 0;
								break;
						}
						for (int i = count; i < count + padLength; i++)
						{
							padded[i] = padByte;
						}
						if (padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126)
						{
							padded[count + padLength - 1] = (byte)padLength;
						}
						input = padded;
						inputOffset = 0;
						count += padLength;
					}
				}
			}
			byte[] output = new byte[count];
			TransformByMode(input, inputOffset, count, output, 0);
			if (startIv != null)
			{
				Array.Copy(startIv, 0, iv, 0, startIv.Length);
			}
			return output;
		}
	}
}
