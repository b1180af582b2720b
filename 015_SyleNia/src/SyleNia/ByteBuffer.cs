namespace SyleNia {
    using System;

    // Represents a resizable byte array/buffer.
    internal sealed class ByteBuffer {
        // Name of the character encoding used to encode strings within the buffer.
        private String  Encoding;

        // Holds the stored bytes, the number of bytes in use, the capacity restored on reset
        // (-1 for none) and the fixed-size flag.
        private NetworkHelper.ReceiveState state;

        public void SetFixedSize(bool value) {
            // The flag is read by Resize only when the array has to grow.
            this.state.isEndOfData = value;
        }

        #region Constructors

        // Initializes a new, empty, instance of the buffer with a capacity of 256 bytes.
        internal ByteBuffer() {
            this.state = new NetworkHelper.ReceiveState();
            this.Encoding = CacheManager.GetWebName<System.Text.Encoding>(ByteArrayHelper.I(), 935, 936);
            this.state.isEndOfData = false;
            this.state.data = new byte[256];
            // The default constructor records no capacity, so Reset keeps whatever array has grown
            // since.
            this.state.offset = -1;
        }

        // Initializes a new instance of the buffer holding the bytes of the specified string.
        internal ByteBuffer(string text) : this(ByteArrayHelper.xE(text)) {
        }

        // Initializes a new instance of the buffer holding a copy of the specified bytes.
        internal ByteBuffer(byte[] bytes) : this(bytes, 0, bytes.Length) {
        }

        // Initializes a new instance of the buffer holding a copy of the specified range of bytes.
        internal ByteBuffer(byte[] bytes, int offset, int count) {
            this.state = new NetworkHelper.ReceiveState();
            this.Encoding = CacheManager.GetWebName<System.Text.Encoding>(ByteArrayHelper.I(), 135, 136);
            this.state.isEndOfData = false;
            // The array is still null at this point, which makes Store take the allocating branch.
            this.state.offset = -1;
            this.Store(bytes, offset, count);
        }

        // Initializes a new, empty, instance of the buffer with the specified capacity.
        internal ByteBuffer(int capacity) {
            this.state = new NetworkHelper.ReceiveState();
            this.Encoding = CacheManager.GetWebName<System.Text.Encoding>(ByteArrayHelper.I(), 949, 954);
            this.state.isEndOfData = false;
            this.state.data = new byte[capacity];
            // Recording the capacity here lets Reset shrink the array back to it after growth.
            this.state.offset = capacity;
        }

        #endregion Constructors

        // Sets the name of the character encoding used for strings. Returns a reference to the
        // buffer (which allows for method chaining).
        internal ByteBuffer WithEncoding(string encoding) {
            this.Encoding = encoding;
            return this;
        }

        #region Reset

        // Clears the contents of the buffer by resetting its length, and restores the array to
        // its initial capacity when one was specified.
        internal void Reset() {
           this.state.length = 0;

           // An offset of -1 means no initial capacity was given, so the current array is kept.
           // Otherwise the array is reallocated only when its size differs from the one given at
           // construction.
           if (this.state.offset != -1 && this.state.data.Length != this.state.offset) {
               this.state.data = new byte[this.state.offset];
           }
        }

        #endregion Reset

        #region Store

        // Copies the specified range of bytes from a specified array to the buffer, replacing its
        // content. Returns a reference to the buffer (which allows for method chaining).
        internal ByteBuffer Store(Byte[] bytes, int offset, int count) {
            // The existing array is reused only when it is strictly longer than count. Otherwise
            // ByteArrayHelper.y supplies the array, which also covers a buffer that has no array
            // yet.
            if (this.state.data != null && this.state.data.Length > count) {
                Buffer.BlockCopy(bytes, offset, this.state.data, 0, count);
            } else  {
                this.state.data = ByteArrayHelper.y(bytes, offset, count);
            }

            // The length is always set to count, so any older bytes past it stop counting as
            // content.
            this.state.length = count;
            return this;
        }

        // Copies the specified number of bytes from a specified array to the buffer. Returns a
        // reference to the buffer (which allows for method chaining).
        internal ByteBuffer StorePrefix(Byte[] bytes, int count) {
            return this.Store(bytes, 0, count);
        }

        // Copies all the bytes from a specified array to the buffer. Returns a reference to the
        // buffer (which allows for method chaining).
        internal ByteBuffer StoreAll(Byte[] bytes) {
            return this.StorePrefix(bytes, bytes.Length);
        }

        // Copies a specified string to the buffer. Returns a reference to the buffer (which allows
        // for method chaining).
        internal ByteBuffer StoreText(String text) {
            return this.StoreAll(ByteArrayHelper.KM(text, this.Encoding));
        }

        // Stores the specified bytes when the buffer is empty, otherwise appends them.
        internal ByteBuffer StoreOrAppend(Byte[] bytes) {
            // The choice depends on the used length alone. An empty buffer replaces its content
            // through Store, which may reuse the current array.
            return this.state.length == 0 ? this.StoreAll(bytes) : this.AppendAll(bytes);
        }

        // Stores the specified range of bytes when the buffer is empty, otherwise appends it.
        internal ByteBuffer StoreOrAppendRange(Byte[] bytes, int offset, int count) {
            return this.state.length == 0 ? this.Store(bytes, offset, count) : this.AppendRange(bytes, offset, offset + count);
        }

        #endregion Store

        #region Append

        // Appends the contents of a buffer to the current buffer.
        internal ByteBuffer AppendBuffer(ByteBuffer buffer) {
            // ToArray copies the other buffer first, so appending a buffer to itself reads a
            // snapshot.
            this.AppendAll(buffer.ToArray());
            return this;
        }

        // Appends a specified string to the current buffer.
        internal ByteBuffer AppendText(String text) {
            return this.AppendAll(ByteArrayHelper.KM(text, this.Encoding));
        }

        // Appends the specified bytes to the current buffer.
        internal ByteBuffer AppendAll(Byte[] bytes) {
            return this.AppendRange(bytes, 0, bytes.Length);
        }

        // Appends the bytes of the specified array between offset and endIndex (exclusive) to
        // the current buffer.
        internal ByteBuffer AppendRange(Byte[] bytes, int offset, int endIndex) {
            // A null array is ignored and the buffer is returned unchanged.
            if (bytes != null) {
                // endIndex is exclusive and is not a count. For example, offset 2 and endIndex 5
                // append 3 bytes. AppendAll passes the array length, which copies the whole array.
                int length = endIndex - offset;
                this.Resize(length);
                Buffer.BlockCopy(bytes, offset, this.state.data, this.state.length, length);
                this.state.length += length;
            }
            return this;
        }

        // Appends the specified integer to the current buffer.
        internal ByteBuffer AppendInt(int intVal) {
            return this.AppendAll(ByteArrayHelper.xb(intVal));
        }

        // Appends the specified integer, using the given word size, to the current buffer.
        internal ByteBuffer AppendIntPair(int intVal, int wordSize) {
            return this.AppendAll(ByteArrayHelper.W(intVal, wordSize));
        }

        // Appends the specified long as 8 bytes to the current buffer.
        internal ByteBuffer AppendLong(long longVal) {
            return this.AppendAll(ByteArrayHelper.KR(longVal, 8));
        }

        // Appends the specified byte to the current buffer.
        internal ByteBuffer AppendByte(byte b) {
            this.Resize(1);
            this.state.data[this.state.length++] = b;
            return this;
        }

        // Removes the bytes between startIndex and endIndex (exclusive) from the current buffer.
        internal ByteBuffer RemoveRange(int startIndex, int endIndex) {
            // An empty, reversed or out-of-range span is ignored without error.
            if (startIndex >= 0 && startIndex < endIndex && endIndex <= this.state.length) {
                // The bytes after the span are shifted left over it. For example, with length 10,
                // removing 2..5 moves 5 bytes to index 2 and leaves a length of 7.
                Buffer.BlockCopy(this.state.data, endIndex, this.state.data, startIndex, this.state.length - endIndex);
                this.state.length -= endIndex - startIndex;
            }
            return this;
        }

        // Removes a substring, starting at the given index, from the current buffer.
        // Returns a reference to the buffer (which allows for method chaining).
        internal ByteBuffer RemoveFrom(int startIndex) {
            return this.RemoveRange(startIndex, this.state.length);
        }

        // Replaces all the occurrences of a specified pattern for another pattern within the current
        // buffer. Returns a reference to the buffer (which allows for method chaining).
        internal ByteBuffer ReplaceFrom(byte[] oldBytes, byte[] newBytes, int offset) {
            // When the start offset is negative or not below the used length, the buffer is left
            // unchanged.
            if (offset >= 0 && offset < this.state.length) {
                int index;
                while ((index = this.FindFrom(oldBytes, offset)) != -1) {
                    int end = index + oldBytes.Length;
                    int newEnd = index + newBytes.Length;
                    int diff = newEnd - end;

                    // Capacity must be ensured before the tail is shifted right, because the
                    // shifted tail may end past the old array. When diff is zero or negative,
                    // newlength is at most the current length and nothing is reallocated.
                    this.Resize(diff);
                    // The tail moves before the new bytes are written, so a longer replacement
                    // does not overwrite bytes that are still unmoved. For example, replacing 2
                    // bytes with 3 moves the tail one place right, giving diff 1.
                    Buffer.BlockCopy(this.state.data, end, this.state.data, newEnd, this.state.length - end);
                    Buffer.BlockCopy(newBytes, 0, this.state.data, index, newBytes.Length);
                    // The search resumes after the inserted bytes, so a replacement that contains
                    // the pattern is not matched again.
                    offset = index + newBytes.Length;
                    this.state.length += diff;
                }
            }

            return this;
        }

        // Replaces all the occurrences of a specified pattern for another pattern within the current
        // buffer. Returns a reference to the buffer (which allows for method chaining).
        internal ByteBuffer ReplaceAll(byte[] oldBytes, byte[] newBytes) {
            return this.ReplaceFrom(oldBytes, newBytes, 0);
        }

        #endregion Append

        #region Resize

        // Ensures the buffer is able to accommodate the requested amount of data, growing its
        // capacity if required.
        private void Resize(int length) {
            int newlength = this.state.length + length;

            // Growth is sized from the bytes in use plus the request, not from the current
            // capacity. Only the first state.length bytes are carried over; the spare tail of the
            // old array is dropped.
            if (this.state.data.Length < newlength) {
                // The new capacity gets a quarter extra to cut down on later reallocations. For
                // example, 100 bytes in use plus a request of 20 gives 120, so the new array holds
                // 150.
                Byte[] bytes = new Byte[newlength + newlength / 4];
                Buffer.BlockCopy(this.state.data, 0, bytes, 0, this.state.length);
                this.state.data = bytes;
                // The fixed-size check runs only after the larger array has already been put in
                // place.
                if (this.state.isEndOfData) {
                    Guard.D('¯', 'Ñ');
                }
            }
        }

        #endregion Resize

        #region Equals

        // Determines if an array starts with the data held in another. Returns true if it does,
        // otherwise false.
        internal static bool StartsWith(byte[] array, byte[] other) {
            if (array.Length < other.Length) {
                return false;
            }
            for (int i = 0; i < other.Length; i++) {
                if (array[i] != other[i]) {
                    return false;
                }
            }
            return true;
        }

        // Determines if an array ends with the data held in another. Returns true if it does,
        // otherwise false.
        internal static bool EndsWith(byte[] array, byte[] other) {
            if (array.Length < other.Length) {
                return false;
            }
            // Counting from 1 aligns both arrays from their last byte, with index Length - 1
            // first.
            for (int i = 1; i <= other.Length; i++) {
                if (array[array.Length - i] != other[other.Length - i]) {
                    return false;
                }
            }
            return true;
        }

        #endregion Equals

        // Returns the zero-based index of the first occurrence of a specified pattern within a
        // buffer, or -1 if it is not found.
        internal static int IndexOfFrom(byte[] bytes, byte[] other, int startIndex) {
            int Result = SearchForward(bytes, other, startIndex, bytes.Length);
            return Result;
        }

        // Returns the zero-based index of the first occurrence of a specified pattern within a
        // buffer, delimited by a zero-based start index and an exclusive end index, or -1 if it
        // is not found.
        internal static int SearchForward(byte[] bytes, byte[] other, int startIndex, int lastIndex) {
            // Limit is one past the last start at which the whole pattern still fits before
            // lastIndex. For example, lastIndex 10 with a 3-byte pattern gives a last start of 7
            // and a Limit of 8.
            int Limit = lastIndex - other.Length + 1;

            // An empty pattern, or one longer than the search range, always yields -1.
            if (other.Length != 0 && Limit >= 0) {
                byte FirstByte = other[0];
                int index = startIndex;
                for (; index < Limit; index++) {
                    if (bytes[index] == FirstByte) {
                        int n = 1;
                        for (; n < other.Length; n++) {
                            if (bytes[index + n] != other[n]) {
                                break;
                            }
                        }
                        if (n == other.Length) {
                            return index;
                        }
                    }
                }
            }
            return -1;
        }

        // Returns the zero-based index of the first occurrence of a specified array within a
        // buffer, or -1 if it is not found.
        internal static int FirstIndexOf(byte[] bytes, byte[] other) {
            int Result = SearchForward(bytes, other, 0, bytes.Length);
            return Result;
        }

        // Returns the zero-based index of the first occurrence of a specified array within the
        // current buffer, using a given zero-based start index, or -1 if it is not found.
        internal int FindFrom(byte[] other, int startIndex) {
            // The search is bounded by the used length, so stale bytes in spare capacity never
            // match.
            int Result = SearchForward(this.state.data, other, startIndex, this.state.length);
            return Result;
        }

        // Determines the zero-based index of the first occurence of a specified array within a
        // specified range within the current buffer, or -1 if it is not found.
        internal int FindRange(byte[] other, int startIndex, int endIndex) {
            int Result = ByteBuffer.SearchForward(this.state.data, other, startIndex, endIndex);
            return Result;
        }

        // Determines the zero-based index of the first occurence of a specified array within the
        // current buffer, or -1 if it is not found.
        internal int Find(byte[] other) {
            int Result = this.FindFrom(other, 0);
            return Result;
        }

        // Returns the zero-based index of the last occurrence of a specified array within the given
        // zero-based search range, or -1 if it is not found.
        internal static int SearchBackward(byte[] bytes, byte[] other, int startIndex, int lastIndex) {
            // The start moves back so that a match beginning there still fits inside the data. For
            // example, startIndex 9 with a 3-byte pattern begins scanning at 7.
            startIndex -= other.Length - 1;

            if (startIndex < 0) {
                return -1;
            }

            // The first byte of the array "other" is cached locally.
            byte FirstByte = other[0];

            int index = startIndex;
            // lastIndex is an exclusive lower bound, so callers pass -1 to include index 0.
            for (; index > lastIndex; index--) {
                if (bytes[index] == FirstByte) {
                    int n = 1;
                    for (; n < other.Length; n++) {
                        if (bytes[index + n] != other[n]) {
                            break;
                        }
                    }
                    if (n == other.Length) {
                        return index;
                    }
                }
            }
            return -1;
        }

        // Returns the zero-based index of the last occurrence of a specified array within a
        // buffer, or -1 if it is not found.
        internal static int LastIndexOf(byte[] bytes, byte[] other) {
            int Result = SearchBackward(bytes, other, bytes.Length - 1, -1);
            return Result;
        }

        // Returns the zero-based index of the last occurrence of a specified array, using the given
        // zero-based search index, within the current buffer.
        internal int FindLastFrom(byte[] other, int lastIndex) {
            int Result = SearchBackward(this.state.data, other, lastIndex, -1);
            return Result;
        }

        // Returns the zero-based index of the last occurrence of a specified array within the current
        // buffer, or -1 if it is not found.
        internal int FindLast(byte[] other) {
            int Result = this.FindLastFrom(other, this.state.length - 1);
            return Result;
        }

        // Returns the byte stored at the specified position.
        internal byte ByteAt(int offset) {
            byte Result = this.state.data[offset];
            return Result;
        }

        // Returns a copy of the current buffer, trimmed to its current size, as a byte array.
        internal byte[] ToArray() {
            // The copy holds only the used bytes. An empty buffer gives an empty array.
            byte[] Result = new byte[this.state.length];
            Buffer.BlockCopy(this.state.data, 0, Result, 0, this.state.length);
            return Result;
        }

        // Returns a copy of a portion of the current buffer, starting at the specified offset
        // up until the specified endOffset (exclusive). The buffer itself is unaffected.
        internal byte[] Slice(int startOffset, int exclusiveEndOffset) {
            byte[] Result = new byte[exclusiveEndOffset - startOffset];
            Buffer.BlockCopy(this.state.data, startOffset, Result, 0, exclusiveEndOffset - startOffset);
            return Result;
        }

        // Returns a copy of the portion from the specified start-position until the end of the
        // buffer. The buffer itself is unaffected.
        internal byte[] SliceFrom(int startOffset) {
            return this.Slice(startOffset, this.state.length);
        }

        // Returns the number of bytes held in the buffer.
        internal int GetLength() {
            int Result = this.state.length;
            return Result;
        }

        // Gives direct access to the array in which the data is stored (don't modify the array
        // or it will corrupt the buffer's content).
        internal byte[] GetBuffer() {
            // The array may be longer than GetLength(), and bytes past that length are not
            // content.
            byte[] Result = this.state.data;
            return Result;
        }

        // Determines if the data held in an array is identical to that of another. Returns true if
        // both arrays have the same length and content, otherwise false.
        internal static bool ContentEquals(byte[] array, byte[] other) {
            // A null on either side gives false, even when both are null.
            if (array == null || other == null || array.Length != other.Length) {
                return false;
            }
            for (int i = 0; i < array.Length; i++) {
                if (array[i] != other[i]) {
                    return false;
                }
            }
            return true;
        }

        // Determines if the data held in an array from a specified index is identical to another
        // from a specified index. Returns true if the data in both arrays matches, otherwise false.
        internal static bool RangeEquals(byte[] array, int arrayIndex, byte[] other, int otherIndex, int count) {
            if (array == null || other == null) {
                return false;
            }
            // Negative start indexes are treated as 0.
            if (arrayIndex < 0) {
                arrayIndex = 0;
            }
            if (otherIndex < 0) {
                otherIndex = 0;
            }

            // Both arrays must have count bytes remaining after their start indexes before they
            // are compared.
            if ((array.Length - arrayIndex) < count || (other.Length - otherIndex) < count) {
                return false;
            }
            for (int i = 0; i < count; i++) {
                if (array[arrayIndex + i] != other[otherIndex + i]) {
                    return false;
                }
            }
            return true;
        }

        // Determines if an array is identical to any of the array of byte-arrays. Returns the
        // (zero-based) index of it in the target array, if any, otherwise -1.
        internal static int FindMatch(byte[] array, byte[][] targetArray) {
            for (int i = 0; i < targetArray.Length; i++) {
                if (ContentEquals(array, targetArray[i])) {
                    return i;
                }
            }
            return -1;
        }

        // Returns the characters contained within the buffer as a string.
        public String GetChars() {
            // Unlike GetText, this does not pass the buffer's Encoding setting.
            String Result = (String)ByteArrayHelper.G(this.state.data, 0, this.state.length);
            return Result;
        }

        // Provides a substring of the data in the current buffer, decoded using the buffer's
        // character set.
        public String GetTextRange(int startOffset, int endOffset) {
            // endOffset is exclusive and is turned into a count for decoding.
            String Result = ByteArrayHelper.y(this.state.data, startOffset, endOffset - startOffset, this.Encoding);
            return Result;
        }

        // Provides the data in the current buffer, decoded using the buffer's character set.
        public String GetText() {
            String Result = ByteArrayHelper.y(this.state.data, 0, this.state.length, this.Encoding);
            return Result;
        }

        /// <summary>
        /// A static constructor runs once, before the first instance is created or the first static
        /// member is used.
        /// </summary>
        static ByteBuffer() {
            AsnResolverElement.RegisterResolver();
        }
    }
}
