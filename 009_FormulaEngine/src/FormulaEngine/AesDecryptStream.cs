/*
 * Decrypts an AES entry laid out as salt, 2-byte password verifier, ciphertext and a 10-byte
 * authentication code, reading from another StreamWrapper2. The constructor consumes the header
 * and checks the password. FillBuffer then reads ciphertext into a 16000-byte buffer, feeds it to
 * HMAC-SHA1 and decrypts it in place, while ReadNextByte and ReadBytes hand out plaintext from
 * BufferPos up to BufferEnd. BytesRead counts consumed bytes, header included, so that comparing
 * it with DataLength marks where the ciphertext stops.
 */
using System;

namespace FormulaEngine
{
	
	/// <summary> The InputStream class which contains the methods to read and
	/// decrypt AES encrypted data.
	/// 
	/// </summary>
	internal sealed class AesDecryptStream:StreamWrapper2
	{
		internal StreamWrapper2 BaseStream2;
		
		/* salt */
		internal byte[] SaltBuffer = null;
		
		/* password verification value */
		internal byte[] VerifierBuffer = new byte[2];
		
		internal byte[] EncryptionKey = null;

		internal byte[] AuthKey = null;
		
		internal AesCtrTransform CtrTransform = null;
		
		internal AesStrength Strength = null;
		internal byte[] Buffer = new byte[16000];
		// index of the first unread byte in the buffer
		internal int BufferPos = 0;
		// index of the end of the stored bytes in the buffer
		internal int BufferEnd = 0;
		internal bool ReachedEnd = false;
		internal long DataLength = 0; /* filesize */
		
		internal long BytesRead = 0; /* num of bytes so far read */
		
		/* authentication code*/
		internal byte[] Footer = null;
		
		/* corresponds to HMAC--SHA1 in the specification */
		internal HmacSha1 Hmac = null;
		
		/// <summary>
		/// The salt must be read before DeriveKeys, which takes it as input; a wrong password fails
		/// at the verifier check, before any ciphertext is read.
		/// </summary>
		public AesDecryptStream(StreamWrapper2 source, byte[] password, int strength, long dataLength, KeyMaterial keys)
		{
			try
			{
				this.BaseStream2 = source;
				
				Footer = new byte[10];
				Strength = new AesStrength(strength);
				
				this.SaltBuffer = new byte[Strength.SaltSize()];
				
				ReadFully(source, this.SaltBuffer, Strength.SaltSize());
				
				ReadFully(source, this.VerifierBuffer, 2);
				
				keys.DeriveKeys(password, this.SaltBuffer, Strength);
				
				this.EncryptionKey = keys.GetEncryptionKey();
				this.AuthKey = keys.GetAuthKey();
				byte[] verifier = keys.GetPasswordVerifier();
				
				/* Verify key verifiers */
				if (!EncodingHelpers.BytesEqual(verifier, this.VerifierBuffer))
				{
					throw new ProcessingException(105, "The password is missing or incorrect.");
				}
				CtrTransform = new AesCtrTransform(this.EncryptionKey);
				Hmac = new HmacSha1(this.AuthKey);
				Hmac.Initialize();
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				throw new ProcessingException(199, "Error creating keys.");
			}
			DataLength = dataLength;
			// Counting the header here lets FillBuffer treat DataLength as the size of the whole
			// entry.
			BytesRead = this.SaltBuffer.Length + 2;
		}
		
		private int RoundUp(int value, int multiple)
		{
			// For example, RoundUp(100, 16) = 115 / 16 * 16 = 112.
			int result = (value + (multiple - 1)) / multiple * multiple;
			return result;
		}
		
		private static void ReadFully(StreamWrapper2 input, byte[] data, int length)
		{
			for (int offset = 0, read; offset < length; offset += read)
			{
				// One ReadBytes call may return fewer bytes than asked, so the loop repeats until
				// the field is full.
				if ((read = input.ReadBytes(data, offset, length - offset)) <= 0)
					throw new System.IO.IOException("Unexpected EOF; AES header not found.");
			}
		}
		
