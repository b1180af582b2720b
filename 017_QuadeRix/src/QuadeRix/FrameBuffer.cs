/*
 * Buffer that reserves a 16-byte header of four zero Int32 values, which the reading constructor
 * skips, so GetLength reports only the body. Frames carry a one-byte length; blocks carry a 16-bit
 * type and a 16-bit length before the data.
 */
namespace QuadeRix {
internal sealed class FrameBuffer : PacketBuffer2 {
public const int MaxFrameLength = 1060;
public const int HeaderLength = 30;
public const int TypeCodeA = 524;
public const int TypeCodeB = 526;
public const int TypeCodeC = 527;
public FrameBuffer() {
WriteInt32(0);
WriteInt32(0);
WriteInt32(0);
WriteInt32(0);
}
public FrameBuffer(byte[] a) : base(a) {
ReadInt32();
ReadInt32();
ReadInt32();
ReadInt32();
	}
public override int GetLength() {
int a = ValidLength - 16;
		return a;
	}
public bool HasMoreData() {
bool a = ReadPosition < ValidLength;
		return a;
	}
public override void WriteFrame(byte[] a) {
// Only the low eight bits of the length are stored; ReadFrame reads that same byte back.
WriteByte(a.Length & 255);
AppendRange(a, 0, a.Length);
	}
public override byte[] ReadFrame() {
System.Array a = ReadBytes(this.ReadByte() & 255);
		return (byte[]) a;
	}
public void WriteBlock(int a, byte[] d) {
WriteUInt16(a);
WriteUInt16(d.Length);
AppendRange(d, 0, d.Length);
	}
public void Skip(int a) {
// Availability is checked before the read position moves.
CheckAvailable(a);
ReadPosition += a;
	}
}
}
