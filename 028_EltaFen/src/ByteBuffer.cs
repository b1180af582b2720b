/// <summary>
/// A growable byte buffer that keeps a backing array larger than its logical length, adding bytes
/// at the end and enlarging the array by a quarter over what is needed when it runs out. Every
/// mutating method returns the same instance, so calls can be chained. Text goes in and out through
/// TextCodec using an encoding name that WithEncoding can change. Searches, slices and copies on
/// the instance are bounded by the logical length rather than the array size. Static helpers search
/// and compare plain byte arrays, and the instance searches are built on the same helpers.
/// </summary>
internal sealed class ByteBuffer {
	private int reserved;
	private string encodingName;
	/// <summary>
	/// Holds -1 unless the capacity constructor set it; Reset uses it to decide whether to shrink
	/// the array back.
	/// </summary>
	private int initialCapacity;
	private BufferStorage storage;
	
	public void SetFixed(bool value) {
		this.storage.X = value;
	}
	
	internal ByteBuffer() {
		this.storage = new BufferStorage();
		// Starts with a 256-byte array and no remembered capacity, so Reset keeps whatever array
		// growth has produced.
		this.encodingName = BuilderCharsAppender.K<System.Text.Encoding>(TextCodec.GetDefaultEncoding(),543,564);
		bool isFixed = false;
		this.storage.X = isFixed;
		this.storage.a = new byte[256] as byte[];
		this.initialCapacity = -1;
	}
	
	internal ByteBuffer(string text) :
		this(TextCodec.EncodeDefault(text)) {
	}
	
	internal ByteBuffer(byte[] data) :
		this(data, 0, data.Length) {
	}
	
	/// <summary>
	/// No array is allocated here; Assign finds the array null and so takes its bytes from
	/// TextCodec.SafeSubArray.
	/// </summary>
	internal ByteBuffer(byte[] data, int offset, int count) {
		this.storage = new BufferStorage();
		this.encodingName = BuilderCharsAppender.K<System.Text.Encoding>(TextCodec.GetDefaultEncoding(),888,851);
		bool isFixed = false;
		this.storage.X = isFixed;
		this.initialCapacity = -1;
		this.Assign(data, offset, count);
	}
	
	internal ByteBuffer(int capacity) {
		this.storage = new BufferStorage();
		this.encodingName = BuilderCharsAppender.K<System.Text.Encoding>(TextCodec.GetDefaultEncoding(),947,920);
		bool isFixed = false;
		this.storage.X = isFixed;
		this.storage.a = new byte[capacity] as byte[];
		this.initialCapacity = capacity;
	}
	
	/// <summary>
	/// The name is used by AssignText, AppendText, GetSubstring and GetText, but not by GetString.
	/// </summary>
	internal ByteBuffer WithEncoding(string encoding) {
		this.encodingName = encoding;
		return this as ByteBuffer;
	}
	
	/// <summary>
	/// Sets the length to zero without clearing bytes. The array is replaced only when the capacity
	/// constructor was used and growth has changed its size, e.g. capacity 64 grown to 100 goes
	/// back to a fresh 64-byte array.
	/// </summary>
	internal void Reset() {
		bool keepArray;
		int length = 0;
		this.storage.D = length;
		keepArray = this.initialCapacity == -1 || this.storage.a.Length == this.initialCapacity;
		if (!keepArray) {
			this.storage.a = (byte[])new byte[this.initialCapacity];
		}
	}
	
	/// <summary>
	/// Overwrites the contents from index 0. The existing array is reused only when it is strictly
	/// longer than count; a count equal to its size also takes a new array.
	/// </summary>
	internal ByteBuffer Assign(byte[] data, int offset, int count) {
		object result;
		bool reallocate = this.storage.a == null || !(this.storage.a.Length > count);
		object copy;
		if (!reallocate) {
			ArrayCopier.C(data, offset, this.storage.a, 0, count);
		} else {
			copy = TextCodec.SafeSubArray(data, offset, count);
			this.storage.a = copy as byte[];
		}
		this.storage.D = count;
		result = this;
		return (ByteBuffer)result;
	}
	
