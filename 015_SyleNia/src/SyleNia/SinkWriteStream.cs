/*
 * Adapts a ByteStream target to a write-only, non-seekable Stream. Write, WriteByte and Flush
 * forward to the target. Length, Position, reading and seeking all throw NotSupportedException.
 * Close and Dispose each release the target once and then drop the reference.
 */
using System;
using System.IO;

namespace SyleNia
{
	internal class SinkWriteStream : Stream
	{
		internal SinkWriteStream(ByteStream target)
		{
			this.stream = target;
		}

		public override bool CanRead
		{
			get
			{
				bool h = false;
				return h;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool h = false;
				return h;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool d = true;
				return d;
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
			// The null check makes a second Close or Dispose do nothing, whichever one ran first.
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
			// Unlike Close, Dispose also runs the base Stream disposal after releasing the target.
			base.Dispose(disposing);
		}

		public override void Flush()
		{
			// Flush, Write and WriteByte use the target without checking it. They must not be
			// called once Close or Dispose has cleared it.
			this.stream.X();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Reading not supported.");
		}

		public override int ReadByte()
		{
			throw new NotSupportedException("Reading not supported.");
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
			this.stream.e(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			// The byte is widened to int before it is handed to the target's eC.
			this.stream.eC((int)value);
		}

		static SinkWriteStream()
		{
			AsnResolverElement.RegisterResolver();
		}

		private ByteStream stream;

		internal sealed class Placeholder
		{
			internal Placeholder()
			{
			}
		}

		internal sealed class Sentinel
		{
			internal Sentinel()
			{
			}
		}
	}
}
