/*
 * Serializes and parses an HTTP/2 PRIORITY frame (type code 2): the 32-bit dependency.index
 * followed by Retries as one byte. Both start at zero.
 */
namespace HttpOpsl
{
  internal sealed class PriorityFrame : Http2Frame
  {
    private ListCursor.CursorState dependency;

    public override byte[] ToBytes()
    {
      PacketBuffer buffer = new PacketBuffer();
      buffer.WriteInt32(this.dependency.index);
      // Only the low byte of Retries is sent.
      buffer.WriteByte((byte) this.Retries);
      this.SetFlags(2);
      this.SetPayload(buffer.ToArray());
      return base.ToBytes();
    }

    public override void Parse(byte[] data)
    {
      base.Parse(data);
      PacketBuffer buffer = new PacketBuffer(this.GetPayload());
      this.dependency.index = buffer.ReadInt32();
      this.Retries = (int) buffer.ReadByte();
    }

    public PriorityFrame()
    {
      this.dependency.index = 0;
      this.Retries = 0;
    }
  }
}
