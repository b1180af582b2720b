/*
 * Stream subclass that forwards reads, writes, seeks, length and position straight to an inner
 * stream, keeping no state beyond that reference. Closing this wrapper also closes the inner
 * stream, so the wrapper owns it.
 */
using System.IO;

namespace FormulaEngine
{
	/// <summary> A stream that forwards all calls to an underlying stream.
	/// 
	/// </summary>
	internal sealed class StreamWrapper : System.IO.Stream
	{
		private System.IO.Stream inner;
		public StreamWrapper(System.IO.Stream inner)
		{
			this.inner = inner;
		}

		/// <summary>
		/// The capabilities are taken from the inner stream, so callers see its real read, seek and
		/// write limits.
		/// </summary>
		public override bool CanRead
		{
			get
			{
				return inner.CanRead;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return inner.CanSeek;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return inner.CanWrite;
			}
		}

		public override void Flush()
		{
			inner.Flush();
		}

		public override long Length
		{
			get
			{
				return inner.Length;
			}
		}

		public override long Position
		{
			get
			{
				return inner.Position;
			}
			set
			{
				inner.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return this.inner.Read(buffer, offset, count);
		}
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			return this.inner.Seek(offset, origin);
		}
		public override void SetLength(long value)
		{
			this.inner.SetLength(value);
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			this.inner.Write(buffer, offset, count);
		}
		public override void Close()
		{
			// The base Stream cleanup runs first, then the inner stream is closed when one was
			// supplied.
			base.Close();
			if (this.inner != null)
				this.inner.Close();
		}
	}
}
