/*
 * Reads a source stream through a 20000-byte window and splits it wherever a delimiter byte
 * sequence occurs. FindBoundary finds the next delimiter in the window and records where it
 * starts. ReadByte and ReadRange hand out bytes up to that point, then return -2 once, skip the
 * delimiter and set IsComplete. Fill moves unread bytes to the front and tops the window up from
 * Inner, and Grow does the same into a larger array. SetData swaps in a new delimiter mid-stream,
 * and a failed refill is stored and rethrown by the next read.
 */
using System.IO;

namespace SmtpOpsu
{
	internal sealed class DelimitedStream : StreamWrapper2
	{
		private bool sourceOpen;

		/// <summary>
		/// Counts bytes pulled from Inner, including those still unread in the window;
		/// GetLogicalPosition subtracts the unread part.
		/// </summary>
		private int totalRead;

		/// <summary>
		/// Holds the window index where the current delimiter starts, or BufferEnd + 1 when none
		/// was found, a value Count cannot reach while it stays in the window; the initial 20001 is
		/// likewise one past the window.
		/// </summary>
		private int boundaryIndex;

		private byte[] data;

		/// <summary>
		/// Set instead of thrown when a refill fails; every later ReadByte or ReadRange rethrows
		/// it.
		/// </summary>
		internal IOException ReadError;

		private DirectoryListing.BufferState state;

		internal DelimitedStream(StreamWrapper2 source, byte[] delimiter)
		{
			state = new DirectoryListing.BufferState();
			sourceOpen = true;
			BufferSize = 20000;
			totalRead = 0;
			state.Count = 0;
			boundaryIndex = 20001;
			SearchLimit = 0;
			BufferEnd = 0;
			data = new byte[20000];
			ReadError = null;
			state.IsComplete = false;
			RequireTerminator = false;
			Inner = source;
			state.Buffer = delimiter;
		}

		private void FindBoundary()
		{
			// A delimiter starting at or after SearchLimit could be cut off at BufferEnd, so
			// readers refill before reaching it; for example BufferEnd 20000 and a 4-byte
			// delimiter give 19997.
			SearchLimit = BufferEnd - state.Buffer.Length + 1;
			int index = state.Count;
			while (true)
			{
				index = ByteBuffer.IndexOfRange(data, state.Buffer, index, BufferEnd);
				// With RequireTerminator set, a match counts only when the next byte is '-', CR,
				// LF, space or tab, or when the match ends at the window end; otherwise the search
				// resumes past it.
				if (!RequireTerminator || index == -1 || BufferEnd <= index + state.Buffer.Length)
				{
					break;
				}
				byte next = data[index + state.Buffer.Length];
				if (next == 45 || next == 13 || next == 10 || next == 32 || next == 9)
				{
					break;
				}
				index += state.Buffer.Length;
			}
			boundaryIndex = (index != -1) ? index : (BufferEnd + 1);
		}

		public void SetRequireTerminator(bool value)
		{
			RequireTerminator = value;
		}

		internal void SetData(byte[] delimiter)
		{
			state.IsComplete = false;
			state.Buffer = delimiter;
			if (state.Count + delimiter.Length > BufferEnd)
			{
				Fill();
			}
			FindBoundary();
		}

		private void Fill()
		{
			// For example BufferEnd 20000 and Count 19990 move the 10 unread bytes to index 0 and
			// read up to 19990 new bytes after them.
			int pending = BufferEnd - state.Count;
			SystemUtil.CopyArray(data, state.Count, data, 0, pending);
			SearchLimit -= state.Count;
			state.Count = 0;
			try
			{
				int read = Inner.ReadRange(data, pending, BufferSize - pending);
				// A -1 from Inner marks the end of the source; after that, reads serve only what
				// is left in the window.
				sourceOpen = read != -1;
				if (!sourceOpen)
				{
					read = 0;
				}
				BufferEnd = pending + read;
				totalRead += read;
			}
			catch (IOException ex)
			{
				ReadError = ex;
			}
		}

		private void Grow(int size)
		{
			int pending = BufferEnd - state.Count;
			byte[] previous = data;
			// BufferSize takes the new size as well, so later Fill calls keep the larger window.
			data = new byte[BufferSize = size];
			SystemUtil.CopyArray(previous, state.Count, data, 0, pending);
			state.Count = 0;
			try
			{
				int read = Inner.ReadRange(data, pending, size - pending);
				sourceOpen = read != -1;
				if (!sourceOpen)
				{
					read = 0;
				}
				BufferEnd = pending + read;
				totalRead += read;
			}
			catch (IOException ex)
			{
				ReadError = ex;
			}
		}

