namespace QuadeRix
{
	using System;

	/// <summary>
	/// Cipher stream
	/// </summary>
    internal sealed class SymmetricEncDataPacket : CompressedPacketBase
    {
		#region Constant definitions

		/// <summary>
		/// Each read from the source asks for at most this many bytes; FillBuffer also uses it as
		/// the limit for finishing the cipher in one final call.
		/// </summary>
		private const int					CS_CHUNK_SIZE = 131072;			//Size of blocks to read from the input stream.

		#endregion

		#region Variable definitions

		private System.Security.Cryptography.ICryptoTransform	m_Cipher;
		private int				m_BlockSizeInBytes;
		/// <summary>
		/// Holds the whole encrypted body once it is parsed or built by PrepareResyncCipher and
		/// DecryptChunk; WriteBody and ParseBody use it.
		/// </summary>
		private TextBuffer2		m_EncryptedDataBuffer;		//Used to maintain the encrypted data read from the stream.
		/// <summary>
		/// Holds the prefix and the extra ciphertext read with it, waiting to be moved into Output
		/// or cleared by the first FlushBuffer.
		/// </summary>
		private BusMessageBase.ConnectionHolder		m_ReadBuffers;				//The data read from the stream.
	
		#endregion

		public SymmetricEncDataPacket() : base()
		{
			m_ReadBuffers = new BusMessageBase.ConnectionHolder();

            {
                object object1 = new TextBuffer2();
                m_ReadBuffers.d = object1 as TextBuffer2;
            }

			Output = new TextBuffer2();
			m_EncryptedDataBuffer = new TextBuffer2();
			// Tag 9 is the encrypted-data packet without a modification code.
			BeginTag(9);
		}

		#region Methods

		/// <summary>
		/// Get the compression identifier of this stream
		/// </summary>
		/// <returns>Always 0.</returns>
		public override int GetCompressionId()
		{
			// This packet always reports 0, while the integrity-protected packet reports 1.
			return 0;
		}

		/// <summary>
		/// Get encrypted data
		/// </summary>
		/// <returns>Get byte array pointing to the encrypted data buffer</returns>
		public byte[] GetDecryptedBytes()
		{
			((PgpPacket)this).Parse();

            byte[] ret_array;
            {
                object data = m_EncryptedDataBuffer.ToArray();

                ret_array = data as byte[];
            }

			return ret_array;
		}

		/// <summary>
		/// Get number of encrypted bytes
		/// </summary>
		/// <returns>Integer containing the number of encrypted bytes</returns>
		public new int BeginEncode()
		{
			((PgpPacket)this).Parse();

			return m_EncryptedDataBuffer.GetLength();
		}

