/*
 * Wraps a System.IO.Stream, a new MemoryStream by default, behind virtual read and write methods
 * that the delimited, limited and progress streams override. It also holds the window and source
 * fields those subclasses share. Reads return -1 at the end, and Read(byte[]) goes through
 * ReadRange, so an override of ReadRange drives it too. Implicit conversions let a wrapper be used
 * as a Stream and be built from one.
 */
using System.Collections;
using System.IO;

namespace SmtpOpsu
{
	internal class StreamWrapper2
	{
		protected internal Stream BaseStream;

		internal long TotalLength;

		internal StreamWrapper2 Inner;

		internal int BufferSize;

		internal int SearchLimit;

		internal int BufferEnd;

		internal bool RequireTerminator;

		internal StreamWrapper2 Source;

		internal int Mark;

		internal StreamWrapper2(Stream stream)
		{
			this.BaseStream = stream;
		}

		internal StreamWrapper2()
			: this(new MemoryStream())
		{
		}

		public static implicit operator Stream(StreamWrapper2 wrapper)
		{
			// Yields BaseStream itself, so calls on the result bypass any overridden methods here.
			return wrapper != null ? wrapper.BaseStream : null;
		}

		public static implicit operator StreamWrapper2(Stream stream)
		{
			// Each conversion allocates a new wrapper, and null stays null.
			return stream == null ? null : new StreamWrapper2(stream);
		}

		public virtual bool CanRead()
		{
			return SignatureParameters.IsSeekable(this.BaseStream, 740, 'ʞ');
		}

		public virtual int GetRemainingLength()
		{
			// The mask keeps the result non-negative.
			return (int)(StreamMath.GetLength(this.BaseStream, 289, 314) - StreamMath.h(this.BaseStream, 309, 272) & 0x7FFFFFFFL);
		}

		public virtual long Seek(long offset)
		{
			return PrimeField.SeekStream(this.BaseStream, offset, SeekOrigin.Current, 111, 'o');
		}

		public virtual int ReadByte()
		{
			return SecurityHandleWrapper.ReadStreamValue(this.BaseStream, 'Ɠ', 404);
		}

		public virtual int Read(byte[] buffer)
		{
			return ReadRange(buffer, 0, buffer.Length);
		}

		public virtual int ReadRange(byte[] buffer, int offset, int count)
		{
			int result = RegistryReader.ReadBytes(this.BaseStream, buffer, offset, count, 'é', 205);
			// A 0-byte read becomes -1, the same end marker the subclasses return.
			return (result != 0) ? result : (-1);
		}

		public virtual void Write(string text)
		{
			this.Write(CertificateCodec.EncodeDefault(text));
		}

		public virtual void Write(int value)
		{
			// Only the low byte is written, so Write(0x141) writes 0x41; the long and char
			// overloads do the same.
			BufferedWriteStream.W(this.BaseStream, (byte)value, 'ˏ', 679);
		}

		public virtual void Write(long value)
		{
			BufferedWriteStream.W(this.BaseStream, (byte)value, 'G', 47);
		}

		public virtual void Write(char value)
		{
			BufferedWriteStream.W(this.BaseStream, (byte)value, 'ː', 696);
		}

		public virtual void WriteBuffer(byte[] buffer, int offset, int count)
		{
			RsaPublicKey.WriteBytes(this.BaseStream, buffer, offset, count, 716, 692);
		}

		public virtual void Write(byte[] buffer)
		{
			WriteBuffer(buffer, 0, buffer.Length);
		}

		public virtual byte[] ToArray()
		{
			// Only a MemoryStream base can give an array; any other stream gives null.
			return (this.BaseStream is MemoryStream) ? RsaPublicKeySpec.ToByteArray((MemoryStream)this.BaseStream, 'ȫ', 513) : null;
		}

		public virtual void Flush()
		{
			if (this.BaseStream != null)
			{
				EcCurve.CloseStream(this.BaseStream, 'ȭ', 'ȡ');
			}
		}

		public virtual void Close()
		{
			RsaPublicKeySpec.FlushStream(this.BaseStream, 96, 83);
		}

		internal static void RemoveSpan<T0>(T0 list, int index, int count, int guard1, int guard2) where T0 : ArrayList
		{
			list.RemoveRange(index, count);
		}

		internal static string GetCertExpiration(nint handle, char guard1, short guard2)
		{
			// Returns null unless the guard values pass; otherwise the handle goes to the
			// certificate library's expiration lookup.
			if ((guard1 ^ guard2) - 71 != 0)
			{
				return null;
			}
			return (string)nsoftware.Sys.Internal.Public.CertLib.GetExpirationDate(handle);
		}
	}
}
