/*
 * Reads the bytes of a DataStream from start up to start + length while keeping its own Position.
 * Each read first moves the store to that Position, so reads do not depend on where the store was
 * left by other code.
 */
namespace QuadeRix
{
	/// <summary> An input stream that reads a fixed range of a data stream.
	/// </summary>
	internal sealed class RangeStream : InputStream
	{
		internal DataStream Store;
		internal long Position;
		internal long End;
		
		public RangeStream(DataStream store, long start, long length)
		{
			Store = store;
			this.Position = start;
			End = start + length;
		}

		public RangeStream(DataFile file, long start, long length)
		{
			Store = new DataStream(file);
			this.Position = start;
			End = start + length;
		}
		
		public override int Available()
		{
			// The count left in the range is cast to int, so it is only exact while fewer than
			// 2^31 bytes remain.
			int remaining = (int) (End - this.Position);
			return remaining;
		}
		
		public override int ReadByte()
		{
			int value;
			if (this.Position == End)
			{
				return - 1;
			}
			Store.SetPosition(this.Position++);
			value = (Store.ReadUnsignedByte() & 0xFF);
			return value;
		}
		
		public override int Read(byte[] buffer, int offset, int length)
		{
			int read;
			// A request for more than remains is cut down. For example, at Position 90 with End
			// 100, a request for 25 reads at most 10 bytes; at Position 100 the cut leaves 0 and
			// -1 is returned.
			if (length > (End - this.Position))
			{
				length = (int) (End - this.Position);
				if (length == 0)
				{
					return - 1;
				}
			}
			Store.SetPosition(this.Position);
			read = Store.Read(buffer, offset, length);
			if (read > 0)
			{
				this.Position += read;
			}
			return read;
		}
		
		public override long Seek(long count)
		{
			// A negative count skips nothing, a larger count stops at End, and the number of bytes
			// actually skipped is returned.
			if (count < 0)
			{
				return 0;
			}
			if (count > (End - this.Position))
			{
				count = End - this.Position;
			}
			this.Position += count;
			return count;
		}
	}
}
