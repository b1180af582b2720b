/*
 * Contract for writing and reading a long within a byte range set by offset and length.
 */
namespace shared30l {
	internal abstract class Int64Codec {
		public abstract void WriteInt64(long value, byte[] buffer, int offset, int length);
		public abstract long ReadInt64(byte[] buffer, int offset, int length);

		protected Int64Codec() {
		}
	}

}
