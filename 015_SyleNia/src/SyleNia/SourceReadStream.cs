/*
 * Adapts a ByteStream source to a read-only, non-seekable Stream. Read and ReadByte forward to the
 * source, and writing, seeking, Length and Position throw NotSupportedException. Close and Dispose
 * release the source once and then null it, so any later Read or Flush has no source to use.
 */
using System;
using System.IO;

namespace SyleNia
{
	internal class SourceReadStream : Stream
	{
		internal SourceReadStream(ByteStream source)
		{
			this.stream = source;
		}

		public override bool CanWrite
		{
			get
			{
				bool n = false;
				return n;
			}
		}

		public override bool CanRead
		{
			get
			{
				bool r = true;
				return r;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool n = false;
				return n;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException("Length property not supported.");
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException("Position property not supported.");
			}
			set
			{
				throw new NotSupportedException("Length property not supported.");
			}
		}

		public override void Close()
		{
			bool flag = this.stream != null;
			if (flag)
			{
				this.stream.b();
				this.stream = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			bool flag = this.stream != null;
			if (flag)
			{
				this.stream.b();
				this.stream = null;
			}
			base.Dispose(disposing);
		}

		public override void Flush()
		{
			this.stream.X();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// The source reports end of data from K as -1. Stream.Read callers expect 0 at end of
			// stream, so -1 is mapped to 0 while any other count passes through unchanged.
			int r = this.stream.K(buffer, offset, count);
			bool flag = r == -1;
			int result;
			if (flag)
			{
				result = 0;
			}
			else
			{
				result = r;
			}
			return result;
		}

		public override int ReadByte()
		{
			// Unlike Read, the value from J is returned without any mapping.
			int r = this.stream.J();
			return r;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long length)
		{
			throw new NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Write not supported.");
		}

		public override void WriteByte(byte value)
		{
			throw new NotSupportedException("Write not supported.");
		}

		static SourceReadStream()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static int ReadSingleByte<T0>(T0 source, int callKey, short callCheck) where T0 : Stream
		{
			// When the keys do not XOR to 53, the result is 2, which a caller could mistake for a
			// real byte value.
			int r = 2;
			if ((callKey ^ callCheck) - 53 == 0)
			{
				r = source.ReadByte();
			}
			return r;
		}

		private ByteStream stream;

		internal sealed class EmptyMarker
		{
			internal EmptyMarker()
			{
			}
		}
	}
}
