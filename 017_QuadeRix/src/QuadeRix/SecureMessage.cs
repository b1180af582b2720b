namespace QuadeRix
{
	/// <summary>
	/// GSS-API channel bindings (RFC 2744 gss_channel_bindings_struct) as hashed for NTLM: the
	/// initiator address type and address, the acceptor address type and address, and the
	/// application data (ThirdSegment), each length a 32-bit little-endian word.
	/// </summary>
	internal sealed class SecureMessage
	{
		public int FirstType;
		public byte[] FirstSegment;
		public int SecondType;
		public byte[] SecondSegment;
		public byte[] ThirdSegment;

		public byte[] Serialize()
		{
			PacketBuffer2 buffer = new DefaultPacketBuffer();
			buffer.WriteInt32(FirstType);
			Append(buffer, FirstSegment);
			buffer.WriteInt32(SecondType);
			Append(buffer, SecondSegment);
			Append(buffer, ThirdSegment);
			return buffer.ToArray();
		}

		private static void Append(PacketBuffer2 buffer, byte[] data)
		{
			buffer.WriteInt32(data == null ? 0 : data.Length);
			if (data != null)
			{
				buffer.AppendBytes(data);
			}
		}
	}
}
