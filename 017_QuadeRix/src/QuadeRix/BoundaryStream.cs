using System.IO;
using MelmeTro.ScriptportOps;

namespace QuadeRix
{
	/// <summary>
	/// InputStream for multipart file uploads.
	/// This InputStream has the capacity to read a multipart file upload one byte at a
	/// time (read()), until the boundary value is encountered.
	/// </summary>
	internal sealed class BoundaryStream : StreamWrapper
	{
		private const int DefaultBufferSize = 20000;

		/// <summary>
		/// The underlying stream.
		/// </summary>
		private StreamWrapper source;

		/// <summary>
		/// The boundary delimiter.
		/// </summary>
		private byte[] boundary;

		/// <summary>
		/// The size of the buffer for data read from the wire.
		/// </summary>
		private int bufferSize;

		/// <summary>
		/// The socket IO error that was encountered.
		/// </summary>
		internal IOException readError;

		/// <summary>
		/// True if we reached end of segment.
		/// </summary>
		private bool endOfSegment;

		/// <summary>
		/// True if we are scanning for the boundary, field, false otherwise, content.
		/// </summary>
		private bool scanningField;

		/// <summary>
		/// Holds the ending indices of the buffer and of the scan, not inclusive.
		/// </summary>
		private ScanContext scanState = new ScanContext();

		/// <summary>
		/// Initializes the input stream.
		/// </summary>
		/// <param name="input">The underlying InputStream.</param>
		/// <param name="delimiter">The boundary delimiter, all prepended with "--".</param>
		internal BoundaryStream(StreamWrapper input, byte[] delimiter) : base()
		{
			isOpen = true;
			bufferSize = DefaultBufferSize;
			count = 0;
			readCount = 0;
			// Starts past the buffer size so no read can hit the boundary before the first scan.
			writeCount = 20001;
			scanState.ItemIndex = 0;
			scanState.ItemCount = 0;
			outBuffer = new byte[DefaultBufferSize];
			readError = null;
			this.endOfSegment = false;
			scanningField = false;
			source = input;
			boundary = delimiter;
		}

		/// <summary>
		/// Scans the buffer for the boundary.
		/// </summary>
		private void FindBoundary()
		{
			// The scan stops this many bytes short of the filled end, so a boundary that straddles
			// the buffer edge is never half matched; reaching this index triggers a refill.
			scanState.ItemIndex = scanState.ItemCount - boundary.Length + 1;
			int index = readCount;
			while (true)
			{
				index = ByteBuffer5.SearchForward(outBuffer, boundary, index, scanState.ItemCount);
				// Only field scanning checks the byte after a match, and only when that byte is
				// inside the buffer.
				if (!(!scanningField || index == -1 || !(scanState.ItemCount > index + boundary.Length)))
				{
					byte next = outBuffer[index + boundary.Length];
					// A real boundary is followed by '-', CR, LF, space or tab; any other byte
					// means the match is part of the data and the search resumes past it.
					if (!(next == 45 || next == 13 || next == 10
					                                  || next == 32 || next == 9))
					{
						// Boundary is followed by more data, not a terminator, disregard
						index += boundary.Length;
						continue;
					}
				}
				break;
			}
			// With no match, the boundary index is set one past the filled end so reads can never
			// equal it.
			writeCount = index != -1 ? index : scanState.ItemCount + 1;
		}

		/// <summary>
		/// Sets whether or not we are scanning for a field boundary or content boundary.
		/// </summary>
		/// <param name="scanning">True if scanning for a field boundary, false if content.</param>
		public void SetCheckDelimiter(bool scanning)
		{
			scanningField = scanning;
		}

		/// <summary>
		/// Replaces the boundary that is scanned for in the stream.
		/// </summary>
		/// <param name="delimiter">The new boundary.</param>
		internal void ResetBoundary(byte[] delimiter)
		{
			endOfSegment = false;
			boundary = delimiter;
			// The new boundary must fit entirely in the unread bytes to be scanned; otherwise
			// unread data is first moved to the front and topped up.
			bool fits = readCount + delimiter.Length <= scanState.ItemCount;
			if (!fits)
			{
				ShiftAndFill();
			}
			FindBoundary();
		}

