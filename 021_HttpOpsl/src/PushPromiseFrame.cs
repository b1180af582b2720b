/*
 * Builds and reads an HTTP/2 PUSH_PROMISE frame: an optional pad length (promise.J), the 32-bit
 * Limit, then the header block bytes in promise.h. ToBytes sends promise.h as given. Parse strips
 * the padding and decodes the block into Trailers, using the table from the owning stream's
 * connection.
 */
namespace HttpOpsl
{
  internal sealed class PushPromiseFrame : Http2Frame
  {
    private MatchEnumerator.KeyBlock promise = new MatchEnumerator.KeyBlock();

    public BracketList GetHeaders()
    {
      return this.Trailers as BracketList;
    }

    public bool IsEndHeaders()
    {
      return ((int) this.GetFrameType() & 4) == 4;
    }

    /// <summary>
    /// The stream is kept in promise.G because Parse needs it to reach the connection's table.
    /// </summary>
    public PushPromiseFrame(Http2Stream stream)
    {
      this.promise.J = 0;
      this.Limit = 0;
      this.promise.h = (byte[]) null;
      this.Trailers = new BracketList();
      this.promise.G = (Http2Stream) null;
      this.promise.G = stream as Http2Stream;
    }

    public override byte[] ToBytes()
    {
      PacketBuffer buffer = new PacketBuffer();
      if (this.promise.J > 0)
      {
        buffer.WriteIntAsByte(this.promise.J);
        this.SetFrameType(this.GetFrameType() | 8);
      }
      buffer.WriteInt32(this.Limit);
      buffer.WriteBytes(this.promise.h);
      if (this.promise.J > 0)
        buffer.WriteBytes(new byte[this.promise.J]);
      this.SetFlags(5);
      this.SetPayload(buffer.ToArray());
      return base.ToBytes();
    }

    public override void Parse(byte[] data)
    {
      base.Parse(data);
      PacketBuffer buffer = new PacketBuffer(this.GetPayload());
      int length = this.GetLength();
      if ((this.GetFrameType() & 8) == 8)
      {
        this.promise.J = (int) buffer.ReadByte();
        // The padding must leave room for the pad byte and the 4-byte Limit. Example: a length of
        // 20 with a pad of 3 passes, length becomes 16, and 12 block bytes are read after Limit.
        if (this.promise.J > length - 5)
          throw new HttpOpsException(1, "PROTOCOL_ERROR: Received PushPromiseFrame has padLength greater than dataLength");
        length = length - 1 - this.promise.J;
      }
      this.Limit = buffer.ReadInt32();
      this.promise.h = (byte[]) buffer.ReadBytesChecked(length - 4);
      this.Trailers = HeadersFrame.DecodeHeaders(this.promise.h, 0, this.promise.h.Length, this.promise.G.GetConnection().o());
    }
  }
}
