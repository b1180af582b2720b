using System;
using FenreNix;


using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// Manages AES encryption keys and performs data encryption with the Advanced Encryption Standard (AES) block cipher in counter mode.
	/// </summary>
	sealed class AesCtrKeystream
	{
		internal System.Security.Cryptography.SymmetricAlgorithm Cipher = null;
		internal System.Security.Cryptography.ICryptoTransform Encryptor = null;
		internal byte[] Counter = new byte[16];
		internal int BlockSize = 16;

		/// <summary>
		/// Initializes AES with the given key.
		/// </summary>
		/// <param name="key">The key used for AES encryption.</param>
		public AesCtrKeystream(byte[] key)
		{
			this.Cipher = CryptoHelper.CreateAlgorithm("aes");
			// ECB on a single 16-byte counter block produces the counter-mode keystream; the IV
			// passed below is unused by ECB.
			CryptoHelper.SetMode(this.Cipher, System.Security.Cryptography.CipherMode.ECB);
			Encryptor = TransformSettings.CreateEncryptor<SymmetricAlgorithm>(this.Cipher, key, (new byte[this.BlockSize]), 425, 'ƀ');

			// Counter starts at 1, with byte 0 as the least significant byte.
			for (int g = 1; g < this.Counter.Length; ++g)
				this.Counter[g] = 0;
			this.Counter[0] = 1;
		}

		/// <summary>
		/// Returns the block size of AES.
		/// </summary>
		public int GetBlockSize()
		{
			int retval = this.BlockSize;
			return retval;
		}

		/// <summary>
		/// Increments the counter by '1'.
		/// </summary>
		private void IncrementCounter()
		{
			// Little-endian increment: carry moves to the next byte only when the current byte
			// wraps to 0. Example: FF 00 ... becomes 00 01 ....
			for (int t = 0; t < this.Counter.Length; ++t)
			{
				this.Counter[t] = (byte)((uint)(this.Counter[t] + 1) & 0xFF);
				if (this.Counter[t] != 0)
					break;
			}
		}

		/// <summary>
		/// Returns the next keystream block.
		/// </summary>
		public byte[] GenerateKeystreamBlock()
		{
			byte[] tBlock = new byte[Counter.Length];
			// Always encrypts exactly 16 bytes of the counter, then advances it, so each block
			// gets a distinct keystream.
			Encryptor.TransformBlock(Counter, 0, 16, (byte[])tBlock, 0);
			this.IncrementCounter();

			object retval = (byte[])tBlock;
			return (byte[])retval;
		}

		/// <summary>
		/// Performs AES encryption on the given data.
		/// </summary>
		/// <param name="data">The data serving as the input for the encryption.</param>
		public void XorWithKeystream(byte[] data)
		{
			// Accepts only exactly one block; longer data must go through ProcessBlocks.
			if (data.Length != this.Counter.Length)
				throw new System.IO.IOException("Wrong data size for AES encryption.");

			try
			{
				{
					Array aesBlock = this.GenerateKeystreamBlock();
					for (int o = 0; o < data.Length; ++o)
						data[o] ^= ((byte[])aesBlock)[o];
				}
			}
			catch (Exception exc)
			{
				throw new System.IO.IOException("Unable to get keystream block.");
			}
		}

		public void Encrypt(byte[] data)
		{
			this.ProcessBlocks(data, 0, data.Length);
		}

		public void ProcessBlocks(byte[] data, int offset, int count)
		{
			// count must be a multiple of 16, so the caller rounds the final partial block up; the
			// extra bytes are XORed too and must lie inside the array.
			if (count % this.BlockSize != 0)
				throw new System.IO.IOException("EncryptData: Block size mismatch.");

			try
			{
				while (count > 0)
				{
					{
						Array b1 = this.GenerateKeystreamBlock();
						for (int m = 0; m < ((byte[])(b1)).Length; ++m)
							data[offset + m] ^= ((byte[])b1)[m];
					}

					offset += this.BlockSize;
					count -= this.BlockSize;
				}
			}
			catch (Exception exc)
			{
				throw new System.IO.IOException("EncryptData: Unable to encrypt data.");
			}
		}

		internal static System.IO.DirectoryInfo GetParentDirectory<T0>(T0 path, char check1, short check2) where T0 : class
		{
			return System.IO.Directory.GetParent((string)(object)path);
		}

		internal static System.Reflection.Module GetModule<T0>(T0 type, char check1, int check2) where T0 : System.Type
		{
			return type.Module;
		}
	}
}
