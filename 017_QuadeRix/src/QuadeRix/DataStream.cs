using System;
using System.IO;

namespace QuadeRix
{
	/// <summary> Abstraction over input/output for random access files, streams, and byte arrays.</summary>
	internal sealed class DataStream
	{
		/// <summary>
		/// At most one of randomAccessFile and inputStream is set; when both are null the in-memory
		/// buffer is the source.
		/// </summary>
		private DataFile randomAccessFile;
		private InputStream inputStream;
		/// <summary>
		/// Counts bytes requested from inputStream, not bytes actually delivered, so it can run
		/// ahead after a short read or skip.
		/// </summary>
		private long streamPosition;

		/// <summary>The byte source/sink object, if not a stream. </summary>
		private HopRecord.PacketBuffer buffer = new HopRecord.PacketBuffer();

		/// <summary> Input from a file path. </summary>
		/// <param name="path">file path name
		/// </param>
		/// <param name="mode">random access mode: 'r' for read, 'rw' for read/write.
		/// </param>
		public DataStream(System.String path, System.String mode)
		{
			this.randomAccessFile = null;
			buffer.Payload = null;
			buffer.Length = 0;
			this.inputStream = null;
			this.streamPosition = 0;
			this.randomAccessFile = new DataFile(path, mode);
		}

		/// <summary> Input from a file. </summary>
		/// <param name="path">the file
		/// </param>
		/// <param name="mode">random access mode: 'r' for read, 'rw' for read/write.
		/// </param>
		public DataStream(FileInfoWrapper path, System.String mode)
		{
			this.randomAccessFile = null;
			buffer.Payload = null;
			buffer.Length = 0;
			this.inputStream = null;
			this.streamPosition = 0;
			this.randomAccessFile = new DataFile(path, mode);
		}

		/// <summary> Input from a byte array.
		/// 
		/// </summary>
		/// <param name="a">the byte array
		/// </param>
		public DataStream(byte[] a)
		{
			this.randomAccessFile = null;
			buffer.Payload = null;
			buffer.Length = 0;
			this.inputStream = null;
			this.streamPosition = 0;
			// The array is copied, so later changes to the caller's array are not seen.
			buffer.Payload = (byte[])DataCodec.CopyBytes(a);
		}

		/// <summary> Input from a stream.</summary>
		/// <param name="b">the stream to read from
		/// </param>
		public DataStream(InputStream b)
		{
			this.randomAccessFile = null;
			buffer.Payload = null;
			buffer.Length = 0;
			this.inputStream = null;
			this.streamPosition = 0;
			this.inputStream = b;
		}

		/// <summary> Input from a RandomAccessFile.</summary>
		/// <param name="r">the random access file to read from
		/// </param>
		public DataStream(DataFile r)
		{
			this.randomAccessFile = null;
			buffer.Payload = null;
			buffer.Length = 0;
			this.inputStream = null;
			this.streamPosition = 0;
			this.randomAccessFile = r;
		}

		/// <summary> Things based on an underlying RandomAccessFile can do their job more
		/// efficiently than by going through this abstraction layer.
		/// </summary>
		public bool HasRandomAccessFile()
		{
			return randomAccessFile != null;
		}

		/// <summary> Do not call this unless HasRandomAccessFile() returns true.</summary>
		public DataFile GetRandomAccessFile()
		{
			if (randomAccessFile == null)
			{
				throw new System.IO.IOException("Not a RandomAccessFile!");
			}
			return randomAccessFile;
		}

		public int ReadByte()
		{
			if (randomAccessFile != null)
			{
				return randomAccessFile.ReadSingleByte();
			}
			else if (inputStream != null)
			{
				int value = inputStream.ReadNext();
				if (value >= 0)
					this.streamPosition++;
				return value;
			}
			else
			{
				// The cursor equals the payload length at end of data; reading there throws rather
				// than returning -1.
				if (buffer.Length >= buffer.Payload.Length)
					throw new System.IO.IOException("Byte array index out of bounds.");

				return buffer.Payload[buffer.Length++] & 0xff;
			}
		}

