using System.IO;

namespace FenreNix
{
	/// <summary>
	/// A view of a MemoryBuffer at a fixed address.
	/// </summary>
	internal sealed class AttributeWriter
	{
		private MemoryBuffer buffer;
		private int offset;

		public AttributeWriter(MemoryBuffer buffer, int offset) {
			this.buffer = buffer;
			this.offset = offset;
		}

		public int GetOffset() {
			return offset;
		}

		internal static int t<T0>(T0 stream, byte[] data, int offset, int count, int key1, int key2) where T0 : Stream {
			return stream.Read(data, offset, count);
		}

		internal static void v(string path, FileAttributes attributes, char key1, int key2) {
			File.SetAttributes(path, attributes);
		}
	}
}
