/*
 * Keeps a growable byte buffer whose backing array is usually larger than its logical length, so
 * appends mostly copy only the new bytes. Every mutator returns the same instance so calls can be
 * chained. Appends and replacements grow the array through EnsureCapacity, which adds a quarter
 * beyond what is needed. String input and output go through CertificateCodec with a name held in
 * an AppLockSettings instance, which each constructor fills and SetEncoding replaces. Static
 * helpers search and compare plain arrays, and the instance searches reuse them limited to the
 * logical length.
 */
using System.Text;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using MelmeTro;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;
using MelmeTro.As2connectorOps.AppLock;
namespace AS2Connector34y {
internal sealed class ByteBuffer
	{
		/// <summary>
		/// Only the first length bytes are content; the rest is spare capacity left over from
		/// growth, removals or Reset.
		/// </summary>
		private byte[] buffer;

		private int length;

		/// <summary>
		/// Reset reallocates to this size unless it is -1; both constructors set -1, so in that
		/// state Reset only zeroes the length and keeps the array.
		/// </summary>
		private int resetCapacity;

		/// <summary>
		/// When true, growing calls MemoryHelper.ForceCollect after swapping arrays; both
		/// constructors set it false.
		/// </summary>
		private bool collectOnGrow;

		private AppLockSettings settings;

		internal ByteBuffer()
		{
			this.settings = new AppLockSettings();
			// Stores the string returned by InsituAsyncMdnOperation.GetWebName; the two
			// constructors pass different numeric arguments, and SetEncoding can overwrite the
			// result.
			this.settings.f = InsituAsyncMdnOperation.GetWebName<Encoding>(CertificateCodec.GetDefaultEncoding(), 558, 607) as string;
			this.collectOnGrow = false;
			this.buffer = new byte[256];
			this.resetCapacity = -1;
		}

		internal ByteBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Starts from a 256-byte array, which Assign then either fills in place or replaces with a
		/// slice when count is 256 or more.
		/// </summary>
		internal ByteBuffer(byte[] data, int offset, int count)
		{
			this.settings = new AppLockSettings();
			this.settings.f = InsituAsyncMdnOperation.GetWebName<Encoding>(CertificateCodec.GetDefaultEncoding(), 442, 459) as string;
			this.collectOnGrow = false;
			this.buffer = new byte[256];
			this.resetCapacity = -1;
			this.Assign(data, offset, count);
		}

		/// <summary>
		/// AssignString, AppendString and DecodeText later pass this name to CertificateCodec.
		/// </summary>
		internal ByteBuffer SetEncoding(string encodingName)
		{
			this.settings.f = encodingName;
			return this;
		}

		/// <summary>
		/// Old bytes are not cleared; they stay in the array and are overwritten by later writes.
		/// </summary>
		internal void Reset()
		{
			this.length = 0;
			bool flag = this.resetCapacity == -1 || this.buffer.Length == this.resetCapacity;
			if (!flag)
			{
				this.buffer = new byte[this.resetCapacity];
			}
		}

		internal ByteBuffer Assign(byte[] data, int offset, int count)
		{
			// An array no larger than count is replaced by a slice of exactly count bytes, so the
			// next append must grow it. Otherwise the bytes are copied in place and the spare
			// capacity is kept.
			bool flag = this.buffer.Length <= count;
			object result;
			if (flag)
			{
				this.buffer = CertificateCodec.SliceBytes(data, offset, count);
			}
			else
			{
				TimeUtilities.CopyArray(data, offset, this.buffer, 0, count);
			}
			this.length = count;
			result = this;
			return (ByteBuffer)result;
		}

		internal ByteBuffer AssignPrefix(byte[] data, int count)
		{
			object result = this.Assign(data, 0, count);
			return result as ByteBuffer;
		}

		internal ByteBuffer AssignAll(byte[] data)
		{
			object result = this.AssignPrefix(data, data.Length);
			return (ByteBuffer)result;
		}