		public override int ReadByte()
		{
			if (ReadError != null)
			{
				throw ReadError;
			}
			int result;
			if (!sourceOpen)
			{
				// Once the source has ended, the remaining bytes come back without delimiter
				// checks, then -1.
				result = (state.Count < BufferEnd) ? data[state.Count++] : (-1);
			}
			else if (state.Count == boundaryIndex)
			{
				// At the delimiter, the bytes are skipped, the next delimiter is searched for, and
				// -2 tells the caller that a section ended.
				state.Count += state.Buffer.Length;
				FindBoundary();
				state.IsComplete = true;
				result = -2;
			}
			else if (state.Count >= SearchLimit)
			{
				Fill();
				FindBoundary();
				// After the refill the call repeats, so the boundary and limit checks run on the
				// new window.
				result = ReadByte();
			}
			else
			{
				result = data[state.Count++];
			}
			return result;
		}

		public override int ReadRange(byte[] buffer, int offset, int count)
		{
			if (ReadError != null)
			{
				throw ReadError;
			}
			int result;
			if (!sourceOpen)
			{
				int available = (count < BufferEnd - state.Count) ? count : (BufferEnd - state.Count);
				if (available == 0)
				{
					result = -1;
				}
				else
				{
					SystemUtil.CopyArray(data, state.Count, buffer, offset, available);
					state.Count += available;
					result = available;
				}
			}
			else if (state.Count == boundaryIndex)
			{
				state.Count += state.Buffer.Length;
				FindBoundary();
				state.IsComplete = true;
				result = -2;
			}
			else if (state.Count + count >= boundaryIndex && boundaryIndex < BufferEnd)
			{
				// The delimiter lies inside the requested span, so only the bytes before it are
				// copied and the next call returns -2; for example Count 10 and boundaryIndex 15
				// copy 5 bytes.
				int length = boundaryIndex - state.Count;
				SystemUtil.CopyArray(data, state.Count, buffer, offset, length);
				state.Count = boundaryIndex;
				result = length;
			}
			else if (state.Count + count + state.Buffer.Length > BufferEnd)
			{
				// The request plus one delimiter does not fit in what is buffered, so the window
				// is replaced by one of that size before the retry.
				Grow(count + state.Buffer.Length);
				FindBoundary();
				result = ReadRange(buffer, offset, count);
			}
			else if (state.Count + count > SearchLimit)
			{
				Fill();
				FindBoundary();
				result = ReadRange(buffer, offset, count);
			}
			else
			{
				SystemUtil.CopyArray(data, state.Count, buffer, offset, count);
				state.Count += count;
				result = count;
			}
			return result;
		}

		internal string ReadString(HeaderEncoder encoder)
		{
			byte[] chunk = new byte[20000];
			ByteBuffer collected = new ByteBuffer();
			try
			{
				int count;
				// Read stops on -1 at the end of the source or -2 at a delimiter, so the string
				// holds one section; I/O failures become SmtpException.
				while ((count = Read(chunk)) >= 0)
				{
					collected.AppendRange(chunk, 0, count);
				}
				return encoder.GetStringFromBytes(collected.ToArray());
			}
			catch (IOException ex)
			{
				throw new SmtpException(ex);
			}
		}

		internal byte[] ReadAllBytes()
		{
			byte[] chunk = new byte[20000];
			ByteBuffer collected = new ByteBuffer();
			try
			{
				int count;
				while ((count = Read(chunk)) >= 0)
				{
					collected.AppendRange(chunk, 0, count);
				}
				return collected.ToArray();
			}
			catch (IOException ex)
			{
				throw new SmtpException(ex);
			}
		}

		internal long GetLogicalPosition()
		{
			// For example, 30000 bytes read with BufferEnd 20000 and Count 15000 leaves 5000
			// unread, giving position 25000.
			return totalRead - (BufferEnd - state.Count);
		}

		internal long GetTotalRead()
		{
			long result = totalRead;
			return result;
		}

		internal bool ReachedBoundary()
		{
			byte[] chunk = new byte[20000];
			int count;
			try
			{
				while ((count = Read(chunk)) >= 0)
				{
				}
			}
			catch (IOException)
			{
				throw new SmtpException(305, "Could not read file.");
			}
			// True when draining stopped at a delimiter (-2) rather than at the end of the source
			// (-1).
			return count == -2;
		}

		public override void Flush()
		{
			Inner.Flush();
		}

		internal static uint ParseUInt<T0>(T0 text, int guard1, int guard2) where T0 : class
		{
			// The two int arguments are not used; text is cast to string before parsing.
			return uint.Parse((string)(object)text);
		}
	}
}
