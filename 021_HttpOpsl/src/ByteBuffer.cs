using System;


namespace HttpOpsl
{

	/// <summary>
	/// Helper class to build an array of byte values.
	/// </summary>
	internal sealed class ByteBuffer
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the ByteBuffer class.
		/// </summary>
		internal ByteBuffer()
		{
			this.encoding = SessionException.ResolveEncodingName<System.Text.Encoding>(CertificateCodec.GetUtf8Encoding(), 'ϐ', 985);
			bool flag = false;
            this.readOnly = flag;
			byte[] value = new byte[256];
		    this.bytes = value;
			int n = -1;
			this.maxSize = n;
		}

		/// <summary>
		/// Initializes a new instance of the ByteBuffer class.
		/// </summary>
		/// <param name="initialArray">Initial values.</param>
		internal ByteBuffer(byte[] initialArray)
			: this(initialArray, 0, initialArray.Length)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ByteBuffer class.
		/// </summary>
		/// <param name="initialArray">Array containing initial values to use.</param>
		/// <param name="pos">Position to start initial values from.</param>
		/// <param name="length">Length of initial values.</param>
		internal ByteBuffer(byte[] initialArray, int pos, int length)
		{
			this.encoding = SessionException.ResolveEncodingName<System.Text.Encoding>(CertificateCodec.GetUtf8Encoding(), 'ǃ', 458);
			bool flag = false;
            this.readOnly = flag;
			byte[] value = new byte[256];
            this.bytes = value;
            int num = -1;
            this.maxSize = num;
            this.Assign(initialArray, pos, length);
        }

        #endregion

        #region Add Methods Chainable

		/// <summary>
		/// Sets the encoding to use in string conversions.
		/// </summary>
		/// <param name="enc">Encoding to use.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer SetCharset(string enc)
		{
			// The name is stored and used only when text is converted; bytes already in the buffer
			// are not re-encoded.
			this.encoding = enc;
			return this;
		}

		/// <summary>
		/// Resets the size of the current buffer to empty.
		/// </summary>
		internal void Reset()
		{
			// Only the logical size is cleared; old bytes stay in the array until they are
			// overwritten.
			buffer_size = 0;
			// A maxSize of -1 means no fixed size, so the array is kept. Otherwise a new array of
			// exactly maxSize is allocated whenever the current one differs in length.
			if (maxSize != -1 && bytes.Length != maxSize)
			{
				ByteBuffer byteBuffer = this;
				byte[] source = new byte[maxSize];
				byteBuffer.bytes = source;
			}
		}

		/// <summary>
		/// Sets the values of the array.
		/// </summary>
		/// <param name="data">Array containing initial values to use.</param>
		/// <param name="pos">Position to start initial values from.</param>
		/// <param name="length">Length of initial values.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer Assign(byte[] data, int pos, int length)
		{
			ByteBuffer byteBuffer;
			// Copies in place only when the current array is strictly longer than length; an exact
			// fit or shorter array is swapped for a fresh slice, so the array can change on any
			// Assign.
			if (bytes.Length > length)
			{
                Array.Copy(data, pos, bytes, 0, length);
			}
			else
			{
				ByteBuffer byteBuffer2 = this;
				Array destinationArray = CertificateCodec.Slice(data, pos, length);
				byteBuffer2.bytes = destinationArray as byte[];
			}

			// The logical size is set to length whatever the array capacity is; bytes past
			// buffer_size are stale and never read by the search or extract methods.
			buffer_size = length;
			byteBuffer = this;
			return byteBuffer;
		}

		/// <summary>
		/// Sets the values of the array.
		/// </summary>
		/// <param name="data">Array containing initial values to use.</param>
		/// <param name="length">Length of initial values.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer SetBytes(byte[] data, int length)
		{
			return Assign(data, 0, length);
		}

		/// <summary>
		/// Sets the values of the array.
		/// </summary>
		/// <param name="data">Array containing initial values to use.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer SetAll(byte[] data)
		{
			return SetBytes(data, data.Length);
		}

		/// <summary>
		/// Sets the values of the array from text.
		/// </summary>
		/// <param name="text">Text string to add to builder.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer SetText(string text)
		{
			return SetAll(CertificateCodec.EncodeStringWithCharset(text, encoding));
		}