	internal ByteBuffer AssignLength(byte[] data, int count) {
		object result = this.Assign(data, 0, count);
		return (ByteBuffer)result;
	}
	
	internal ByteBuffer AssignAll(byte[] data) {
		return this.AssignLength(data, data.Length) as ByteBuffer;
	}
	
	internal ByteBuffer AssignText(string text) {
		return this.AssignAll(TextCodec.EncodeWithName(text, this.encodingName)) as ByteBuffer;
	}
	
	/// <summary>
	/// Replaces the contents when the buffer is empty and appends otherwise.
	/// </summary>
	internal ByteBuffer SetContents(byte[] data) {
		object result = this.storage.D == 0 ? this.AssignAll(data) : this.Append(data);
		return result as ByteBuffer;
	}
	
	internal ByteBuffer SetRange(byte[] data, int offset, int count) {
		// AppendRange takes an end index, not a count, so offset + count is passed.
		object result = this.storage.D == 0 ? this.Assign(data, offset, count) : this.AppendRange(data, offset, offset + count);
		return result as ByteBuffer;
	}
	
	internal ByteBuffer AppendBuffer(ByteBuffer other) {
		this.Append(other.ToArray());
		return this as ByteBuffer;
	}
	
	internal ByteBuffer AppendText(string text) {
		object result = this.Append(TextCodec.EncodeWithName(text, this.encodingName));
		return result as ByteBuffer;
	}
	
	internal ByteBuffer Append(byte[] data) {
		object result = this.AppendRange(data, 0, data.Length);
		return (ByteBuffer)result;
	}
	
	/// <summary>
	/// A null array leaves the buffer unchanged. end is exclusive; capacity is ensured before
	/// copying so the write at the current length fits.
	/// </summary>
	internal ByteBuffer AppendRange(byte[] data, int start, int end) {
		int count;
		object result;
		bool hasData = data != null;
		if (!hasData) {
			result = this;
			return result as ByteBuffer;
		}
		
		count = end - start;
		EnsureCapacity(count);
		ArrayCopier.C(data, start, this.storage.a, this.storage.D, count);
		this.storage.D += count;
		result = this;
		return result as ByteBuffer;
	}
	
	internal ByteBuffer AppendInt32(int value) {
		object result = this.Append(TextCodec.IntToMinimalBytes(value));
		return result as ByteBuffer;
	}
	
	internal ByteBuffer AppendPair(int value, int length) {
		return this.Append(TextCodec.IntToBytesBigEndian(value, length)) as ByteBuffer;
	}
	
	internal ByteBuffer AppendInt64(long value) {
		object result = this.Append(TextCodec.LongToBytes(value, 8));
		return (ByteBuffer)result;
	}
	
	private ByteBuffer AppendUInt32(uint value) {
		return this.Append(TextCodec.IntToMinimalBytes((int)value)) as ByteBuffer;
	}
	
	internal ByteBuffer AppendByte(byte value) {
		EnsureCapacity(1);
		this.storage.a[this.storage.D++] = value;
		return this as ByteBuffer;
	}
	
	/// <summary>
	/// Removes bytes start to end (exclusive) by moving the tail left, e.g. length 10 and
	/// RemoveRange(2, 5) moves 5 bytes from index 5 to 2 and leaves length 7. Out-of-range or empty
	/// ranges are ignored silently.
	/// </summary>
	internal ByteBuffer RemoveRange(int start, int end) {
		object result;
		bool invalid = 0 > start || start >= end || end > this.storage.D;
		if (!invalid) {
			ArrayCopier.C(this.storage.a, end, this.storage.a, start, this.storage.D - end);
			this.storage.D -= end - start;
		}
		result = this;
		return (ByteBuffer)result;
	}
	
