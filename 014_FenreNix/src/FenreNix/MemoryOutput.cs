using System.IO;

namespace FenreNix
{
	/// <summary>
	/// A byte sink that collects what is written in memory; Write(int) writes the low 8 bits.
	/// </summary>
	internal sealed class MemoryOutput : ByteSink
	{
		public MemoryOutput() {
			o = new MemoryStream();
		}

		public void Write(int value) {
			o.WriteByte((byte) value);
		}

		public void Write(byte[] buffer) {
			o.Write(buffer, 0, buffer.Length);
		}

		public long Size() {
			return o.Length;
		}

		public byte[] ToArray() {
			return ((MemoryStream) o).ToArray();
		}

		public byte[] iv() {
			return ToArray();
		}
	}
}