		internal ByteBuffer AssignString(string text)
		{
			object result = this.AssignAll(CertificateCodec.EncodeWithEncoding(text, this.settings.f));
			return (ByteBuffer)result;
		}

		internal ByteBuffer AssignOrAppend(byte[] data)
		{
			object result = ((this.length != 0) ? this.Append(data) : this.AssignAll(data));
			return result as ByteBuffer;
		}

		internal ByteBuffer AssignOrAppendRange(byte[] data, int start, int end)
		{
			// Assign takes a count, so the end bound becomes end - start here, while AppendRange
			// takes the bound itself; start 2 and end 5 give three bytes either way.
			object result = ((this.length != 0) ? this.AppendRange(data, start, end) : this.Assign(data, start, end - start));
			return result as ByteBuffer;
		}

		internal ByteBuffer AppendString(string text)
		{
			object result = this.Append(CertificateCodec.EncodeWithEncoding(text, this.settings.f));
			return result as ByteBuffer;
		}

		internal ByteBuffer Append(byte[] data)
		{
			object result = this.AppendRange(data, 0, data.Length);
			return result as ByteBuffer;
		}

		internal ByteBuffer AppendRange(byte[] data, int start, int end)
		{
			ByteBuffer result;
			// A null array leaves the buffer unchanged and still returns it, so a chain continues.
			bool flag = data != null;
			if (flag)
			{
				int num = end - start;
				this.EnsureCapacity(num);
				TimeUtilities.CopyArray(data, start, this.buffer, this.length, num);
				this.length += num;
			}
			result = this;
			return result;
		}

		internal ByteBuffer AppendInt32(int value)
		{
			object result = this.Append(CertificateCodec.IntToMinimalBytes(value));
			return (ByteBuffer)result;
		}

		internal ByteBuffer AppendByte(byte value)
		{
			this.EnsureCapacity(1);
			// Writes at the old length, then advances it by one.
			this.buffer[this.length++] = value;
			return this;
		}

		internal ByteBuffer RemoveRange(int start, int end)
		{
			object result;
			// An empty, reversed or out-of-range span is ignored rather than throwing. Otherwise
			// the tail after end shifts left over the span: with length 10, removing 2..5 moves
			// bytes 5..9 to 2..6 and leaves length 7.
			bool flag = start < 0 || start >= end || end > this.length;
			if (!flag)
			{
				TimeUtilities.CopyArray(this.buffer, end, this.buffer, start, this.length - end);
				this.length -= end - start;
			}
			result = this;
			return (ByteBuffer)result;
		}

		internal ByteBuffer RemoveFrom(int start)
		{
			object result = this.RemoveRange(start, this.length);
			return (ByteBuffer)result;
		}

		internal ByteBuffer ReplaceFrom(byte[] pstrFind, byte[] pstrReplace, int start)
		{
			// A start outside the content returns the buffer unchanged.
			bool flag = start < 0 || start >= this.length;
			if (!flag)
			{
				while (true)
				{
					int num;
					bool flag2 = (num = this.FindFrom(pstrFind, start)) == -1;
					if (flag2)
					{
						break;
					}
					// num2 is the end of the match and num3 the end of the inserted bytes.
					// Replacing "ab" with "xyz" at 4 gives 6 and 7, so the tail moves right by one
					// before the replacement is copied in. A shorter replacement gives a negative
					// difference and shifts the tail left.
					int num2 = num + pstrFind.Length;
					int num3 = num + pstrReplace.Length;
					int num4 = num3 - num2;
					this.EnsureCapacity(num4);
					TimeUtilities.CopyArray(this.buffer, num2, this.buffer, num3, this.length - num2);
					TimeUtilities.CopyArray(pstrReplace, 0, this.buffer, num, pstrReplace.Length);
					// Resuming after the inserted bytes keeps the search from matching inside the
					// replacement, so a replacement that contains the pattern does not loop
					// forever.
					start = num + pstrReplace.Length;
					this.length += num4;
				}
			}
			return this;
		}

