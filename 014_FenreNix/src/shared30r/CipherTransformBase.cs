using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace shared30r {
	internal abstract class CipherTransformBase : SymmetricTransformBase {
		// The starting IV, put back in bb after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
			: base(iv, inputBlockSize, outputBlockSize, mode, padding) {
			startIv = (bb != null) ? (byte[])bb.Clone() : null;
		}

		protected override void EncryptChained(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			while (count > 0) {
				BufferCopyHelper.g(input, inputOffset, ba, 0, au);
				inputOffset += au;
				this.ProcessBlock();
				BufferCopyHelper.g(ba, 0, output, outputOffset, au);
				outputOffset += au;
				count -= au;
			}
		}

		protected override void DecryptChained(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			while (count > 0) {
				BufferCopyHelper.g(input, inputOffset, ba, 0, au);
				this.ProcessBlock();
				for (int i = 0; i < au; ++i) {
					ba[i] ^= bb[i];
					bb[i] = input[inputOffset++];
				}

				BufferCopyHelper.g(ba, 0, output, outputOffset, au);
				outputOffset += au;
				count -= au;
			}
		}

		protected override void EncryptFeedback(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			BufferCopyHelper.g(bb, 0, ba, 0, au);
			while (count > 0) {
				this.ProcessBlock();
				int chunk = ArrayCopyHelper.v(count, au, 660, 642);
				for (int i = 0; i < chunk; ++i) {
					output[outputOffset++] = (byte)(ba[i] ^ input[inputOffset++]);
					--count;
				}
			}

			BufferCopyHelper.g(ba, 0, bb, 0, au);
		}

		protected override void DecryptFeedback(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			BufferCopyHelper.g(bb, 0, ba, 0, au);
			while (count > 0) {
				this.ProcessBlock();
				int chunk = ArrayCopyHelper.v(count, au, 591, 601);
				for (int i = 0; i < chunk; ++i) {
					byte plain = (byte)(ba[i] ^ input[inputOffset]);
					ba[i] = input[inputOffset++];
					output[outputOffset++] = plain;
					--count;
				}
			}

			BufferCopyHelper.g(ba, 0, bb, 0, au);
		}

		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
			byte[] output;
			int paddingLength;
			byte[] trimmed;
			byte[] result;
			if ((inputOffset + inputCount) > inputBuffer.Length) {
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}

			if ((bc != CipherMode.CFB) && (bc != CipherMode.OFB)) {
				if ((inputCount % au) != 0) {
					throw new Exception("Length must be a multiple of InputBlockSize.");
				}
			}

			output = new byte[inputCount];
			this.TransformBlockCore(inputBuffer, inputOffset, inputCount, output, 0);
			if (startIv != null) {
				Array.Copy(startIv, 0, bb, 0, startIv.Length);
			}
			if ((bc != CipherMode.CFB) && (bc != CipherMode.OFB)) {
				paddingLength = 0;
				switch (bd) {
				case PaddingMode.PKCS7:
					paddingLength = output.Length > 0 ? output[output.Length - 1] : 0;
					if ((paddingLength == 0) || (paddingLength > au) || (paddingLength > output.Length)) {
						throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
					}

					int paddingMismatch = 0;
					for (int i = 1; i <= paddingLength; ++i) {
						paddingMismatch |= output[output.Length - i] ^ paddingLength;
					}

					if (paddingMismatch != 0) {
						throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
					}

					break;
				case PaddingMode.Zeros:
					while ((paddingLength < output.Length) && (output[output.Length - (1 + paddingLength)] == 0)) {
						paddingLength++;
					}

					break;
				}

				if (paddingLength > output.Length) {
					throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}

				if (paddingLength > 0) {
					trimmed = new byte[output.Length - paddingLength];
					BufferCopyHelper.g(output, 0, trimmed, 0, trimmed.Length);
					output = trimmed;
				}
			}

			result = output;
			return result;
		}

		internal static int IndexOfItem(ArrayList list, object item, int keyA, int keyB) {
			while ((keyB ^ keyA) != 124) {
			}
			int result = list.IndexOf(item);
			return result;
		}

		internal static string GetIssuerName(X509Certificate certificate, int keyA, int keyB) {
			while ((keyB ^ keyA) != 127) {
			}
			string result = certificate.Issuer;
			return result;
		}

		internal static void SetRegistryValue(Microsoft.Win32.RegistryKey key, string name, object value, int keyA, int keyB) {
			while ((keyB ^ keyA) != 68) {
			}
			key.SetValue(name, value);
		}
	}
}
