namespace QuadeRix
{
	/// <summary>Little-endian byte order, DefaultPacketBuffer's (NTLM messages).</summary>
	internal sealed class SecondaryCodec : NumericParserBase
	{
		public override void WriteBlock(long value, byte[] data, int index, int size)
		{
			for (int i = 0; i < size; i++)
			{
				data[index + i] = (byte)value;
				value >>= 8;
			}
		}

		public override long ReadBlock(byte[] data, int index, int size)
		{
			long value = 0;
			for (int i = size - 1; i >= 0; i--)
			{
				value = (value << 8) | data[index + i];
			}
			return value;
		}
	}
}