		/// <summary>
		/// Here are the steps:
		///     1. Creates the cipher and decrypts the random prefix;
		///     2. Checks that the last two prefix bytes repeat the two bytes before them, otherwise the key is invalid;
		///     3. Recreates the cipher resynchronized on the encrypted prefix and keeps the bytes read beyond the prefix.
		/// </summary>
		/// <param name="data">Symmetric key</param>
		/// <param name="offet">Start of the key</param>
		/// <param name="algorithm">Symmetric algorithm identifier</param>
		public void DecryptPrefix(byte[] data, int offet, int algorithm)
		{
			try
			{
				System.IDisposable cipherAlgorithm =
					PgpUtil.NewSymmetricAlgorithm(algorithm);

				PgpUtil.ApplyCipherMode(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.CipherMode.CFB);
				PgpUtil.ApplyPaddingMode(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.PaddingMode.None);

				m_BlockSizeInBytes = PgpUtil.BlockSizeOf(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm) / 8;
				m_Cipher = (System.Security.Cryptography.ICryptoTransform)CipherRunner.x<System.Security.Cryptography.SymmetricAlgorithm>(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, data, new byte[m_BlockSizeInBytes], 'ǭ', 419);

				// The prefix is one block of random bytes followed by two check bytes that repeat
				// the last two random bytes. With a 16-byte block it is 18 bytes long.
				int rest =
					m_BlockSizeInBytes + 2;
				// Two blocks are decrypted so the whole prefix is covered. With a 16-byte block
				// that is 32 bytes, and the bytes past the prefix are kept for later.
				int toDecrypt =
					m_BlockSizeInBytes * 2;				
				byte[] encryptedData =
					new byte[toDecrypt];
				// In streamed mode the ciphertext comes from the source; otherwise it is copied
				// from the parsed packet body, limited to the body length.
				bool check = !ToByteArray();
				if (!check)
				{
					int nRemaining =
						0;
					nRemaining =
						ReadFromSource(encryptedData, toDecrypt);
					toDecrypt =
						PgpUtil.Smaller(toDecrypt, nRemaining);
				}
				else
				{
					toDecrypt =
						PgpUtil.Smaller(toDecrypt, ((PgpPacket)this).GetLength());
					PgpUtil.Copy(
                        ((PgpPacket)this).ToByteArray(),
						0,
						encryptedData,
						0, toDecrypt);
				}

				// Fewer bytes than the prefix means the check bytes cannot be tested, so
				// decryption stops here.
				check = toDecrypt >= rest;
				if (!check)
				{
					throw new ConnectionException(130, "No enought data.");
				}

				TextBuffer2 prefix =
					new TextBuffer2();
				byte[] decrypted =
					new byte[toDecrypt];
				m_Cipher.TransformBlock(encryptedData, 0, toDecrypt, decrypted, 0);

				prefix.P(decrypted);
				// With a 16-byte block and rest = 18, bytes 15 and 17 must match, and bytes 14 and
				// 16 must match. If they differ, the key or algorithm is wrong.
				check = prefix.CharAt(rest - 3) == prefix.CharAt(rest - 1) && prefix.CharAt(rest - 4) == prefix.CharAt(rest - 2);

				if (!check)
				{
					throw new ConnectionException(130, "The key is invalid.");
				}

				// The cipher is restarted with ciphertext bytes 2 to block+1 as the new IV, which
				// resynchronizes CFB after the prefix. Data after the prefix must be decrypted
				// with this new cipher.
				m_Cipher =
					(System.Security.Cryptography.ICryptoTransform)CipherRunner.x<System.Security.Cryptography.SymmetricAlgorithm>(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, data,
											EncodingHelper.SliceBytes(encryptedData, 2, m_BlockSizeInBytes), 'Ë', 133);
				
				// The decrypted bytes are thrown away here; the ciphertext after the prefix is
				// kept so the streamed path can decrypt it with the resynced cipher.
				m_ReadBuffers.d.S(encryptedData, toDecrypt);
				m_ReadBuffers.d.bg(rest);
				check =
					!ToByteArray();
				if (!check)
				{
					// In streamed mode the leftover ciphertext goes ahead of the next source reads
					// in Output, so no bytes are lost.
					Output.bo(m_ReadBuffers.d);
					m_ReadBuffers.d.Reset();
				}

			}
			catch (System.Exception ex)
			{
				// Every failure, including a wrong key, reaches the caller as ConnectionException
				// code 130, with the cause kept as the inner exception.
				throw new ConnectionException(ex, 130, PgpUtil.PacketErrorText(130));
			}	
		}

		/// <summary>
		/// Decrypts the prefix and then the rest of the encrypted data into the output buffer.
		/// </summary>
		/// <param name="key">Symmetric key</param>
		/// <param name="offset">Start of the key</param>
		/// <param name="algorithm">Symmetric algorithm identifier</param>
		/// <param name="output">Receives the plaintext</param>
		public void DecryptInto(byte[] key, int offset, int algorithm, TextBuffer2 output)
		{
			try
			{
				DecryptPrefix(key, offset, algorithm);
				// The offset block+2 skips the prefix. The body must be at least that long, which
				// DecryptPrefix has already checked.
				output.P(m_Cipher.TransformFinalBlock(((PgpPacket)this).ToByteArray(), m_BlockSizeInBytes + 2, ((PgpPacket)this).GetLength() - m_BlockSizeInBytes - 2));
			}
			catch (System.Exception ex)
			{
				throw new ConnectionException(ex, 130, PgpUtil.PacketErrorText(130));
			}	
		}

