/*
 * Reads from a source StreamAdapter through a buffer that starts at 20000 bytes and splits the
 * stream at each occurrence of a delimiter byte sequence. FindBoundary finds the next delimiter
 * among the buffered bytes. Refill and Grow move unread bytes to the front and read more from the
 * source. ReadByteValue and ReadBlock return bytes up to the delimiter, then return -2 once, skip
 * the delimiter and search again. An IOException from the source is stored and rethrown by the
 * next read.
 */
namespace HttpOpsl
{
internal sealed class DelimitedStream : StreamAdapter
{
	private StreamAdapter  source;
	private int capacity;
	private int totalRead;
	private int boundaryIndex;
	private int dataEnd;
	internal System.IO.IOException  pendingError;
	private bool  stopAtBoundary;
	private SubjectPublicKeyInfo2.TagBuffer  buffer;

	internal DelimitedStream(StreamAdapter source, byte[]  delimiter)
	{
		buffer = new SubjectPublicKeyInfo2.TagBuffer ();
		isDisposed = true;
		capacity = 20000;
		totalRead = 0;
		this.bufferOffset = 0;
		boundaryIndex = 20001;
		buffer.Length = 0;
		dataEnd = 0;
		buffer.Data = new byte[20000];
		pendingError = null;
		b = false;
		stopAtBoundary = false;
		this.source = source;
		pendingBuffer = delimiter;
	}

	private void  FindBoundary()
	{
		// Positions from here up to dataEnd could start a delimiter cut off by the end of the
		// buffer, so readers refill before reaching them; for example, dataEnd 100 with a 4-byte
		// delimiter gives 97.
		buffer.Length = dataEnd - pendingBuffer.Length + 1;
		int index = bufferOffset;
		while (true)
		{
			index = ByteBuffer.FindIndex(buffer.Data, pendingBuffer, index, dataEnd);
			// With stopAtBoundary set, a match counts only if it is followed by '-', CR, LF, space
			// or tab; a match whose next byte is not yet buffered is accepted.
			if (stopAtBoundary && index != -1 && dataEnd > index + pendingBuffer.Length)
			{
				byte next = buffer.Data[index + pendingBuffer.Length];
				if (!(next == 45 || next == 13 || next == 10 || next == 32 || next == 9))
				{
					index += pendingBuffer.Length;
					continue;
				}

			}

			break;
		}

		// bufferOffset can never reach dataEnd + 1, so this value means no delimiter is in the
		// buffer.
		boundaryIndex = (index != -1) ? index : dataEnd + 1;
	}
	
	public void  SetStopAtBoundary(bool  value)
	{
		stopAtBoundary = value;
	}
	
	internal void  SetDelimiter(byte[]  delimiter)
	{
		b = false;
		pendingBuffer = delimiter;
		// The new delimiter is not fully buffered, so more data is read before searching.
		if (bufferOffset + delimiter.Length > dataEnd)
		{
			Refill();
		}

		FindBoundary();
	}

	private void  Refill()
	{
		int remaining = dataEnd - bufferOffset;
		DateTimeUtility.CopyArray(buffer.Data, bufferOffset, buffer.Data, 0, remaining);
		buffer.Length -= bufferOffset;
		bufferOffset = 0;
		try
		{
			int count = source.ReadBlock(buffer.Data, remaining, capacity - remaining);
			bool more = count != -1;
			// isDisposed stays true while the source still yields data; after ReadBlock returns -1
			// it becomes false, and reads then only drain the buffer without looking for
			// delimiters.
			isDisposed = more;
			if (!more)
			{
				count = 0;
			}

			dataEnd = remaining + count;
			totalRead += count;
		}
		catch (System.IO.IOException ex)
		{
			// The exception is kept rather than thrown here; the next ReadByteValue or ReadBlock
			// throws it.
			pendingError = ex;
		}

	}

	private void  Grow(int size)
	{
		int remaining = dataEnd - bufferOffset;
		byte[]  previous = buffer.Data;
		capacity = size;
		// Unlike Refill, this replaces the array with one of exactly size bytes, so a large
		// request plus its delimiter fits.
		buffer.Data = new byte[size];
		DateTimeUtility.CopyArray(previous, bufferOffset, buffer.Data, 0, remaining);
		bufferOffset = 0;
		try
		{
			int count = source.ReadBlock(buffer.Data, remaining, size - remaining);
			bool more = count != -1;
			isDisposed = more;
			if (!more)
			{
				count = 0;
			}

			dataEnd = remaining + count;
			totalRead += count;
		}
		catch (System.IO.IOException ex)
		{
			pendingError = ex;
		}

	}

