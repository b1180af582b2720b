using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// The byte stream that archives, codecs, file services and the script engine read and
	/// write. It wraps a System.IO.Stream (and converts to and from one); subclasses that
	/// filter another stream override ReadByte, Read, Available, Seek and Close. Reads return
	/// -1 at the end of the stream.
	/// </summary>
	internal class InputStream
	{
		private Stream inner;

		protected InputStream()
		{
		}

		public InputStream(Stream stream)
		{
			inner = stream;
		}

		/// <summary>Null converts to null in both directions.</summary>
		public static implicit operator InputStream(Stream stream)
		{
			return stream == null ? null : new InputStream(stream);
		}

		public static implicit operator Stream(InputStream stream)
		{
			return stream == null ? null : stream.inner ?? new StreamAdapter(stream);
		}

		/// <summary>The wrapped stream, or null for a subclass that filters another stream.</summary>
		public object WrappedStream
		{
			get { return inner; }
			set { inner = (Stream)value; }
		}

		public virtual int ReadByte()
		{
			return inner.ReadByte();
		}

		public virtual int Read(byte[] buffer, int offset, int length)
		{
			if (length == 0)
			{
				return 0;
			}
			int count = 0;
			if (inner != null)
			{
				count = inner.Read(buffer, offset, length);
			}
			else
			{
				int value;
				while (count < length && (value = ReadByte()) != -1)
				{
					buffer[offset + count++] = (byte)value;
				}
			}
			return count == 0 ? -1 : count;
		}

		public int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		/// <summary>How many bytes are left to read.</summary>
		public virtual int Available()
		{
			return (int)(inner.Length - inner.Position);
		}

		/// <summary>Moves the position by count bytes (back when negative), and returns how far it moved.</summary>
		public virtual long Seek(long count)
		{
			if (inner.CanSeek)
			{
				long start = inner.Position;
				return inner.Seek(count, SeekOrigin.Current) - start;
			}
			long skipped = 0;
			while (skipped < count && ReadByte() != -1)
			{
				skipped++;
			}
			return skipped;
		}

		public virtual long Skip(long count)
		{
			return Seek(count);
		}

		public bool CanSeek()
		{
			return inner != null && inner.CanSeek;
		}

		public int GetLength()
		{
			return (int)inner.Length;
		}

		public virtual void Write(byte[] buffer, int offset, int length)
		{
			inner.Write(buffer, offset, length);
		}

		public void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual void WriteBuffer(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual void WriteByte(int value)
		{
			Write(new byte[] { (byte)value }, 0, 1);
		}

		public virtual void Flush()
		{
			inner.Flush();
		}

		public virtual void Close()
		{
			if (inner != null)
			{
				inner.Close();
			}
		}

		/// <summary>Ends a stream that was opened for writing: what was written is flushed and the stream closed.</summary>
		public virtual void Commit()
		{
			Flush();
			Close();
		}

		// The short names the engine and the codecs call.

		public int ReadNext()
		{
			return ReadByte();
		}

		public int ReadInto(byte[] buffer, int offset, int length)
		{
			return Read(buffer, offset, length);
		}

		public int ReadBuffer(byte[] buffer)
		{
			return Read(buffer);
		}

		public int AvailableCount()
		{
			return Available();
		}

		public long SkipBytes(long count)
		{
			return Seek(count);
		}

		public void WriteFrom(byte[] buffer, int offset, int length)
		{
			Write(buffer, offset, length);
		}

		public void uOW(byte[] buffer)
		{
			Write(buffer);
		}

		public void WriteIntByte(int value)
		{
			WriteByte((byte)value);
		}

		public void WriteLongByte(long value)
		{
			WriteByte((byte)value);
		}

		public void FlushOut()
		{
			Flush();
		}

		public void CloseStream()
		{
			Close();
		}

		/// <summary>Lets a subclass that filters another stream be read as a System.IO.Stream.</summary>
		private sealed class StreamAdapter : Stream
		{
			private readonly InputStream source;

			internal StreamAdapter(InputStream source)
			{
				this.source = source;
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				return Math.Max(0, source.Read(buffer, offset, count));
			}

			public override void Close()
			{
				source.Close();
				base.Close();
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}
		}
	}
}