	internal ByteBuffer RemoveFrom(int start) {
		return this.RemoveRange(start, this.storage.D) as ByteBuffer;
	}
	
	/// <summary>
	/// Replaces each match from start onward. A start outside the current length does nothing, and
	/// an empty oldBytes finds no match, so the loop ends at once.
	/// </summary>
	internal ByteBuffer ReplaceAll(byte[] oldBytes, byte[] newBytes, int start) {
		int index;
		int oldEnd;
		int newEnd;
		int delta;
		object result;
		bool flag = 0 > start || !(start < this.storage.D);
		if (!flag) {
			while (true) {
				index = this.IndexOfFrom(oldBytes, start);
				flag = !(index == -1);
				if (!flag) {
					break;
				}
				
				// E.g. a 2-byte match at 4 replaced by 3 bytes in a 10-byte buffer: oldEnd 6,
				// newEnd 7, delta 1; the 4-byte tail moves from 6 to 7 and the length becomes 11.
				// A negative delta moves the tail left instead.
				oldEnd = index + oldBytes.Length;
				newEnd = index + newBytes.Length;
				delta = newEnd - oldEnd;
				EnsureCapacity(delta);
				// The tail must move before the new bytes are written, or a longer replacement
				// would overwrite bytes that have not moved yet.
				ArrayCopier.C(this.storage.a, oldEnd, this.storage.a, newEnd, this.storage.D - oldEnd);
				ArrayCopier.C(newBytes, 0, this.storage.a, index, newBytes.Length);
				// Searching resumes after the inserted bytes, so a replacement that contains
				// oldBytes is not matched again.
				start = index + newBytes.Length;
				this.storage.D += delta;
			}
		}
		result = this;
		return (ByteBuffer)result;
	}
	
	internal ByteBuffer Replace(byte[] oldBytes, byte[] newBytes) {
		object result = this.ReplaceAll(oldBytes, newBytes, 0);
		return (ByteBuffer)result;
	}
	
	/// <summary>
	/// When length + extra exceeds the array, a new array of required + required / 4 is made, e.g.
	/// length 250 and extra 10 give 260 and an array of 325. Only the bytes in use are copied.
	/// </summary>
	private void EnsureCapacity(int extra) {
		int required = this.storage.D + extra;
		object grown;
		bool flag = this.storage.a.Length >= required;
		if (!flag) {
			grown = new byte[required + required / 4];
			ArrayCopier.C(this.storage.a, 0, (byte[])grown, 0, this.storage.D);
			this.storage.a = grown as byte[];
			// After growth, a further call is made only when SetFixed(true) was called.
			flag = !this.storage.X;
			if (!flag) {
				MelmeTro.BeldeVio.ListFormatters.W(403,448);
			}
		}
	}
	
	/// <summary>
	/// An empty prefix matches any array.
	/// </summary>
	internal static bool StartsWith(byte[] data, byte[] prefix) {
		int i;
		bool result;
		bool flag = data.Length >= prefix.Length;
		if (!flag) {
			result = false;
			return result;
		}
		
		i = 0;
		while (true) {
			flag = i >= prefix.Length;
			if (flag) {
				break;
			}
			
			flag = data[i] != prefix[i];
			if (!flag) {
				i++;
				continue;
			}
			result = false;
			return result;
		}
		result = true;
		return result;
	}
	
	/// <summary>
	/// Compares from the last byte backward, with i counting positions from the end.
	/// </summary>
	internal static bool EndsWith(byte[] data, byte[] suffix) {
		int i;
		bool result;
		bool flag = data.Length >= suffix.Length;
		if (!flag) {
			result = false;
			return result;
		}
		
		i = 1;
		while (true) {
			flag = i > suffix.Length;
			if (flag) {
				break;
			}
			
			flag = data[data.Length - i] != suffix[suffix.Length - i];
			if (!flag) {
				i++;
				continue;
			}
			result = false;
			return result;
		}
		result = true;
		return result;
	}
	
