using System;
using System.IO;

namespace ZipOpsc
{
	/// <summary>
	/// The byte stream that the archivers, codecs and entry streams read and write. It wraps a
	/// System.IO.Stream (baseStream, also called BaseStream) and converts to and from one; subclasses that
	/// filter another stream override the virtual members. Reads return -1 at the end of the
	/// stream. The short names are the forms the callers use.
	/// </summary>
	internal class ReadStream : FenreNix.ByteSink
	{
		internal Stream baseStream;

		public ReadStream() : this(new MemoryStream())
		{
		}

		public ReadStream(Stream stream)
		{
			baseStream = stream;
			wrappedStream = stream;
		}

		public static implicit operator ReadStream(Stream stream)
		{
			return stream == null ? null : new ReadStream(stream);
		}

		public static implicit operator Stream(ReadStream stream)
		{
			return stream == null ? null : stream.baseStream;
		}

		internal Stream BaseStream
		{
			get { return baseStream; }
			set { baseStream = value; }
		}

		public override int ReadByte()
		{
			return baseStream.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int read = baseStream.Read(buffer, offset, count);
			return read == 0 ? -1 : read;
		}

		/// <summary>The bytes left to read.</summary>
		public virtual int Length()
		{
			return (int)(baseStream.Length - baseStream.Position);
		}

		public override int Available()
		{
			return Length();
		}

		/// <summary>Moves the position by count bytes (back when negative) and returns how far it moved.</summary>
		public override long Skip(long count)
		{
			if (baseStream.CanSeek)
			{
				long start = baseStream.Position;
				return baseStream.Seek(count, SeekOrigin.Current) - start;
			}
			long skipped = 0;
			while (skipped < count && ReadByte() != -1)
			{
				skipped++;
			}
			return skipped;
		}

		public override long Seek(long count)
		{
			return Skip(count);
		}

		/// <summary>The whole length of the wrapped stream.</summary>
		public long GetLength()
		{
			return baseStream.Length;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			baseStream.Write(buffer, offset, count);
		}

		public virtual void Write(byte[] buffer)
		{
			WriteBytes(buffer, 0, buffer.Length);
		}

		public new virtual void Write(int value)
		{
			WriteBytes(new byte[] { (byte)value }, 0, 1);
		}

		public virtual void WriteBytes(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		public virtual void WriteInt(int value)
		{
			Write(value);
		}

		public override void Flush()
		{
			baseStream.Flush();
		}

		/// <summary>Ends the stream: what a subclass still holds is written out, then the wrapped stream is closed.</summary>
		public virtual void Finish()
		{
			if (baseStream != null)
			{
				baseStream.Close();
			}
		}

		public override void Close()
		{
			Finish();
		}

		/// <summary>The bytes written to a memory stream so far.</summary>
		public object ToByteArray()
		{
			return ((MemoryStream)baseStream).ToArray();
		}

		public int ReadBuffer(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public bool IsSeekable()
		{
			return baseStream != null && baseStream.CanSeek;
		}

		public void WriteChar(char value)
		{
			WriteInt(value);
		}
	}
}
