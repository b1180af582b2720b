using System.IO;

namespace FenreNix
{
	/// <summary>
	/// A byte sink that collects what is written in memory; Write(int) writes the low 8 bits.
	/// </summary>
	internal sealed class MemoryOutput : ByteSink
	{
		public MemoryOutput() {
			wrappedStream = new MemoryStream();
		}

		public void Write(int value) {
			wrappedStream.WriteByte((byte) value);
		}

		public void Write(byte[] buffer) {
			wrappedStream.Write(buffer, 0, buffer.Length);
		}

		public long Size() {
			return wrappedStream.Length;
		}

		public byte[] ToArray() {
			return ((MemoryStream) wrappedStream).ToArray();
		}

		public byte[] iv() {
			return ToArray();
		}
	}
}