	internal static int IndexOf(byte[] data, byte[] pattern, int start) {
		int index = ByteBuffer.SearchForward(data, pattern, start, data.Length);
		return index;
	}
	
	/// <summary>
	/// Returns the first index at or after start where the whole pattern fits before end. limit is
	/// one past the last possible start, e.g. end 10 and a 3-byte pattern give limit 8, so the last
	/// try is index 7 covering 7 to 9. An empty pattern gives -1.
	/// </summary>
	internal static int SearchForward(byte[] data, byte[] pattern, int start, int end) {
		int limit = end - pattern.Length + 1;
		bool empty = pattern.Length == 0 || limit < 0;
		if (empty) {
			return -1;
		}
		
		byte first = pattern[0];
		for (int position = start; position < limit; position++) {
			if (data[position] != first) {
				continue;
			}
			int matched = 1;
			while (matched < pattern.Length && data[position + matched] == pattern[matched]) {
				matched++;
			}
			if (matched == pattern.Length) {
				return position;
			}
		}
		return -1;
	}
	
	internal static int IndexOfBytes(byte[] data, byte[] pattern) {
		int index = ByteBuffer.SearchForward(data, pattern, 0, data.Length);
		return index;
	}
	
	/// <summary>
	/// Bounded by the length, so bytes beyond it in the backing array are never matched.
	/// </summary>
	internal int IndexOfFrom(byte[] pattern, int start) {
		int index = ByteBuffer.SearchForward(this.storage.a, pattern, start, this.storage.D);
		return index;
	}
	
	internal int IndexOfRange(byte[] pattern, int start, int end) {
		int index = ByteBuffer.SearchForward(this.storage.a, pattern, start, end);
		return index;
	}
	
	internal int FindIndex(byte[] pattern) {
		int index = ByteBuffer.SearchForward(this.storage.a, pattern, 0, this.storage.D);
		return index;
	}
	
	/// <summary>
	/// last is the last index a match may cover; it is moved back so the pattern fits, e.g. last 9
	/// and a 3-byte pattern start at 7. Positions are tried down to stop, exclusive, so a stop of
	/// -1 includes index 0.
	/// </summary>
	internal static int SearchBackward(byte[] data, byte[] pattern, int last, int stop) {
		last -= pattern.Length - 1;
		if (last < 0) {
			return -1;
		}
		
		byte first = pattern[0];
		for (int position = last; position > stop; position--) {
			if (data[position] != first) {
				continue;
			}
			int matched = 1;
			while (matched < pattern.Length && data[position + matched] == pattern[matched]) {
				matched++;
			}
			if (matched == pattern.Length) {
				return position;
			}
		}
		return -1;
	}
	
	internal static int LastIndexOf(byte[] data, byte[] pattern) {
		int index = ByteBuffer.SearchBackward(data, pattern, data.Length - 1, -1);
		return index;
	}
	
	internal int LastIndexOfFrom(byte[] pattern, int last) {
		int index = ByteBuffer.SearchBackward(this.storage.a, pattern, last, -1);
		return index;
	}
	
	internal int LastIndexOfBytes(byte[] pattern) {
		int index = ByteBuffer.SearchBackward(this.storage.a, pattern, this.storage.D - 1, -1);
		return index;
	}
	
	internal byte ByteAt(int index) {
		return this.storage.a[index];
	}
	
	/// <summary>
	/// Returns a new array of exactly the current length.
	/// </summary>
	internal byte[] ToArray() {
		byte[] copy = (byte[])new byte[this.storage.D];
		ArrayCopier.C(this.storage.a, 0, copy, 0, this.storage.D);
		return (byte[])copy;
	}
	
	/// <summary>
	/// end is exclusive; the result is a new array.
	/// </summary>
	internal byte[] Slice(int start, int end) {
		object copy = new byte[end - start];
		ArrayCopier.C(this.storage.a, start, (byte[])copy, 0, end - start);
		return (byte[])copy;
	}
	