		/// <summary>
		/// Adds data to array.
		/// </summary>
		/// <param name="data">Array containing data to use.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer Append(byte[] data)
		{
			// On an empty buffer the data replaces the contents through SetAll rather than being
			// appended, so it may become the backing array by way of the slice path in Assign.
			if (buffer_size == 0)
				return SetAll(data);
			else
				return AppendAll(data);
		}

		/// <summary>
		/// Adds a segment of data to array.
		/// </summary>
		/// <param name="data">Array containing data to use.</param>
		/// <param name="pos">Position in array to start data from.</param>
		/// <param name="length">End position of the data.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer AppendSegment(byte[] data, int pos, int length)
		{
			// As in Append, an empty buffer takes the Assign path; Assign takes a count, so the end
			// index is turned into one and both paths add the same amount.
			if (buffer_size == 0)
				return Assign(data, pos, length - pos);
			else
				return AppendRange(data, pos, length);
		}

		/// <summary>
		/// Adds text to array.
		/// </summary>
		/// <param name="text">Text to add.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer AppendText(string text)
		{
			return AppendAll(CertificateCodec.EncodeStringWithCharset(text, encoding));
		}

		/// <summary>
		/// Adds all of the data to array.
		/// </summary>
		/// <param name="data">Array containing data to use.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer AppendAll(byte[] data)
		{
			return AppendRange(data, 0, data.Length);
		}

		/// <summary>
		/// Adds data to array.
		/// </summary>
		/// <param name="data">Array containing data to use.</param>
		/// <param name="pos">Position in array to start data from.</param>
		/// <param name="length">End position of the data.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer AppendRange(byte[] data, int pos, int length)
		{
			ByteBuffer byteBuffer;

			// A null data array is ignored and the buffer is returned unchanged, which keeps
			// chained calls working.
			if (data != null)
			{
				// The size added is length minus pos, so length acts as an end index, not a count.
				// For pos 2 and length 10, eight bytes from index 2 through 9 are appended.
				int size = length - pos;
				// Capacity must be grown before the copy, or Array.Copy would write past the end
				// of the current array.
				EnsureSize(size);

				Array.Copy(data, pos, bytes, buffer_size, size);
				buffer_size += size;
			}

			byteBuffer = this;
			return byteBuffer;
		}

		/// <summary>
		/// Adds data to array.
		/// </summary>
		/// <param name="i">Integer value to add.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer AppendInt(int i)
		{
			return AppendAll(CertificateCodec.EncodeIntMinimal(i));
		}

		/// <summary>
		/// Adds data to array.
		/// </summary>
		/// <param name="value">Byte to add.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer AppendByte(byte value) {
			EnsureSize(1);
			bytes[buffer_size++] = value;

