namespace QuadeRix
{
	/// <summary> An input stream that decrypts a zip entry encrypted with the
	/// traditional zip encryption. The check byte of the encryption header
	/// verifies that the password was most likely correct.
	/// </summary>
	internal sealed class ZipDecryptStream2 : InputStream
	{
		internal InputStream Inner;
		
		internal ZipCrypto Keys;
		
		internal long Crc;
		
		internal long ModifiedTime;
		
		/// <summary> Create a new stream for an encrypted zip entry.</summary>
		/// <param name="input"> The stream from which to read the entry.
		/// </param>
		/// <param name="password"> The password to use.
		/// </param>
		/// <param name="crc"> The CRC of the entry.
		/// </param>
		/// <param name="modifiedTime"> The DOS modification time of the entry.
		/// </param>
		public ZipDecryptStream2(InputStream input, byte[] password, long crc, long modifiedTime)
		{
			this.Inner = input;
			Keys = new ZipCrypto(password);
			Crc = crc;
			ModifiedTime = modifiedTime;
			// The header is consumed in the constructor, so the first Read already returns entry
			// data.
			ReadEncryptionHeader();
		}
		
		private void ReadEncryptionHeader()
		{
			/* This method reads the 12 byte encryption header and
			* uses the password and verification byte to initialize
			* the decryption keys
			*/
			for (int index = 0; index < 12; index++)
			{
				int value = this.Inner.ReadByte();
				if (index == 11)
				{
					// Only the last header byte is checked; it must equal the top byte of the CRC
					// or, for entries written with a data descriptor, the high byte of the DOS
					// time.
					byte check = (byte) (value ^ Keys.GetKeyStreamByte());
					byte crcCheck = (byte) (Crc >> 24);
					byte timeCheck = (byte) (ModifiedTime >> 8);
					if (check != crcCheck && check != timeCheck)
					{
						throw new ProtocolException(105, "The password supplied is incorrect.");
					}
				}
				// Every header byte, including the check byte, advances the keys; skipping one
				// would desynchronise all following bytes.
				Keys.UpdateKeys((byte) (value ^ Keys.GetKeyStreamByte()));
			}
		}
		
		/// <summary> Read the next byte of data from the stream.</summary>
		public override int ReadByte()
		{
			int value = this.Inner.ReadByte();
			// End of stream is passed through without touching the keys.
			if (value == - 1)
			{
				return - 1;
			}
			int plain = (value & 0xFF) ^ Keys.GetKeyStreamByte();
			// The keys are updated with the plaintext byte, not the ciphertext.
			Keys.UpdateKeys((byte) plain);
			return plain & 0xFF;
		}
		
		/// <summary> Read decrypted zip entry data.</summary>
		/// <param name="buffer"> An array of bytes to fill with decrypted data.
		/// </param>
		/// <param name="offset"> The starting offset in buffer to store bytes.
		/// </param>
		/// <param name="length"> The number of bytes to read.
		/// </param>
		public override int Read(byte[] buffer, int offset, int length)
		{
			int count = this.Inner.Read(buffer, offset, length);
			for (int index = 0; index < count; index++)
			{
				// Decrypts in place and feeds each plaintext byte back into the keys, one byte at
				// a time and in order.
				Keys.UpdateKeys(buffer[offset + index] = (byte) ((buffer[offset + index] & 255) ^ Keys.GetKeyStreamByte()));
			}
			return count;
		}
	}
}