		/// <summary>
		/// Flushes, moves and fills buffer.
		/// </summary>
		private void ShiftAndFill()
		{
			int remaining = scanState.ItemCount - readCount;
			// Unread bytes are moved to the start of the buffer, and the scan limit is shifted by
			// the same amount to stay aligned.
			UtilityHelpers.CopyArray(outBuffer, readCount, outBuffer, 0, remaining);
			scanState.ItemIndex -= readCount;
			readCount = 0;
			// Try to fill the remaining part of the buffer
			try
			{
				int read = source.ReadBlock(outBuffer, remaining, bufferSize - remaining);
				// A return of -1 from the source marks the wire as closed; from then on reads
				// drain the buffer without looking for a boundary.
				isOpen = !(read == -1);
				if (!isOpen)
				{
					read = 0;
				}
				scanState.ItemCount = remaining + read;
				count += read;
			}
			catch (IOException e)
			{
				// The error is stored rather than thrown and is rethrown by the next read.
				readError = e;
			}
		}

		/// <summary>
		/// Flushes, grows and fills buffer to a temporary size.
		/// </summary>
		/// <param name="size">The size of the buffer needed.</param>
		private void GrowAndFill(int size)
		{
			int remaining = scanState.ItemCount - readCount;
			byte[] previous = outBuffer;
			// The buffer is replaced with one of exactly the requested size, and that size is kept
			// for later refills.
			outBuffer = new byte[bufferSize = size];
			UtilityHelpers.CopyArray(previous, readCount, outBuffer, 0, remaining);
			readCount = 0;
			try
			{
				int read = source.ReadBlock(outBuffer, remaining, size - remaining);
				bool more = !(read == -1);
				isOpen = more;
				if (!isOpen)
				{
					read = 0;
				}
				scanState.ItemCount = remaining + read;
				count += read;
			}
			catch (IOException e)
			{
				readError = e;
			}
		}

