/*
 * Carries a numeric code and a byte payload. Both are read from and written to a buffer as a
 * 16-bit code, a 16-bit payload length and the payload bytes.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MelmeTro;
using SFTPConnector10U;

namespace SFTPConnector10U {
  internal sealed class Packet {
    internal static byte[] Scratch;


    public int Code = 0;
    public byte[] Payload = ProtocolConstants.EmptyBytes;
    internal Packet(PacketBuffer buffer) {
      // Masking with 0xFFFF turns the signed 16-bit read into the range 0 to 65535, so a raw -1
      // becomes 65535.
      Code = buffer.ReadInt16() & 0xFFFF;

      int length = buffer.ReadInt16() & 0xFFFF;
      this.Payload = buffer.ReadBytes(length);

    }

    public Packet() {
      Code = 0;
    }

    public Packet(int cipherSuite, byte[] serverParams) {
      this.Code = cipherSuite;
      this.Payload = serverParams;
    }

    public byte[] Serialize() {
      PacketBuffer buffer = new ExtendedPacketBuffer();

      ((ExtendedPacketBuffer)buffer).WriteUInt16(Code);

      // A null Payload is written as length 0 with no bytes after it.
      int length = this.Payload == null ? 0 : this.Payload.Length;
      ((ExtendedPacketBuffer)buffer).WriteUInt16(length);

      if (length > 0) {
        ((ExtendedPacketBuffer)buffer).WriteAll(this.Payload);
      }

      object result = ((ExtendedPacketBuffer)buffer).ToArray();
      return (byte[])result;
    }
  }
}