		internal ByteBuffer ReplaceAll(byte[] pstrFind, byte[] pstrReplace)
		{
			return this.ReplaceFrom(pstrFind, pstrReplace, 0);
		}

		/// <summary>
		/// Example: length 250 with 10 more needs 260, which exceeds 256, so the new array holds
		/// 260 + 65 = 325 bytes and only the 250 content bytes are copied.
		/// </summary>
		private void EnsureCapacity(int extra)
		{
			int num = this.length + extra;
			bool flag = this.buffer.Length < num;
			if (flag)
			{
				byte[] array = new byte[num + num / 4];
				TimeUtilities.CopyArray(this.buffer, 0, array, 0, this.length);
				this.buffer = array;
				bool collect = this.collectOnGrow;
				if (collect)
				{
					MemoryHelper.ForceCollect('C', 91);
				}
			}
		}

		/// <summary>
		/// Compares whole arrays, not a buffer's logical content; a prefix longer than the source
		/// returns false at once.
		/// </summary>
		internal static bool StartsWith(byte[] source, byte[] prefix)
		{
			bool flag = source.Length < prefix.Length;
			object result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num = 0;
				while (num < prefix.Length)
				{
					bool flag2 = source[num] != prefix[num];
					if (flag2)
					{
						return false;
					}
					num++;
				}
				result = true;
			}
			return (bool)result;
		}

		internal static bool EndsWith(byte[] source, byte[] suffix)
		{
			bool flag = source.Length < suffix.Length;
			object result;
			if (flag)
			{
				result = false;
			}
			else
			{
				// Counting from 1 makes source.Length - num index back from the last byte.
				int num = 1;
				while (num <= suffix.Length)
				{
					bool flag2 = source[source.Length - num] != suffix[suffix.Length - num];
					if (flag2)
					{
						return false;
					}
					num++;
				}
				result = true;
			}
			return (bool)result;
		}

		internal static int FindBytes(byte[] source, byte[] pattern, int start, int end)
		{
			// num is one past the last start at which the pattern still fits before end: end 10
			// with a 3-byte pattern gives 8, so starts up to 7 are tried. An empty pattern, or one
			// longer than the span, returns -1.
			int num = end - pattern.Length + 1;
			bool flag = pattern.Length == 0 || num < 0;
			int result;
			if (flag)
			{
				result = -1;
			}
			else
			{
				// Only positions whose first byte matches get the inner comparison of the
				// remaining bytes.
				byte b = pattern[0];
				for (int i = start; i < num; i = checked(i + 1))
				{
					bool flag2 = source[i] != b;
					if (!flag2)
					{
						int num2 = 1;
						while (num2 < pattern.Length && source[i + num2] == pattern[num2])
						{
							num2 = checked(num2 + 1);
						}
						bool flag3 = num2 == pattern.Length;
						if (flag3)
						{
							return i;
						}
					}
				}
				result = -1;
			}
			return result;
		}

		internal static int Find(byte[] source, byte[] pattern)
		{
			return ByteBuffer.FindBytes(source, pattern, 0, source.Length);
		}

		/// <summary>
		/// Bounding by length keeps stale bytes past the content from matching.
		/// </summary>
		internal int FindFrom(byte[] pattern, int start)
		{
			return ByteBuffer.FindBytes(this.buffer, pattern, start, this.length);
		}

		internal int FindInBuffer(byte[] pattern)
		{
			return ByteBuffer.FindBytes(this.buffer, pattern, 0, this.length);
		}

