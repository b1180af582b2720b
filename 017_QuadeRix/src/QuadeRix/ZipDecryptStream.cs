/*
 * Decrypts data read from an inner stream that uses traditional ZIP encryption. The constructor
 * consumes the 12-byte encryption header and checks its last byte before any data is read. After
 * that, each byte is XORed with the keystream byte, and the keys are updated with the resulting
 * plaintext.
 */
namespace QuadeRix
{
	internal sealed class ZipDecryptStream : StreamWrapper
	{
		internal StreamWrapper Inner;
		internal ZipCrypto Keys;
		internal long CheckHigh;
		internal long CheckLow;
		public ZipDecryptStream(StreamWrapper inner, byte[] password, long checkHigh, long checkLow)
		{
			this.Inner = inner;
			this.Keys = new ZipCrypto(password);
			this.CheckHigh = checkHigh;
			this.CheckLow = checkLow;
			this.ReadHeader();
		}
		private void ReadHeader()
		{
			for (int index = 0; index < 12; index++)
			{
				int value = this.Inner.ReadByte();
				if (index == 11)
				{
					byte check = (byte)(value ^ this.Keys.GetKeyStreamByte());
					byte high = (byte)(this.CheckHigh >> 24);
					byte low = (byte)(this.CheckLow >> 8);
					// The check passes if the byte equals bits 24 to 31 of CheckHigh or bits 8 to
					// 15 of CheckLow, for example 0x12 for a CheckHigh of 0x12345678.
					if (check != high && check != low)
					{
						throw new ConnectionException(105, "The password supplied is incorrect.");
					}
				}
				this.Keys.UpdateKeys((byte)(value ^ this.Keys.GetKeyStreamByte()));
			}
		}
		public override int ReadByte()
		{
			int value = this.Inner.ReadByte();
			int result;
			if (value == -1)
			{
				result = -1;
			}
			else
			{
				result = (value & 255 ^ (int)this.Keys.GetKeyStreamByte());
				this.Keys.UpdateKeys((byte)result);
				result &= 255;
			}
			return result;
		}
		public override int ReadBlock(byte[] buffer, int offset, int length)
		{
			int count = this.Inner.ReadBlock(buffer, offset, length);
			// Only the bytes actually read are decrypted, and an end-of-stream count of -1 skips
			// the loop.
			for (int index = 0; index < count; index++)
			{
				buffer[offset + index] = (byte)((int)buffer[offset + index] & 255 ^ (int)this.Keys.GetKeyStreamByte());
				this.Keys.UpdateKeys(buffer[offset + index]);
			}
			return count;
		}
	}
}
