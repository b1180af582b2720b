using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Reads a range of a byte array.
	/// </summary>
	internal sealed class ByteArrayInput : InputStream
	{
		public ByteArrayInput(byte[] data, int offset, int length)
			: base(new MemoryStream(data, offset, length, false))
		{
		}
	}
}
