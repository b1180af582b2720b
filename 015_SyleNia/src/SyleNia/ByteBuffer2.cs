/*
 * A growable byte buffer that keeps its logical length in state.Index, apart from the size of the
 * backing array. The Assign methods start over at position 0, and the Append methods add at Index
 * after EnsureCapacity makes room. The search, replace, remove and slice methods work on the range
 * below Index, and the static helpers make the same comparisons on plain arrays. Text goes through
 * TextCodec, using the charset name held in state.Label, which WithEncoding can change.
 */
using System;
using System.Text;

namespace SyleNia
{
	internal sealed class ByteBuffer2
	{
		static ByteBuffer2()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Starts with a 256-byte array and initialCapacity -1, so Reset keeps whatever size the
		/// array has grown to.
		/// </summary>
		internal ByteBuffer2()
		{
			this.state = new ObjectStack2.StackEntry();
			bool flag = false;
			this.state.Label = CacheManager.GetWebName<Encoding>(TextCodec.GetDotNetVersionLabel(), 335, 320) as string;
			this.state.IsMarked = flag;
			this.buffer = new byte[256];
			this.initialCapacity = -1;
		}

		internal ByteBuffer2(string text) : this(TextCodec.EncodeDefault(text))
		{
		}

		internal ByteBuffer2(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// No array exists yet when Assign runs, so buffer is null there and Assign takes the
		/// TextCodec.SafeSlice path.
		/// </summary>
		internal ByteBuffer2(byte[] data, int offset, int count)
		{
			this.state = new ObjectStack2.StackEntry();
			this.state.Label = CacheManager.GetWebName<Encoding>(TextCodec.GetDotNetVersionLabel(), 589, 578) as string;
			bool flag = false;
			this.state.IsMarked = flag;
			this.initialCapacity = -1;
			this.Assign(data, offset, count);
		}

		/// <summary>
		/// Keeps capacity so Reset can return to it: with capacity 16 and growth to 40 bytes, Reset
		/// allocates 16 bytes again.
		/// </summary>
		internal ByteBuffer2(int capacity)
		{
			this.state = new ObjectStack2.StackEntry();
			bool flag = false;
			this.state.Label = CacheManager.GetWebName<Encoding>(TextCodec.GetDotNetVersionLabel(), 898, 909) as string;
			this.state.IsMarked = flag;
			this.buffer = new byte[capacity];
			this.initialCapacity = capacity;
		}

		public void SetFlag(bool flag)
		{
			this.state.IsMarked = flag;
		}

		internal ByteBuffer2 WithEncoding(string encoding)
		{
			this.state.Label = encoding;
			return this;
		}

		/// <summary>
		/// Only Index is cleared; old bytes stay in the array but lie outside the logical length.
		/// </summary>
		internal void Reset()
		{
			this.state.Index = 0;
			int num = this.initialCapacity;
			if (!(num == -1 || this.buffer.Length == num))
			{
				this.buffer = new byte[this.initialCapacity];
			}
		}

		/// <summary>
		/// The current array is reused only when it is strictly longer than count; otherwise
		/// TextCodec.SafeSlice supplies the new one. Either way Index becomes count, so earlier
		/// content is dropped.
		/// </summary>
		internal ByteBuffer2 Assign(byte[] data, int offset, int count)
		{
			if (this.buffer != null && this.buffer.Length > count)
			{
				ArrayUtil.p(data, offset, this.buffer, 0, count);
			}
			else
			{
				this.buffer = TextCodec.SafeSlice(data, offset, count);
			}
			this.state.Index = count;
			return this;
		}

		internal ByteBuffer2 AssignLength(byte[] data, int count)
		{
			return this.Assign(data, 0, count);
		}

		internal ByteBuffer2 AssignAll(byte[] bytes)
		{
			return this.AssignLength(bytes, bytes.Length);
		}

		internal ByteBuffer2 AssignText(string text)
		{
			return this.AssignAll(TextCodec.EncodeWithCharset(text, this.state.Label));
		}

		/// <summary>
		/// Index 0 means the buffer is empty, so the first call assigns and later calls append.
		/// </summary>
		internal ByteBuffer2 AssignOrAppend(byte[] data)
		{
			return (this.state.Index == 0) ? this.AssignAll(data) : this.Append(data);
		}

		internal ByteBuffer2 AssignOrAppendRange(byte[] data, int offset, int count)
		{
			// AppendRange takes an exclusive end position, not a count, hence offset + count.
			return (this.state.Index == 0) ? this.Assign(data, offset, count) : this.AppendRange(data, offset, offset + count);
		}

		internal ByteBuffer2 AppendBuffer(ByteBuffer2 other)
		{
			this.Append(other.ToArray());
			return this;
		}

		internal ByteBuffer2 AppendText(string text)
		{
			return this.Append(TextCodec.EncodeWithCharset(text, this.state.Label));
		}

		internal ByteBuffer2 Append(byte[] bytes)
		{
			return this.AppendRange(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// end is exclusive and null data changes nothing. Example: with start 2 and end 5, three
		/// bytes land at Index and Index grows by 3.
		/// </summary>
		internal ByteBuffer2 AppendRange(byte[] data, int start, int end)
		{
			if (data != null)
			{
				int num = end - start;
				this.EnsureCapacity(num);
				ArrayUtil.p(data, start, this.buffer, this.state.Index, num);
				this.state.Index += num;
			}
			return this;
		}

		internal ByteBuffer2 AppendInt(int value)
		{
			return this.Append(TextCodec.IntToMinimalBytes(value));
		}

		internal ByteBuffer2 AppendInts(int value, int length)
		{
			return this.Append(TextCodec.IntToBytes(value, length));
		}

		internal ByteBuffer2 AppendLong(long value)
		{
			return this.Append(TextCodec.GetBytesOfLength(value, 8));
		}

		private ByteBuffer2 AppendUInt(uint value)
		{
			// The cast keeps the bit pattern, so values above int.MaxValue arrive as negative
			// ints.
			return this.Append(TextCodec.IntToMinimalBytes((int)value));
		}

		/// <summary>
		/// Writes at the old Index and then leaves Index one past it.
		/// </summary>
		internal ByteBuffer2 AppendByte(byte value)
		{
			this.EnsureCapacity(1);
			byte[] array = this.buffer;
			int index = this.state.Index;
			this.state.Index = index + 1;
			array[index] = value;
			return this;
		}

		/// <summary>
		/// Ranges that are invalid or empty are ignored. Example: with Index 10, start 2 and end 5,
		/// bytes 5..9 move down to 2..6 and Index becomes 7.
		/// </summary>
		internal ByteBuffer2 RemoveRange(int start, int end)
		{
			if (0 <= start && start < end && end <= this.state.Index)
			{
				ArrayUtil.p(this.buffer, end, this.buffer, start, this.state.Index - end);
				this.state.Index -= end - start;
			}
			return this;
		}

		internal ByteBuffer2 RemoveFrom(int start)
		{
			return this.RemoveRange(start, this.state.Index);
		}

		/// <summary>
		/// For each match the tail after the old bytes moves by newValue.Length - oldValue.Length,
		/// then newValue is written at the match. Example: a 2-byte match at 4 replaced by 3 bytes
		/// moves the tail from 6 to 7, and Index grows by 1. The search resumes after the inserted
		/// bytes, so a newValue that contains oldValue is not matched again.
		/// </summary>
		internal ByteBuffer2 ReplaceFrom(byte[] oldValue, byte[] newValue, int start)
		{
			if (0 <= start && start < this.state.Index)
			{
				int num;
				while ((num = this.FindFrom(oldValue, start)) != -1)
				{
					int num2 = num + oldValue.Length;
					int num3 = num + newValue.Length;
					int num4 = num3 - num2;
					this.EnsureCapacity(num4);
					ArrayUtil.p(this.buffer, num2, this.buffer, num3, this.state.Index - num2);
					ArrayUtil.p(newValue, 0, this.buffer, num, newValue.Length);
					start = num + newValue.Length;
					this.state.Index += num4;
				}
			}
			return this;
		}

		internal ByteBuffer2 ReplaceAll(byte[] oldValue, byte[] newValue)
		{
			return this.ReplaceFrom(oldValue, newValue, 0);
		}

		/// <summary>
		/// The new array is the required size plus a quarter (a need of 100 gives 125), and only
		/// the bytes below Index are carried over.
		/// </summary>
		private void EnsureCapacity(int extra)
		{
			int num = this.state.Index + extra;
			if (this.buffer.Length < num)
			{
				byte[] array = new byte[num + num / 4];
				ArrayUtil.p(this.buffer, 0, array, 0, this.state.Index);
				this.buffer = array;
				// Only buffers flagged through SetFlag reach Guard.D, once per growth.
				if (this.state.IsMarked)
				{
					Guard.D('\u0357', '\u0329');
				}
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
				for (int i = 0; i < prefix.Length; i++)
				{
					if (data[i] != prefix[i])
					{
						return false;
					}
				}
				result = true;
			}
			return result;
		}

		internal static bool EndsWith(byte[] data, byte[] suffix)
		{
			bool result;
			if (data.Length < suffix.Length)
			{
				result = false;
			}
			else
			{
				// i counts from the end, so suffix and data are compared last byte first.
				for (int i = 1; i <= suffix.Length; i++)
				{
					if (data[data.Length - i] != suffix[suffix.Length - i])
					{
						return false;
					}
				}
				result = true;
			}
			return result;
		}

		internal static int IndexOfFrom(byte[] data, byte[] pattern, int start)
		{
			return ByteBuffer2.IndexOfRange(data, pattern, start, data.Length);
		}

		/// <summary>
		/// end is exclusive, and num is one past the last start where the pattern still fits: end
		/// 10 with a 3-byte pattern tries starts 0..7. An empty pattern gives -1.
		/// </summary>
		internal static int IndexOfRange(byte[] data, byte[] pattern, int start, int end)
		{
			int num = end - pattern.Length + 1;
			int result;
			int j;
			if (pattern.Length == 0 || num < 0)
			{
				result = -1;
			}
			else
			{
				byte b = pattern[0];
				for (int i = start; i < num; i++)
				{
					if (data[i] == b)
					{
						j = 1;
						while (j < pattern.Length && data[i + j] == pattern[j])
						{
							j++;
						}
						if (j == pattern.Length)
						{
							result = i;
							return result;
						}
					}
				}
				result = -1;
			}
			return result;
		}

		internal static int IndexOf(byte[] data, byte[] pattern)
		{
			return ByteBuffer2.IndexOfRange(data, pattern, 0, data.Length);
		}

		internal int FindFrom(byte[] pattern, int start)
		{
			return ByteBuffer2.IndexOfRange(this.buffer, pattern, start, this.state.Index);
		}

		internal int FindInRange(byte[] pattern, int start, int end)
		{
			return ByteBuffer2.IndexOfRange(this.buffer, pattern, start, end);
		}

		internal int Find(byte[] pattern)
		{
			return ByteBuffer2.IndexOfRange(this.buffer, pattern, 0, this.state.Index);
		}

		/// <summary>
		/// start is the last byte a match may cover, so it is moved back until the pattern fits:
		/// start 9 with a 3-byte pattern first tries 7. The scan runs down to stop, which is
		/// exclusive.
		/// </summary>
		internal static int LastIndexOfRange(byte[] data, byte[] pattern, int start, int stop)
		{
			start -= pattern.Length - 1;
			int result;
			int j;
			if (start < 0)
			{
				result = -1;
			}
			else
			{
				byte b = pattern[0];
				for (int i = start; i > stop; i--)
				{
					if (data[i] == b)
					{
						j = 1;
						while (j < pattern.Length && data[i + j] == pattern[j])
						{
							j++;
						}
						if (j == pattern.Length)
						{
							result = i;
							return result;
						}
					}
				}
				result = -1;
			}
			return result;
		}

		internal static int LastIndexOf(byte[] data, byte[] pattern)
		{
			return ByteBuffer2.LastIndexOfRange(data, pattern, data.Length - 1, -1);
		}

		/// <summary>
		/// Unlike LastIndexOfAll, start is not capped by Index, so bytes past the logical length
		/// can match.
		/// </summary>
		internal int LastIndexOfFrom(byte[] pattern, int start)
		{
			return ByteBuffer2.LastIndexOfRange(this.buffer, pattern, start, -1);
		}

		internal int LastIndexOfAll(byte[] pattern)
		{
			return ByteBuffer2.LastIndexOfRange(this.buffer, pattern, this.state.Index - 1, -1);
		}

		internal byte ByteAt(int index)
		{
			return this.buffer[index];
		}

		/// <summary>
		/// The result holds exactly Index bytes, while GetBuffer also exposes the spare capacity.
		/// </summary>
		internal byte[] ToArray()
		{
			byte[] array = new byte[this.state.Index];
			ArrayUtil.p(this.buffer, 0, array, 0, this.state.Index);
			return array;
		}

		internal byte[] Slice(int start, int end)
		{
			byte[] array = new byte[end - start];
			ArrayUtil.p(this.buffer, start, array, 0, end - start);
			return array;
		}

		internal byte[] SliceFrom(int start)
		{
			return this.Slice(start, this.state.Index);
		}

		internal int Length()
		{
			return this.state.Index;
		}

		/// <summary>
		/// The returned array can be longer than the content; only the first Length() bytes are
		/// valid.
		/// </summary>
		internal byte[] GetBuffer()
		{
			return this.buffer;
		}

		/// <summary>
		/// A null array never counts as equal, even when both are null.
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
				for (int i = 0; i < first.Length; i++)
				{
					if (first[i] != second[i])
					{
						return false;
					}
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Negative offsets are clamped to 0 rather than rejected.
		/// </summary>
		internal static bool RangeEquals(byte[] bytes1, int offset1, byte[] bytes2, int offset2, int count)
		{
			bool result;
			if (bytes1 == null || bytes2 == null)
			{
				result = false;
			}
			else
			{
				if (offset1 < 0)
				{
					offset1 = 0;
				}
				if (offset2 < 0)
				{
					offset2 = 0;
				}
				// Each array must hold count bytes after its offset. Only the first count bytes are
				// then compared.
				if (bytes1.Length - offset1 < count || bytes2.Length - offset2 < count)
				{
					result = false;
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						if (bytes1[offset1 + i] != bytes2[offset2 + i])
						{
							return false;
						}
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the position of the first candidate with identical content, or -1 when none
		/// matches.
		/// </summary>
		internal static int IndexOfMatch(byte[] data, byte[][] candidates)
		{
			int num = 0;
			while (num < candidates.Length)
			{
				if (ByteBuffer2.ContentEquals(data, candidates[num]))
				{
					return num;
				}
				num++;
			}
			return -1;
		}

		/// <summary>
		/// Uses TextCodec's default decoding and ignores Label, while GetText and ToEncodedString
		/// decode with Label.
		/// </summary>
		public string ToText()
		{
			return TextCodec.DecodeDefaultRange(this.buffer, 0, this.state.Index) as string;
		}

		public string GetText(int start, int end)
		{
			return TextCodec.DecodeBytes(this.buffer, start, end - start, this.state.Label);
		}

		public string ToEncodedString()
		{
			return TextCodec.DecodeBytes(this.buffer, 0, this.state.Index, this.state.Label);
		}

		private byte[] buffer = null;

		/// <summary>
		/// -1 means there is no fixed size for Reset to restore.
		/// </summary>
		private int initialCapacity;

		/// <summary>
		/// Index is the logical length, Label the charset name for text conversion, and IsMarked
		/// the flag checked on growth.
		/// </summary>
		private ObjectStack2.StackEntry state;
	}
}