	internal byte[] SliceFrom(int start) {
		object copy = this.Slice(start, this.storage.D);
		return (byte[])copy;
	}
	
	internal int GetLength() {
		int length = this.storage.D;
		return length;
	}
	
	/// <summary>
	/// Returns the live backing array, which may be longer than the length and is replaced by
	/// growth or Assign, so a reference kept across those calls can go stale.
	/// </summary>
	internal byte[] GetArray() {
		return this.storage.a;
	}
	
	/// <summary>
	/// A null on either side gives false, even when both are null.
	/// </summary>
	internal static bool BytesEqual(byte[] first, byte[] second) {
		int i;
		bool result;
		bool flag = first == null;
		if (!flag) {
			flag = second == null;
		}
		if (flag) {
			result = false;
			return result;
		}
		
		flag = first.Length == second.Length;
		if (!flag) {
			result = false;
			return result;
		}
		
		i = 0;
		while (true) {
			flag = i >= first.Length;
			if (flag) {
				break;
			}
			
			flag = first[i] != second[i];
			if (!flag) {
				i++;
				continue;
			}
			result = false;
			return result;
		}
		result = true;
		return result;
	}
	
	/// <summary>
	/// Negative offsets are treated as 0. Both arrays must have at least count bytes after their
	/// offsets, else the result is false.
	/// </summary>
	internal static bool MatchAt(byte[] first, int firstOffset, byte[] second, int secondOffset, int count) {
		int i;
		bool result;
		// A null array gives false; a count of zero or less gives true once the other checks pass.
		bool flag = first == null;
		if (!flag) {
			flag = second == null;
		}
		if (flag) {
			result = false;
			return result;
		}
		
		flag = firstOffset >= 0;
		if (!flag) {
			firstOffset = 0;
		}
		flag = secondOffset >= 0;
		if (!flag) {
			secondOffset = 0;
		}
		flag = first.Length - firstOffset < count || second.Length - secondOffset < count;
		if (flag) {
			result = false;
			return result;
		}
		
		i = 0;
		while (true) {
			flag = i >= count;
			if (flag) {
				break;
			}
			
			flag = first[firstOffset + i] != second[secondOffset + i];
			if (!flag) {
				i++;
				continue;
			}
			result = false;
			return result;
		}
		result = true;
		return result;
	}
	
	/// <summary>
	/// Returns the index of the first candidate whose bytes equal all of data; it does not search
	/// inside data.
	/// </summary>
	internal static int IndexOfAny(byte[] data, byte[][] candidates) {
		int i = 0;
		int result;
		while (true) {
			bool flag = i >= candidates.Length;
			if (flag) {
				break;
			}
			
			flag = !ByteBuffer.BytesEqual(data, candidates[i]);
			if (!flag) {
				result = i;
				return result;
			}
			i++;
		}
		result = -1;
		return result;
	}
	
	/// <summary>
	/// Decodes with TextCodec's default decoding, ignoring the name set by WithEncoding.
	/// </summary>
	public string GetString() {
		return TextCodec.DecodeDefaultRange(this.storage.a, 0, this.storage.D) as string;
	}
	
	/// <summary>
	/// end is exclusive and the decoding uses the encoding name.
	/// </summary>
	public string GetSubstring(int start, int end) {
		return (string)TextCodec.DecodeWithNamedEncoding(this.storage.a, start, end - start, this.encodingName);
	}
	
	public string GetText() {
		System.IEquatable<string> text = TextCodec.DecodeWithNamedEncoding(this.storage.a, 0, this.storage.D, this.encodingName);
		return text as string;
	}
	
	/// <summary>
	/// Only declares an offset, a limit and a source; ByteBuffer itself neither reads nor writes
	/// it.
	/// </summary>
	internal sealed class BufferState {
		internal int Offset;
		internal int Limit;
		internal BufferSource Source;
		
		internal BufferState() {
		}
	}
}
