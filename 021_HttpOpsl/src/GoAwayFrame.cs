/*
 * Serializes and parses an HTTP/2 GOAWAY frame body: the 32-bit value held in details.Length, then
 * a 32-bit error code, then any trailing bytes, which are kept in details.Data.
 */
using System.Runtime.InteropServices;

namespace HttpOpsl
{
  internal sealed class GoAwayFrame : Http2Frame
  {
    private int errorCode = 0;
    private HmacRipemd160.ChunkInfo details = new HmacRipemd160.ChunkInfo();

    public override byte[] ToBytes()
    {
      PacketBuffer buffer = new PacketBuffer();
      buffer.WriteInt32(this.details.Length);
      buffer.WriteInt32(this.errorCode);
      if (this.details.Data != null)
        buffer.WriteBytes(this.details.Data as byte[]);
      // 7 is the HTTP/2 GOAWAY type code. The type and payload are both set before base.ToBytes
      // builds the frame.
      this.SetFlags(7);
      this.SetPayload(buffer.ToArray());
      return base.ToBytes();
    }

    public override void Parse(byte[] data)
    {
      base.Parse(data);
      PacketBuffer buffer = new PacketBuffer(this.GetPayload());
      this.details.Length = buffer.ReadInt32();
      this.errorCode = (int) buffer.ReadInt32();
      // Trailing bytes are optional; when there are none, details.Data is left unchanged.
      if (buffer.GetRemaining() <= 0)
        return;
      byte[] debugData = (byte[]) buffer.ReadRemaining();
      this.details.Data = debugData;
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct HeaderPair
    {
      internal string Name;
      internal string Value;
    }
  }
}
