/*
 * A growable byte buffer: a backing array plus a logical length, where only the first length bytes
 * count as content and the array may be larger. Set, Write and Append fill it, and EnsureCapacity
 * enlarges the array ahead of each append or replacement. Remove, Replace and the
 * IndexOf/LastIndexOf searches work inside that logical range. String input and output pass the
 * name held in encodingHolder.X, which starts as "utf-8", while TakeString holds back a trailing
 * partial UTF-8 sequence so a later append can complete it.
 */
using System; 
using System.Text;
using MelmeTro.FeedOps;

namespace shared30f
{
    internal class ByteBuffer
	{
		/// <summary>
		/// May be longer than length, so bytes past length are leftovers and not content.
		/// </summary>
		private byte[] buffer;
		private int length;
		/// <summary>
		/// A value of -1 means no fixed size; otherwise Clear shrinks a grown array back to this
		/// size.
		/// </summary>
		private int initialCapacity;
		private bool traceGrowth;
		/// <summary>
		/// Its X starts as "utf-8", SetEncoding replaces it, and Set(string), Append(string) and
		/// GetString pass it on.
		/// </summary>
		private je.hl encodingHolder;

		public void SetTraceGrowth(bool enabled) {
			traceGrowth = enabled;
		}
		public ByteBuffer()
		{
			this.encodingHolder = new je.hl();
			this.encodingHolder.X = ((System.IComparable) "utf-8") as string;
			this.traceGrowth = false;
			this.buffer = new byte[256];
			this.initialCapacity = -1;
		}
		public ByteBuffer(string text)
			: this(IQY.db(text))
		{
		}
		public ByteBuffer(byte[] data)
			: this(data, 0, data.Length)
		{
		}
		public ByteBuffer(byte[] data, int offset, int count)
		{
			this.encodingHolder = new je.hl();
			this.encodingHolder.X = ((System.ICloneable) "utf-8") as string;
			this.traceGrowth = false;
			this.buffer = new byte[256];
			this.initialCapacity = -1;
			// With the 256-byte array just made, Set reuses it when count is below 256 and
			// replaces it otherwise.
			this.Set(data, offset, count);
		}
		public ByteBuffer(int capacity)
		{
			this.encodingHolder = new je.hl();
			this.encodingHolder.X = (string) ((System.Collections.Generic.IEnumerable<char>) "utf-8");
			this.traceGrowth = false;
			this.buffer = new byte[capacity];
			this.initialCapacity = capacity;
		}
		public ByteBuffer SetEncoding(string encoding)
		{
			this.encodingHolder.X = (string) ((System.IComparable<string>) encoding);
			return this;
		}
		public void Clear()
		{
			this.length = 0;
			// Only the capacity constructor sets initialCapacity, so only such buffers reallocate
			// here; length 0 alone empties the others.
			if (this.initialCapacity != -1 && this.buffer.Length != this.initialCapacity) {
				this.buffer = new byte[this.initialCapacity];
			}
		}
		public ByteBuffer Set(byte[] data, int offset, int count)
		{
			// The test is strict: with a 256-byte array, count 256 takes the else branch and gets
			// an exactly sized array from SubArray.
			if (this.buffer.Length > count) {
				GI.Q(data, offset, this.buffer, 0, count);
			} else {
				this.buffer = ByteBuffer.SubArray(data, offset, count);
			}
			this.length = count;
			return this;
		}
		public ByteBuffer Set(byte[] data, int count)
		{
			return (ByteBuffer)this.Set(data, 0, count);
		}
		public ByteBuffer Set(byte[] data)
		{
			return (ByteBuffer)this.Set(data, data.Length);
		}
		public ByteBuffer Set(string text)
		{
			return (ByteBuffer)this.Set(IQY.mc(text, this.encodingHolder.X));
		}
		public ByteBuffer Write(byte[] data)
		{
			// An empty buffer takes Set, which can reuse or replace the array; otherwise the bytes
			// go after the current content.
			return ((this.length != 0) ? this.Append(data) : ((ByteBuffer)this.Set(data))) as ByteBuffer;
		}
		public ByteBuffer Write(byte[] data, int start, int end)
		{
			// end is exclusive, so Set receives end - start as its count.
			return ((this.length != 0) ? ((ByteBuffer)this.Append(data, start, end)) : ((ByteBuffer)this.Set(data, start, end - start))) as ByteBuffer;
		}
		public ByteBuffer Append(ByteBuffer other)
		{
			this.Append(other.ToArray());
			return this;
		}
		public ByteBuffer Append(string text)
		{
			return (ByteBuffer)this.Append(IQY.mc(text, this.encodingHolder.X));
		}
		public ByteBuffer Append(byte[] data)
		{
			return this.Append(data, 0, data.Length) as ByteBuffer;
		}
		public ByteBuffer Append(byte[] data, int start, int end)
		{
			// A null array is ignored, and end is exclusive: start 2 and end 5 add three bytes.
			if (data != null) {
				int num = end - start;
				this.EnsureCapacity(num);
				GI.Q(data, start, this.buffer, this.length, num);
				this.length += num;
			}
			return this;
		}
		public ByteBuffer Append(byte value)
		{
			this.EnsureCapacity(1);
			this.buffer[this.length++] = value;
			return this;
		}
		public ByteBuffer Remove(int start, int end)
		{
			// Invalid or empty ranges do nothing. On length 8, Remove(2, 5) passes the 3-byte tail
			// at 5 to GI.Q with destination 2, leaving length 5.
			if (start >= 0 && start < end && end <= this.length) {
				GI.Q(this.buffer, end, this.buffer, start, this.length - end);
				this.length -= end - start;
			}
			return this;
		}
		public ByteBuffer RemoveFrom(int start)
		{
			return (ByteBuffer)this.Remove(start, this.length);
		}
		public ByteBuffer Replace(byte[] oldValue, byte[] newValue, int start)
		{
			if (start >= 0 && start < this.length) {
				while (true) {
					// An empty oldValue makes IndexOf return -1, which ends the loop at once.
					int num = this.IndexOf(oldValue, start);
					if (num == -1) {
						break;
					}
					int num2 = num + oldValue.Length;
					int num3 = num + newValue.Length;
					// Worked case: a 2-byte oldValue found at 4 with a 3-byte newValue gives num2
					// 6, num3 7 and a growth of 1; when newValue is shorter this is negative and
					// EnsureCapacity leaves the array alone.
					int num4 = num3 - num2;
					this.EnsureCapacity(num4);
					GI.Q(this.buffer, num2, this.buffer, num3, this.length - num2);
					GI.Q(newValue, 0, this.buffer, num, newValue.Length);
					// Searching resumes after the inserted bytes, so a newValue that contains
					// oldValue is not matched again.
					start = num + newValue.Length;
					this.length += num4;
				}
			}
			return this;
		}
		public ByteBuffer Replace(byte[] oldValue, byte[] newValue)
		{
			return (ByteBuffer)this.Replace(oldValue, newValue, 0);
		}
		private void EnsureCapacity(int extra)
		{
			int num = this.length + extra;
			if (this.buffer.Length < num) {
				// Growth adds a quarter of the needed size: length 200 plus 100 extra needs 300
				// and gets an array of 375.
				byte[] array = new byte[num + num / 4];
				GI.Q(this.buffer, 0, array, 0, this.length);
				this.buffer = array;
				if (this.traceGrowth) {
					oP.o('Ť', 'Ő');
				}
			}
		}
		public static bool StartsWith(byte[] data, byte[] prefix)
		{
			if (data.Length < prefix.Length) {
				return false;
			}
			for (int i = 0; i < prefix.Length; i++) {
				if (data[i] != prefix[i]) {
					return false;
				}
			}
			return true;
		}
		public static bool EndsWith(byte[] data, byte[] suffix)
		{
			if (data.Length < suffix.Length) {
				return false;
			}
			// i counts back from the last byte, so data[data.Length - i] lines up with
			// suffix[suffix.Length - i].
			for (int i = 1; i <= suffix.Length; i++) {
				if (data[data.Length - i] != suffix[suffix.Length - i]) {
					return false;
				}
			}
			return true;
		}
		public static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			return ByteBuffer.IndexOf(data, pattern, start, data.Length);
		}
		public static int IndexOf(byte[] data, byte[] pattern, int start, int end)
		{
			// end is exclusive, and num is one past the last position where the pattern still
			// fits: end 10 with a 3-byte pattern tries starts 0 through 7.
			int num = end - pattern.Length + 1;
			if (pattern.Length == 0 || num < 0) {
				return -1;
			}
			for (byte b2 = pattern[0]; start < num; start++) {
				if (data[start] == b2) {
					int i;
					for (i = 1; i < pattern.Length; i++) {
						if (data[start + i] != pattern[i]) {
							break;
						}
					}
					if (i == pattern.Length) {
						return start;
					}
				}
			}
			return -1;
		}
		public static int IndexOf(byte[] data, byte[] pattern)
		{
			return ByteBuffer.IndexOf(data, pattern, 0, data.Length);
		}
		public int IndexOf(byte[] pattern, int start)
		{
			// Bounded by length so leftover bytes past the content are never matched.
			return ByteBuffer.IndexOf(this.buffer, pattern, start, this.length);
		}
		public int IndexOf(byte[] pattern, int start, int end)
		{
			// Unlike the overload above, end is used as given and is not limited to length.
			return ByteBuffer.IndexOf(this.buffer, pattern, start, end);
		}
		public int IndexOf(byte[] pattern)
		{
			return ByteBuffer.IndexOf(this.buffer, pattern, 0, this.length);
		}
		public static int LastIndexOf(byte[] data, byte[] pattern, int start, int stop)
		{
			// start is the last byte a match may end on, and it is moved back to the last start
			// that fits: start 9 with a 3-byte pattern first tries 7. stop is exclusive, so -1
			// searches down to index 0.
			start -= pattern.Length - 1;
			if (start < 0) {
				return -1;
			}
			byte b2 = pattern[0];
			for (int i = start; i > stop; i--) {
				if (data[i] == b2) {
					int j;
					for (j = 1; j < pattern.Length; j++) {
						if (data[i + j] != pattern[j]) {
							break;
						}
					}
					if (j == pattern.Length) {
						return i;
					}
				}
			}
			return -1;
		}
		public static int LastIndexOf(byte[] data, byte[] pattern)
		{
			return ByteBuffer.LastIndexOf(data, pattern, data.Length - 1, -1);
		}
		public int LastIndexOf(byte[] pattern, int start)
		{
			// start is not limited to length here.
			return ByteBuffer.LastIndexOf(this.buffer, pattern, start, -1);
		}
		public int LastIndexOf(byte[] pattern)
		{
			return ByteBuffer.LastIndexOf(this.buffer, pattern, this.length - 1, -1);
		}
		public byte ByteAt(int index)
		{
			return this.buffer[index];
		}
		public byte[] ToArray()
		{
			byte[] array = new byte[this.length];
			GI.Q(this.buffer, 0, array, 0, this.length);
			return array;
		}
		public byte[] ToArray(int start, int end)
		{
			byte[] array = new byte[end - start];
			GI.Q(this.buffer, start, array, 0, end - start);
			return array;
		}
		public byte[] ToArray(int start)
		{
			return this.ToArray(start, this.length);
		}
		public int GetLength()
		{
			return this.length;
		}
		public byte[] GetBuffer()
		{
			// The live array itself, not a sized copy; only the first GetLength() bytes are
			// content.
			return this.buffer;
		}
		public static bool AreEqual(byte[] first, byte[] second)
		{
			// Two nulls compare as unequal.
			if (first == null || second == null || first.Length != second.Length) {
				return false;
			}
			for (int i = 0; i < first.Length; i++) {
				if (first[i] != second[i]) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Both arrays must hold at least count bytes after the offsets.
		/// Negative offsets count as 0.
		/// </summary>
		public static bool AreEqual(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
		{
			if (first == null || second == null) {
				return false;
			}
			if (firstOffset < 0) {
				firstOffset = 0;
			}
			if (secondOffset < 0) {
				secondOffset = 0;
			}
			// Too few bytes after either offset gives false instead of an out-of-range read.
			if (first.Length - firstOffset < count || second.Length - secondOffset < count) {
				return false;
			}
			for (int i = 0; i < count; i++) {
				if (first[firstOffset + i] != second[secondOffset + i]) {
					return false;
				}
			}
			return true;
		}
		public static int FindIndex(byte[] value, byte[][] candidates)
		{
			// Returns the first matching candidate's index, or -1; null entries never match.
			for (int i = 0; i < candidates.Length; i++) {
				if (ByteBuffer.AreEqual(value, candidates[i])) {
					return i;
				}
			}
			return -1;
		}
		public static byte[] SubArray(byte[] data, int offset, int count) {
			if (data == null) {
				return ByteBuffer.Empty;
			} else {
				// The range is clamped rather than rejected: offset 8 and count 5 on 10 bytes
				// yield 2 bytes.
				if (offset < 0) {
					offset = 0;
				} else {
					if (offset > data.Length) {
						offset = data.Length;
					}
				}
				if (count < 0) {
					count = 0;
				}
				if (offset + count > data.Length) {
					count = data.Length - offset;
				}
				return ByteBuffer.CopyRange(data, offset, count);
			}
		}
		private static byte[] CopyRange(byte[] data, int offset, int count) {
			return GI.Q<System.Array>(data, offset, new byte[count], 0, count) as byte[];
		}
		public string TakeString()
		{
			if (this.length == 0) {
				return "";
			}
			int num = 0;
			int num2 = 0;
			// Walks back from the last byte while bytes have the high bit set, stopping at a plain
			// ASCII byte or at the first byte matching a lead mask, which marks where the trailing
			// sequence starts.
			do {
				byte b = this.buffer[this.length - 1 - num];
				if ((b & 128) == 0) {
					break;
				}
				bool flag = false;
				for (int i = ByteBuffer.leadByteMasks.Length; i > 0; i--) {
					if ((b & ByteBuffer.leadByteMasks[i - 1]) == ByteBuffer.leadByteMasks[i - 1]) {
						// i is the mask's 1-based position, which equals the continuation bytes
						// that lead expects. For trailing bytes E2 82, 82 matches no mask, then E2
						// at num 1 matches 224 with i 2, so 2 - 1 is not zero and num2 becomes 2
						// and both bytes are held back.
						num2 = ((i - num == 0) ? 0 : (num + 1));
						flag = true;
						break;
					}
				}
				if (flag) {
					break;
				}
			} while (++num < this.length);
			// Uses the literal "utf-8", not encodingHolder.X.
			string result = IQY.F(this.buffer, 0, this.length - num2, "utf-8") as string;
			// The held-back bytes move to the front. If every byte is held back, start equals end
			// and Remove leaves the buffer unchanged.
			this.Remove(0, this.length - num2);
			return result;
		}
		public string ToDecodedString()
		{
			// Covers bytes 0 to length and does not pass encodingHolder.X.
			return BX.o<Encoding>(Range.j('Ī', 'Ź'), this.buffer, 0, this.length, 'w', 123) as string;
		}
		public string GetString(int start, int end)
		{
			return IQY.F(this.buffer, start, end - start, this.encodingHolder.X) as string;
		}
		public string GetString()
		{
			return IQY.F(this.buffer, 0, this.length, this.encodingHolder.X) as string;
		}
		public static byte[] Empty = new byte[0];
		/// <summary>
		/// Lead-byte prefixes for UTF-8 sequences of two to six bytes; a continuation byte
		/// (10xxxxxx) matches none of them.
		/// </summary>
		private static byte[] leadByteMasks = new byte[]
		{
			192,
			224,
			240,
			248,
			252
		};
	}
}