		/// <summary>
		/// Creates the cipher, encrypts a random prefix and resynchronizes the cipher on it
		/// </summary>
		/// <param name="name">Symmetric key</param>
		/// <param name="offset">Where symmetric key starts</param>
		/// <param name="algorithm">Symmetric algorithm identifier</param>
		public void PrepareResyncCipher(byte[] name, int offset, int algorithm)
		{
			try
			{
				object cipherAlgorithm =
					PgpUtil.NewSymmetricAlgorithm(algorithm);
				{
					PgpUtil.ApplyCipherMode(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.CipherMode.CFB);
					PgpUtil.ApplyPaddingMode(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.PaddingMode.None);

					m_BlockSizeInBytes = PgpUtil.BlockSizeOf(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm) / 8;

					TextBuffer2 prefix =
						new TextBuffer2();

					int prefixLength =
						m_BlockSizeInBytes + 2;
					// Fills the prefix with block+2 random bytes; the next two lines copy the
					// bytes at j-3 and j-4 into the last two places to make the check bytes.
					PgpUtil.AddRandomBytes(prefix, prefixLength);
					prefix.m(prefix.GetLength() - 1, prefix.CharAt(prefix.GetLength() - 3));
					prefix.m(prefix.GetLength() - 2, prefix.CharAt(prefix.GetLength() - 4));

					m_ReadBuffers.d.bo(prefix);

					m_Cipher =
						(System.Security.Cryptography.ICryptoTransform)BlockDigest128.CreateTransform<System.Security.Cryptography.SymmetricAlgorithm>(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm, name,
														new byte[m_BlockSizeInBytes], 'ͤ', 886);

					// Only the prefix is encrypted with the zero IV. Its ciphertext starts the
					// encrypted buffer and gives the IV for the resync.
					m_EncryptedDataBuffer.P(m_Cipher.TransformFinalBlock(m_ReadBuffers.d.ToArray(), 0, m_ReadBuffers.d.GetLength()));
					// Uses the same resync as DecryptPrefix, with ciphertext bytes 2 to block+1 as
					// the IV, so the two sides stay aligned.
					m_Cipher =
						(System.Security.Cryptography.ICryptoTransform)BlockDigest128.CreateTransform<System.Security.Cryptography.SymmetricAlgorithm>((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm), name,
												EncodingHelper.SliceBytes(m_EncryptedDataBuffer.ToArray(), 2, m_BlockSizeInBytes),
												'Ʉ', 598);
				}
			}
			catch (System.Exception ex)
			{
				throw new ConnectionException(ex, 130, PgpUtil.PacketErrorText(130));
			}	
		}

		/// <summary>
		/// Prepares the cipher and appends the encrypted data to the encrypted data buffer
		/// </summary>
		/// <param name="name">Symmetric key</param>
		/// <param name="seed">Where symmetric key starts</param>
		/// <param name="param">Symmetric algorithm identifier</param>
		/// <param name="final_block">Data to encrypt</param>
		/// <param name="param1">Number of bytes to encrypt</param>
		public void DecryptChunk(byte[] name, int seed, int param, byte[] final_block, int param1)
		{
			try
			{
				PrepareResyncCipher(name, seed, param);
				// The data is appended after the encrypted prefix. Despite the name, this encrypts
				// the data.
				m_EncryptedDataBuffer.b(m_Cipher.TransformFinalBlock(final_block, 0, param1));
			}
			catch (System.Exception ex)
			{
				throw new ConnectionException(ex, 130, PgpUtil.PacketErrorText(130));
			}	
		}


		/// <summary>
		/// Here are the steps:
		///     1. Reads the next chunk of encrypted data from the source;
		///     2. Decrypts whole blocks, or everything at the end of the data, into the data buffer
		/// </summary>
		protected internal override void FillBuffer()
		{
			ReadPos = 0;
			WritePos = 0;

			byte[] input =
				new byte[CS_CHUNK_SIZE];

			// If the packet is not partial, this read is the last one. A partial packet is treated
			// as final once Parse() returns 0.
			bool isFinal = !GetPartialFlag();

			int read =
				0;

			read =
				ReadFromSource(input, CS_CHUNK_SIZE);

			if(!(isFinal
				 || (Parse() != 0)))
			{
				isFinal = true;
			}

			if(read > 0)
			{
				Output.F(input, read);
			}

			if(Output.GetLength() > 0)
			{
				try
				{
					// Rounds down to whole blocks. For example, 100 bytes with a 16-byte block
					// gives 96, and 4 bytes stay in Output.
					int blockBytes =
						Output.GetLength()
						/ m_BlockSizeInBytes
						* m_BlockSizeInBytes;
					TextBuffer2 decrypted =
						new TextBuffer2();

					// The final call is used only when the output fits in Buffer5 after WritePos;
					// otherwise whole blocks are decrypted now and the rest waits for a later
					// call.
					if(isFinal
						 && (blockBytes + WritePos < CS_CHUNK_SIZE))
					{
						decrypted.P(m_Cipher.TransformFinalBlock(Output.ToArray(), 0, Output.GetLength()));
						Output.Reset();

						PgpUtil.Copy(decrypted.ToArray(), 0, Buffer5, WritePos, decrypted.GetLength());

						WritePos = WritePos + decrypted.GetLength();
					}
					else
					{
						m_Cipher.TransformBlock(Output.ToArray(), 0, blockBytes, Buffer5, WritePos);

						// Drops the consumed blocks from the front of Output and keeps the partial
						// tail.
						Output.bg(blockBytes);

						WritePos = WritePos + blockBytes;
					}
				}
				catch(System.Exception ex)
				{
					throw new ConnectionException(ex, 130, PgpUtil.PacketErrorText(130));
				}
			}
		}

