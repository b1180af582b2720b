using System.Text;

using MelmeTro.FeedOps.Join;

namespace shared30w {
	/// <summary>
	/// ByteBuffer class
	/// </summary>
	internal sealed class ByteBuffer {
		private byte[] bufferData;
		private int length;
		private StreamJoinState sizing;
		private string encoding = ResourceLookup.X<Encoding>(DataConverter.GetDefaultEncoding(), 434, 487);
		private bool debug = false;

		#region Constructors

		/// <summary>
		/// Initializes an instance of the ByteBuffer class
		/// </summary>
		internal ByteBuffer() {
			this.bufferData = new byte[256];
			// -1 marks that Reset should keep whatever array the buffer currently has.
			this.sizing.i = -1;
		}

		/// <summary>
		/// Initializes an instance of the ByteBuffer class
		/// </summary>
		internal ByteBuffer(string input) : this(DataConverter.GetDefaultBytes(input)) {
		}

		/// <summary>
		/// Initializes an instance of the ByteBuffer class
		/// </summary>
		internal ByteBuffer(byte[] bufferdata) : this(bufferdata, 0, bufferdata.Length) {
		}

		/// <summary>
		/// Initializes an instance of the ByteBuffer class
		/// </summary>
		internal ByteBuffer(byte[] bufferdata, int startpos, int length) {
			this.encoding = ResourceLookup.X<Encoding>(DataConverter.GetDefaultEncoding(), 12, 89);
			this.debug = false;
			this.sizing.i = -1;
			Assign(bufferdata, startpos, length);
		}

		/// <summary>
		/// Initializes an instance of the ByteBuffer class
		/// </summary>
		internal ByteBuffer(int bufferlength) {
			this.encoding = ResourceLookup.X<Encoding>(DataConverter.GetDefaultEncoding(), 677, 752);
			this.debug = false;
			this.bufferData = new byte[bufferlength];
			// The requested size is remembered so Reset can shrink the array back to it after
			// growth.
			this.sizing.i = bufferlength;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets the flag checked when the buffer is expanded
		/// </summary>
		public void SetFixedSize(bool value) {
			this.debug = value;
		}

		/// <summary>
		/// Sets the encoding used for text conversion
		/// </summary>
		internal ByteBuffer SetEncoding(string encoding) {
			this.encoding = encoding;
			return this;
		}

		/// <summary>
		/// Clear the current buffer
		/// </summary>
		internal void Reset() {
			this.length = 0;
			// A sizing value of -1 means no initial size was requested, so the current array is
			// kept. Otherwise the array is restored to the size given to the int constructor.
			if (this.sizing.i != -1 && this.bufferData.Length != this.sizing.i) {
				this.bufferData = new byte[this.sizing.i];
			}
		}

		/// <summary>
		/// Write bytes from a buffer to the ByteBuffer buffer
		/// </summary>
		internal ByteBuffer Assign(byte[] data, int start, int length) {
			// The existing array is reused only when it is strictly longer than the incoming data.
			// Otherwise it is replaced by a new array from CopyBytesSafe.
			if (null != this.bufferData && this.bufferData.Length > length) {
				ArrayCopier.b(data, start, this.bufferData, 0, length);
			} else {
				this.bufferData = DataConverter.CopyBytesSafe(data, start, length);
			}

			// length is set after the copy. Bytes left in the array past this point are ignored by
			// all length-bounded operations.
			this.length = length;
			return this;
		}

		/// <summary>
		/// Write bytes from a buffer to the ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AssignPrefix(byte[] data, int length) {
			return Assign(data, 0, length);
		}

		/// <summary>
		/// Write bytes from a buffer to the ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AssignAll(byte[] data) {
			return AssignPrefix(data, data.Length);
		}

