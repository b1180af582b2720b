/*
 * Exposes a byte array, whole or a slice, as a StreamWrapper2 through a MemoryStream.
 */
namespace FormulaEngine
{
	internal sealed class ByteArrayStream:StreamWrapper2
	{
		internal ByteArrayStream(byte[] buffer):base(new System.IO.MemoryStream(buffer))
		{
		}
		
		internal ByteArrayStream(byte[] buffer, int index, int count):base(new System.IO.MemoryStream(buffer, index, count))
		{
		}
	}
}
