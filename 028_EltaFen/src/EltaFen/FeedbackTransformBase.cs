/*
 * Runs the unpadding, decrypting side matching BlockTransformBase. Subclasses supply y(), which
 * turns the block in adj in place. The loops follow ECB, CBC-decrypt, OFB and CFB-decrypt
 * patterns, with adk as the chain value between calls. TransformFinalBlock demands whole blocks
 * outside CFB and OFB, runs L, resets adk and then strips PKCS7 or Zeros padding.
 */
using System;
using System.Security.Cryptography;

namespace EltaFen
{
	internal abstract class FeedbackTransformBase : SymmetricTransformBase
	{
		// The starting IV, put back in adk after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected FeedbackTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding)
		{
			startIv = (this.adk != null) ? (byte[])this.adk.Clone() : null;
		}

		protected override void S(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			while (inputCount > 0)
			{
				Buffer.BlockCopy(input, inputOffset, this.adj, 0, this.adh);
				inputOffset += this.adh;
				this.y();
				Buffer.BlockCopy(this.adj, 0, output, outputOffset, this.adh);
				outputOffset += this.adh;
				inputCount -= this.adh;
			}
		}

		protected override void y(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			while (inputCount > 0)
			{
				// Each adk byte is used in the XOR before it is replaced by the matching input
				// byte, so the current ciphertext block becomes the next chain value.
				Buffer.BlockCopy(input, inputOffset, this.adj, 0, this.adh);
				this.y();
				for (int index = 0; index < this.adh; index++)
				{
					this.adj[index] ^= this.adk[index];
					this.adk[index] = input[inputOffset++];
				}
				Buffer.BlockCopy(this.adj, 0, output, outputOffset, this.adh);
				outputOffset += this.adh;
				inputCount -= this.adh;
			}
		}

		protected override void l(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			// Same keystream loop as the encrypting side: y only sees the running block, so both
			// directions XOR with identical bytes.
			Buffer.BlockCopy(this.adk, 0, this.adj, 0, this.adh);
			while (inputCount > 0)
			{
				this.y();
				int count = ItemFilter.SmallerOf(inputCount, this.adh, 'ͣ', '̽');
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
				this.y();
				int count = ItemFilter.SmallerOf(inputCount, this.adh, 'ȍ', 'ɓ');
				for (int index = 0; index < count; index++)
				{
					// The XOR is taken before adj is overwritten; adj then receives the input
					// byte, so the feedback is the received ciphertext, matching what the
					// encrypting side feeds back.
					byte value = (byte)(this.adj[index] ^ input[inputOffset]);
					this.adj[index] = input[inputOffset++];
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
			if (this.adl != CipherMode.CFB && this.adl != CipherMode.OFB && inputCount % this.adh != 0)
			{
				throw new Exception("Length must be a multiple of InputBlockSize.");
			}
			byte[] result = new byte[inputCount];
			this.L(input, inputOffset, inputCount, result, 0);
			// The reset comes before the padding checks, so a padding exception still leaves the
			// chain at its start.
			if (startIv != null)
			{
				Buffer.BlockCopy(startIv, 0, this.adk, 0, startIv.Length);
			}
			if (this.adl != CipherMode.CFB && this.adl != CipherMode.OFB)
			{
				int padLength = 0;
				switch (this.adm)
				{
				case PaddingMode.PKCS7:
					// With adh 8, a last byte of 3 needs the last three bytes all equal to 3, and
					// the result shrinks by 3; a last byte of 0 or above 8 throws.
					padLength = result.Length > 0 ? result[result.Length - 1] : 0;
					if (padLength == 0 || padLength > this.adh || padLength > result.Length)
					{
						throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
					}
					for (int index = 1; index <= padLength; index++)
					{
						if (result[result.Length - index] != padLength)
						{
							throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
						}
					}
					break;
				case PaddingMode.Zeros:
					// Every trailing zero is counted, so zero bytes ending the data itself are
					// removed too, and an all-zero result becomes empty.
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
					byte[] unpadded = new byte[result.Length - padLength];
					Buffer.BlockCopy(result, 0, unpadded, 0, unpadded.Length);
					result = unpadded;
				}
			}
			return result;
		}
	}
}
