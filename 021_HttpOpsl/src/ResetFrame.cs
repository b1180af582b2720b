/*
 * Serializes and parses an HTTP/2 RST_STREAM frame (type code 3), whose payload is only the 32-bit
 * error code handled by SetErrorCode and GetErrorCode.
 */
namespace HttpOpsl
{
  internal sealed class ResetFrame : Http2Frame
  {
    private int errorCode = 0;

    public void SetErrorCode(int code)
    {
      this.errorCode = code;
    }

    public int GetErrorCode()
    {
      return this.errorCode;
    }

    public override byte[] ToBytes()
    {
      PacketBuffer buffer = new PacketBuffer();
      buffer.WriteInt32(this.errorCode);
      this.SetFlags(3);
      this.SetPayload(buffer.ToArray());
      return base.ToBytes();
    }

    public override void Parse(byte[] data)
    {
      base.Parse(data);
      this.errorCode = new PacketBuffer(this.GetPayload()).ReadInt32();
    }
  }
}
