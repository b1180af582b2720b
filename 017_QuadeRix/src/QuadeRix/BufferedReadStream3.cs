using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Reads another stream through a buffer, so the OFTP sessions can tell, after a read, whether
	/// any data is left (the end of an unstructured record).
	/// </summary>
	internal sealed class BufferedReadStream3 : StreamWrapper
	{
		private readonly StreamWrapper source;
		private readonly byte[] buffer = new byte[SessionBase.MaxBufferSize];
		private int position;
		private int count;

		internal BufferedReadStream3(StreamWrapper source) : base((Stream)null)
		{
			this.source = source;
		}

		/// <summary>Whether a read would return more data; reads ahead when the buffer is empty.</summary>
		public bool HasBufferedData()
		{
			if (position < count)
			{
				return true;
			}
			Fill();
			return count > 0;
		}

		public override int ReadByte()
		{
			if (!HasBufferedData())
			{
				return -1;
			}
			return buffer[position++] & 0xFF;
		}

		/// <summary>-1 at the end of the data, as StreamWrapper's reads.</summary>
		public override int ReadBlock(byte[] data, int start, int length)
		{
			if (!HasBufferedData())
			{
				return -1;
			}
			int read = System.Math.Min(length, count - position);
			System.Array.Copy(buffer, position, data, start, read);
			position += read;
			return read;
		}

		public override int GetAvailable()
		{
			return count - position + source.GetAvailable();
		}

		public override void Flush()
		{
			source.Flush();
		}

		public override void Close()
		{
			source.Close();
		}

		private void Fill()
		{
			position = 0;
			count = source.ReadBlock(buffer, 0, buffer.Length);
			if (count < 0)
			{
				count = 0;
			}
		}
	}
}
