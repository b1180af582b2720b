/*
 * Produces an AES counter-mode keystream by encrypting a 16-byte counter with a one-block ECB
 * encryptor, and XORs that keystream over data in place, so encrypting and decrypting are the same
 * call. The counter starts at 1 and advances once per block. Keep one instance per stream so the
 * counter carries across successive TransformRange calls.
 */
using System;
using System.Security.Cryptography;

namespace FormulaEngine
{

	/// <summary> Applies AES in counter mode to blocks of data.
	/// 
	/// </summary>
	internal sealed class AesCtrTransform
	{
		internal SymmetricAlgorithm Aes = null;
		internal ICryptoTransform Encryptor = null;
		internal byte[] Counter = new byte[16];
		internal int BlockSize = 16;
		
		public AesCtrTransform(byte[] key)
		{
			this.Aes = CryptoHelper.CreateSymmetricAlgorithm("aes");
			CryptoHelper.SetCipherMode(this.Aes, System.Security.Cryptography.CipherMode.ECB);
			// ECB on a single block gives the raw AES block function; the IV argument has no
			// effect in that mode.
			Encryptor = this.Aes.CreateEncryptor(key, new byte[BlockSize]);
			for (int i = 1; i < Counter.Length; i++)
				Counter[i] = (byte) 0;
			Counter[0] = (byte) 1;
		}
		
		public int GetBlockSize()
		{
			int size = BlockSize;
			return size;
		}
		
		private void IncrementCounter()
		{
			for (int i = 0; i < Counter.Length; ++i)
			{
				// The counter is a little-endian number with the carry moving upward, e.g.
				// {0xFF,0x01,...} becomes {0x00,0x02,...}.
				Counter[i] = (byte) (Counter[i] + 1 & 0xff);
				if (Counter[i] != 0)
					break;
			}
		}
		
		public byte[] NextKeystreamBlock()
		{
			byte[] block = new byte[Counter.Length];
			Encryptor.TransformBlock(Counter, 0, 16, block, 0);
			this.IncrementCounter();
			byte[] result = block;
			return result;
		}
		
		public void Transform(byte[] data)
		{
			this.TransformRange(data, 0, data.Length);
		}
		
		public void TransformRange(byte[] data, int offset, int count)
		{
			// Only whole 16-byte blocks are accepted; a count of 20 throws before any byte
			// changes.
			if (count % BlockSize != 0)
				throw new System.IO.IOException("EncryptData: Block size mismatch.");
			
			try
			{
				for (; count > 0; offset += BlockSize, count -= BlockSize)
				{
					byte[] keystream = this.NextKeystreamBlock();
					for (int i = 0; i < keystream.Length; i++)
					{
						data[offset + i] = (byte) (data[offset + i] ^ keystream[i]);
					}
				}
			}
			catch (System.Exception)
			{
				throw new System.IO.IOException("EncryptData: Unable to encrypt data.");
			}
		}
	}
}
