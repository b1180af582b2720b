/*
 * Decrypts a zip entry byte by byte with a CipherState made from the password. Each encrypted byte
 * is XORed with the state's next key byte, and the decrypted byte is then written back into the
 * state so it steers the following key bytes. The constructor first consumes and checks the 12
 * byte header, so later reads start at the entry data.
 */
namespace SyleNia
{
	/// <summary>
	/// Decrypts the data of a password protected zip entry while it is read.
	/// </summary>
	internal sealed class PasswordDecryptStream : ByteStream
	{
		internal ByteStream baseStream;

		internal CipherState cipherState;

		internal long verifyHighSeed;

		internal long verifyLowSeed;

		public PasswordDecryptStream(ByteStream source, byte[] pw, long highSeed, long lowSeed)
		{
			baseStream = source;
			this.cipherState = new CipherState(pw);
			verifyHighSeed = highSeed;
			verifyLowSeed = lowSeed;
			VerifyHeader();
		}

		/// <summary>
		/// Reads the 12 byte encryption header and checks its last byte against the password.
		/// </summary>
		private void VerifyHeader()
		{
			for (int index = 0; index < 12; index++)
			{
				int encByte = baseStream.ReadByte();
				if (index == 11)
				{
					// Only the last header byte is checked. It passes if it equals bits 24 to 31
					// of the high seed or bits 8 to 15 of the low seed.
					byte check = (byte)(encByte ^ cipherState.ReadByte());
					byte high = (byte)(verifyHighSeed >> 24);
					byte low = (byte)(verifyLowSeed >> 8);
					if (check != high && check != low)
					{
						throw new SslChainException(105, "The password supplied is incorrect.");
					}
				}
				cipherState.WriteByte((byte)(encByte ^ cipherState.ReadByte()));
			}
		}

		public override int ReadByte()
		{
			int resByte;
			int encByte = baseStream.ReadByte();
			if (encByte == -1)
			{
				resByte = -1;
			}
			else
			{
				int dByte = (encByte & 255) ^ cipherState.ReadByte();
				cipherState.WriteByte((byte)dByte);
				resByte = dByte & 255;
			}
			return resByte;
		}

		public override int Read(byte[] arr, int off, int len)
		{
			int result = baseStream.Read(arr, off, len);
			for (int i = 0; i < result; i++)
			{
				arr[off + i] = (byte)((arr[off + i] & 255) ^ cipherState.ReadByte());
				cipherState.WriteByte(arr[off + i]);
			}
			return result;
		}
	}
}