		/// <summary>
		/// Write a string to the ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AssignText(string data) {
			return this.AssignAll(DataConverter.GetBytesWithEncoding(data, this.encoding));
		}

		/// <summary>
		/// Add data to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer Replace(byte[] data) {
			// An empty buffer takes the data through AssignAll, which may reuse or replace the
			// array. A non-empty buffer appends the data.
			return (0 == this.length) ? AssignAll(data) : AppendBytes(data);
		}

		/// <summary>
		/// Add bytes from a buffer to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendRange(byte[] data, int start, int length) {
			return (0 == this.length) ? Assign(data, start, length) : AppendSegment(data, start, start + length);
		}

		/// <summary>
		/// Add a ByteBuffer to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendBuffer(ByteBuffer data) {
			AppendBytes(data.ToArray());
			return this;
		}

		/// <summary>
		/// Add a string to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendText(string data) {
			return AppendBytes(DataConverter.GetBytesWithEncoding(data, this.encoding));
		}

		/// <summary>
		/// Add a byte array to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendBytes(byte[] data) {
			return AppendSegment(data, 0, data.Length);
		}

		/// <summary>
		/// Add bytes from a buffer to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendSegment(byte[] data, int start, int length) {
			if (null != data) {
				int len = length - start;
				EnsureBufferSize(len);
				ArrayCopier.b(data, start, this.bufferData, this.length, len);
				this.length += len;
			}
			return this;
		}

		/// <summary>
		/// Add an integer value to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendInt(int data) {
			return AppendBytes(DataConverter.GetMinimalBytes(data));
		}

		/// <summary>
		/// Add an integer value to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendInts(int data, int maxbytes) {
			return AppendBytes(DataConverter.IntToBytesBigEndian(data, maxbytes));
		}

		/// <summary>
		/// Add a long value to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendInt64(long data) {
			return AppendBytes(DataConverter.ToBytesOfSize(data, 8));
		}

		/// <summary>
		/// Add a byte value to the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer AppendByte(byte data) {
			EnsureBufferSize(1);
			// The capacity is ensured before the write, so the post-increment always indexes
			// inside the array.
			this.bufferData[this.length++] = data;
			return this;
		}

		/// <summary>
		/// Remove a range of data from a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer RemoveRange(int startposition, int endposition) {
			// A range that is reversed, empty or out of bounds is ignored, and the buffer is
			// returned unchanged.
			if (0 <= startposition && startposition < endposition && endposition <= this.length) {
				// The bytes after endposition are shifted left over the removed range. The stale
				// bytes past the new length stay in the array.
				ArrayCopier.b(this.bufferData, endposition, this.bufferData, startposition, this.length - endposition);
				this.length -= (endposition - startposition);
			}
			return this;
		}

		/// <summary>
		/// Remove data from the end of a ByteBuffer buffer
		/// </summary>
		internal ByteBuffer RemoveFrom(int startposition) {
			return this.RemoveRange(startposition, this.length);
		}

		/// <summary>
		/// Replace every occurrence of removebytes with replacebytes
		/// </summary>
		internal ByteBuffer ReplaceFrom(byte[] removebytes, byte[] replacebytes, int startposition) {
			int removelocation;
			// A startposition outside 0 to length - 1 leaves the buffer unchanged, as does an
			// empty buffer.
			if (0 <= startposition && startposition < this.length) {
				while (true) {
					// An empty removebytes makes IndexOfRange return -1, so the loop ends at once
					// and nothing is replaced.
					removelocation = this.FindFrom(removebytes, startposition);
					if (removelocation == -1) {
						break;
					}
					// The tail after the match starts at movepos and is moved to relocate. amount
					// is the net size change, which is negative when the replacement is shorter
					// than the removed bytes.
					int movepos = removelocation + removebytes.Length;
					int relocate = removelocation + replacebytes.Length;
					int amount = relocate - movepos;
					EnsureBufferSize(amount);
					// The tail is moved before the replacement is written. Writing first would
					// overwrite tail bytes when the replacement is longer than the removed bytes.
					ArrayCopier.b(this.bufferData, movepos, this.bufferData, relocate, this.length - movepos);
					ArrayCopier.b(replacebytes, 0, this.bufferData, removelocation, replacebytes.Length);
					// The search resumes after the inserted bytes, so a replacement that itself
					// contains removebytes is not matched again. Without this the loop would never
					// end.
					startposition = removelocation + replacebytes.Length;
					this.length += amount;
				}
			}
			return this;
		}

		/// <summary>
		/// Replace every occurrence of removebytes with replacebytes
		/// </summary>
		internal ByteBuffer ReplaceAll(byte[] removebytes, byte[] replacebytes) {
			return this.ReplaceFrom(removebytes, replacebytes, 0);
		}

		/// <summary>
		/// Expand the buffer if necessary
		/// </summary>
		private void EnsureBufferSize(int bytestoadd) {
			// The target size is the current length plus the bytes to add. A negative bytestoadd,
			// as when ReplaceFrom shrinks the content, never triggers growth.
			int newsize = this.length + bytestoadd;
			if (this.bufferData.Length < newsize) {
				// The new array gets 25% headroom, so repeated appends don't reallocate every
				// time. For example, a 256-byte array holding 256 bytes that receives 1 more byte
				// becomes 257 + 64 = 321 bytes.
				byte[] b = new byte[newsize + newsize / 4];
				// Only the first length bytes are carried over. Anything past length in the old
				// array is dropped.
				ArrayCopier.b(this.bufferData, 0, b, 0, this.length);
				this.bufferData = b;
				// The flag set by SetFixedSize is checked only after the array has already been
				// replaced. The report does not prevent the growth.
				if (this.debug) {
					FailureReporter.c('ɷ', 586);
				}
			}
		}

		/// <summary>
		/// Determine if buffer begins with the specified bytes
		/// </summary>
		internal static bool StartsWith(byte[] buffer, byte[] bytesToFind) {
			// A pattern longer than the array can't match. This also keeps the loop inside the
			// array's bounds.
			if (buffer.Length < bytesToFind.Length) {
				return false;
			}
			for (int i = 0; i < bytesToFind.Length; i++) {
				if (buffer[i] != bytesToFind[i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Determine if buffer ends with the specified bytes
		/// </summary>
		internal static bool EndsWith(byte[] buffer, byte[] bytesToFind) {
			int i;
			if (buffer.Length < bytesToFind.Length) {
				return false;
			}
			int n = buffer.Length;
			// i counts from 1 so that n - i reaches the last element first.
			for (i = 1; i <= bytesToFind.Length; i++) {
				if (buffer[n - i] != bytesToFind[bytesToFind.Length - i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Locates the first occurance of buffer within array
		/// </summary>
		internal static int IndexOfFrom(byte[] array, byte[] buffer, int start) {
			return IndexOfRange(array, buffer, start, array.Length);
		}

		/// <summary>
		/// Locates the first occurance of buffer within a range of array
		/// </summary>
		internal static int IndexOfRange(byte[] array, byte[] buffer, int start, int end) {
			int i = 0;
			// max is the exclusive upper bound for a match start, chosen so the whole pattern fits
			// before end. For example, end 10 and a 3-byte pattern give max 8, so the last
			// candidate is index 7.
			int max = end - buffer.Length + 1;

			// An empty pattern, or a pattern longer than the searched range, returns -1 rather
			// than matching.
			if (buffer.Length == 0 || max < 0) {
				return -1;
			}
			byte b = buffer[0];
			for (i = start; i < max; i++) {
				if (array[i] == b) {
					int y = 1;
					for (; y < buffer.Length; y++) {
						if (array[i + y] != buffer[y]) {
							break;
						}
					}
					if (y == buffer.Length) {
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Locates the first occurance of buffer within array
		/// </summary>
		internal static int IndexOf(byte[] array, byte[] buffer) {
			return IndexOfRange(array, buffer, 0, array.Length);
		}

		/// <summary>
		/// Locates the first occurance of buffer within ByteBuffer
		/// </summary>
		internal int FindFrom(byte[] buffer, int start) {
			return IndexOfRange(this.bufferData, buffer, start, this.length);
		}

		/// <summary>
		/// Locates the first occurance of buffer within ByteBuffer
		/// </summary>
		internal int FindInRange(byte[] buffer, int start, int end) {
			return IndexOfRange(this.bufferData, buffer, start, end);
		}

		/// <summary>
		/// Locates the first occurance of buffer within ByteBuffer
		/// </summary>
		internal int Find(byte[] buffer) {
			return IndexOfRange(this.bufferData, buffer, 0, this.length);
		}

		/// <summary>
		/// Locates the last occurance of buffer within array
		/// </summary>
		internal static int LastIndexOfRange(byte[] array, byte[] buffer, int start, int end) {
			int i = 0;
			// start is moved back so the whole pattern fits at or before the given position. For
			// example, start 9 and a 3-byte pattern give a first candidate of 7.
			start -= buffer.Length - 1;

			byte firstbyte;
			if (start < 0) {
				return -1;
			}
			firstbyte = buffer[0];
			// end is an exclusive lower bound. Passing -1 lets index 0 be checked.
			for (i = start; i > end; i--) {
				if (array[i] == firstbyte) {
					int x = 1;
					for (; x < buffer.Length; x++) {
						if (array[i + x] != buffer[x]) {
							break;
						}
					}
					if (x == buffer.Length) {
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Locate the last position of buffer within array
		/// </summary>
		internal static int LastIndexOf(byte[] array, byte[] buffer) {
			return LastIndexOfRange(array, buffer, array.Length - 1, -1);
		}

		/// <summary>
		/// Locates the last occurance of buffer within ByteBuffer
		/// </summary>
		internal int FindLastFrom(byte[] buffer, int start) {
			return LastIndexOfRange(this.bufferData, buffer, start, -1);
		}

		/// <summary>
		/// Locates the last position of buffer within ByteBuffer
		/// </summary>
		internal int FindLast(byte[] buffer) {
			// The search starts from the last valid byte, so spare capacity past length is never
			// examined.
			return LastIndexOfRange(this.bufferData, buffer, this.length - 1, -1);
		}

		/// <summary>
		/// Gets the byte value found at the specified position
		/// </summary>
		internal byte ByteAt(int pos) {
			byte value = this.bufferData[pos];
			return value;
		}

		/// <summary>
		/// Gets a copy of the data buffer array
		/// </summary>
		internal byte[] ToArray() {
			// The copy is exactly length bytes long, unlike GetBuffer.
			byte[] data = new byte[this.length];
			ArrayCopier.b(this.bufferData, 0, data, 0, this.length);
			return data;
		}

		/// <summary>
		/// Gets a copy of part of the data buffer array
		/// </summary>
		internal byte[] Slice(int start, int end) {
			var value = new byte[end - start];
			ArrayCopier.b(this.bufferData, start, value, 0, end - start);
			return value;
		}

		/// <summary>
		/// Gets a copy of part of the data buffer array
		/// </summary>
		internal byte[] SliceFrom(int start) {
			return Slice(start, this.length);
		}

		/// <summary>
		/// Gets the byte array data length
		/// </summary>
		internal int GetLength() {
			return this.length;
		}

		/// <summary>
		/// Gets the data buffer array
		/// </summary>
		internal byte[] GetBuffer() {
			// This returns the internal array itself, not a copy. It may be longer than
			// GetLength(), and writes to it change the buffer.
			return this.bufferData;
		}

		/// <summary>
		/// Checks if two byte arrays are the same length and have the same value contents.
		/// </summary>
		internal static bool ContentEquals(byte[] a, byte[] b) {
			bool result = true;
			// A null on either side gives false, including when both are null.
			if (a == null || b == null || a.Length != b.Length) {
				result = false;
			} else {
				for (int i = 0; i < a.Length; i++) {
					if (a[i] != b[i]) {
						result = false;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Checks if parts of two byte arrays at their offsets have the same contents.
		/// </summary>
		internal static bool RegionEquals(byte[] a, int aOffset, byte[] b, int bOffset, int length) {
			bool result = true;

			if (a == null || b == null) {
				result = false;
			} else {
				// Negative offsets are clamped to 0 instead of being rejected.
				if (aOffset < 0) {
					aOffset = 0;
				}

				if (bOffset < 0) {
					bOffset = 0;
				}

				// check that both arrays hold length bytes from their offsets
				if (a.Length - aOffset < length || b.Length - bOffset < length) {
					result = false;
				} else {
					for (int i = 0; i < length; i++) {
						if (a[aOffset + i] != b[bOffset + i]) {
							result = false;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the index of the first array equal to buffer
		/// </summary>
		internal static int IndexOfFirstMatch(byte[] buffer, byte[][] array) {
			int i = 0;
			// The first equal entry wins, so a later duplicate is never reported.
			while (i < array.Length) {
				if (ContentEquals(buffer, array[i])) {
					return i;
				}
				i++;
			}
			return -1;
		}

		/// <summary>
		/// Return the string representation of the buffer
		/// </summary>
		public string Decode() {
			return DataConverter.DecodeRange(this.bufferData, 0, this.length);
		}

		/// <summary>
		/// Return string representation of part of the buffer,
		/// accepts integers for start and end offsets
		/// </summary>
		public string DecodeRange(int start, int end) {
			return DataConverter.DecodeBytes(this.bufferData, start, end - start, this.encoding);
		}

		/// <summary>
		/// Return string representation of the buffer
		/// with a specific encoding style.
		/// </summary>
		public string DecodeWithEncoding() {
			return DataConverter.DecodeBytes(this.bufferData, 0, this.length, this.encoding);
		}

		#endregion
	}
}
