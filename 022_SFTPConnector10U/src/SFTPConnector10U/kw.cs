/*
 * Two Stream wrappers that pass each overridden member unchanged to an inner stream given to their
 * constructor, plus separate static helpers. DelegatingStream keeps the inner stream in a field.
 * WrappedStream keeps it in the Stream property of a NameComponent.StreamHolder. Neither adds
 * buffering or state of its own, so position, length and seekability are exactly those of the
 * inner stream.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class DelegatingStream : Stream
	{
		private Stream inner;

		/// <summary>
		/// The stream is stored as given. Only Close checks it for null, so every other member
		/// needs a non-null stream.
		/// </summary>
		public DelegatingStream(Stream response)
		{
			this.inner = response;
		}

		public override bool CanRead
		{
			get {return this.inner.CanRead;}
		}


		public override long Position
		{
			get
			{
				return this.inner.Position;
			}
			set
			{
				this.inner.Position = value;
			}
		}


		/// <summary>
		/// Base Close runs first and the inner stream is closed after it, so closing the wrapper
		/// also closes the stream it wraps.
		/// </summary>
		public override void Close()
		{
			base.Close ();

			if (this.inner != null)
			{
				this.inner.Close ();
			}
		}

		public override bool CanSeek
		{
			get {return this.inner.CanSeek;}
		}

		public override bool CanWrite
		{
			get {return this.inner.CanWrite;}
		}

		public override void Flush()
		{
			this.inner.Flush();
		}

		public override long Length
		{
			get {return this.inner.Length;}
		}


		public override int Read(byte[] buffer, int offset, int count)
		{
			return this.inner.Read (buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return this.inner.Seek (offset, origin);
		}

		public override void SetLength(long length)
		{
			this.inner.SetLength (length);			
		}


		public override void Write(byte[] buffer, int offset, int count)
		{
			this.inner.Write (buffer, offset, count);
		}

        /// <summary>
        /// Wakes every thread waiting on target. Monitor.PulseAll throws
        /// SynchronizationLockException unless the caller holds target's lock. The code and mark
        /// arguments do not change what happens.
        /// </summary>
        internal static void PulseMonitor<T0>(T0 target, short code, short mark)
        {
            System.Threading.Monitor.PulseAll(target);
        }
	}

	internal sealed class WrappedStream : Stream
    {
        /// <summary>
        /// The holder is created along with the object, so it is never null here; only its Stream
        /// property can be.
        /// </summary>
        private NameComponent.StreamHolder holder = new NameComponent.StreamHolder();

        public WrappedStream(Stream response)
		{
            this.holder.Stream = response;
		}

		public override bool CanRead
		{
            get { return this.holder.Stream.CanRead; }
		}


		public override long Position
		{
			get
			{
                return this.holder.Stream.Position;
			}
			set
			{
                this.holder.Stream.Position = value;
			}
		}


		/// <summary>
		/// Same order as DelegatingStream.Close: base first, then the held stream if one is set.
		/// </summary>
		public override void Close()
		{
			base.Close ();

			if (this.holder.Stream != null)
			{
                this.holder.Stream.Close();
			}
		}

		public override bool CanSeek
		{
            get { return this.holder.Stream.CanSeek; }
		}

		public override bool CanWrite
		{
            get { return this.holder.Stream.CanWrite; }
		}

		public override void Flush()
		{
            this.holder.Stream.Flush();
		}

		public override long Length
		{
            get { return this.holder.Stream.Length; }
		}


		public override int Read(byte[] buffer, int offset, int count)
		{
            return this.holder.Stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
            return this.holder.Stream.Seek(offset, origin);
		}

		public override void SetLength(long length)
		{
            this.holder.Stream.SetLength(length);			
		}


		public override void Write(byte[] buffer, int offset, int count)
		{
            this.holder.Stream.Write(buffer, offset, count);
		}

        /// <summary>
        /// Returns the response carried by the exception, which can be null when no response was
        /// received.
        /// </summary>
        internal static WebResponse GetResponse<T0>(T0 exception, int code, char mark) where T0 : WebException
        {
            return exception.Response;
        }

        /// <summary>
        /// Builds an encryptor from the algorithm's current key, IV, mode and padding, so those
        /// must hold their intended values before this call.
        /// </summary>
        internal static ICryptoTransform CreateCryptoTransform<T0>(T0 algorithm, int code, int mark) where T0 : SymmetricAlgorithm
        {
            return algorithm.CreateEncryptor();
        }
	}
}
