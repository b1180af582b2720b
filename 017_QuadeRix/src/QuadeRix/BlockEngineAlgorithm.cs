using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>
	/// A SymmetricAlgorithm over a block cipher engine of BouncyCastle.Cryptography: the mode (ECB,
	/// CBC, CFB, OFB) and padding are those of the SymmetricAlgorithm, the transforms run the engine.
	/// The algorithms that DefaultCryptoProvider creates by name derive from it.
	/// </summary>
	internal abstract class BlockEngineAlgorithm : SymmetricAlgorithm
	{
		protected BlockEngineAlgorithm(int blockBits, int keyBits, KeySizes legalKeySizes)
		{
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(blockBits, blockBits, 0) };
			LegalKeySizesValue = new KeySizes[] { legalKeySizes };
			BlockSizeValue = blockBits;
			FeedbackSizeValue = blockBits;
			KeySizeValue = keyBits;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.PKCS7;
		}

		/// <summary>A new engine of this algorithm.</summary>
		protected abstract IBlockCipher CreateEngine();

		/// <summary>The engine's key parameter; a plain key unless the algorithm needs more.</summary>
		protected virtual ICipherParameters CreateKeyParameter(byte[] key)
		{
			return new KeyParameter(key);
		}

		public override void GenerateKey()
		{
			KeyValue = RandomBytes(KeySizeValue / 8);
		}

		public override void GenerateIV()
		{
			IVValue = RandomBytes(BlockSizeValue / 8);
		}

		private static byte[] RandomBytes(int count)
		{
			byte[] bytes = new byte[count];
			using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			{
				generator.GetBytes(bytes);
			}
			return bytes;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new EngineTransform(CreateCipher(true, rgbKey, rgbIV), PaddingValue == PaddingMode.Zeros);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new EngineTransform(CreateCipher(false, rgbKey, rgbIV), false);
		}

		private BufferedBlockCipher CreateCipher(bool encrypting, byte[] key, byte[] iv)
		{
			IBlockCipher engine = CreateEngine();
			IBlockCipherMode cipher;
			switch (ModeValue)
			{
				case CipherMode.ECB:
					cipher = new EcbBlockCipher(engine);
					break;
				case CipherMode.CBC:
					cipher = new Org.BouncyCastle.Crypto.Modes.CbcBlockCipher(engine);
					break;
				case CipherMode.CFB:
					cipher = new CfbBlockCipher(engine, FeedbackSizeValue);
					break;
				case CipherMode.OFB:
					cipher = new OfbBlockCipher(engine, FeedbackSizeValue);
					break;
				default:
					throw new CryptographicException("Cipher mode " + ModeValue + " is not supported.");
			}
			BufferedBlockCipher buffered;
			switch (PaddingValue)
			{
				case PaddingMode.None:
				case PaddingMode.Zeros:
					// Zeros fill a short last block when encrypting (EngineTransform) and stay on
					// when decrypting.
					buffered = new BufferedBlockCipher(cipher);
					break;
				case PaddingMode.PKCS7:
					buffered = new PaddedBufferedBlockCipher(cipher, new Pkcs7Padding());
					break;
				case PaddingMode.ANSIX923:
					buffered = new PaddedBufferedBlockCipher(cipher, new X923Padding());
					break;
				case PaddingMode.ISO10126:
					buffered = new PaddedBufferedBlockCipher(cipher, new ISO10126d2Padding());
					break;
				default:
					throw new CryptographicException("Padding mode " + PaddingValue + " is not supported.");
			}
			ICipherParameters parameters = CreateKeyParameter(key);
			if (ModeValue != CipherMode.ECB)
			{
				parameters = new ParametersWithIV(parameters, iv ?? new byte[engine.GetBlockSize()]);
			}
			buffered.Init(encrypting, parameters);
			return buffered;
		}

		/// <summary>
		/// Runs a buffered cipher as an ICryptoTransform; the final block resets it to its key and IV,
		/// so the transform can be used again.
		/// </summary>
		private sealed class EngineTransform : ICryptoTransform
		{
			private readonly BufferedBlockCipher cipher;
			private readonly bool zeroFill;

			internal EngineTransform(BufferedBlockCipher cipher, bool zeroFill)
			{
				this.cipher = cipher;
				this.zeroFill = zeroFill;
			}

			public int InputBlockSize
			{
				get { return cipher.GetBlockSize(); }
			}

			public int OutputBlockSize
			{
				get { return cipher.GetBlockSize(); }
			}

			public bool CanTransformMultipleBlocks
			{
				get { return true; }
			}

			public bool CanReuseTransform
			{
				get { return true; }
			}

			public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
			{
				return cipher.ProcessBytes(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}

			public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				int shortBy = cipher.GetOutputSize(inputCount) % cipher.GetBlockSize();
				if (zeroFill && shortBy != 0)
				{
					byte[] filled = new byte[inputCount + cipher.GetBlockSize() - shortBy];
					Array.Copy(inputBuffer, inputOffset, filled, 0, inputCount);
					inputBuffer = filled;
					inputOffset = 0;
					inputCount = filled.Length;
				}
				byte[] output = new byte[cipher.GetOutputSize(inputCount)];
				int length = cipher.ProcessBytes(inputBuffer, inputOffset, inputCount, output, 0);
				try
				{
					length += cipher.DoFinal(output, length);
				}
				catch (InvalidCipherTextException ex)
				{
					throw new CryptographicException(ex.Message, ex);
				}
				catch (DataLengthException ex)
				{
					throw new CryptographicException(ex.Message, ex);
				}
				if (length == output.Length)
				{
					return output;
				}
				byte[] result = new byte[length];
				Array.Copy(output, result, length);
				return result;
			}

			public void Dispose()
			{
				cipher.Reset();
			}
		}
	}
}