			return this;
		}

		/// <summary>
		/// Removes bytes from array.
		/// </summary>
		/// <param name="start">Start position to remove from.</param>
		/// <param name="end">End position to remove to.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer RemoveRange(int start, int end)
		{
			// Ranges that are empty, reversed, start below zero or end past the logical size are
			// silently ignored rather than rejected.
			if (!(start < 0 || start >= end || end > buffer_size))
			{
				// Shifts the tail after end down onto start. For size 10, start 2 and end 5, bytes
				// 5 through 9 move to 2 through 6 and the size becomes 7.
				Array.Copy(bytes, end, bytes, start, buffer_size - end);
				buffer_size -= end - start;
			}
			return this;
		}

		/// <summary>
		/// Removes bytes from a position to the end of the array.
		/// </summary>
		/// <param name="i">Position to remove from.</param>
		/// <returns>Current object instance.</returns>
		internal ByteBuffer RemoveFrom(int i)
		{
            // Removing from i to buffer_size moves nothing, and an i at or past the size leaves
            // the buffer as it is.
            return RemoveRange(i, buffer_size);
		}

		/// <summary>
		/// Increases buffer size for initial array allocation.
		/// </summary>
		/// <param name="bytes">Number of bytes to add to buffer.</param>
		private void EnsureSize(int bytes)
		{
			// The new capacity is 25% above the needed size, to cut down on repeated copying. A
			// buffer holding 200 bytes that needs 100 more grows to 300 + 75 = 375.
			int new_size = buffer_size + bytes;
			System.Array bytes1;
			if (this.bytes.Length < new_size)
			{
				bytes1 = new byte[new_size + new_size / 4];
                // Only the first buffer_size bytes are carried over; anything above the logical
                // size is dropped when the array is replaced.
                Array.Copy(this.bytes, 0, bytes1, 0, buffer_size);
                var buffer = this;
			    buffer.bytes = bytes1 as byte[];
				if (readOnly)
				{
					KeyDerivation.ForceCollection(770, 894);
				}
			}
		}

		#endregion

		#region Find Pattern Methods

		/// <summary>
		/// Checks if one array starts with the values from another.
		/// </summary>
		/// <param name="sourceArray">Source array.</param>
		/// <param name="checkArray">Array to check against current.</param>
		/// <returns>True or false depending if method succeeded.</returns>
		internal static bool StartsWith(byte[] sourceArray, byte[] checkArray)
		{
			if (sourceArray.Length < checkArray.Length)
			{
				return false;
			}

			int index = 0;
			// An empty checkArray matches any source array, including an empty one.
			while (index < checkArray.Length) {
				if (sourceArray[index] != checkArray[index]) {
					return false;
				}
				index++;
			}

			return true;
		}

		/// <summary>
		/// Checks if one array ends with the values from another.
		/// </summary>
		/// <param name="sourceArray">Source array.</param>
		/// <param name="checkArray">Array to check against current.</param>
		/// <returns>True or false depending if method succeeded.</returns>
		internal static bool EndsWith(byte[] sourceArray, byte[] checkArray)
		{
			if (sourceArray.Length < checkArray.Length)
			{
				return false;
			}

			int num = 1;
			// Compares from the last byte backwards; num counts from 1 so that Length - num is the
			// last index first.
			while (num <= checkArray.Length)
			{
				if (sourceArray[sourceArray.Length - num] != checkArray[checkArray.Length - num])
				{
					return false;
				}

				num++;
			}

			return true;
		}

		/// <summary>
		/// Attempts to match a pattern against a section or all of the
		/// array.
		/// </summary>
		/// <param name="sourceArray">Source array.</param>
		/// <param name="pattern">Pattern to scan for.</param>
		/// <param name="from_index">Position to begin scanning from.</param>
		/// <param name="to_index">End position to begin scanning up to.</param>
		/// <returns>Index position or -1 if failed.</returns>
		internal static int FindIndex(byte[] sourceArray, byte[] pattern, int from_index, int to_index)
		{
			// n is the first start position that can no longer fit the whole pattern before
			// to_index. For to_index 10 and a 3-byte pattern, n is 8, so positions 0 through 7 are
			// tried.
			int n = to_index - pattern.Length + 1;
			// An empty pattern never matches and returns -1, unlike string searches, which match
			// at the start.
			if (pattern.Length == 0 || n < 0)
			{
			    return -1;
			}

			// pattern[0] is read only after the empty check, so an empty pattern cannot raise an
			// index error here.
			byte value = pattern[0];
			int position = from_index;
			while (position < n)
			{
				int num;
				// The first byte is checked on its own before the inner loop, so most positions
				// are passed after a single comparison.
				if (sourceArray[position] == value)
				{
					num = 1;
					while (num < pattern.Length)
					{
						if (sourceArray[position + num] != pattern[num])
							break;
						num++;
					}
					if (num == pattern.Length) {
						return position;
					}
				}
				position++;
			}

			return -1;
		}

		/// <summary>
		/// Attempts to find an index of a pattern in an array.
		/// </summary>
		/// <param name="sourceArray">Array to scan.</param>
		/// <param name="p">Pattern to search for.</param>
		/// <returns>Index position or -1 if failed.</returns>
		internal static int FindFirst(byte[] sourceArray, byte[] p)
		{
			int index = FindIndex(sourceArray, p, 0, sourceArray.Length);
			return index;
		}

		/// <summary>
		/// Attempts to find an index of a pattern in the current array.
		/// </summary>
		/// <param name="p">Pattern to search for.</param>
		/// <param name="start">Position to begin from.</param>
		/// <returns>Index position or -1 if failed.</returns>
		internal int IndexOfFrom(byte[] p, int start)
		{
			int index = FindIndex(bytes, p, start, buffer_size);
			return index;
		}

		/// <summary>
		/// Attempts to find an index of a pattern in the current array.
		/// </summary>
		/// <param name="pattern">Pattern to check.</param>
		/// <returns>Index position or -1 if failed.</returns>
		internal int IndexOf(byte[] pattern)
		{
			int index = FindIndex(bytes, pattern, 0, buffer_size);
			return index;
		}

		/// <summary>
		/// Scans backwards for a byte array pattern within an array.
		/// </summary>
		/// <param name="sourceArray">Array to scan.</param>
		/// <param name="pattern">Pattern to search for.</param>
		/// <param name="startIndex">Position to start scanning from.</param>
		/// <param name="endIndex">Position to end scanning at.</param>
		/// <returns>Index position or -1 if failed.</returns>
		internal static int FindLastRange(byte[] sourceArray, byte[] pattern, int startIndex, int endIndex)
		{
			// startIndex is moved back so a whole pattern fits from it. For startIndex 9 and a
			// 3-byte pattern, the last candidate is 7.
			startIndex -= pattern.Length - 1;
			if (startIndex < 0)
			{
				return -1;
			}

			byte pattern1 = pattern[0];
			int index = startIndex;
			// endIndex is exclusive; callers pass -1 so that index 0 is still tested.
			while (index > endIndex)
			{
				int value;
				if (sourceArray[index] == pattern1)
				{
					value = 1;
					while (value < pattern.Length) {
						if (sourceArray[index + value] != pattern[value])
							break;
						value++;
					}
					if (value == pattern.Length)
						return index;
				}

				index--;
			}

			return -1;
		}

        /// <summary>
		/// Scans backwards for a byte array pattern within an array.
		/// </summary>
		/// <param name="sourceArray">Array to scan.</param>
		/// <param name="pattern">Pattern to search for.</param>
		/// <returns>Index position or -1 if failed.</returns>
		internal static int FindLast(byte[] sourceArray, byte[] pattern)
        {
            int num = FindLastRange(sourceArray, pattern, sourceArray.Length - 1, -1);
			return num;
		}

        /// <summary>
		/// Scans backwards for a byte array pattern within the current array.
		/// </summary>
		/// <param name="pattern">Pattern to search for.</param>
		/// <returns>Index position or -1 if failed.</returns>
        internal int LastIndexOf(byte[] pattern)
		{
		    // The search starts from the logical end, so stale bytes past buffer_size are never
		    // matched.
		    int num = FindLastRange(bytes, pattern, buffer_size - 1, -1);
			return num;
		}
		#endregion

		#region Extract Methods

		/// <summary>
		/// Gets a byte at a specific index in the array.
		/// </summary>
		/// <param name="index">Index to retrieve.</param>
		/// <returns>Byte in array.</returns>
		internal byte ByteAt(int index)
		{
			// The index is checked only against the array capacity, so an index past buffer_size
			// can return a stale byte rather than throwing.
			byte value = bytes[index];
			return value;
		}

		/// <summary>
		/// Converts the current buffer to a byte array and returns it.
		/// </summary>
		/// <returns>Byte array.</returns>
		internal byte[] ToArray()
		{
			// Returns a copy trimmed to the logical size, so later changes to the buffer do not
			// show in it.
			byte[] array = new byte[buffer_size];
			Array.Copy(bytes, 0, array as Array, 0, buffer_size);
		    var byte1 = array as byte[];
		    return byte1 as byte[];
		}

		/// <summary>
		/// Extracts a specific part of the buffer.
		/// </summary>
		/// <param name="start">Start position.</param>
		/// <param name="end">End position.</param>
		/// <returns>Byte array.</returns>
		internal byte[] Slice(int start, int end)
		{
		    // end is exclusive. A start greater than end gives a negative length and throws.
		    var tmp = new byte[end - start];
            Array.Copy(bytes, start, (byte[])tmp, 0, end - start);
			object tmp2 = tmp as byte[];
			return (byte[])tmp2;
		}

		internal byte[] SliceFrom(int start)
		{
			var byte1 = Slice(start, buffer_size);
			return byte1 as byte[];
		}

		internal int Count()
		{
			int size = buffer_size;
			return size;
		}

		internal byte[] GetBuffer()
		{
			// The live backing array is returned, not a copy; it may be longer than Count() and
			// can be replaced by the next Assign or growth.
			byte[] buffer = bytes;
			return buffer as byte[];
		}
		#endregion

		#region Variables

		private int buffer_size;
		private string encoding;
		private byte[] bytes;
		private bool readOnly;
		private int maxSize;
        #endregion

        #region Helper Methods

        internal static bool ContentEquals(byte[] b1, byte[] b2)
		{
			// Either array being null gives false, even when both are null.
			if (b1 != null && b2 != null && b1.Length == b2.Length)
			{
                int index = 0;
				while (index < b1.Length)
				{
					if (b1[index] != b2[index])
					{
					    return false;
					}

					index++;
				}

			    return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether two arrays have the same elements in the given regions.
		/// </summary>
		/// <param name="b1">The first array to compare.</param>
        /// <param name="start">Start position in the first array.</param>
		/// <param name="b2">The second array to compare.</param>
        /// <param name="index">Start position in the second array.</param>
		/// <param name="length">Number of bytes to compare.</param>
		internal static bool RegionEquals(byte[] b1, int start, byte[] b2, int index, int length)
		{
			if (b1 == null || b2 == null)
			{
				return false;
			}

			// Negative start positions are clamped to zero rather than rejected.
			if (start < 0)
				start = 0;
			if (index < 0)
				index = 0;

			// A region that runs past the end of either array gives false instead of an index
			// error.
			if (b1.Length - start < length || b2.Length - index < length)
			{
				return false;
			}

            int num = 0;
			while (num < length)
			{
				if (b1[start + num] != b2[index + num])
				{
					return false;
				}
				num++;
			}

			return true;
		}

        #endregion

        /// <summary>
        /// Returns a System.String that represents the current byte array data.
        /// </summary>
        public string ToText()
        {
            // This decodes as UTF-8 whatever charset has been set; ToEncodedText uses the set
            // charset.
            object text = CertificateCodec.DecodeUtf8Range(bytes, 0, buffer_size);
            return (string)text;
        }

		/// <summary>
		/// Returns a System.String that represents the current byte array data in the set encoding.
		/// </summary>
		public string ToEncodedText()
		{
			System.IComparable<string> text = CertificateCodec.DecodeBytesWithCharset(bytes, 0, buffer_size, encoding);
			return text as string;
		}

		/// <summary>
		/// Decodes or trims a string depending on the given options.
		/// </summary>
		/// <param name="str">String to cleanse.</param>
		/// <returns>Cleansed string.</returns>
		internal static string DecodeOrTrim<T>(T str, int caseNumber, int multiple)
			where T : class
		{
			string result = null;
			byte[] sourceBlock = ConfigSession.buffer;
			byte[] startTable = ByteHolder.k;
			char[] delimiters = PushPromiseFrame.Delimiters;
			byte[] nullTable = ByteBuffers.b;
			byte[] restartTable = ByteTransform.SharedBuffer;

			int state = startTable[70] / 3;
			while (true)
			{
				switch (state)
				{
					case 0:
						state = 11;
						break;
					case 1:
					case 3:
					case 5:
					case 9:
						return result;
					case 2:
						result = ((string)(object)str).Trim();
						return result;
					case 4:
					case 10:
						result = System.Web.HttpUtility.UrlDecode((string)(object)str);
						return result;
					case 6:
						state = startTable[70] / 3;
						break;
					case 8:
						result = null;
						state = nullTable[277] - nullTable[149];
						break;
					case 11:
						switch ((caseNumber ^ multiple) - 6)
						{
							case 0:
								state = delimiters[390] - 25000;
								break;
							case 1:
								state = 2;
								break;
							default:
								state = 8;
								break;
						}
						break;
					default:
						state = sourceBlock[215] - 177;
						break;
				}
			}
		}

		internal sealed class WordState
		{
			internal uint[] Words;
			internal int Length;

			internal WordState()
			{
			}
		}

		internal sealed class Holder
		{
			internal EcDomainParameters Target;

			internal Holder()
			{
			}
		}
	}
}