	public override int ReadByteValue()
	{
		int result;

		if (pendingError != null)
		{
			throw pendingError;
		}

		if (!isDisposed)
		{
			if (bufferOffset >= dataEnd)
			{
				result = -1;
			}
			else
			{
				result = buffer.Data[bufferOffset++];
			}
		}
		else if (bufferOffset == boundaryIndex)
		{
			// At the delimiter, skip its bytes, look for the next one, and report -2 instead of a
			// byte.
			bufferOffset += pendingBuffer.Length;
			FindBoundary();
			b = true;
			result = -2;
		}
		else if (bufferOffset >= buffer.Length)
		{
			Refill();
			FindBoundary();
			result = ReadByteValue();
		}
		else
		{
			result = buffer.Data[bufferOffset++];
		}

		return result;
	}

	public override int ReadBlock(byte[]  target, int offset, int count)
	{
		int result;

		if (pendingError != null)
		{
			throw pendingError;
		}

		if (!isDisposed)
		{
			int available = (count < dataEnd - bufferOffset) ? count : dataEnd - bufferOffset;
			if (available == 0)
			{
				result = -1;
			}
			else
			{
				DateTimeUtility.CopyArray(buffer.Data, bufferOffset, target, offset, available);
				bufferOffset += available;
				result = available;
			}

		}
		else if (bufferOffset == boundaryIndex)
		{
			bufferOffset += pendingBuffer.Length;
			FindBoundary();
			b = true;
			result = -2;
		}
		else if (bufferOffset + count >= boundaryIndex && boundaryIndex < dataEnd)
		{
			// The request reaches a buffered delimiter, so only the bytes before it are copied;
			// the following call returns -2.
			int beforeBoundary = boundaryIndex - bufferOffset;
			DateTimeUtility.CopyArray(buffer.Data, bufferOffset, target, offset, beforeBoundary);
			bufferOffset = boundaryIndex;
			result = beforeBoundary;
		}
		else if (bufferOffset + count + pendingBuffer.Length > dataEnd)
		{
			// Too few bytes are buffered to hold the request plus a trailing delimiter; for
			// example, offset 0, dataEnd 20000, count 20000 and a 40-byte delimiter grow the
			// buffer to 20040.
			Grow(count + pendingBuffer.Length);
			FindBoundary();
			result = ReadBlock(target, offset, count);
		}
		else if (bufferOffset + count > buffer.Length)
		{
			Refill();
			FindBoundary();
			result = ReadBlock(target, offset, count);
		}
		else
		{
			DateTimeUtility.CopyArray(buffer.Data, bufferOffset, target, offset, count);
			bufferOffset += count;
			result = count;
		}

		return result;
	}

	internal string  ReadString(MimeHeaderCodec codec)
	{
		byte[]  chunk = new byte[20000];
		ByteBuffer  collected = new ByteBuffer ();
		int count;

		try
		{
			while ((count = ReadInto(chunk)) >= 0)
			{
				collected.AppendRange(chunk, 0, count);
			}

			return codec.DecodeBytes(collected.ToArray()) as string;
		}
		catch (System.IO.IOException ex)
		{
			throw new HttpOpsException(ex);
		}

	}

	internal byte[]  ReadAllBytes()
	{
		byte[]  chunk = new byte[20000];
		ByteBuffer  collected = new ByteBuffer ();
		int count;

		try
		{
			while ((count = ReadInto(chunk)) >= 0)
			{
				collected.AppendRange(chunk, 0, count);
			}

			return collected.ToArray() as byte[] ;
		}
		catch (System.IO.IOException ex)
		{
			throw new HttpOpsException(ex);
		}

	}

	internal long  GetPosition()
	{
		// This is the number of bytes handed out so far; for example, totalRead 500 with 180 bytes
		// still unread gives 320.
		long position = totalRead - (dataEnd - bufferOffset);
		return position;
	}

	internal long  GetTotalRead()
	{
		long total = totalRead;
		return total;
	}

	internal bool  ReadUntilBoundary()
	{
		byte[]  chunk = new byte[20000];
		int count;

		try
		{
			do
			{
				count = ReadInto(chunk);
			}
			while (count >= 0);
		}
		catch (System.IO.IOException)
		{
			throw new HttpOpsException(305, "Could not read file.");
		}

		// Returns true if the loop ended on -2, the value ReadBlock gives at a delimiter, rather
		// than -1 at the end of the source.
		return count == -2;
	}

	public override void CloseStream()
	{
		source.CloseStream();
	}
}
}
