/*
 * Reports the inner stream's length, copies its contents out through ToArray, and Reset empties it
 * by rewinding and truncating.
 */
namespace AS2Connector34y
{
	internal sealed class StreamBuffer : EdiStream
	{
		public long GetLength()
		{
			long length = InnerStream.Length;
			return length;
		}

		public byte[] ToByteArray()
		{
			System.Array array = this.ToArray();
			return (byte[])array;
		}

		public void Reset()
		{
			InnerStream.Position = 0L;
			InnerStream.SetLength(0L);
		}
	}
}
