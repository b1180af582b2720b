namespace QuadeRix
{
	/// <summary>
	/// One AV pair of an NTLM target info block: a 16-bit id (Tag), a 16-bit length and the value
	/// bytes, little-endian. Tag 0 (MsvAvEOL) ends the list.
	/// </summary>
	internal sealed class Packet
	{
		public int Tag;
		public byte[] Data = SessionBase.emptyBytes;

		/// <summary>The end-of-list pair.</summary>
		public Packet()
		{
		}

		public Packet(int tag, byte[] data)
		{
			Tag = tag;
			Data = data;
		}

		/// <summary>Reads the next pair; a buffer that is used up gives the end-of-list pair.</summary>
		public Packet(PacketBuffer2 buffer)
		{
			if (buffer.GetRemaining() < 4)
			{
				return;
			}
			Tag = buffer.ReadShort() & 0xFFFF;
			int length = buffer.ReadShort() & 0xFFFF;
			Data = buffer.ReadBytes(length);
		}

		public byte[] Serialize()
		{
			PacketBuffer2 buffer = new DefaultPacketBuffer();
			buffer.WriteUInt16(Tag);
			buffer.WriteUInt16(Data == null ? 0 : Data.Length);
			if (Data != null)
			{
				buffer.AppendBytes(Data);
			}
			return buffer.ToArray();
		}
	}
}