		/// <summary>
		/// Here are the steps:
		///     1. Clears the pending prefix bytes;
		///     2. Calculates how many whole blocks are in the data buffer;
		///     3. Transforms these blocks using the cipher and passes them on;
		///     4. Moves the remaining bytes to the start of the data buffer
		/// </summary>
		protected internal override void FlushBuffer()
		{
			if(m_ReadBuffers.d.GetLength() > 0)
			{
				// Prefix bytes from DecryptPrefix must not go into the encryption output.
				m_ReadBuffers.d.Reset();
			}

			int bck =
				WritePos / m_BlockSizeInBytes * m_BlockSizeInBytes;

			if(bck > 0)
			{
				byte[] buffer =
					new byte[bck];
				try
				{
					m_Cipher.TransformBlock(Buffer5, 0, bck, buffer, 0);
				}
				catch (System.Exception inner_exn)
				{
					throw new ConnectionException(inner_exn, 123, PgpUtil.PacketErrorText(123));
				}

				Feed(buffer, bck);
			}

			WritePos =
				WritePos - bck;
			// Moves the unencrypted tail, which is shorter than a block, to the front of Buffer5
			// for the next flush or for FinishCompression.
			PgpUtil.Copy(Buffer5, bck, Buffer5, 0, WritePos);
		}

		/// <summary>
		/// Transforms the remaining bytes of the data buffer as the final block and passes them on
		/// </summary>
		protected internal override void FinishCompression()
		{
			TextBuffer2 output =
				new TextBuffer2();
			try
			{
				TextBuffer2 remaining =
					new TextBuffer2();

				if (WritePos > 0)
				{
					remaining.F(Buffer5, WritePos);
				}

				// Called even when nothing remains, so the transform is always finished.
				output.P(m_Cipher.TransformFinalBlock(remaining.ToArray(), 0, remaining.GetLength()));
			}
			catch (System.Exception inner_exn)
			{
				throw new ConnectionException(inner_exn, 123, PgpUtil.PacketErrorText(123));
			}

			Feed(output.ToArray(), output.GetLength());
		}

		/// <summary>
		/// Writes the encrypted data; throws if there is neither a sink nor encrypted data.
		/// </summary>
		/// <param name="buffer">Output buffer</param>
		protected internal override void WriteBody(TextBuffer2 buffer)
		{
			if(!(HasSink()
				 || m_EncryptedDataBuffer.GetLength() > 0))
			{
				// Error 113 is raised when there is no sink to stream to and no encrypted data has
				// been built.
				throw new ConnectionException(113, PgpUtil.PacketErrorText(113));
			}

			buffer.F(m_EncryptedDataBuffer.ToArray(), m_EncryptedDataBuffer.GetLength());
		}

		/// <summary>
		/// Clears the encrypted data buffer and reads the whole packet body into it
		/// </summary>
		protected internal override void ParseBody()
		{
			m_EncryptedDataBuffer.Reset();
			ReadInto(m_EncryptedDataBuffer, -1);
		}

		public override string ToString()
		{
			base.ToString();

			Builder.Append("\r\n\tEncrypted Data: ");
			if(ToByteArray() || HasSink())
			{
				Builder.Append("[Dynamic Data]");

				if(ToByteArray())
				{
					Builder.Append(", len = ");
					Builder.v(Parse());
				}
			}
			else
			{
				PgpUtil.AddBase64(((PgpPacket)this).ToByteArray(), ((PgpPacket)this).GetLength(), Builder);
			}
			System.IComparable text =
				Builder.GetText();

			return (text as string);
		}

		#endregion
	}
}
