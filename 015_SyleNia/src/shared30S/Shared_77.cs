/*
 * Wraps a ByteChannel in two one-way Stream types so code written against System.IO.Stream can
 * read from it or write to it. ReadStreamAdapter forwards reads and WriteStreamAdapter forwards
 * writes. Both pass Close and Flush to the channel's hZ and jd. Seeking, Length and Position
 * always throw NotSupportedException. WriteStreamAdapter also holds two static helpers: one
 * returns a WebException's response and one subscribes a handler to a NumericUpDown's TextChanged
 * event.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace shared30S {

	internal class ReadStreamAdapter : Stream {
		private ByteChannel channel;

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return false; } }
		public override bool CanSeek { get { return false; } }

		public override long Length { get { throw new NotSupportedException("Length property not supported."); } }

		public override long Position {
			get { throw new NotSupportedException("Position property not supported."); }
			set { throw new NotSupportedException("Length property not supported."); }
		}

		public override void Close() { this.channel.hZ(); }
		public override void Flush() { this.channel.jd(); }
		/// <summary>
		/// A count of -1 from mQ becomes 0, because Stream callers treat 0 as end of stream and
		/// loop until they see it. Any other count passes through unchanged, so 5 stays 5.
		/// </summary>
		public override int Read(byte[] buff, int offset, int count) { int readCount = this.channel.mQ(buff, offset, count); return ((readCount == -1) ? 0 : readCount); }
		/// <summary>
		/// hB's value is returned unchanged, with no -1 mapping as in Read, because Stream.ReadByte
		/// itself uses -1 to mean end of stream.
		/// </summary>
		public override int ReadByte() { return this.channel.hB(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException("Seeking not supported."); }
		public override void SetLength(long value) { throw new NotSupportedException("SetLength not supported."); }
		public override void Write(byte[] buff, int offset, int count) { throw new NotSupportedException("Write not supported."); }
		public override void WriteByte(byte value) { throw new NotSupportedException("Write not supported."); }

		/// <summary>
		/// The given channel is stored as is, so reads go straight to that shared instance.
		/// </summary>
		internal ReadStreamAdapter(ByteChannel blCall) {
			this.channel = blCall;
		}
	}

	internal class WriteStreamAdapter : Stream {
		private ByteChannel channel;

		public override bool CanRead { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override bool CanSeek { get { return false; } }

		public override long Length { get { throw new NotSupportedException("Length property not supported."); } }

		public override long Position {
			get { throw new NotSupportedException("Position property not supported."); }
			set { throw new NotSupportedException("Length property not supported."); }
		}

		public override void Close() { this.channel.hZ(); }
		public override void Flush() { this.channel.jd(); }
		public override int Read(byte[] buff, int offset, int count) { throw new NotSupportedException("Reading not supported."); }
		public override int ReadByte() { throw new NotSupportedException("Reading not supported."); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException("Seeking not supported."); }
		public override void SetLength(long value) { throw new NotSupportedException("SetLength not supported."); }
		public override void Write(byte[] buff, int offset, int count) { this.channel.mp(buff, offset, count); }
		/// <summary>
		/// The byte is widened to int for ht, so the value passed is always 0 to 255.
		/// </summary>
		public override void WriteByte(byte value) { this.channel.ht((int)value); }

		internal WriteStreamAdapter(ByteChannel blCall) {
			this.channel = blCall;
		}

		/// <summary>
		/// WebException.Response can be null when no response was received, and this returns it
		/// without checking.
		/// </summary>
		internal static WebResponse ExtractResponse(WebException e, int x, int y) { return e.Response; }
		internal static void AttachTextChanged(NumericUpDown control, EventHandler handler, int x, int y) { control.TextChanged += handler; }
	}
}
