/*
 * Circular output window for an LZ77-style decoder. Bytes are written at end, which wraps by
 * masking with size - 1 (held in data.classTag), so size must be a power of two. data.length
 * counts bytes written but not yet taken out by ReadWindow. Literals arrive through WriteByte,
 * back-references through CopyMatch and stored data through FillFrom. Only FillFrom clamps to free
 * space; WriteByte and CopyMatch rely on the caller checking GetFreeSpace first.
 */
namespace EltaFen
{
	internal sealed class SlidingWindow
	{
		public SlidingWindow(int size)
		{
			this.data = new AsnElement.EncodingInfo();
			this.windowSize = 0;
			this.data.classTag = 0;
			this.data.rawBytes = null;
			this.data.length = 0;
			this.end = 0;
			this.windowSize = size;
			this.data.classTag = size - 1;
			this.data.rawBytes = new byte[size];
		}

		public void WriteByte(int value)
		{
			this.data.length = this.data.length + 1;
			this.data.rawBytes[this.end++] = (byte)value;
			this.end &= this.data.classTag;
		}

		private void CopyWrapped(int start, int length, int distance)
		{
			for (int i = 0; i < length; i++)
			{
				this.data.rawBytes[this.end++] = this.data.rawBytes[start++];
				this.end &= this.data.classTag;
				start &= this.data.classTag;
			}
		}

		/// <summary>
		/// Copies length bytes from distance back. The bulk copy runs only when neither range
		/// reaches the array end and the ranges do not overlap. Overlapping copies go byte by byte
		/// forward so a short pattern repeats; for example, distance 1 with length 4 writes the
		/// last byte four times.
		/// </summary>
		public void CopyMatch(int length, int distance)
		{
			this.data.length = this.data.length + length;
			int start = this.end - distance & this.data.classTag;
			int border = this.windowSize - length;
			bool wraps = start > border || this.end >= border;
			if (wraps)
			{
				this.CopyWrapped(start, length, distance);
			}
			else
			{
				bool noOverlap = length <= distance;
				if (noOverlap)
				{
					ArrayCopier.w(this.data.rawBytes, start, this.data.rawBytes, this.end, length);
					this.end += length;
				}
				else
				{
					for (int i = 0; i < length; i++)
					{
						this.data.rawBytes[this.end++] = this.data.rawBytes[start + i];
					}
				}
			}
		}

		/// <summary>
		/// Copies stored bytes from reader, clamped to free space and to the reader's remaining
		/// bytes, and splits the copy at the array end. Example: with size 32768, end 32760 and
		/// length 20, 8 bytes are copied, then 12 at index 0, leaving end at 12.
		/// </summary>
		public int FillFrom(BitReader reader, int length)
		{
			bool tooLong = this.windowSize - this.data.length < length;
			if (tooLong)
			{
				length = this.windowSize - this.data.length;
			}
			bool notEnoughInput = reader.GetRemainingBytes() < length;
			if (notEnoughInput)
			{
				length = reader.GetRemainingBytes();
			}
			int tail = this.windowSize - this.end;
			int copied;
			if (length > tail)
			{
				int first = reader.CopyBytes(this.data.rawBytes, this.end, tail);
				bool full = first == tail;
				// The wrapped part is copied only if the first part filled completely, since a
				// short copy means input ran out.
				if (full)
				{
					int second = reader.CopyBytes(this.data.rawBytes, 0, length - tail);
					first += second;
				}
				copied = first;
			}
			else
			{
				copied = reader.CopyBytes(this.data.rawBytes, this.end, length);
			}
			this.end = (this.end + copied & this.data.classTag);
			this.data.length = this.data.length + copied;
			int result = copied;
			return result;
		}

		public int GetFreeSpace()
		{
			int result = this.windowSize - this.data.length;
			return result;
		}

		public int GetPendingCount()
		{
			int result = this.data.length;
			return result;
		}

		/// <summary>
		/// Hands out the oldest pending bytes in order. copyEnd marks the position just past the
		/// last byte given; if length - copyEnd is positive, the range wraps and its first part
		/// comes from the array end. Example: with size 16, end 3, 6 pending and length 6, copyEnd
		/// is 3 and indexes 13–15 are copied, then 0–2.
		/// </summary>
		public int ReadWindow(byte[] output, int offset, int length)
		{
			int copyEnd = this.end;
			bool tooLong = length > this.data.length;
			if (tooLong)
			{
				length = this.data.length;
			}
			else
			{
				copyEnd = (this.end - this.data.length + length & this.data.classTag);
			}
			int result = length;
			int tailLength = length - copyEnd;
			bool hasTail = tailLength > 0;
			if (hasTail)
			{
				ArrayCopier.w(this.data.rawBytes, this.windowSize - tailLength, output, offset, tailLength);
				offset += tailLength;
				length = copyEnd;
			}
			ArrayCopier.w(this.data.rawBytes, copyEnd - length, output, offset, length);
			this.data.length = this.data.length - result;
			bool underflow = this.data.length < 0;
			if (underflow)
			{
				throw new ArchiveException(199, "window not filled");
			}
			return result;
		}

		private int windowSize;

		private int end;

		/// <summary>
		/// classTag holds the index mask, rawBytes the storage and length the count of pending
		/// bytes.
		/// </summary>
		private AsnElement.EncodingInfo data;
	}
}
