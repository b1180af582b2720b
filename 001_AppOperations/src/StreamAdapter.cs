/*
 * Wraps a System.IO.Stream behind read and write methods that subclasses override. Read returns -1
 * at end of stream instead of 0. Writes of a single int, long or char keep only the low byte.
 * Implicit conversions in both directions turn null into null. The parameterless constructor uses
 * a MemoryStream, and only that case gives ToArray2 bytes.
 */
using System.IO;

namespace App.Operations
{
	// Wrapper around and stream class which composes the class
	// now, but allows it to be extended.
	internal class StreamAdapter
	{
		protected internal System.IO.Stream stream;

		internal StreamAdapter(System.IO.Stream stream)
		{
			this.stream = stream;
		}

		internal StreamAdapter(): this(new System.IO.MemoryStream()) {}

		public static implicit operator System.IO.Stream(StreamAdapter adapter) {
			return adapter != null ? adapter.stream : null;
		}

		public static implicit operator StreamAdapter(System.IO.Stream stream) {
			return stream == null ? null : new StreamAdapter(stream);
		}

		public virtual bool CanSeek()
		{
			return this.stream.CanSeek;
		}
		
		public virtual int GetRemaining()
		{
			// Remaining length is the length minus the position, masked before the cast so the
			// result is a non-negative int.
			return (int)((this.stream.Length - this.stream.Position) & 0x0FFFFFFF);
		}
		
		/// <summary>
		/// The offset is relative to the current position, not the start.
		/// </summary>
		public virtual long Seek(long offset)
		{
			return this.stream.Seek(offset, System.IO.SeekOrigin.Current);
		}

		public virtual int ReadByte()
		{
			return this.stream.ReadByte();
		}

		public virtual int Read(byte[] buffer)
		{
			return ReadInto(buffer, 0, buffer.Length);
		}

		public virtual int ReadInto(byte[] buffer, int offset, int count)
		{
			int read = stream.Read(buffer, offset, count);
			// Mapping 0 to -1 lets copy loops stop on -1.
			return read == 0 ? -1 : read;
		}
		
		public virtual void Write(string text)
		{
			Write(StringHelper.sK(text));
		}
		
		public virtual void Write(int value)
		{
			// Only the low 8 bits are kept; for example, Write(256) writes 0.
			this.stream.WriteByte((byte)value); 
		}
		
		public virtual void Write(long value) 
		{
			this.stream.WriteByte((byte)value); 
		}

		public virtual void Write(char value)
		{
			this.stream.WriteByte((byte)value); 
		}

		public virtual void WriteRange(byte[] buffer, int offset, int count)
		{
			this.stream.Write(buffer, offset, count);
		}

		public virtual void Write(byte[] data)
		{
			WriteRange(data, 0, data.Length);
		}

		/// <summary>
		/// Returns null for any stream that is not a MemoryStream.
		/// </summary>
		public virtual byte[] ToArray2() {
			return (this.stream is System.IO.MemoryStream ? ((System.IO.MemoryStream)this.stream).ToArray() : null);
		}
		
		public virtual void Close()
		{
			if (this.stream != null) 
			{
				stream.Close();
			}
		}

		public virtual void Flush()
		{
			stream.Flush();
		}
	}
}
