/*
 * Wraps a Stream behind read, write, seek and close methods that delegate to static helpers, and
 * uses a new MemoryStream when no stream is given. Implicit conversions let a Stream and a wrapper
 * stand in for each other, mapping null to null.
 */
using System.IO;

namespace XmlOpsu
{
	#pragma warning disable 1591

	class StreamWrapper2
	{
		protected internal Stream BaseStream;

		internal StreamWrapper2(Stream stream)
		{
			this.BaseStream = stream;
		}

		internal StreamWrapper2() : this(new MemoryStream())
		{
		}

		public static implicit operator Stream(StreamWrapper2 wrapper)
		{
			return wrapper != null ? wrapper.BaseStream : (Stream) null;
		}

		public static implicit operator StreamWrapper2(Stream stream)
		{
			return stream == null ? null : new StreamWrapper2(stream);
		}

		public virtual bool CanRead()
		{
			return CryptoProvider.CanSeekStream(BaseStream, 84, 55);
		}

		public virtual int Length()
		{
			// Subtracts the position from another helper's result and masks it with 0x7FFFFFFF, so
			// the int returned is never negative.
			return (int) ((nsoftware.BribeNexSSL.BribeNexSSLException.k(BaseStream, 298, 295) - HmacSha384.GetPosition(BaseStream, 341, 283)) & 2147483647L);
		}

		public virtual long Seek(long offset)
		{
			// Offsets are relative to the current position.
			return ReflectionMethodLocator.Seek(this.BaseStream, offset, SeekOrigin.Current, 814, 770);
		}

		public virtual int ReadByte()
		{
			return ByteReader.ReadByte(BaseStream, 123, 37);
		}

		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			int read = StreamReadHelper.Read(this.BaseStream, buffer, offset, count, 163, 247);
			// A zero-byte read is reported as -1.
			return read == 0 ? -1 : read;
		}

		public virtual void Write(string text)
		{
			Write(ArrayHelper.ToBytes(text));
		}

		public virtual void Write(int value)
		{
			// Only the low byte is written, so 0x141 writes 0x41; the long and char overloads do
			// the same.
			AssemblyMetadataAttribute.WriteByteTo(this.BaseStream, (byte) value, 290, 353);
		}

		public virtual void Write(long value)
		{
			AssemblyMetadataAttribute.WriteByteTo(this.BaseStream, (byte) value, 36, 103);
		}

		public virtual void Write(char value)
		{
			AssemblyMetadataAttribute.WriteByteTo(this.BaseStream, (byte) value, 64, 3);
		}

		public virtual void Write(byte[] buffer, int offset, int count)
		{
			Asn1AttributeSet.WriteBytes(this.BaseStream, buffer, offset, count, 115, 50);
		}

		public virtual void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual byte[] ToArray()
		{
			byte[] result;
			if ((BaseStream is MemoryStream))
			{
				// Only a MemoryStream yields bytes, and other streams give null.
				result = SignedDataBlock.ToByteArray((MemoryStream) BaseStream, 506, 432);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public virtual void Close()
		{
			// Close does nothing when no stream is held.
			if (BaseStream != null)
			{
				Digest160.CloseStream(BaseStream, 506, 425);
			}
		}

		public virtual void Flush()
		{
			IdeaEncryptor.FlushStream(BaseStream, 879, 839);
		}
	}
}
