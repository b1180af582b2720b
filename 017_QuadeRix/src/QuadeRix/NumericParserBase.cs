namespace QuadeRix
{
	/// <summary>
	/// The byte order of the multi-byte numbers of a PacketBuffer2: WriteBlock puts the low size
	/// bytes of a value into data at index, ReadBlock reads size bytes back as an unsigned value.
	/// </summary>
	internal abstract class NumericParserBase
	{
		public abstract void WriteBlock(long value, byte[] data, int index, int size);

		public abstract long ReadBlock(byte[] data, int index, int size);
	}
}
