/*
 * Keeps a growable byte array in which only the first length bytes count as content, with
 * appending, assigning, removing, in-place replacing and searching on that content. Every mutator
 * works through EnsureCapacity, which grows the array by a quarter past the size needed. Text is
 * turned into bytes and back using the encoding name kept in options. Static helpers search and
 * compare plain byte arrays with the same rules as the instance methods.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EltaFen
{
	internal sealed class ByteBuffer3
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ConnectionInfo
		{
			internal string Host;
			internal string Agent;
			internal string Token;
			internal int Port;
			internal int Timeout;
			internal int RetryCount;
			internal long Sequence;
			internal bool IsSecure;
			internal bool IsCompressed;
			internal bool IsConnected;
			internal long Ticks;
			internal bool IsClosed;
			internal byte[] SendBuffer;
			internal byte[] ReceiveBuffer;
			internal int Flags;
			internal int Mode;
		}

		/// <summary>
		/// Backing array; it is often longer than the content, so bytes at and past length are
		/// spare capacity.
		/// </summary>
		private byte[] buffer;

		private int length;

		/// <summary>
		/// Capacity Reset restores after growth; -1 means no such capacity, as set by every
		/// constructor except the one taking a capacity.
		/// </summary>
		private int fixedCapacity;

		private bool fixedSize;

		/// <summary>
		/// Its n field holds the encoding name used by AssignString, AppendString, ToTextRange and
		/// ToTextAll.
		/// </summary>
		private AttributeRegexBuilder.TextOptions options;

		public void SetFixedSize(bool value)
		{
			fixedSize = value;
		}

		/// <summary>
		/// Starts empty with 256 bytes of capacity.
		/// </summary>
		internal ByteBuffer3()
		{
			options = new AttributeRegexBuilder.TextOptions();
			object value = RssWriter.ReadWebName<Encoding>(CertificateCodec.DefaultEncoding(), 'Ǵ', 492);
			options.n = (value as string);
			fixedSize = false;
			buffer = new byte[256];
			fixedCapacity = -1;
		}

		internal ByteBuffer3(string text) : this(CertificateCodec.EncodeDefaultBytes(text))
		{
		}

		internal ByteBuffer3(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// The backing array is still null here, so Assign allocates a copy of the range.
		/// </summary>
		internal ByteBuffer3(byte[] data, int offset, int count)
		{
			options = new AttributeRegexBuilder.TextOptions();
			object encodingName = RssWriter.ReadWebName<Encoding>(CertificateCodec.DefaultEncoding(), '͕', 845);
			options.n = (encodingName as string);
			fixedSize = false;
			fixedCapacity = -1;
			Assign(data, offset, count);
		}

		/// <summary>
		/// Records capacity as fixedCapacity, so Reset shrinks the array back to this size after
		/// any growth.
		/// </summary>
		internal ByteBuffer3(int capacity)
		{
			options = new AttributeRegexBuilder.TextOptions();
			object encodingName = RssWriter.ReadWebName<Encoding>(CertificateCodec.DefaultEncoding(), 'ͷ', 879);
			options.n = (encodingName as string);
			fixedSize = false;
			buffer = new byte[capacity];
			fixedCapacity = capacity;
		}

		internal ByteBuffer3 SetEncodingName(string name)
		{
			options.n = name;
			return this;
		}

		/// <summary>
		/// Clears the content; the array is swapped for a new one only when a fixed capacity exists
		/// and growth changed the size.
		/// </summary>
		internal void Reset()
		{
			length = 0;
			if (fixedCapacity == -1 || buffer.Length == fixedCapacity)
			{
				return;
			}
			buffer = new byte[fixedCapacity];
		}

		/// <summary>
		/// The existing array is reused only when it is strictly longer than count. For example, a
		/// 256-byte array and count 256 leads to a fresh copy of the range.
		/// </summary>
		internal ByteBuffer3 Assign(byte[] data, int offset, int count)
		{
			if (buffer != null && buffer.Length > count)
			{
				ArrayCopier.w(data, offset, buffer, 0, count);
			}
			else
			{
				buffer = CertificateCodec.CopyBytesRange(data, offset, count);
			}
			length = count;
			return this;
		}

		internal ByteBuffer3 AssignFirst(byte[] data, int count)
		{
			ByteBuffer3 result = Assign(data, 0, count);
			return result;
		}

		internal ByteBuffer3 AssignAll(byte[] data)
		{
			return AssignFirst(data, data.Length);
		}

		internal ByteBuffer3 AssignString(string text)
		{
			ByteBuffer3 result = AssignAll(CertificateCodec.EncodeWithEncodingName(text, options.n));
			return result;
		}

		internal ByteBuffer3 AppendOrAssign(byte[] data)
		{
			return (length == 0) ? AssignAll(data) : Append(data);
		}

		internal ByteBuffer3 AppendOrAssignRange(byte[] data, int offset, int count)
		{
			// AppendRange takes an exclusive end index rather than a count, so offset + count is
			// passed.
			return (length == 0) ? Assign(data, offset, count) : AppendRange(data, offset, offset + count);
		}

		/// <summary>
		/// Copies only the other buffer's content, not its spare capacity.
		/// </summary>
		internal ByteBuffer3 AppendBuffer(ByteBuffer3 other)
		{
			Append(other.ToArray());
			return this;
		}

		internal ByteBuffer3 AppendString(string text)
		{
			ByteBuffer3 result = Append(CertificateCodec.EncodeWithEncodingName(text, options.n));
			return result;
		}

		internal ByteBuffer3 Append(byte[] data)
		{
			ByteBuffer3 result = AppendRange(data, 0, data.Length);
			return result;
		}

		/// <summary>
		/// A null array is ignored. end is exclusive, so start 2 and end 5 append three bytes at
		/// the current length.
		/// </summary>
		internal ByteBuffer3 AppendRange(byte[] data, int start, int end)
		{
			if (data != null)
			{
				int count = end - start;
				EnsureCapacity(count);
				ArrayCopier.w(data, start, buffer, length, count);
				length += count;
			}
			return this;
		}

		internal ByteBuffer3 AppendInt32(int value)
		{
			ByteBuffer3 result = Append(CertificateCodec.IntToMinimalBytes(value));
			return result;
		}

		internal ByteBuffer3 AppendInt32Pair(int value, int width)
		{
			ByteBuffer3 result = Append(CertificateCodec.IntToBytesWidth(value, width));
			return result;
		}

		internal ByteBuffer3 AppendInt64(long value)
		{
			ByteBuffer3 result = Append(CertificateCodec.WriteLongWidth(value, 8));
			return result;
		}

		private ByteBuffer3 AppendUInt32(uint value)
		{
			ByteBuffer3 result = Append(CertificateCodec.IntToMinimalBytes((int)value));
			return result;
		}

		/// <summary>
		/// Stores at the old length, then advances length by one.
		/// </summary>
		internal ByteBuffer3 AppendByte(byte value)
		{
			EnsureCapacity(1);
			byte[] target = buffer;
			int index;
			length = (index = length) + 1;
			target[index] = value;
			return this;
		}

		/// <summary>
		/// Removes the range [start, end) by shifting the tail down. With length 10, removing 2 to
		/// 5 moves five bytes from index 5 to index 2 and leaves length 7. A range that is empty,
		/// reversed or outside the content changes nothing.
		/// </summary>
		internal ByteBuffer3 RemoveRange(int start, int end)
		{
			if (0 <= start && start < end && end <= length)
			{
				ArrayCopier.w(buffer, end, buffer, start, length - end);
				length -= end - start;
			}
			return this;
		}

		/// <summary>
		/// Drops everything from start on. When start equals length, the range is empty and nothing
		/// changes.
		/// </summary>
		internal ByteBuffer3 Truncate(int start)
		{
			ByteBuffer3 result = RemoveRange(start, length);
			return result;
		}

		/// <summary>
		/// Replaces each match of oldValue at or after start, in place. The tail is moved before
		/// newValue is written so the replacement does not overwrite bytes still to be kept.
		/// Scanning resumes after the inserted bytes, so a newValue that contains oldValue is not
		/// matched again. For "aXb" with X replaced by "YY": index 1, tailStart 2, newTailStart 3,
		/// delta 1, and length goes from 3 to 4.
		/// </summary>
		internal ByteBuffer3 ReplaceFrom(byte[] oldValue, byte[] newValue, int start)
		{
			while (0 <= start && start < length)
			{
				int index = IndexOf(oldValue, start);
				if (index == -1)
				{
					break;
				}
				int tailStart = index + oldValue.Length;
				int newTailStart = index + newValue.Length;
				int delta = newTailStart - tailStart;
				// When delta is zero or negative, required is at most length, so no growth
				// happens.
				EnsureCapacity(delta);
				ArrayCopier.w(buffer, tailStart, buffer, newTailStart, length - tailStart);
				ArrayCopier.w(newValue, 0, buffer, index, newValue.Length);
				start = index + newValue.Length;
				length += delta;
			}
			return this;
		}

		internal ByteBuffer3 Replace(byte[] oldValue, byte[] newValue)
		{
			return ReplaceFrom(oldValue, newValue, 0);
		}

		/// <summary>
		/// Grows to required plus a quarter. With length 250 and extra 10, required is 260 and the
		/// new array holds 325 bytes. Only the content bytes are copied.
		/// </summary>
		private void EnsureCapacity(int extra)
		{
			int required = length + extra;
			if (buffer.Length >= required)
			{
				return;
			}
			byte[] array = new byte[required + required / 4];
			ArrayCopier.w(buffer, 0, array, 0, length);
			buffer = array;
			// The larger array is already installed when ExceptionHelper.C is reached.
			if (fixedSize)
			{
				ExceptionHelper.C(525, 'ȃ');
			}
		}

		internal static bool StartsWith(byte[] data, byte[] prefix)
		{
			bool result;
			if (data.Length < prefix.Length)
			{
				result = false;
			}
			else
			{
				for (int j = 0; j < prefix.Length; j++)
				{
					if (data[j] != prefix[j])
					{
						result = false;
						return result;
					}
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// j counts from the end, so j = 1 compares the last byte of each array.
		/// </summary>
		internal static bool EndsWith(byte[] data, byte[] suffix)
		{
			bool result;
			if (data.Length < suffix.Length)
			{
				result = false;
			}
			else
			{
				for (int j = 1; j <= suffix.Length; j++)
				{
					if (data[data.Length - j] != suffix[suffix.Length - j])
					{
						result = false;
						return result;
					}
				}
				result = true;
			}
			return result;
		}

		internal static int IndexOfFrom(byte[] data, byte[] pattern, int start)
		{
			int result = FindBytes(data, pattern, start, data.Length);
			return result;
		}

		/// <summary>
		/// Searches [start, end) for the first full match. limit is the first position where a
		/// match can no longer fit: with end 5 and a two-byte pattern, limit is 4, so positions 0
		/// to 3 are tried. An empty pattern, or one longer than the range, gives -1.
		/// </summary>
		internal static int FindBytes(byte[] data, byte[] pattern, int start, int end)
		{
			int limit = end - pattern.Length + 1;
			if (pattern.Length == 0 || limit < 0)
			{
				return -1;
			}
			byte first = pattern[0];
			int position = start;
			while (position < limit)
			{
				if (data[position] == first)
				{
					int k;
					for (k = 1; k < pattern.Length; k++)
					{
						if (data[position + k] != pattern[k])
						{
							break;
						}
					}
					if (k == pattern.Length)
					{
						return position;
					}
				}
				position++;
			}
			return -1;
		}

		internal static int IndexOfBytes(byte[] data, byte[] pattern)
		{
			int result = FindBytes(data, pattern, 0, data.Length);
			return result;
		}

		internal int IndexOf(byte[] pattern, int start)
		{
			// Bounded by length, so spare capacity is never matched.
			int result = FindBytes(buffer, pattern, start, length);
			return result;
		}

		internal int IndexOfRange(byte[] pattern, int start, int end)
		{
			int result = FindBytes(buffer, pattern, start, end);
			return result;
		}

		internal int IndexOfAll(byte[] pattern)
		{
			int result = FindBytes(buffer, pattern, 0, length);
			return result;
		}

		/// <summary>
		/// Searches backward. start is the last index a match may cover, and stop is an exclusive
		/// lower bound. start is first moved back so the whole pattern fits: with start 9 and a
		/// three-byte pattern, the scan begins at 7. A stop of -1 lets position 0 be tried.
		/// </summary>
		internal static int LastIndexOfPattern(byte[] data, byte[] pattern, int start, int stop)
		{
			start -= pattern.Length - 1;
			if (start < 0)
			{
				return -1;
			}
			byte first = pattern[0];
			int position = start;
			while (position > stop)
			{
				if (data[position] == first)
				{
					int n;
					for (n = 1; n < pattern.Length; n++)
					{
						if (data[position + n] != pattern[n])
						{
							break;
						}
					}
					if (n == pattern.Length)
					{
						return position;
					}
				}
				position--;
			}
			return -1;
		}

		internal static int LastIndexOfBytes(byte[] data, byte[] pattern)
		{
			int result = LastIndexOfPattern(data, pattern, data.Length - 1, -1);
			return result;
		}

		internal int LastIndexOfFrom(byte[] pattern, int start)
		{
			int result = LastIndexOfPattern(buffer, pattern, start, -1);
			return result;
		}

		internal int LastIndexOfAll(byte[] pattern)
		{
			int result = LastIndexOfPattern(buffer, pattern, length - 1, -1);
			return result;
		}

		internal byte GetByte(int index)
		{
			byte result = buffer[index];
			return result;
		}

		/// <summary>
		/// Returns a new array holding only the content.
		/// </summary>
		internal byte[] ToArray()
		{
			byte[] result = new byte[length];
			ArrayCopier.w(buffer, 0, result, 0, length);
			return result;
		}

		/// <summary>
		/// end is exclusive, and the result is a new array of end - start bytes.
		/// </summary>
		internal byte[] Slice(int start, int end)
		{
			byte[] array = new byte[end - start];
			ArrayCopier.w(buffer, start, array, 0, end - start);
			return array;
		}

		internal byte[] SliceFrom(int start)
		{
			byte[] result = Slice(start, length);
			return result;
		}

		internal int GetLength()
		{
			int result = length;
			return result;
		}

		/// <summary>
		/// Returns the backing array itself, spare capacity included, so callers need GetLength to
		/// know how much of it is content.
		/// </summary>
		internal byte[] GetBuffer()
		{
			byte[] result = buffer;
			return result;
		}

		/// <summary>
		/// Gives false when either array is null, even if both are.
		/// </summary>
		internal static bool ContentEquals(byte[] first, byte[] second)
		{
			bool result;
			if (first == null || second == null || first.Length != second.Length)
			{
				result = false;
			}
			else
			{
				for (int j = 0; j < first.Length; j++)
				{
					if (first[j] != second[j])
					{
						result = false;
						return result;
					}
				}
				result = true;
			}
			return result;
		}

		internal static bool RangeEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
		{
			bool result;
			if (first == null || second == null)
			{
				result = false;
			}
			else
			{
				firstOffset = ((firstOffset >= 0) ? firstOffset : 0);
				secondOffset = ((secondOffset >= 0) ? secondOffset : 0);
				// Offsets below zero are treated as 0. Each array must hold count bytes after its
				// offset.
				if (first.Length - firstOffset < count || second.Length - secondOffset < count)
				{
					result = false;
				}
				else
				{
					for (int k = 0; k < count; k++)
					{
						if (first[firstOffset + k] != second[secondOffset + k])
						{
							result = false;
							return result;
						}
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the index of the first candidate with exactly the same bytes as data, or -1 if
		/// there is none.
		/// </summary>
		internal static int FindFirstMatch(byte[] data, byte[][] candidates)
		{
			int result;
			for (int j = 0; j < candidates.Length; j++)
			{
				if (ByteBuffer3.ContentEquals(data, candidates[j]))
				{
					result = j;
					return result;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Decodes with CertificateCodec's default, not the encoding name in options.
		/// </summary>
		public string ToText()
		{
			string result = CertificateCodec.DecodeDefaultRange(buffer, 0, length);
			return result;
		}

		public string ToTextRange(int start, int end)
		{
			string result = CertificateCodec.DecodeWithEncodingName(buffer, start, end - start, options.n);
			return result;
		}

		public string ToTextAll()
		{
			string result = CertificateCodec.DecodeWithEncodingName(buffer, 0, length, options.n);
			return result;
		}

		/// <summary>
		/// path must be a string at runtime, or the cast throws InvalidCastException.
		/// </summary>
		internal static DateTime ReadLastWriteTime<T0>(T0 path, short seed, char marker) where T0 : class
		{
			return File.GetLastWriteTime((string)(object)path);
		}
	}
}