		public int Read(byte[] a, int off, int len)
		{
			if (randomAccessFile != null)
			{
				return randomAccessFile.ReadBlock(a, off, len);
			}
			else if (inputStream != null)
			{
				// The position grows by the bytes that came back.
				int count = inputStream.ReadInto(a, off, len);
				if (count > 0)
					this.streamPosition += count;
				return count;
			}
			else
			{
				// Array mode returns -1 at end of data and otherwise clamps len to the bytes left,
				// so a request for 10 with 4 left copies 4.
				if (buffer.Length >= buffer.Payload.Length)
					return -1;

				if (len > buffer.Payload.Length - buffer.Length)
					len = buffer.Payload.Length - buffer.Length;

				ArrayUtil.A(buffer.Payload, buffer.Length, a, off, len);
				buffer.Length += len;
				return len;
			}
		}

		public int ReadInto(byte[] b)
		{
			return Read(b, 0, b.Length);
		}

		public int Skip(int n)
		{
			if (randomAccessFile != null)
			{
				return randomAccessFile.SkipBytes(n);
			}
			else if (inputStream != null)
			{
				this.streamPosition += n;
				return (int)inputStream.SkipBytes(n);
			}
			else
			{
				// At end of data this returns -1 instead of 0; otherwise n is clamped to the
				// remaining bytes.
				if (buffer.Length >= buffer.Payload.Length)
					return -1;
	
				if (n > buffer.Payload.Length - buffer.Length)
					n = buffer.Payload.Length - buffer.Length;

				buffer.Length += n;
				return n;
			}
		}

		/// <summary>
		/// Only a file-backed stream is writable; the stream and array modes always throw here and
		/// in the writers below.
		/// </summary>
		public void Truncate(int n)
		{
			if (randomAccessFile != null)
			{
				randomAccessFile.WriteByte(n);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public void Write(byte[] bytes)
		{
			if (randomAccessFile != null)
			{
				randomAccessFile.Write(bytes);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		public void WriteSegment(byte[] bytes, int off, int len)
		{
			if (randomAccessFile != null)
			{
				randomAccessFile.WriteRange(bytes, off, len);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		/// <summary> Our view of where we are, for messages etc.  This is relative, not
		/// absolute, when working with an InputStream.
		/// </summary>
		public long GetPosition()
		{
			// For a stream this is relative to where the stream was when wrapped.
			if (randomAccessFile != null)
			{
				return randomAccessFile.GetLength();
			}
			else if (inputStream != null)
			{
				return this.streamPosition;
			}
			else
			{
				return buffer.Length;
			}
		}

		public void SetPosition(long pos)
		{
			if (randomAccessFile != null)
			{
				randomAccessFile.Seek(pos);
			}
			else if (inputStream != null)
			{
				// Implement skip-seek by hand.
				inputStream.SkipBytes(-this.streamPosition);
				inputStream.SkipBytes(pos);
				this.streamPosition = pos;
			}
			else
			{
				// Setting the position equal to the payload length is allowed and leaves the
				// cursor at end of data.
				if (pos < 0 || pos > buffer.Payload.Length)
					throw new System.IO.IOException("Array index out of bounds.");

				buffer.Length = (int)pos;
			}
		}

		/// <summary> Our view of the stream length.</summary>
		public long Length
		{
			get
			{
				if (randomAccessFile != null)
				{
					return randomAccessFile.Position;
				}
				else if (inputStream != null)
				{
					// Bytes counted so far plus what the stream reports as left.
					return this.streamPosition + inputStream.AvailableCount();
				}
				else
				{
					return buffer.Payload.Length;
				}
			}

		}

		public void SetLength(long length)
		{
			if (randomAccessFile != null)
			{
				randomAccessFile.SetLength(length);
			}
			else
			{
				throw new System.IO.IOException();
			}
		}

		/// <summary>
		/// For a file this closes it, so no further reads or writes should follow; the other modes
		/// do nothing.
		/// </summary>
		public void Flush()
		{
			if (randomAccessFile != null)
			{
				randomAccessFile.Close();
			}
		}

		public byte ReadUnsignedByte()
		{
			if (randomAccessFile != null)
			{
				return randomAccessFile.ReadRequiredByte();
			}
			else if (inputStream != null)
			{
				int value = inputStream.ReadNext();
				if (value < 0)
					throw new System.IO.IOException("End of input reached.");
				this.streamPosition++;
				return (byte)value;
			}
			else
			{
				// Unlike ReadByte, this returns the raw byte with no masking.
				if (buffer.Length == buffer.Payload.Length)
					throw new System.IO.IOException("End of input reached.");

				return buffer.Payload[buffer.Length++];
			}
		}
	}
}
