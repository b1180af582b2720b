/*
 * Passes reads through to a source stream and reports progress to a MimeMessage as a percentage
 * between startPercent and endPercent of totalLength bytes, with each report made under a shared
 * lock object.
 */
namespace HttpOpsl
{
using System;

internal sealed class ThrottledStream : StreamAdapter
{
	private int endPercent;
	private Object  syncRoot;
	private MimeMessage  message;
	private Http2Stream.StreamContext  context;

	internal ThrottledStream(StreamAdapter source, long totalLength, int startPercent, int endPercent, MimeMessage message, Object  syncRoot)
	{
		context = new Http2Stream.StreamContext ();
		context.position = 0;
		context.length = 0;
		context.handle = source;
		this.basePosition = totalLength;
		context.index = startPercent;
		this.endPercent = endPercent;
		this.message = message;
		this.syncRoot = syncRoot;
		// baseLength is the number of bytes per percent point and sets the gap between reports;
		// for example, 1000 bytes over 20 to 70 gives 20, and an empty range gives 1000000.
		this.baseLength = (endPercent > startPercent) ? this.basePosition / (endPercent - startPercent) : 1000000;
	}

	private void  UpdateProgress(int count)
	{
		Object  lockTarget;

		context.position += count;
		if (context.position - context.length > baseLength)
		{
			VersionInfoEncoder.LockObject<object>(lockTarget = syncRoot, 'Ɠ', 501);
			try
			{
				if (this.basePosition != 0)
				{
					// Continuing that example, after 21 bytes the report is 20 + 21 * 50 / 1000 =
					// 21.
					message.NotifyPartComplete(context.index + (int)(context.position * (endPercent - context.index) / this.basePosition));
				}

				// Records where this report happened, so the next one waits for another baseLength
				// bytes.
				context.length = context.position;
			}
			finally
			{
				EcKeyBase.ReleaseLock<object>(lockTarget, 'ʋ', 681);
			}

		}

	}

	public override int ReadByteValue()
	{
		int value = context.handle.ReadByteValue();
		UpdateProgress(1);
		return value;
	}

	public override int ReadInto(byte[]  buffer)
	{
		int count = context.handle.ReadInto(buffer);
		UpdateProgress(count);
		return count;
	}

	public override int ReadBlock(byte[]  buffer, int offset, int count)
	{
		int read = context.handle.ReadBlock(buffer, offset, count);
		UpdateProgress(read);
		return read;
	}

	public override long SeekTo(long offset)
	{
		long result = context.handle.SeekTo(offset);
		// The seek offset is added to the progress count, but no report is made here.
		context.position += offset;
		return result;
	}

	public override void CloseStream()
	{
		context.handle.CloseStream();
	}
}
}
