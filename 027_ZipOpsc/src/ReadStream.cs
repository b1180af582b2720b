using System;
using System.IO;

namespace ZipOpsc
{
	/// <summary>
	/// The byte stream that the archivers, codecs and entry streams read and write. It wraps a
	/// System.IO.Stream (N, also called BaseStream) and converts to and from one; subclasses that
	/// filter another stream override the virtual members. Reads return -1 at the end of the
	/// stream. The short names are the forms the callers use.
	/// </summary>
	internal class ReadStream : FenreNix.ByteSink
	{
		internal Stream N;

		public ReadStream() : this(new MemoryStream())
		{
		}

		public ReadStream(Stream stream)
		{
			N = stream;
			o = stream;
		}

		public static implicit operator ReadStream(Stream stream)
		{
			return stream == null ? null : new ReadStream(stream);
		}

		public static implicit operator Stream(ReadStream stream)
		{
			return stream == null ? null : stream.N;
		}

		internal Stream BaseStream
		{
			get { return N; }
			set { N = value; }
		}

		public override int ReadByte()
		{
			return N.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int read = N.Read(buffer, offset, count);
			return read == 0 ? -1 : read;
		}

		/// <summary>The bytes left to read.</summary>
		public virtual int Length()
		{
			return (int)(N.Length - N.Position);
		}

		public override int Available()
		{
			return Length();
		}

		/// <summary>Moves the position by count bytes (back when negative) and returns how far it moved.</summary>
		public override long Skip(long count)
		{
			if (N.CanSeek)
			{
				long start = N.Position;
				return N.Seek(count, SeekOrigin.Current) - start;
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
			return N.Length;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			N.Write(buffer, offset, count);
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
			N.Flush();
		}

		/// <summary>Ends the stream: what a subclass still holds is written out, then the wrapped stream is closed.</summary>
		public virtual void Finish()
		{
			if (N != null)
			{
				N.Close();
			}
		}

		public override void Close()
		{
			Finish();
		}

		/// <summary>The bytes written to a memory stream so far.</summary>
		public object ToByteArray()
		{
			return ((MemoryStream)N).ToArray();
		}

		public int a(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public int y(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public int O()
		{
			return ReadByte();
		}

		public int f()
		{
			return Available();
		}

		public long b(long count)
		{
			return Skip(count);
		}

		public bool M()
		{
			return N != null && N.CanSeek;
		}

		public void K(byte[] buffer, int offset, int count)
		{
			WriteBytes(buffer, offset, count);
		}

		public void D(byte[] buffer)
		{
			Write(buffer);
		}

		public void D(int value)
		{
			WriteInt(value);
		}

		public void D(char value)
		{
			WriteInt(value);
		}

		public void s()
		{
			Flush();
		}

		public void r()
		{
			Close();
		}
	}
}
