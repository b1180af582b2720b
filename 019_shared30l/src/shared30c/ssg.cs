#pragma warning disable CA1416
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using MelmeTro.FileOps;

namespace shared30c
{
	sealed partial class EmbeddedLicense : License
	{
		public EmbeddedLicense(byte[] key) {
			pe = key;
		}
		public override string LicenseKey {
			get {
				string result;
				bool isEmpty = pe == null;
				if (isEmpty) {
					result = "";
				} else {
					result = W.L(pe, 0, pe.Length);
				}
				return result;
			}
		}
		public override void Dispose() {
			pe = null;
		}
	}

	internal abstract partial class CipherTransformBase : ICryptoTransform, IDisposable
	{
		// The starting IV, put back in pk after a final block so the next message starts the chain again.
		protected byte[] startIv;

		protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) {
			// initialize field pf
			pf = false;
			// initialize field pg
			pg = false;
			// initialize field ph
			ph = 0;
			// initialize field pi
			pi = 0;
			// initialize field pj
			pj = null;
			// initialize field pk
			pk = null;
			// initialize field pl
			pl = CipherMode.ECB;
			// initialize field pm
			pm = PaddingMode.None;
			// initialize field pn
			pn = false;
			ph = inputBlockSize;
			pi = outputBlockSize;
			pl = mode;
			pm = padding;
			pk = (iv != null ? (byte[])MakeDir.O(iv, 260, 295) : null);
			startIv = (pk != null) ? (byte[])pk.Clone() : null;
			pj = new byte[ph];
		}
		public virtual bool IsReusable() {
			bool result = pf;
			return result;
		}
		public virtual bool AllowsMultipleBlocks() {
			bool result = pg;
			return result;
		}
		public virtual int BlockInputSize() {
			int result = ph;
			return result;
		}
		public virtual int BlockOutputSize() {
			int result = pi;
			return result;
		}
		public virtual bool CanReuseTransform {
			get {
				bool result = IsReusable();
				return result;
			}
		}
		public virtual bool CanTransformMultipleBlocks {
			get {
				bool result = AllowsMultipleBlocks();
				return result;
			}
		}
		public virtual int InputBlockSize {
			get {
				int result = BlockInputSize();
				return result;
			}
		}
		public virtual int OutputBlockSize {
			get {
				int result = BlockOutputSize();
				return result;
			}
		}
		protected virtual void Dispose2(bool disposing) {
			if (pn) {
				return;
			}
			pn = true;
		}
		~CipherTransformBase() {
			Dispose2(false);
		}
		public void Dispose() {
			Dispose2(true);
		}
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
			int result;
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception("Input offset and length combination goes beyond bounds of array.");
			} else if (outputOffset + inputCount > outputBuffer.Length) {
				throw new Exception("Output offset and length combination goes beyond bounds of array.");
			}
			if (pl != CipherMode.CFB && pl != CipherMode.OFB) {
				inputCount = inputCount / ph * ph;
			}
			result = ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			return result;
		}
		public int ProcessBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			int result;
			if (pl == CipherMode.ECB) {
				this.TransformEcb(input, inputOffset, count, output, outputOffset);
			} else if (pl == CipherMode.CBC) {
				this.TransformCbc(input, inputOffset, count, output, outputOffset);
			} else if (pl == CipherMode.OFB) {
				this.TransformOfb(input, inputOffset, count, output, outputOffset);
			} else if (pl == CipherMode.CFB) {
				this.TransformCfb(input, inputOffset, count, output, outputOffset);
			}
			result = count;
			return result;
		}
	}

	internal abstract partial class PaddedEncryptorBase : CipherTransformBase
	{
		protected PaddedEncryptorBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {}
		protected override void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			while (count > 0) {
				ByteArrayOps.a(input, inputOffset, pj, 0, ph);
				inputOffset += ph;
				this.EncryptBlock();
				ByteArrayOps.a(pj, 0, output, outputOffset, ph);
				outputOffset += ph;
				count -= ph;
			}
		}
		protected override void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			ByteArrayOps.a(pk, 0, pj, 0, ph);
			while (count > 0) {
				for (int i = 0; i < ph; i++) {
					pj[i] ^= input[inputOffset++];
				}
				this.EncryptBlock();
				ByteArrayOps.a(pj, 0, output, outputOffset, ph);
				outputOffset += ph;
				count -= ph;
			}
			ByteArrayOps.a(pj, 0, pk, 0, ph);
		}
		protected override void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			ByteArrayOps.a(pk, 0, pj, 0, ph);
			while (count > 0) {
				this.EncryptBlock();
				int i = BlockMath.O(count, ph, 499, 445);
				for (int j = 0; j < i; j++) {
					output[outputOffset++] = (byte) (pj[j] ^ input[inputOffset++]);
					count--;
				}
			}
			ByteArrayOps.a(pj, 0, pk, 0, ph);
		}
		protected override void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			ByteArrayOps.a(pk, 0, pj, 0, ph);
			while (count > 0) {
				this.EncryptBlock();
				int i = BlockMath.O(count, ph, 327, 265);
				for (int j = 0; j < i; j++) {
					byte b = (byte) (pj[j] ^ input[inputOffset++]);
					pj[j] = b;
					output[outputOffset++] = b;
					count--;
				}
			}
			ByteArrayOps.a(pj, 0, pk, 0, ph);
		}
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
			int remainder, padLength;
			byte[] padded;
			byte padByte;
			int index;
			byte[] output, result;
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			remainder = inputCount % ph;
			if (pl != CipherMode.CFB && pl != CipherMode.OFB) {
				if (remainder > 0 && pm == PaddingMode.None) {
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				if (pm != PaddingMode.None) {
					padLength = (remainder == 0 && pm == PaddingMode.Zeros) ? 0 : ph - remainder;
					if (padLength > 0) {
						padded = new byte[inputCount + padLength];
						ByteArrayOps.a(inputBuffer, inputOffset, padded, 0, inputCount);
						padByte = 0;
						switch (pm) {
						case PaddingMode.PKCS7:
							padByte = (byte) padLength;
							break;
						case PaddingMode.Zeros:
							padByte = 0;
							break;
						}
						for (index = inputCount; index < inputCount + padLength; index++) {
							padded[index] = padByte;
						}
						if (pm == PaddingMode.ANSIX923 || pm == PaddingMode.ISO10126) {
							padded[inputCount + padLength - 1] = (byte)padLength;
						}
						inputBuffer = padded;
						inputOffset = 0;
						inputCount += padLength;
					}
				}
			}
			output = new byte[inputCount];
			ProcessBlocks(inputBuffer, inputOffset, inputCount, output, 0);
			if (startIv != null) Array.Copy(startIv, 0, pk, 0, startIv.Length);
			result = output;
			return result;
		}
	}

	sealed partial class WideBlockEncryptor : PaddedEncryptorBase
	{
		internal WideBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
			// initialize field pp
			pp = new uint[64];
			// initialize field pq
			pq = 10;
			pq = WideBlockCore.W(key, pp, new uint[64]);
			pf = true;
			pg = true;
		}
		protected override void EncryptBlock() {
			WideBlockCore.O(pj, pp, pq);
		}
	}

	internal abstract partial class PaddedDecryptorBase : CipherTransformBase
	{
		protected PaddedDecryptorBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {}
		protected override void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			while (count > 0) {
				ByteArrayOps.a(input, inputOffset, pj, 0, ph);
				inputOffset += ph;
				this.DecryptBlock();
				ByteArrayOps.a(pj, 0, output, outputOffset, ph);
				outputOffset += ph;
				count -= ph;
			}
		}
		protected override void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			while (count > 0) {
				ByteArrayOps.a(input, inputOffset, pj, 0, ph);
				this.DecryptBlock();
				for (int i = 0; i < ph; i++) {
					pj[i] ^= pk[i];
					pk[i] = input[inputOffset++];
				}
				ByteArrayOps.a(pj, 0, output, outputOffset, ph);
				outputOffset += ph;
				count -= ph;
			}
		}
		protected override void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			ByteArrayOps.a(pk, 0, pj, 0, ph);
			while (count > 0) {
				this.DecryptBlock();
				int i = BlockMath.O(count, ph, 159, 209);
				for (int j = 0; j < i; j++) {
					output[outputOffset++] = (byte) (pj[j] ^ input[inputOffset++]);
					count--;
				}
			}
			ByteArrayOps.a(pj, 0, pk, 0, ph);
		}
		protected override void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			ByteArrayOps.a(pk, 0, pj, 0, ph);
			while (count > 0) {
				this.DecryptBlock();
				int i = BlockMath.O(count, ph, 102, 40);
				for (int j = 0; j < i; j++) {
					byte b = (byte) (pj[j] ^ input[inputOffset]);
					pj[j] = input[inputOffset++];
					output[outputOffset++] = b;
					count--;
				}
			}
			ByteArrayOps.a(pj, 0, pk, 0, ph);
		}
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
			byte[] decrypted;
			int padLength;
			byte[] trimmed, result;
			if (inputOffset + inputCount > inputBuffer.Length) {
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			if (pl != CipherMode.CFB && pl != CipherMode.OFB && inputCount % ph != 0) {
				throw new Exception("Length must be a multiple of InputBlockSize.");
			}
			decrypted = new byte[inputCount];
			ProcessBlocks(inputBuffer, inputOffset, inputCount, decrypted, 0);
			if (startIv != null) Array.Copy(startIv, 0, pk, 0, startIv.Length);
			if (pl != CipherMode.CFB && pl != CipherMode.OFB) {
				padLength = 0;
				switch (pm) {
				case PaddingMode.PKCS7:
				case PaddingMode.ANSIX923:
				case PaddingMode.ISO10126:
					padLength = decrypted.Length > 0 ? decrypted[decrypted.Length - 1] : 0;
					break;
				case PaddingMode.Zeros:
					while (padLength < decrypted.Length && decrypted[decrypted.Length - (1 + padLength)] == 0)
						padLength++;
					break;
				}
				if (padLength > decrypted.Length) {
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				if (padLength > 0) {
					trimmed = new byte[decrypted.Length - padLength];
					ByteArrayOps.a(decrypted, 0, trimmed, 0, trimmed.Length);
					decrypted = trimmed;
				}
			}
			result = decrypted;
			return result;
		}
	}

	sealed partial class WideBlockDecryptor : PaddedDecryptorBase
	{
		internal WideBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) {
			// initialize field L
			this.L = new uint[64];
			// initialize field pr
			pr = 10;
			if (pl == CipherMode.CFB || pl == CipherMode.OFB) {
				pr = WideBlockCore.W(key, this.L, new uint[64]);
			} else {
				pr = WideBlockCore.W(key, new uint[64], this.L);
			}
			pf = true;
			pg = true;
		}
		protected override void DecryptBlock() {
			if (pl == CipherMode.CFB || pl == CipherMode.OFB) {
				WideBlockCore.O(pj, this.L, pr);
			} else {
				WideBlockCore.U(pj, this.L, pr);
			}
		}
	}

	sealed partial class CompactBlockEncryptor : PaddedEncryptorBase
	{
		internal CompactBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
			// initialize field qr
			qr = new uint[32];
			CompactBlockCore.W(key, 0, qr);
			pf = true;
			pg = true;
		}
		protected override void EncryptBlock() {
			CompactBlockCore.O(pj, qr);
		}
	}

	sealed partial class CompactBlockDecryptor : PaddedDecryptorBase
	{
		internal CompactBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding) {
			// initialize field L
			this.L = new uint[32];
			CompactBlockCore.W(key, 0, this.L);
			pf = true;
			pg = true;
		}
		protected override void DecryptBlock() {
			if (pl == CipherMode.CFB || pl == CipherMode.OFB) {
				CompactBlockCore.O(pj, this.L);
			} else {
				CompactBlockCore.V(pj, this.L);
			}
		}
	}
}
