/*
 * Wraps one of three read sources behind a single cursor API: a RandomAccessFile held in
 * holder.file, a ReadStream, or an in-memory byte array. Each constructor fills exactly one of
 * these and leaves the others null, and every method picks its branch in the same order: file
 * first, then stream, then array. For the stream source the class keeps its own byte count,
 * because positions and lengths are derived from it.
 */
using System;
using System.IO;

namespace ZipOpsc
{
	internal sealed class ArchiveStream
	{
		/// <summary>
		/// In-memory source, read through position; used only when both holder.file and stream are
		/// null.
		/// </summary>
		private byte[] buffer;

		private int position;

		private ReadStream stream;

		/// <summary>
		/// Counts only bytes the ReadStream actually returned, so a -1 from ReadByte or a
		/// zero-length Read leaves it unchanged.
		/// </summary>
		private long streamPosition;

		private CryptoTransforms.StreamHolder holder;

		public ArchiveStream(string path, string mode)
		{
			buffer = null;
			position = 0;
			stream = null;
			streamPosition = 0L;
			holder.file = new RandomAccessFile(path, mode);
		}

		public ArchiveStream(FileEntry file, string mode)
		{
			buffer = null;
			position = 0;
			stream = null;
			streamPosition = 0L;
			holder.file = new RandomAccessFile(file, mode);
		}

		public ArchiveStream(byte[] data)
		{
			holder.file = null;
			position = 0;
			stream = null;
			streamPosition = 0L;
			buffer = PemEncoding.CopyArray(data);
		}

		public ArchiveStream(ReadStream source)
		{
			holder.file = null;
			buffer = null;
			position = 0;
			streamPosition = 0L;
			stream = source;
		}

		public bool IsFileBacked()
		{
			return holder.file != null;
		}

		/// <summary>
		/// Returns 0 to 255, or whatever the file or stream yields. On the array source, reading
		/// past the end throws here instead of returning -1.
		/// </summary>
		public int ReadByte()
		{
			int result;
			if (holder.file != null)
			{
				result = holder.file.ReadInt();
			}
			else if (stream != null)
			{
				int value = stream.ReadByte();
				if (value > -1)
				{
					streamPosition++;
				}
				result = value;
			}
			else
			{
				if (position >= buffer.Length)
				{
					throw new IOException("Byte array index out of bounds.");
				}
				result = buffer[position++] & 255;
			}
			return result;
		}

		/// <summary>
		/// On the array source the count is clamped to the bytes left, so a request for 10 with 4
		/// remaining copies 4 and returns 4. Only once the position reaches the end does it return
		/// -1.
		/// </summary>
		public int Read(byte[] data, int offset, int count)
		{
			int result;
			if (holder.file != null)
			{
				result = holder.file.ReadBytes(data, offset, count);
			}
			else if (stream != null)
			{
				int read = stream.Read(data, offset, count);
				if (read > 0)
				{
					streamPosition += read;
				}
				result = read;
			}
			else if (position >= buffer.Length)
			{
				result = -1;
			}
			else
			{
				if (count > buffer.Length - position)
				{
					count = buffer.Length - position;
				}
				ZipUtilities.CopyBlock(buffer, position, data, offset, count);
				position += count;
				result = count;
			}
			return result;
		}

		public int ReadBuffer(byte[] data)
		{
			return Read(data, 0, data.Length);
		}

		public long GetPosition()
		{
			long result;
			if (holder.file != null)
			{
				result = holder.file.GetPosition();
			}
			else if (stream != null)
			{
				result = streamPosition;
			}
			else
			{
				result = position;
			}
			return result;
		}

		/// <summary>
		/// On the stream source it calls Seek with the negated tracked count and then with the
		/// target, and records the target as the new count. The array source accepts offsets from 0
		/// up to Length inclusive, so seeking to the very end is allowed, and the next read then
		/// fails or returns -1.
		/// </summary>
		public void Seek(long offset)
		{
			if (holder.file != null)
			{
				holder.file.Seek(offset);
			}
			else if (stream != null)
			{
				stream.Seek(-streamPosition);
				stream.Seek(offset);
				streamPosition = offset;
			}
			else
			{
				if (offset < 0L || offset > buffer.Length)
				{
					throw new IOException("Array index out of bounds.");
				}
				position = (int)offset;
			}
		}

		public long GetLength()
		{
			long result;
			if (holder.file != null)
			{
				result = holder.file.Length;
			}
			else if (stream != null)
			{
				// streamPosition is added to stream.Length(), so the total is measured from where
				// this wrapper started counting.
				result = streamPosition + stream.Length();
			}
			else
			{
				result = buffer.Length;
			}
			return result;
		}

		public void Flush()
		{
			if (holder.file != null)
			{
				holder.file.Close();
			}
		}

		/// <summary>
		/// Unlike ReadByte, the array branch returns the raw byte with no int widening.
		/// </summary>
		public byte ReadByteStrict()
		{
			byte result;
			if (holder.file != null)
			{
				result = holder.file.ReadByteStrict();
			}
			else if (stream != null)
			{
				int value = stream.ReadByte();
				if (value > -1)
				{
					streamPosition++;
				}
				// At end of stream this throws, like the byte-array case.
				if (value < 0)
				{
					throw new IOException("End of input reached.");
				}
				result = (byte)value;
			}
			else
			{
				if (position == buffer.Length)
				{
					throw new IOException("End of input reached.");
				}
				result = buffer[position++];
			}
			return result;
		}
	}
}
