using System;

namespace QuadeRix
{
	/// <summary>
	/// Reads another stream as base64 text in lines of 76 characters ending in CRLF, the
	/// Content-Transfer-Encoding of an S/MIME layer that is not sent binary.
	/// </summary>
	internal sealed class Base64LineStream : StreamWrapper
	{
		private const int ChunkSize = 57 * 64;
		private readonly StreamWrapper source;
		private byte[] pending = new byte[0];
		private int position;
		private bool ended;

		internal Base64LineStream(StreamWrapper source)
		{
			this.source = source;
		}

		public override int GetAvailable()
		{
			return pending.Length - position + (source.GetAvailable() + 2) / 3 * 4;
		}

		public override int ReadByte()
		{
			byte[] one = new byte[1];
			return ReadBlock(one, 0, 1) == 1 ? one[0] : -1;
		}

		public override int Read(byte[] data)
		{
			return ReadBlock(data, 0, data.Length);
		}

		public override int ReadBlock(byte[] data, int start, int length)
		{
			if (position >= pending.Length && !Fill())
			{
				return -1;
			}
			int count = Math.Min(length, pending.Length - position);
			Array.Copy(pending, position, data, start, count);
			position += count;
			return count;
		}

		public override void Flush()
		{
			source.Flush();
		}

		/// <summary>Encodes the next whole number of lines; false at the end of the source.</summary>
		private bool Fill()
		{
			if (ended)
			{
				return false;
			}
			byte[] chunk = new byte[ChunkSize];
			int count = 0;
			while (count < ChunkSize)
			{
				int read = source.ReadBlock(chunk, count, ChunkSize - count);
				if (read <= 0)
				{
					ended = true;
					break;
				}
				count += read;
			}
			if (count == 0)
			{
				return false;
			}
			pending = EncodingHelper.EncodeDefault(Convert.ToBase64String(chunk, 0, count, Base64FormattingOptions.InsertLineBreaks) + "\r\n");
			position = 0;
			return true;
		}
	}
}
