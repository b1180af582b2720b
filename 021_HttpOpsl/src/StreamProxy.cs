/*
 * Passes every Stream member straight to the stream given to the constructor, so reads, writes,
 * seeks and length changes act on that stream directly; a null inner stream makes each member but
 * Close throw.
 */
using System.IO;

namespace HttpOpsl {
	internal sealed class StreamProxy: Stream {
		private Stream inner;
		public StreamProxy(Stream stream):base() {
			inner = stream;
		}

		public override bool CanRead {
			get {
				return inner.CanRead;
			}
		}

		public override bool CanSeek {
			get {
				return inner.CanSeek;
			}
		}

		public override bool CanWrite {
			get {
				return inner.CanWrite;
			}
		}

		public override void Flush() {
			inner.Flush();
		}

		public override long Length {
			get {
				return inner.Length;
			}
		}

		public override long Position {
			get {
				return inner.Position;
			}
			set {
				inner.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count) {
			return inner.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin) {
			return inner.Seek(offset, origin);
		}

		public override void SetLength(long value) {
			inner.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			inner.Write(buffer, offset, count);
		}

		/// <summary>
		/// Closing or disposing the proxy runs base.Close first and then closes the inner stream,
		/// which cannot be used afterwards.
		/// </summary>
		public override void Close() {
			base.Close();
			if (inner != null) {
				inner.Close();
			}
		}
	}
}
