/*
 * Builds length-prefixed binary records for an authentication exchange. AuthData holds a 16-bit
 * type, a 16-bit length and that many bytes; it is read from a PacketBuffer and written with a
 * StringPacketBuffer. AuthMessage is written with 32-bit fields for its sequence, header, version,
 * payload and checksum.
 */
using System;
namespace AS2Connector34y
{
    internal sealed class AuthData
	{
		public int Type = 0;
		public byte[] Data = ParserBase.EmptyBytes;
		/// <summary>
		/// Reads fields in the order Serialize writes them: the type, then the length, then exactly
		/// that many bytes.
		/// </summary>
		internal AuthData(PacketBuffer a)
		{
			Type = a.ReadInt16();
			int b = a.ReadInt16();
			this.Data = a.ReadByteArray(b);
		}
		// Constructors
		public AuthData()
		{
			Type = 0;
		}
		public AuthData(int type, byte[] data)
		{
			Type = type;
			this.Data = data;
		}
        public byte[] Serialize()
		{
            StringPacketBuffer a = new StringPacketBuffer();
            a.WriteUInt16(Type);
            int b;
            // A null Data is written as length 0 with no bytes following. So Type 1 with three
            // data bytes gives 2+2+3 = 7 bytes, and Type 1 with null Data gives 4 bytes.
            b = (this.Data == null ? 0 : this.Data.Length);
            a.WriteUInt16(b);
            if (b > 0)
            {
                a.WriteBytes(this.Data);
            }
			object tmp0_out = a.ToArray();
			return (byte[])tmp0_out;
        }
	}
    internal sealed class AuthMessage
	{
                
		public int Sequence = 0;
		public byte[] Header;
		public int Version = 0;
		public byte[] Payload;
		public byte[] Checksum;
        public byte[] Serialize()
        {
            
            StringPacketBuffer a = new StringPacketBuffer();
            (a as StringPacketBuffer).WriteInt32(this.Sequence);

            int b;
            // Each array field follows the same rule: a 32-bit length, then its bytes only when
            // that length is positive. Null and empty arrays therefore encode the same way.
            b = Header == null ? 0 : Header.Length;
            (a as StringPacketBuffer).WriteInt32(b);

            if (b > 0)
            {
                a.WriteBytes(this.Header);
            }
            a.WriteInt32(this.Version);
            int c;
            c = this.Payload == null ? 0 : this.Payload.Length;
            (a as StringPacketBuffer).WriteInt32(c);
            if (c > 0)
            {
                (a as StringPacketBuffer).WriteBytes(this.Payload);
            }
            int d;
            d = Checksum == null ? 0 : Checksum.Length;
            a.WriteInt32(d);
            if (d > 0)
            {
                (a as StringPacketBuffer).WriteBytes(Checksum);
            }
            object tmp0_out = (a as StringPacketBuffer).ToArray();
            return tmp0_out as byte[];
        }
	}
}
