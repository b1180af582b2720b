/*
 * Encrypts written data in the ZIP AES layout. The constructor derives keys from the password and
 * writes the salt and verifier to Output. Write then encrypts data with an AES counter keystream
 * and feeds the ciphertext into an HMAC-SHA1. Data is handled in 16-byte blocks, with any
 * remainder held in PendingBlock until more arrives. Flush or FinishAndGetOutput encrypts that
 * remainder and appends the first 10 bytes of the HMAC, after which Write is refused.
 */
using System;
using System.IO;

namespace QuadeRix
{
	internal sealed class ZipAesOutputStream : IAuthTokenSource
	{
		public const int BlockSize = 16;
		internal IAuthTokenSource Output = null;
		internal byte[] KeyBytes = null;
		internal byte[] AuthBytes = null;
		internal byte[] SaltBytes = null;
		internal byte[] VerifierBytes = null;
		internal AesCtrKeystream Counter = null;
		internal HmacSha1 Authenticator = null;
		/// <summary>
		/// Counts only the salt, the verifier and the 10-byte code, not the encrypted data bytes.
		/// </summary>
		internal int WrittenCount = 0;
		internal bool Finished = false;
		internal byte[] PendingBlock = new byte[16];
		internal int PendingLength = 0;
		/// <summary>
		/// GetSessionKey keys the counter, GetSessionIv keys the HMAC, and GetMacKey supplies the
		/// bytes written after the salt. Any failure is rethrown as IOException.
		/// </summary>
		private void Initialize(int keyStrength, byte[] password, CryptoSessionKeys sessionKeys)
		{
			AesKeySettings settings = new AesKeySettings(keyStrength);
			sessionKeys.DeriveKeysWithSalt(password, settings);
			this.SaltBytes = sessionKeys.GetSalt();
			this.KeyBytes = sessionKeys.GetSessionKey();
			this.AuthBytes = sessionKeys.GetSessionIv();
			this.VerifierBytes = sessionKeys.GetMacKey();
			try
			{
				this.Counter = new AesCtrKeystream(this.KeyBytes);
				this.Authenticator = new HmacSha1(this.AuthBytes);
				this.Authenticator.Initialize();
			}
			catch (Exception ex)
			{
				throw new IOException(ConnectionException.GetExceptionText(ex));
			}
		}
		public ZipAesOutputStream(IAuthTokenSource output, int keyStrength, byte[] password, CryptoSessionKeys sessionKeys)
		{
			this.Output = output;
			try
			{
				this.Initialize(keyStrength, password, sessionKeys);
			}
			catch (Exception ex)
			{
				throw new IOException(ConnectionException.GetExceptionText(ex));
			}
			output.Write(this.SaltBytes, 0, this.SaltBytes.Length);
			output.Write(this.VerifierBytes, 0, this.VerifierBytes.Length);
			this.WrittenCount += this.SaltBytes.Length + this.VerifierBytes.Length;
		}
		public int GetWrittenCount()
		{
			int count = this.WrittenCount;
			return count;
		}
		public void SetDirectWrite(bool value)
		{
		}
		public void Write(byte[] buffer, int offset, int length)
		{
			int fill;
			if (this.Finished)
			{
				throw new IOException("Zip AES output was already finished.");
			}
			try
			{
				if (this.PendingLength > 0)
				{
					// Tops up a partial block first. With 10 bytes pending and 40 written, 6
					// complete the block, which is encrypted and written; 32 more go out as whole
					// blocks below, and the last 2 are kept.
					fill = 16 - this.PendingLength;
					if (length < fill)
					{
						fill = length;
					}
					UtilityHelpers.CopyArray(buffer, offset, this.PendingBlock, this.PendingLength, fill);
					this.PendingLength += fill;
					if (this.PendingLength == 16)
					{
						this.Counter.ApplyKeystream(this.PendingBlock);
						byte[] array = new byte[this.PendingBlock.Length];
						// The block was encrypted in place above, so the HMAC covers ciphertext;
						// its output array is discarded.
						this.Authenticator.TransformBlock(this.PendingBlock, 0, this.PendingBlock.Length, array, 0);
						this.Output.Write(this.PendingBlock, 0, 16);
						this.PendingLength = 0;
					}
					offset += fill;
					length -= fill;
				}
				if (length > 0)
				{
					int whole = length - length % 16;
					if (whole > 0)
					{
						byte[] array2 = EncodingHelper.SliceBytes(buffer, offset, whole);
						this.Counter.ApplyKeystream(array2);
						this.Authenticator.TransformBlock(array2, 0, array2.Length, array2, 0);
						this.Output.Write(array2, 0, array2.Length);
					}
					// Also runs when whole is 0, so a write shorter than a block goes straight
					// into PendingBlock.
					UtilityHelpers.CopyArray(buffer, offset + whole, this.PendingBlock, 0, length % 16);
					this.PendingLength = length % 16;
				}
			}
			catch (Exception ex)
			{
				throw new IOException(ConnectionException.GetExceptionText(ex));
			}
		}
		public void WriteByte(int value)
		{
			byte[] array = new byte[1];
			array[0] = (byte)value;
			this.Write(array, 0, 1);
		}
		public IAuthTokenSource FinishAndGetOutput()
		{
			IAuthTokenSource result;
			if (!this.Finished)
			{
				this.FinishEncryption();
			}
			result = this.Output;
			return result;
		}
		private void FinishEncryption()
		{
			try
			{
				// The keystream is applied to all 16 bytes of PendingBlock, but only the first
				// PendingLength bytes are hashed and written.
				if (this.PendingLength > 0)
				{
					this.Counter.ApplyKeystream(this.PendingBlock);
					this.Authenticator.TransformBlock(this.PendingBlock, 0, this.PendingLength, this.PendingBlock, 0);
					this.Output.Write(this.PendingBlock, 0, this.PendingLength);
				}
				this.Authenticator.TransformFinalBlock(new byte[0], 0, 0);
				byte[] array = CryptoHelper.GetHashValue(this.Authenticator);
				this.Output.Write(array, 0, 10);
				this.WrittenCount += 10;
				this.Finished = true;
			}
			catch (Exception ex)
			{
				throw new IOException(ConnectionException.GetExceptionText(ex));
			}
		}
		/// <summary>
		/// Unlike FinishAndGetOutput, a second call throws.
		/// </summary>
		public void Flush()
		{
			if (!this.Finished)
			{
				this.FinishEncryption();
			}
			else
			{
				throw new IOException("Zip AES output was already finished.");
			}
		}
		/// <summary>
		/// Closes Output without finishing, so Flush or FinishAndGetOutput must come first or the
		/// pending bytes and the code are never written.
		/// </summary>
		public void Close()
		{
			this.Output.Close();
		}
		public void MarkRestorePoint(string name)
		{
			throw new IOException("Not supported.");
		}
		public bool RestoreTo(string name)
		{
			throw new IOException("Not supported.");
		}
		public void RewindToMark()
		{
			throw new IOException("Not supported.");
		}
		public bool IsSeekable()
		{
			bool seekable = false;
			return seekable;
		}

		internal static System.OperatingSystem GetOperatingSystem(int key1, int key2)
		{
			return System.Environment.OSVersion;
		}
	}
}
