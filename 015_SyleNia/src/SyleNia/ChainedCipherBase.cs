using System;
using System.Security.Cryptography;

namespace SyleNia
{
	internal abstract class ChainedCipherBase : CipherTransformBase
	{
		// The starting IV, put back in cf after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected ChainedCipherBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding)
		{
			startIv = (cf != null) ? (byte[])cf.Clone() : null;
		}
		protected override void EncryptBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			while (count > 0)
			{
				ArrayUtil.p(input, inputOffset, ce, 0, cd);
				inputOffset += cd;
				ProcessBlock();
				ArrayUtil.p(ce, 0, output, outputOffset, cd);
				outputOffset += cd;
				count -= cd;
			}
		}
		protected override void DecryptBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			while (count > 0)
			{
				ArrayUtil.p(input, inputOffset, ce, 0, cd);
				ProcessBlock();
				for (int index = 0; index < cd; index++)
				{
					ce[index] ^= cf[index];
					cf[index] = input[inputOffset++];
				}
				ArrayUtil.p(ce, 0, output, outputOffset, cd);
				outputOffset += cd;
				count -= cd;
			}
		}
		protected override void EncryptFeedback(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ArrayUtil.p(cf, 0, ce, 0, cd);
			while (count > 0)
			{
				ProcessBlock();
				int chunk = LocalAddressHelper.MinOf(count, cd, 903, 1019);
				for (int index = 0; index < chunk; index++)
				{
					output[outputOffset++] = (byte)(ce[index] ^ input[inputOffset++]);
					count--;
				}
			}
			ArrayUtil.p(ce, 0, cf, 0, cd);
		}
		protected override void DecryptFeedback(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			ArrayUtil.p(cf, 0, ce, 0, cd);
			while (count > 0)
			{
				ProcessBlock();
				int chunk = LocalAddressHelper.MinOf(count, cd, 16, 108);
				for (int index = 0; index < chunk; index++)
				{
					byte plain = (byte)(ce[index] ^ input[inputOffset]);
					ce[index] = input[inputOffset++];
					output[outputOffset++] = plain;
					count--;
				}
			}
			ArrayUtil.p(ce, 0, cf, 0, cd);
		}
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			bool streamMode = cg == CipherMode.CFB || cg == CipherMode.OFB;
			if (!streamMode && inputCount % cd != 0)
			{
				throw new Exception("Length must be a multiple of InputBlockSize.");
			}
			byte[] result = new byte[inputCount];
			ProcessBlocks(inputBuffer, inputOffset, inputCount, result, 0);
			if (startIv != null)
			{
				Array.Copy(startIv, 0, cf, 0, startIv.Length);
			}
			if (!streamMode)
			{
				int padLength = 0;
				switch (W)
				{
					case PaddingMode.PKCS7:
						padLength = result.Length > 0 ? result[result.Length - 1] : 0;
						break;
					case PaddingMode.Zeros:
						while (padLength < result.Length && result[result.Length - (1 + padLength)] == 0)
						{
							padLength++;
						}
						break;
				}
				if (padLength > result.Length)
				{
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				if (padLength > 0)
				{
					byte[] trimmed = new byte[result.Length - padLength];
					ArrayUtil.p(result, 0, trimmed, 0, trimmed.Length);
					result = trimmed;
				}
			}
			return result;
		}
		internal sealed class Marker
		{
			internal Marker()
			{
			}
		}
	}
}
