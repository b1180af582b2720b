/*
 * Runs the encrypting direction of several block-cipher modes on top of the ProcessBlock a
 * subclass supplies, which transforms workBlock in place; BlockEncryptor supplies one.
 * TransformFinalBlock checks bounds, sends pass-through input and CTS to their own methods, adds
 * padding for modes other than CFB and OFB, runs TransformWithMode and then puts iv back to
 * initialIv. Chaining state lives in workBlock and iv: each mode method leaves its final register
 * in iv, so consecutive calls continue one stream until the final block resets it.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal abstract class ModeTransformBase: TransformBase
	{
		/// <summary>
		/// Expanded key words that a subclass hands to the cipher; BlockEncryptor fills this and
		/// Rounds in its constructor.
		/// </summary>
		internal uint[] KeySchedule;

		internal int Rounds;

		internal ReceiveState KeyHelper;

		internal byte[] ScratchBytes;

		internal byte[] CounterBlock;

		internal uint[] DecryptKeys;

		internal uint[] TempWords;

		internal uint[] MaskWords;

		internal uint[] StateWords;

		internal int Position;

		internal CharsetComparer Core;

		internal int Index;

		internal int Limit;

		internal uint[] LaneWords;

		internal uint[] SaltWords;

		internal uint[] ChainWords;

		internal uint[] ShiftWords;

		internal uint[] BufferWords;

		internal int Count;

		internal uint[] PadWords;

		protected abstract void ProcessBlock();

		protected ModeTransformBase(byte[] c, int d, int e, CipherMode i, PaddingMode j): base(c, d, e, i, j)
		{
			// Keeps the starting iv apart from iv, which the mode methods advance;
			// TransformFinalBlock and FinalizeBlock restore iv from it. It is null when there is
			// no iv.
			this.initialIv = this.iv != null ? (byte[])this.iv.Clone() : null;
		}

		protected byte[] initialIv;

		protected override void ProcessEcb(byte[] c, int d, int e, byte[] i, int j)
		{
			// Every block goes through ProcessBlock on its own, so equal input blocks give equal
			// output blocks.
			while (e > 0)
			{
				CertificateUtilities.o(c, d, this.workBlock, 0, this.blockSize, 508, 'ǵ');
				d += this.blockSize;
				this.ProcessBlock();
				CertificateUtilities.o(this.workBlock, 0, i, j, this.blockSize, 873, '͠');
				j += this.blockSize;
				e -= this.blockSize;
			}
		}

		protected override void ProcessCbc(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 653, 'ʄ');
			while (e > 0)
			{
				// XORs the input block into workBlock, which still holds the previous output,
				// before ProcessBlock; this is the CBC chaining, and Array.Copy afterwards leaves
				// the last output in iv for the next call.
				for (int num = 0; num < this.blockSize; num++)
				{
					this.workBlock[num] ^= c[d++];
				}
				this.ProcessBlock();
				CertificateUtilities.o(this.workBlock, 0, i, j, this.blockSize, 794, '̓');
				j += this.blockSize;
				e -= this.blockSize;
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessOfbEncrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 766, '˷');
			while (e > 0)
			{
				// The keystream comes from running ProcessBlock on its own last output,
				// independent of the input; each pass uses num bytes of it, and e falls by one per
				// byte.
				this.ProcessBlock();
				int num = ClampHelper.L(e, this.blockSize, 725, 'ʷ');
				for (int num2 = 0; num2 < num; num2++)
				{
					i[j++] = (byte)(this.workBlock[num2] ^ c[d++]);
					e--;
				}
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessOfbDecrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 2, '\u000b');
			byte[] array = new byte[this.blockSize];
			while (e > 0)
			{
				CertificateUtilities.o(this.workBlock, 0, array, 0, this.blockSize, 247, 'þ');
				// One byte per pass: workBlock[0] is the keystream byte for the output and also
				// fills the last register slot, while the other slots take array from index 1.
				this.ProcessBlock();
				i[j++] = (byte)(this.workBlock[0] ^ c[d++]);
				e--;
				this.workBlock[this.blockSize - 1] = this.workBlock[0];
				CertificateUtilities.o(array, 1, this.workBlock, 0, this.blockSize - 1, 892, '͵');
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessCfbDecrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 901, 'Ό');
			byte[] array = new byte[this.blockSize];
			while (e > 0)
			{
				CertificateUtilities.o(this.workBlock, 0, array, 0, this.blockSize, 856, '͑');
				this.ProcessBlock();
				// The output byte b, rather than the input, goes into the last register slot, so
				// the register follows the produced stream.
				byte b = (byte)(this.workBlock[0] ^ c[d++]);
				this.workBlock[this.blockSize - 1] = b;
				i[j++] = b;
				e--;
				CertificateUtilities.o(array, 1, this.workBlock, 0, this.blockSize - 1, 469, 'ǜ');
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessCfbEncrypt(byte[] c, int d, int e, byte[] i, int j)
		{
			CertificateUtilities.o(this.iv, 0, this.workBlock, 0, this.blockSize, 342, 'ş');
			while (e > 0)
			{
				this.ProcessBlock();
				int num = ClampHelper.L(e, this.blockSize, 837, '̧');
				for (int num2 = 0; num2 < num; num2++)
				{
					// Each result byte both goes out and replaces the register byte it came from,
					// so after a full block the register is that output block; on a short pass the
					// unused register bytes keep keystream and are saved into iv.
					byte b2 = (byte)(this.workBlock[num2] ^ c[d++]);
					this.workBlock[num2] = b2;
					i[j++] = b2;
					e--;
				}
			}
			Array.Copy(this.workBlock, 0, this.iv, 0, this.blockSize);
		}

		protected override void ProcessPassThrough(byte[] c, int d, int e, byte[] i, int j)
		{
			// Resizes workBlock to e bytes so ProcessBlock handles the whole input in one call;
			// the new size stays for later calls.
			if (this.workBlock == null || this.workBlock.Length != e)
			{
				this.workBlock = new byte[e];
			}
			CertificateUtilities.o(c, d, this.workBlock, 0, e, 881, '\u0378');
			this.ProcessBlock();
			Buffer.BlockCopy(this.workBlock, 0, i, j, e);
		}

		protected override byte[] FinalizeBlock(byte[] c, int d, int e)
		{
			byte[] array = new byte[e + this.bufferedCount];
			int num = this.BufferedTransform(c, d, e, array, 0);
			// CTS needs more than one held-back block: with blockSize 16, a bufferedCount of 16
			// throws and 20 proceeds with a 4-byte partial block.
			if (this.bufferedCount <= this.blockSize)
			{
				throw new Exception("CTS require the plaintext to be longer than one block.");
			}
			byte[] array5 = new byte[this.blockSize];
			// The first buffered block goes through CBC and advances iv, so the second call below
			// chains from it.
			this.ProcessCbc(this.bufferedInput, 0, this.blockSize, array5, 0);
			// With bufferedCount 20, bytes 20 onward are cleared, so the second block is the 4
			// partial bytes followed by zeros.
			for (int num3 = this.bufferedCount; num3 < this.bufferedInput.Length; num3++)
			{
				this.bufferedInput[num3] = 0;
			}
			byte[] array6 = new byte[this.blockSize];
			this.ProcessCbc(this.bufferedInput, this.blockSize, this.blockSize, array6, 0);
			// Output has num + bufferedCount bytes: num from array, then the full second block,
			// then only the first bufferedCount - blockSize bytes of the first block's output (4
			// of 16 in the example), so the final blocks swap places and the rest of the first is
			// dropped.
			byte[] array7 = new byte[num + this.bufferedCount];
			CertificateUtilities.o(array, 0, array7, 0, num, 346, 'œ');
			CertificateUtilities.o(array6, 0, array7, num, array6.Length, 731, '˒');
			CertificateUtilities.o(array5, 0, array7, num + array6.Length, this.bufferedCount - this.blockSize, 214, 'ß');
			// Clears the buffer count and restores iv so the transform can start a new message.
			this.bufferedCount = 0;
			if (this.initialIv != null)
				Array.Copy(this.initialIv, 0, this.iv, 0, this.initialIv.Length);
			return array7;
		}

		public virtual void PrepareCounter(byte[] c, byte[] d, int e)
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
			// num2 is the length of the last partial block; CFB and OFB ignore it and get no
			// padding, so those modes produce exactly e bytes.
			int num2 = e % this.blockSize;
			if (this.cipherMode != CipherMode.CFB)
			{
				if (this.cipherMode != CipherMode.OFB)
				{
					// Unpadded modes other than CFB and OFB need whole blocks: e = 20 with
					// blockSize 16 and PaddingMode.None throws.
					if (num2 > 0 && this.paddingMode == PaddingMode.None)
					{
						throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
					}
					if (this.paddingMode != PaddingMode.None)
					{
						// A remainder of 0 gives num4 = blockSize, so a full block of padding is
						// always added when padding is on, except with Zeros.
						int num4 = (num2 == 0 && this.paddingMode == PaddingMode.Zeros) ? 0 : this.blockSize - num2;
						if (num4 > 0)
						{
							byte[] array8 = new byte[e + num4];
							CertificateUtilities.o(c, d, array8, 0, e, 360, 'š');
							byte b = 0;
							// For e = 20 and blockSize 16, num4 is 12: PKCS7 fills all twelve
							// bytes with 0x0C, ANSIX923 writes eleven zeros then 0x0C, ISO10126
							// writes eleven bytes from array9 then 0x0C, and Zeros writes twelve
							// zeros.
							switch (this.paddingMode)
							{
							case PaddingMode.PKCS7:
							case PaddingMode.ANSIX923:
							case PaddingMode.ISO10126:
								b = (byte)num4;
								break;
							case PaddingMode.Zeros:
								b = 0;
								break;
							}
							byte[] array9 = CryptoHelpers.Q(this.blockSize);
							for (int num5 = e; num5 < e + num4; num5++)
							{
								byte num6 = b;
								// Only bytes before the last one are changed here, so the last pad
								// byte keeps b and the PKCS7, ANSIX923 and ISO10126 pads all end
								// with the pad length.
								if (num5 < e + num4 - 1)
								{
									if (this.paddingMode == PaddingMode.ANSIX923)
									{
										num6 = 0;
									}
									if (this.paddingMode == PaddingMode.ISO10126)
									{
										// Indexes array9 by num5 % blockSize; num5 counts from e,
										// so for e = 20 the first pad byte uses array9[4].
										num6 = array9[num5 % this.blockSize];
									}
								}
								array8[num5] = num6;
							}
							// From here the padded copy is the input, at offset 0 with the grown
							// length, which is now a multiple of blockSize.
							c = array8;
							d = 0;
							e = e + num4;
						}
					}
				}
			}
			byte[] array10 = new byte[e];
			this.TransformWithMode(c, d, e, array10, 0);
			// Puts iv back to its starting value after the final block so the reusable transform
			// starts the next message fresh.
			if (this.initialIv != null)
				Array.Copy(this.initialIv, 0, this.iv, 0, this.initialIv.Length);
			return array10;
		}
	}
}