		/// <summary>
		/// Reads a single byte.
		/// </summary>
		public override int ReadByte()
		{
			int result;
			bool ok = readError == null;
			if (!ok)
			{
				throw readError;
			}
			ok = isOpen;
			if (!ok)
			{
				// Once closed, leftover bytes are returned unscanned and -1 marks the end.
				result = readCount >= scanState.ItemCount ? -1 : outBuffer[readCount++];
			}
			else
			{
				ok = !(readCount == writeCount);
				if (!ok)
				{
					// Reaching the boundary skips past it, rescans for the next one and returns
					// -2, which is distinct from -1 for end of stream.
					readCount += boundary.Length;
					FindBoundary();
					endOfSegment = true;
					result = -2;
				}
				else
				{
					ok = !(readCount >= scanState.ItemIndex);
					if (!ok)
					{
						ShiftAndFill();
						FindBoundary();
						// After a refill the read is retried; the recursion ends once the scan
						// limit moves or the stream closes.
						result = ReadByte();
					}
					else
					{
						result = outBuffer[readCount++];
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets whether the stream is at the end of the current segment.
		/// </summary>
		/// <returns>True if end of segment.</returns>
		public bool IsAtBoundary()
		{
			bool result = endOfSegment;
			return result;
		}

		/// <summary>
		/// Reads bytes into a buffer.
		/// </summary>
		/// <param name="data">The buffer to read bytes into.</param>
		/// <param name="off">The offset into the buffer to start reading at.</param>
		/// <param name="len">The number of bytes to read.</param>
		public override int ReadBlock(byte[] data, int off, int len)
		{
			int available;
			int toBoundary;
			int result;
			bool flag = readError == null;
			if (!flag)
			{
				throw readError;
			}
			flag = isOpen;
			if (!flag)
			{
				available = len < scanState.ItemCount - readCount ? len : scanState.ItemCount - readCount;
				// We're supposed to return -1, not 0
				flag = !(available == 0);
				if (!flag)
				{
					result = -1;
				}
				else
				{
					UtilityHelpers.CopyArray(outBuffer, readCount, data, off, available);
					readCount += available;
					result = available;
				}
			}
			else
			{
				flag = !(readCount == writeCount);
				if (!flag)
				{
					readCount += boundary.Length;
					FindBoundary();
					endOfSegment = true;
					result = -2;
				}
				else
				{
					// If the boundary lies inside the filled data and before readCount + len, only
					// the bytes up to it are returned, so one read never crosses a boundary.
					flag = readCount + len < writeCount || !(writeCount < scanState.ItemCount);
					if (!flag)
					{
						toBoundary = writeCount - readCount;
						UtilityHelpers.CopyArray(outBuffer, readCount, data, off, toBoundary);
						readCount = writeCount;
						result = toBoundary;
					}
					else
					{
						// A request larger than the buffer allows, counting room for a trailing
						// boundary, grows the buffer to len + boundary length first.
						flag = readCount + len + boundary.Length <= scanState.ItemCount;
						if (!flag)
						{
							GrowAndFill(len + boundary.Length);
							FindBoundary();
							result = ReadBlock(data, off, len);
						}
						else
						{
							// The copy may not pass the scan limit, because bytes beyond it may
							// still hold the start of an unmatched boundary.
							flag = readCount + len <= scanState.ItemIndex;
							if (!flag)
							{
								ShiftAndFill();
								FindBoundary();
								result = ReadBlock(data, off, len);
							}
							else
							{
								UtilityHelpers.CopyArray(outBuffer, readCount, data, off, len);
								readCount += len;
								result = len;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the contents of this part as a string object.
		/// </summary>
		internal string ReadStringWith(MailHeaderCodec codec)
		{
			byte[] chunk = new byte[DefaultBufferSize];
			ByteBuffer5 data = new ByteBuffer5();
			int read;
			try
			{
				// Looping while Read returns 0 or more collects the part; both -1 and -2 end it.
				while ((read = Read(chunk)) >= 0)
				{
					data.AppendRange(chunk, 0, read);
				}
				return codec.DecodeBytes(data.ToArray());
			}
			catch (IOException e)
			{
				throw new ConnectionException(e);
			}
		}

		/// <summary>
		/// Reads the contents of this part as a byte object.
		/// </summary>
		internal byte[] ReadAllBytes()
		{
			byte[] chunk = new byte[DefaultBufferSize];
			ByteBuffer5 data = new ByteBuffer5();
			int read;
			try
			{
				while ((read = Read(chunk)) >= 0)
				{
					data.AppendRange(chunk, 0, read);
				}
				return data.ToArray();
			}
			catch (IOException e)
			{
				throw new ConnectionException(e);
			}
		}

		/// <summary>
		/// Gets the stream position.
		/// </summary>
		internal long GetPosition()
		{
			// The position is the bytes read from the wire less those still unread in the buffer,
			// e.g. 5000 read with 1200 unread gives 3800.
			long result = count - (scanState.ItemCount - readCount);
			return result;
		}

		/// <summary>
		/// Returns the total number of bytes read from the wire that this stream wraps.
		/// </summary>
		internal long GetTotalRead()
		{
			long result = count;
			return result;
		}

		/// <summary>
		/// Reads the stream until its at its boundary.
		/// </summary>
		internal bool DrainToBoundary()
		{
			byte[] chunk = new byte[DefaultBufferSize];
			int read;
			try
			{
				while ((read = Read(chunk)) >= 0)
				{
				}
			}
			catch (IOException)
			{
				throw new ConnectionException(305, "Could not read file.");
			}
			// True only when the part ended at a boundary (-2), not at end of stream.
			bool atBoundary = read == -2;
			return atBoundary;
		}

		/// <summary>
		/// Closes the underlying stream.
		/// </summary>
		public override void Flush()
		{
			// The source stream is flushed, not closed.
			source.Flush();
		}
	}
}
