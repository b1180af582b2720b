using System;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.help.mft;

namespace QuadeRix
{
	/// <summary>
	/// Implements an InputStream that is derived from another input stream.
	/// </summary>
	internal sealed class LimitedStream : StreamWrapper
	{
		/// <summary>
		/// The wrapped InputStream.
		/// </summary>
		private StreamWrapper source;

		/// <summary>
		/// The error raised on all future operations, and whether closing is passed on.
		/// </summary>
		private pg_serversecuritymft_rst.PendingError readStatus;

		/// <summary>
		/// Creates a bounded input stream.
		/// </summary>
		/// <param name="input">The underlying stream to bound.</param>
		/// <param name="start">The offset from where to start reading.</param>
		/// <param name="maxLength">The byte length.</param>
		internal LimitedStream(StreamWrapper input, long start, long maxLength) : this(input, start, maxLength, true)
		{
		}

		/// <summary>
		/// Creates a bounded input stream.
		/// </summary>
		/// <param name="input">The underlying stream to bound.</param>
		/// <param name="start">The offset from where to start reading.</param>
		/// <param name="maxLength">The byte length.</param>
		/// <param name="seek">True to close the underlying stream on flush, false to not.</param>
		internal LimitedStream(StreamWrapper input, long start, long maxLength, bool seek) : base()
		{
			bool skipped;
			readStatus.Error = null;
			// Passing on flush is on by default; it is set again at the end from the seek
			// argument.
			readStatus.IsFaulted = true;
			source = input;
			// Skip number of offset bytes.
			try
			{
				// A seek that lands short of start is stored as an error and raised on the first
				// read rather than from the constructor.
				skipped = input.SeekTo(start) == start;
				if (!skipped)
				{
					readStatus.Error = new IOException();
				}
			}
			catch (IOException e)
			{
				readStatus.Error = e;
			}
			// Set the max size of this bounded stream.
			length = maxLength;
			// Set seek
			readStatus.IsFaulted = seek;
		}

		/// <summary>
		/// Creates a bounded input stream that starts at the current position.
		/// </summary>
		/// <param name="input">The underlying stream to bound.</param>
		/// <param name="maxLength">The number of bytes we can read.</param>
		internal LimitedStream(StreamWrapper input, long maxLength) : base()
		{
			readStatus.Error = null;
			readStatus.IsFaulted = true;
			source = input;
			// Set the max size of this bounded stream.
			length = maxLength;
		}

		/// <summary>
		/// Overridden to only allow for reading up to the max set.
		/// </summary>
		public override int ReadBlock(byte[] array, int off, int len)
		{
			int read;
			int value;
			// len is clipped so the copy never writes past the end of the array.
			bool fits = off + len <= array.Length;
			if (!fits)
			{
				len = array.Length - off;
			}
			read = 0;
			while (read < len)
			{
				value = ReadByte();
				// -1 stops the copy early; the count actually copied is returned, and 0 means no
				// more data.
				if (value == -1)
				{
					break;
				}
				array[off++] = (byte)value;
				++read;
			}
			return read;
		}

		/// <summary>
		/// Overridden to only allow for reading up to the max set.
		/// </summary>
		public override int ReadByte()
		{
			int result;
			bool ok = readStatus.Error == null;
			if (!ok)
			{
				throw readStatus.Error;
			}
			// A length of -1 means no limit and every read is passed straight through.
			ok = !(length == -1);
			if (!ok)
			{
				result = source.ReadByte();
			}
			else
			{
				ok = length > 0;
				if (!ok)
				{
					result = -1;
				}
				else
				{
					// The remaining count drops on each byte requested, even if the source then
					// reports end of stream.
					length--;
					result = source.ReadByte();
				}
			}
			return result;
		}

		/// <summary>
		/// Overridden to only call close if seek was set.
		/// </summary>
		public override void Flush()
		{
			// The source is flushed only when the seek flag given at construction was true.
			bool skip = !readStatus.IsFaulted;
			if (!skip)
			{
				source.Flush();
			}
		}

		/// <summary>
		/// Gets the number format of the current culture.
		/// </summary>
		internal static NumberFormatInfo GetNumberFormat(char flag, short sortVersion)
		{
			return NumberFormatInfo.CurrentInfo;
		}

		/// <summary>
		/// Gets the date from which the certificate is valid.
		/// </summary>
		/// <param name="certificate">The X509 certificate.</param>
		internal static DateTime GetCertNotBefore<T0>(T0 certificate, char kind, int version) where T0 : X509Certificate2
		{
			return certificate.NotBefore;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct SourceInfo
		{
			internal int Offset;
			internal int Length;
			internal int Width;
			internal int Height;
			internal string Label;
		}
	}
}
