/*
 * Runs the padding, encrypting side of a block transform. Subclasses supply S(), which must turn
 * the adh-byte block in adj into its output in place. The loops here follow ECB, CBC, OFB and CFB
 * patterns, and the chained ones copy adj back into adk so the next call continues from it.
 * TransformFinalBlock pads when the mode needs it, runs the data through L and resets adk.
 */
using System;
using System.Security.Cryptography;

namespace EltaFen
{
	internal abstract class BlockTransformBase : SymmetricTransformBase
	{
		// The starting IV, put back in adk after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected BlockTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding)
		{
			// Cloned, so later writes to adk during chaining never reach the saved copy.
			startIv = (this.adk != null) ? (byte[])this.adk.Clone() : null;
		}

		protected override void S(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			// Expects inputCount to be a whole number of blocks; TransformFinalBlock pads to make
			// it so outside CFB and OFB.
			while (inputCount > 0)
			{
				Buffer.BlockCopy(input, inputOffset, this.adj, 0, this.adh);
				inputOffset += this.adh;
				this.S();
				Buffer.BlockCopy(this.adj, 0, output, outputOffset, this.adh);
				outputOffset += this.adh;
				inputCount -= this.adh;
			}
		}

		protected override void y(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			// Each plaintext block is XORed onto the previous output before S, so adj always holds
			// the last result block; saving it to adk chains the next call.
			Buffer.BlockCopy(this.adk, 0, this.adj, 0, this.adh);
			while (inputCount > 0)
			{
				for (int index = 0; index < this.adh; index++)
				{
					this.adj[index] ^= input[inputOffset++];
				}
				this.S();
				Buffer.BlockCopy(this.adj, 0, output, outputOffset, this.adh);
				outputOffset += this.adh;
				inputCount -= this.adh;
			}
			Buffer.BlockCopy(this.adj, 0, this.adk, 0, this.adh);
		}

		protected override void l(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			// Only the running block goes through S, and the input is XORed on afterwards, so
			// input bytes never enter the chain; FeedbackTransformBase uses the same loop.
			Buffer.BlockCopy(this.adk, 0, this.adj, 0, this.adh);
			while (inputCount > 0)
			{
				this.S();
				int count = ItemFilter.SmallerOf(inputCount, this.adh, 'Ϙ', 'Ά');
				for (int index = 0; index < count; index++)
				{
					output[outputOffset++] = (byte)(this.adj[index] ^ input[inputOffset++]);
					inputCount--;
				}
			}
			Buffer.BlockCopy(this.adj, 0, this.adk, 0, this.adh);
		}

		protected override void q(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			Buffer.BlockCopy(this.adk, 0, this.adj, 0, this.adh);
			while (inputCount > 0)
			{
				this.S();
				int count = ItemFilter.SmallerOf(inputCount, this.adh, 'ȫ', 'ɵ');
				for (int index = 0; index < count; index++)
				{
					// The produced byte is written back into adj, so the next S call works on
					// output bytes rather than input.
					byte value = (byte)(this.adj[index] ^ input[inputOffset++]);
					this.adj[index] = value;
					output[outputOffset++] = value;
					inputCount--;
				}
			}
			Buffer.BlockCopy(this.adj, 0, this.adk, 0, this.adh);
		}

		public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
		{
			if (inputOffset + inputCount > input.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			// CFB and OFB skip the checks below, so their final piece may be any length.
			int remainder = inputCount % this.adh;
			if (this.adl != CipherMode.CFB && this.adl != CipherMode.OFB)
			{
				if (remainder > 0 && this.adm == PaddingMode.None)
				{
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				if (this.adm != PaddingMode.None)
				{
					// When remainder is 0 this equals adh, so PKCS7 always adds a full extra
					// block; Zeros adds none.
					int padLength = (remainder == 0 && this.adm == PaddingMode.Zeros) ? 0 : this.adh - remainder;
					if (padLength > 0)
					{
						// With adh 16 and 20 input bytes, remainder is 4 and padLength 12, giving
						// 32 bytes whose last 12 are 12 under PKCS7.
						byte[] padded = new byte[inputCount + padLength];
						Buffer.BlockCopy(input, inputOffset, padded, 0, inputCount);
						byte padValue = 0;
						switch (this.adm)
						{
						case PaddingMode.PKCS7:
							padValue = (byte)padLength;
							break;
						case PaddingMode.Zeros:
							padValue = 0;
							break;
						}
						for (int index = inputCount; index < inputCount + padLength; index++)
						{
							padded[index] = padValue;
						}
						// These two keep the zero fill from the switch and only set the final byte
						// to padLength.
						if (this.adm == PaddingMode.ANSIX923 || this.adm == PaddingMode.ISO10126)
						{
							padded[inputCount + padLength - 1] = (byte)padLength;
						}
						input = padded;
						inputOffset = 0;
						inputCount += padLength;
					}
				}
			}
			byte[] result = new byte[inputCount];
			this.L(input, inputOffset, inputCount, result, 0);
			// When adk was null at construction there is nothing to restore.
			if (startIv != null)
			{
				Buffer.BlockCopy(startIv, 0, this.adk, 0, startIv.Length);
			}
			return result;
		}
	}
}
