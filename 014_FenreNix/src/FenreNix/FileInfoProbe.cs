using System;

namespace FenreNix
{
	/// <summary>
	/// The source of GZipInputStream: reads another byte sink and takes back, through T, the bytes
	/// the inflater read past the end of a member, so that the next member's header is read from them.
	/// </summary>
	internal sealed class FileInfoProbe : ByteSink
	{
		private readonly ByteSink source;

		private readonly byte[] pushback;

		private int position;

		internal FileInfoProbe(ByteSink b, int d)
		{
			source = b;
			pushback = new byte[d];
			position = d;
		}

		/// <summary>
		/// Puts length bytes back before those still to be read.
		/// </summary>
		internal void T(byte[] buffer, int offset, int length)
		{
			if (length > position)
			{
				throw new System.IO.IOException("Push back buffer is full");
			}
			position -= length;
			Array.Copy(buffer, offset, pushback, position, length);
		}

		public override int ReadByte()
		{
			if (position < pushback.Length)
			{
				return pushback[position++] & 0xff;
			}
			return source.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			if (length == 0)
			{
				return 0;
			}
			int count = Math.Min(pushback.Length - position, length);
			Array.Copy(pushback, position, buffer, offset, count);
			position += count;
			if (count < length)
			{
				int read = source.Read(buffer, offset + count, length - count);
				if (read > 0)
				{
					count += read;
				}
			}
			return count == 0 ? -1 : count;
		}

		public override long Skip(long count)
		{
			long fromBuffer = Math.Min(pushback.Length - position, count);
			position += (int)fromBuffer;
			return count > fromBuffer ? fromBuffer + source.Skip(count - fromBuffer) : fromBuffer;
		}

		public override int Available()
		{
			return pushback.Length - position + source.Available();
		}

		public override void Close()
		{
			source.Close();
		}
	}
}