		internal static int FindLastBytes(byte[] source, byte[] pattern, int start, int stop)
		{
			// Moves start back so the whole pattern fits at or before the given last index: last
			// index 9 with a 3-byte pattern gives 7. Scanning then runs down to one above stop, so
			// a stop of -1 includes index 0.
			start -= pattern.Length - 1;
			bool flag = start < 0;
			int result;
			if (flag)
			{
				result = -1;
			}
			else
			{
				byte b = pattern[0];
				for (int i = start; i > stop; i--)
				{
					bool flag2 = source[i] != b;
					if (!flag2)
					{
						int num = 1;
						while (num < pattern.Length && source[i + num] == pattern[num])
						{
							num = checked(num + 1);
						}
						bool flag3 = num == pattern.Length;
						if (flag3)
						{
							return i;
						}
					}
				}
				result = -1;
			}
			return result;
		}

		internal static int FindLast(byte[] source, byte[] pattern)
		{
			return ByteBuffer.FindLastBytes(source, pattern, source.Length - 1, -1);
		}

		internal int FindLastInBuffer(byte[] pattern)
		{
			return ByteBuffer.FindLastBytes(this.buffer, pattern, this.length - 1, -1);
		}

		/// <summary>
		/// Reads the array directly, so an index past length but within capacity returns a leftover
		/// byte rather than throwing.
		/// </summary>
		internal byte ByteAt(int index)
		{
			return this.buffer[index];
		}

		internal byte[] ToArray()
		{
			byte[] array = new byte[this.length];
			TimeUtilities.CopyArray(this.buffer, 0, array, 0, this.length);
			return array;
		}

		internal byte[] Slice(int start, int end)
		{
			byte[] array = new byte[end - start];
			TimeUtilities.CopyArray(this.buffer, start, array, 0, end - start);
			return array;
		}

		internal byte[] SliceFrom(int start)
		{
			return this.Slice(start, this.length);
		}

		internal int GetLength()
		{
			return this.length;
		}

		/// <summary>
		/// Returns the backing array itself, not a copy; it can be longer than GetLength, and
		/// writes through it change this buffer.
		/// </summary>
		internal byte[] GetBuffer()
		{
			return this.buffer;
		}

		internal static bool ContentEquals(byte[] first, byte[] second)
		{
			// A null on either side gives false, even when both are null.
			bool flag = first == null || second == null || first.Length != second.Length;
			object result;
			if (flag)
			{
				result = false;
			}
			else
			{
				int num = 0;
				while (num < first.Length)
				{
					bool flag2 = first[num] != second[num];
					if (flag2)
					{
						return false;
					}
					num++;
				}
				result = true;
			}
			return (bool)result;
		}

		internal static bool MatchesAt(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
		{
			bool flag = first == null || second == null;
			object result;
			if (flag)
			{
				result = false;
			}
			else
			{
				// Negative offsets are clamped to 0 rather than rejected; both arrays must then
				// hold count bytes from their offsets.
				flag = firstOffset < 0;
				if (flag)
				{
					firstOffset = 0;
				}
				flag = secondOffset < 0;
				if (flag)
				{
					secondOffset = 0;
				}
				flag = first.Length - firstOffset < count || second.Length - secondOffset < count;
				if (flag)
				{
					result = false;
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						bool flag2 = first[firstOffset + i] != second[secondOffset + i];
						if (flag2)
						{
							return false;
						}
					}
					result = true;
				}
			}
			return (bool)result;
		}

		public string ToText()
		{
			// Decodes with CertificateCodec's default routine and ignores the stored name, whereas
			// DecodeText passes that name.
			object result = Conversions.ToString(CertificateCodec.DecodeDefault(this.buffer, 0, this.length));
			return result as string;
		}

		public string DecodeText()
		{
			object result = Conversions.ToString(CertificateCodec.DecodeText(this.buffer, 0, this.length, this.settings.f));
			return result as string;
		}

		/// <summary>
		/// Auto layout lets the runtime choose the field order.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct StringHolder
		{
			internal StringBuilder Builder;
		}
	}
}
