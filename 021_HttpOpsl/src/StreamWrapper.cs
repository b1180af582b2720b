/*
 * Forwards each Stream member to the wrapped stream without change, matching StreamProxy member
 * for member; with a null inner stream every member except Close throws a NullReferenceException.
 */
using System.IO;

namespace HttpOpsl {
	internal sealed class StreamWrapper : Stream {
		private Stream inner;
		public StreamWrapper(Stream stream):base() {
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
		/// The base stream is closed before the inner one, and a Dispose of this wrapper reaches
		/// here too, so the wrapped stream is closed with it and must not be used again.
		/// </summary>
		public override void Close() {
			base.Close();
			if (inner != null) {
				inner.Close();
			}
		}
	}
}