		private int FillBuffer(int count)
		{
			int start;
			int toRead;
			bool lastBlock;
			if (BufferPos == Buffer.Length)
			{
				// The buffer restarts at index 0 only after every buffered byte has been handed
				// out.
				BufferPos = 0;
				BufferEnd = 0;
			}
			
			int result;
			
			// the index of the first newly read byte.
			start = BufferEnd;
			
			// the range of [BufferPos, BufferEnd) are stored unread bytes.
			int available = BufferEnd - BufferPos;
			
			if (available >= count)
			{
				result = count;
			}
			else if (ReachedEnd)
			{
				
				if (available > 0)
				{
					result = available;
				}
				else
				{
					result = - 1; // No data, eof reached already before.
				}
			}
			else
			{
				
				toRead = 0;
				lastBlock = false;
				// If BufferEnd has reached the end of the buffer, toRead stays 0 and only
				// already-buffered bytes are returned.
				if (BufferEnd < Buffer.Length)
				{
					toRead = 1024;
					
					if (count > toRead + available)
					{
						// Chunks are whole AES blocks, which keeps the CTR counter aligned with
						// the data across calls.
						toRead = this.RoundUp(count - available, CtrTransform.GetBlockSize());
					}
					if (toRead > Buffer.Length - BufferEnd)
					{
						toRead = Buffer.Length - BufferEnd;
					}
					
					// stop before the 10 byte authentication code.
					if (BytesRead + available + 10 + toRead >= DataLength)
					{
						// For example, with strength 3 (18 header bytes) and DataLength 128, the
						// first call gives 18 + 0 + 10 + 1024 >= 128, so toRead = 128 - 0 - 10 -
						// 18 = 100 and this is the last chunk.
						toRead = (int) (DataLength - available - 10 - BytesRead);
						lastBlock = true;
					}
				}

				while(toRead > 0)
				{
					int bytesRead = BaseStream2.ReadBytes(Buffer, BufferEnd, toRead);
					if (bytesRead == - 1)
					{
						throw new System.IO.IOException("Unexpected EOF; AES footer not found.");
					}
					
					toRead -= bytesRead;
					BufferEnd += bytesRead;
				}
				
				int blockSize = BufferEnd - start;
				if (lastBlock)
				{
					// remaining bytes in input stream is 10 bytes.
					ReachedEnd = true;
					// TransformRange accepts only whole blocks, so 100 bytes round up to 112; the
					// extra decrypted bytes lie past BufferEnd and are never returned.
					blockSize = this.RoundUp(blockSize, CtrTransform.GetBlockSize());
					int cnt = 0;
					while (cnt < 10)
					{
						int byteRead = BaseStream2.ReadNextByte();
						
						if (byteRead == - 1)
						{
							throw new System.IO.IOException("Unexpected end of AES data: could not read footer.");
						}
						
						Footer[cnt] = (byte) byteRead;
						cnt++;
					}
				}
				
				// authenticate, then decrypt
				try
				{
					// The MAC covers the ciphertext, so it must run before TransformRange
					// overwrites the buffer with plaintext.
					Hmac.TransformBlock(Buffer, start, BufferEnd - start, Buffer, start);
					if (lastBlock)
					{
						Hmac.TransformFinalBlock(RunnerConstants.dlz, 0, 0);
						byte[] cFinal = CryptoHelper.GetHashValue(Hmac);
						// Only the first 10 bytes of the HMAC are compared with the footer.
						for (int i = 0; i < Footer.Length; i++)
						{
							if (Footer[i] != cFinal[i])
								throw new System.IO.IOException("Authentication code mismatch in AES block.");
						}
					}
				}
				catch (System.Exception inner)
				{
					throw new System.IO.IOException(ProcessingException.GetMessageText(inner));
				}
				CtrTransform.TransformRange(Buffer, start, blockSize);
				
				available = BufferEnd - BufferPos;
				if (available >= count)
				{
					result = count;
				}
				else
				{
					result = available;
				}
			}
			
			return result;
		}
		
		public override int ReadNextByte()
		{
			int result;
			if (FillBuffer(1) == - 1)
			{
				result = - 1;
			}
			// not allowed to read the authentication code.
			else if (BytesRead + 10 == DataLength)
			{
				result = - 1;
			}
			else
			{
				BytesRead++;
				result = Buffer[BufferPos++];
			}
			
			return result;
		}
		
		public override int ReadBytes(byte[] destination, int offset, int count)
		{
			int result;
			int available;
			
			if (count == 0)
			{
				result = 0;
			}
			else
			{
				// The result may be smaller than count, so callers that need an exact length must
				// loop.
				available = this.FillBuffer(count);
				
				if (available == - 1)
				{
					result = - 1;
				}
				else
				{
					SystemHelper.CopyIfAny(Buffer, BufferPos, destination, offset, available);
					BufferPos += available;
					BytesRead += available;
					result = available;
				}
			}
			
			return result;
		}
	}
}
