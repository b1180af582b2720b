/*
 * Implements Int64Codec by passing every write and read, with its buffer, offset and length,
 * unchanged to ArraySlicer helpers.
 */
namespace shared30l {
	internal sealed class BigEndianCodec : Int64Codec {
		public override void WriteInt64(long value, byte[] buffer, int offset, int length) {
			ArraySlicer.T(value, buffer, offset, length);
		}

		public override long ReadInt64(byte[] buffer, int offset, int length) {
			return ArraySlicer.f(buffer, offset, length);
		}
	}

}
