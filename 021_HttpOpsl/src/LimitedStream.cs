/*
 * Exposes a source StreamAdapter from a given offset for at most limit bytes, or without a limit
 * when limit is -1, and closes the source only when closeSource is set.
 */
namespace HttpOpsl
{
internal sealed class LimitedStream : StreamAdapter
{
	private long  remaining;

	private ListReader.ReaderEntry  entry;

	internal LimitedStream(StreamAdapter  source, long  offset, long  limit, bool  closeSource)
	{
		this.lastError = null;
		entry.IsValid = true;
		entry.Item = source;
		try
		{
			if (source.SeekTo(offset) != offset)
			{
				// A seek that lands somewhere other than offset is treated like a failed seek:
				// lastError is set, so every later read throws.
				this.lastError = new System.IO.IOException();
			}

		}
		catch (System.IO.IOException ex)
		{
			this.lastError = ex;
		}

		remaining = limit;
		entry.IsValid = closeSource;
	}
	
	public override int ReadBlock(byte[]  buffer, int offset, int count)
	{
		if (offset + count > buffer.Length)
		{
			count = buffer.Length - offset;
		}

		int read = 0;
		while (read < count)
		{
			int value = ReadByteValue();
			if (value == -1)
			{
				break;
			}

			buffer[offset++] = (byte)value;
			read++;
		}

		// Returns the number of bytes copied, which is 0 once the limit or the end of the source
		// is reached.
		return read;
	}

	public override int ReadByteValue()
	{
		int result;

		if (lastError != null)
		{
			throw lastError;
		}

		if (remaining == -1)
		{
			result = entry.Item.ReadByteValue();
		}
		else if (remaining > 0)
		{
			remaining--;
			result = entry.Item.ReadByteValue();
		}
		else
		{
			result = -1;
		}

		return result;
	}
	
	public override void CloseStream()
	{
		if (entry.IsValid)
		{
			entry.Item.CloseStream();
		}

	}
}
}
