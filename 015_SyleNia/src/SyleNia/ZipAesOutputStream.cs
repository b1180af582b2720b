/*
 * Encrypts entry data with an AES counter-mode transform and signs the encrypted bytes with
 * HMAC-SHA1. The constructor derives the keys, salt and password verifier from the password and
 * writes the salt and verifier first. Write then encrypts in whole 16 byte blocks and holds any
 * remainder in pendingBlock. Finish or GetBaseStream flushes the partial block and appends the
 * first 10 bytes of the HMAC, after which further writes throw.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SyleNia
{
	/// <summary>
	/// Encrypts zip entry data with AES and appends a 10 byte HMAC authentication code.
	/// </summary>
	internal sealed class ZipAesOutputStream : IBufferedSink
	{
		public const int KeySizeBytes = 16;

		private void Initialize(int keyStrength, byte[] password, AesKeyMaterial keyMaterial)
		{
			AesKeySettings settings = new AesKeySettings(keyStrength);
			// Key derivation must run before the getters below, which read the salt and keys it
			// produced.
			keyMaterial.DeriveWithSalt(password, settings);
			salt = keyMaterial.GetPreviousSalt();
			encryptionKey = keyMaterial.GetEncryptionKey();
			authKey = keyMaterial.GetAuthenticationKey();
			passwordVerifier = keyMaterial.GetPasswordVerifier();
			try
			{
				aesCipher = new AesCtrTransform(encryptionKey);
				hmac = new HmacSha1(authKey);
				hmac.Initialize();
			}
			catch (Exception ex)
			{
				throw new IOException(SslChainException.GetMessage(ex));
			}
		}

		internal IBufferedSink baseStream = null;

		internal byte[] encryptionKey = null;

		internal byte[] authKey = null;

		internal byte[] salt = null;

		internal byte[] passwordVerifier = null;

		internal AesCtrTransform aesCipher = null;

		internal HmacSha1 hmac = null;

		internal int bytesWritten = 0;

		internal bool finished = false;

		/// <summary>
		/// Between calls to Write, this holds up to 15 bytes that do not yet fill a 16 byte block.
		/// </summary>
		internal byte[] pendingBlock = new byte[16];

		internal int pendingCount = 0;

		/// <summary>Writes the salt and the password verifier to the destination stream.</summary>
		public ZipAesOutputStream(IBufferedSink destStream, int keyStrength, byte[] password, AesKeyMaterial keyMaterial)
		{
			baseStream = destStream;
			try
			{
				Initialize(keyStrength, password, keyMaterial);
			}
			catch (Exception ex)
			{
				throw new IOException(SslChainException.GetMessage(ex));
			}
			destStream.Write(salt, 0, salt.Length);
			destStream.Write(passwordVerifier, 0, passwordVerifier.Length);
			bytesWritten += salt.Length + passwordVerifier.Length;
		}

		public int GetBytesWritten()
		{
			return bytesWritten;
		}

		public void SetActive(bool active)
		{
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			if (finished)
			{
				throw new IOException("Zip AES output was already finished.");
			}
			try
			{
				// For example, with 5 bytes pending and 30 new, 11 bytes complete the pending
				// block, which is encrypted and written. Then 16 of the remaining 19 go out as one
				// block, and 3 stay pending.
				if (pendingCount > 0)
				{
					int fill = 16 - pendingCount;
					if (count < fill)
					{
						fill = count;
					}
					ArrayUtil.Copy(buffer, offset, pendingBlock, pendingCount, fill);
					pendingCount += fill;
					if (pendingCount == 16)
					{
						// Each block is encrypted before it is hashed, so the HMAC covers the
						// encrypted bytes that are written to the destination.
						aesCipher.TransformBuffer(pendingBlock);
						byte[] hashOutput = new byte[pendingBlock.Length];
						hmac.TransformBlock(pendingBlock, 0, pendingBlock.Length, hashOutput, 0);
						baseStream.Write(pendingBlock, 0, 16);
						pendingCount = 0;
					}
					offset += fill;
					count -= fill;
				}
				if (count > 0)
				{
					int blockBytes = count - count % 16;
					if (blockBytes > 0)
					{
						byte[] block = ByteArrayHelper.CopyRange(buffer, offset, blockBytes);
						aesCipher.TransformBuffer(block);
						hmac.TransformBlock(block, 0, block.Length, block, 0);
						baseStream.Write(block, 0, block.Length);
					}
					// This also runs with a remainder of zero, which only sets pendingCount to 0.
					ArrayUtil.Copy(buffer, offset + blockBytes, pendingBlock, 0, count % 16);
					pendingCount = count % 16;
				}
			}
			catch (Exception ex)
			{
				throw new IOException(SslChainException.GetMessage(ex));
			}
		}

		public void WriteByte(int value)
		{
			byte[] single = new byte[1];
			single[0] = (byte)value;
			Write(single, 0, 1);
		}

		/// <summary>Finishes the encrypted data if needed and returns the destination stream.</summary>
		public IBufferedSink GetBaseStream()
		{
			if (!finished)
			{
				WriteAuthenticationCode();
			}
			return baseStream;
		}

		private void WriteAuthenticationCode()
		{
			try
			{
				if (pendingCount > 0)
				{
					aesCipher.TransformBuffer(pendingBlock);
					// Only pendingCount bytes are hashed and written, although the whole 16 byte
					// buffer passes through the cipher.
					hmac.TransformBlock(pendingBlock, 0, pendingCount, pendingBlock, 0);
					baseStream.Write(pendingBlock, 0, pendingCount);
				}
				// Finishing the HMAC with no extra input closes the hash over all encrypted data
				// written so far.
				hmac.TransformFinalBlock(SessionBase.EmptyBytes, 0, 0);
				byte[] mac = BitMath.GetHashValue(hmac);
				// Only the first 10 bytes of the hash are written, as the authentication code.
				baseStream.Write(mac, 0, 10);
				bytesWritten += 10;
				finished = true;
			}
			catch (Exception ex)
			{
				throw new IOException(SslChainException.GetMessage(ex));
			}
		}

		/// <summary>Finishes writing data to stream.</summary>
		public void Finish()
		{
			// Unlike GetBaseStream, a second call throws instead of returning quietly.
			if (!finished)
			{
				WriteAuthenticationCode();
			}
			else
			{
				throw new IOException("Zip AES output was already finished.");
			}
		}

		public void Close()
		{
			baseStream.Close();
		}

		public void AddEntry(string name)
		{
			throw new IOException("Not supported.");
		}

		public bool SeekEntry(string name)
		{
			throw new IOException("Not supported.");
		}

		public void RestorePosition()
		{
			throw new IOException("Not supported.");
		}

		public bool CanSeek()
		{
			return false;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct StreamFlags
		{
			internal bool IsEncrypted;
			internal bool IsFinished;
		}
	}
}
