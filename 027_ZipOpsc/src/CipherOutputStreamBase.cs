/*
 * Base output stream that checks state and bounds, writes a header once before the first data, and
 * hands the bytes to a DeflaterEngine. Finish emits the central directory and footer, then starts
 * and stops the Flusher and marks the stream closed. AesEncryptStream wires these pieces together:
 * a BufferedTransport over the output, and a CompressionEncoder that is given the stream itself as
 * its IBlockWriter. Blocks it receives go to the engine's EncryptAndWrite. The static helpers are
 * thin wrappers over framework calls.
 */
using FenreNix;
using System;
using System.Collections;
using System.IO;


namespace ZipOpsc
{

/**
 * This output stream is designed as an abstract stream. It is designed to deal
 * with simple output operations that map to underlying output streams.
 */
	internal class CipherOutputStreamBase : ReadStream 
	{
		/// <summary>
		/// The cast throws InvalidCastException if builder is not a StringBuilder.
		/// </summary>
		internal static void SetCapacity<T0>(T0 builder, int capacity, int key1, int key2) where T0 : class
		{
			((System.Text.StringBuilder)(object)builder).Capacity = capacity;
		}

		internal ChecksumState Sink;
		protected internal IBufferStream Flusher = null;
		protected internal DeflaterEngine Writer = null;
		protected internal bool HeaderWritten = false;
		/// <summary>
		/// The constructor sets this to false. Once it is true, Write and Flush throw and Finish
		/// returns without doing anything.
		/// </summary>
		internal bool IsClosed = true; // closed flag

		public CipherOutputStreamBase ()
		{
			Flusher = null;
			Writer = null;
			IsClosed = false;
		}


		internal void FlushPending(bool skipAll)
		{
			if (Flusher!=null)
			{
				Flusher.SetBuffered(skipAll);
			}
		}


		internal void WriteByteValue(int value)
		{
			Writer.PassThroughByte(value);
		}


		protected internal virtual void WriteHeader ()
		{
		}

		protected internal virtual void WriteFooter ()
		{

		}

		public override void Write(int value)
		{
			byte[] single = new byte[1];
			single[0]=(byte)value;
			Write(single,0,1);
		}

		public override void Write(byte[] data)
		{
			Write ( data, 0, data.Length );
		}

		public override void Write (byte[] data, int offset, int count)
		{
			// IsClosed being true means the stream has been closed; the
			// constructor sets it to false for an open stream.
			if ( IsClosed )
				throw new IOException ( "Output stream was already closed." );
			// Rejects a negative offset or a range that runs past the end of data.
			if ( !(offset >= 0 && !((offset+count)>data.Length)) )
				throw new Exception ( "Array index out of bounds." );

			if ( !HeaderWritten )
			{
				WriteHeader();
				HeaderWritten = true;
			}

			Writer.Write(data, offset, count);
		}

		/// <summary>
		/// A second call is a no-op because IsClosed is already true. The footer always follows the
		/// central directory.
		/// </summary>
		public override void Finish()
		{
			if ( IsClosed == true )
				return;

			if ( !HeaderWritten )
				WriteHeader();

			Writer.WriteCentralDirectory();
			WriteFooter();
			Flusher.Start();
			Flusher.Stop();

			IsClosed = true;
		}

		public override void Flush()
		{
			if ( IsClosed == true )
				throw new IOException ( "Output stream was already closed." );

			Writer.Flush();
			Flusher.Start();
		}

		protected internal void WriteLength(int length)
		{
			Writer.WriteInt(length);
		}


		/// <summary>
		/// Convert.ToInt32 accepts only bases 2, 8, 10 and 16.
		/// </summary>
		internal static int ParseInt<T0>(T0 text, int fromBase, short check1, int check2) where T0 : class
		{
			int value=System.Convert.ToInt32((String)(object)text,fromBase);
			return value;
		}


		internal static long GetTicks(ref DateTime time, char check1, char check2)
		{
			long t=time.Ticks;
			return t;
		}


		internal static long GetSpanTicks(ref TimeSpan span, char check1, char check2)
		{
			long t=span.Ticks;
			return t;
		}


		internal static System.IO.FileStream OpenFile<T0>(T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, char check1, char check2) where T0 : class
		{
			System.IO.FileStream fs = System.IO.File.Open((String)(object)path,mode,access,share);
			return fs;
		}
	}



	internal sealed class AesEncryptStream : CipherOutputStreamBase, IBlockWriter
	{
		public AesEncryptStream (ReadStream output, int bufferSize, IBlockWriter target)
		{
			Flusher = new BufferedTransport (output, target);
			CompressionEncoder encoder = new CompressionEncoder (bufferSize);
			// The encoder receives this stream as its IBlockWriter, which routes its blocks to
			// WriteBlock.
			encoder.Chain(this);
			this.Writer = new DeflaterEngine(Flusher, encoder as CodecBase);
			this.HeaderWritten = true;
		}


		protected internal override void WriteHeader ()
		{
		}

		/// <summary>
		/// Goes straight to the engine, skipping the base class's closed, bounds and header checks.
		/// </summary>
		public override void Write (byte[] data, int offset, int count)
		{
			this.Writer.Write(data, offset, count);
		}


		protected internal override void WriteFooter ()
		{
		}


		public void WriteBlock (byte[] data, int offset, int count)
		{
			this.Writer.EncryptAndWrite(data, count);
		}


		internal static long GetStreamLength<T0>(T0 stream, char check1, int check2) where T0 : System.IO.Stream
		{
			long t=stream.Length;
			return t;
		}


		internal static void ClearList<T0>(T0 list, char check1, int check2) where T0 : ArrayList
		{
			list.Clear();
		}
	}
}
