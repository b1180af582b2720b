/*
 * Holds a byte array with a cursor and turns packet fields into bytes and back. Appends grow the
 * array as needed and advance both Position and Length. Reads advance only Position and throw
 * CodecException when fewer than the requested bytes remain before Length. Multi-byte integers go
 * through an ArchiveStream converter made by the virtual CreateConverter, so
 * LittleEndianPacketBuffer differs only in the converter it installs. The methods ending in At
 * work on absolute indexes and leave Position and Length unchanged.
 */
namespace FenreNix {
    internal class PacketBuffer {
        /// <summary>
        /// Buffer may be longer than the data it holds, and Length marks how many leading bytes are
        /// valid.
        /// </summary>
        protected internal byte[] Buffer = ConnectionBase.emptyBytes;
        protected internal int Length = 0;
        protected internal ArchiveStream Converter = null;
        /// <summary>
        /// Position is a single cursor shared by reads and appends, so mixing the two on one
        /// instance moves the same index.
        /// </summary>
        protected internal int Position = 0;
        internal PacketBuffer() {
            // Every other constructor chains here, and CreateConverter is virtual, so a subclass
            // converter is in place before Load or any integer access runs.
            Converter = CreateConverter();
        }

        internal PacketBuffer(byte[] data, int offset, int count) : this() {
            Load(data, offset, count);
        }

        internal PacketBuffer(byte[] data) : this(data, 0, data.Length) {
        }

        internal PacketBuffer(int capacity) : this(new byte[capacity]) {
            // The chained constructor set Length to the full capacity through SetBuffer, and
            // resetting it leaves an empty buffer with room to append. For example, capacity 16
            // gives Buffer.Length 16, Length 0 and Position 0.
            Length = 0;
        }

        protected internal virtual ArchiveStream CreateConverter() {
            var converter = new LocalArchiveStream();
            return converter;
        }

        /// <summary>
        /// The given array becomes the backing store without a copy, and Length covers all of it.
        /// </summary>
        public void SetBuffer(byte[] data) {
            Buffer = data;
            Length = data.Length;
        }

        public void Load(byte[] data, int offset, int count) {
            // Only a request for the whole array, starting at 0 with count equal to its length,
            // uses the array as it is. Any other range goes through SafeSubArray.
            bool partial = offset != 0 || !(count == data.Length);
            if (!partial) {
                SetBuffer(data);
            } else {
                SetBuffer(PemConverter.SafeSubArray(data, offset, count));
            }
        }

        public void SetByteAt(int index, byte value) {
            Buffer[index] = value;
        }

        public byte GetByte(int index) {
            byte value = Buffer[index];
            return value;
        }

        public void PutInt16At(int index, long value) {
            Converter.Write(value, Buffer, index, 2);
        }

        public int GetInt16At(int index) {
            // The cast to short keeps the low 16 bits of whatever Read returns, so the result
            // always falls between -32768 and 32767.
            int value = (short)Converter.Read(Buffer, index, 2);
            return value;
        }

        public void PutInt32At(int index, long value) {
            Converter.Write(value, Buffer, index, 4);
        }

        public int GetInt32At(int index) {
            int value = (int)Converter.Read(Buffer, index, 4);
            return value;
        }

        public void PutInt24At(int index, int value) {
            Converter.Write(value, Buffer, index, 3);
        }

        public int GetInt24At(int index) {
            int value = (int)Converter.Read(Buffer, index, 3);
            return value;
        }

        public void PutInt64At(int index, long value) {
            Converter.Write(value, Buffer, index, 8);
        }

        public long GetInt64At(int index) {
            long value = Converter.Read(Buffer, index, 8);
            return value;
        }

        public void WriteBytesAt(int index, byte[] data) {
            WriteRangeAt(index, data, 0, data.Length);
        }

        public void WriteRangeAt(int index, byte[] data, int offset, int count) {
            ByteHelper.CopyArray(data, offset, Buffer, index, count);
        }

        public byte[] ReadBytesAt(int index, int count) {
            var result = PemConverter.SafeSubArray(Buffer, index, count);
            return result;
        }

        public virtual int GetLength() {
            int length = Length;
            return length;
        }

        public virtual void CopyTo(int index, int count, byte[] destination, int destinationIndex) {
            // The count is limited first by the valid bytes after index and then by the room left
            // in destination, so the copy stays inside both arrays.
            count = DecryptStream.ClampToLimit(Length - index, count, 'L', 89);
            count = DecryptStream.ClampToLimit(destination.Length - destinationIndex, count, 'Ƣ', 439);
            ByteHelper.CopyArray(Buffer, index, destination, destinationIndex, count);
        }

        public int GetPosition() {
            int position = Position;
            return position;
        }

        public void ResetPosition() {
            Position = 0;
        }

        public virtual byte[] ToArray() {
            byte[] result;
            // When the data fills the whole array, the backing array itself is returned, and later
            // writes through the At methods change what the caller holds.
            bool trimmed = !(Length == Buffer.Length);
            if (!trimmed) {
                result = Buffer;
            } else {
                result = PemConverter.SafeSubArray(Buffer, 0, Length);
            }

            return result;
        }

        public byte[] GetBuffer() {
            var result = Buffer;
            return result;
        }

        public byte[] GetBytesFrom(int index) {
            var result = PemConverter.SafeSubArray(Buffer, index, Length - index);
            return result;
        }

        protected internal void EnsureCapacity(int count) {
            // This measures the shortfall from Position, not from Length. For example,
            // Buffer.Length 10, Position 8 and count 5 gives a shortfall of 3 and a new array of
            // 13.
            int missing = Position + count - Buffer.Length;
            byte[] grown;
            bool fits = missing <= 0;
            if (!fits) {
                grown = new byte[Buffer.Length + missing];
                // Only the first Position bytes are carried into the larger array.
                ByteHelper.CopyArray(Buffer, 0, grown, 0, Position);
                Buffer = grown;
            }
        }

        public void AppendBytes(byte[] data) {
            AppendRange(data, 0, data.Length);
        }

        public void AppendRange(byte[] data, int offset, int count) {
            EnsureCapacity(count);
            ByteHelper.CopyArray(data, offset, Buffer, Position, count);
            Position += count;
            Length += count;
        }

        public void WriteCString(string text) {
            var bytes = PemConverter.EncodeDefault(text);
            int count = 0;
            // Only the bytes up to the first zero byte are written, so an embedded zero cuts the
            // text short and serves as its terminator.
            while (count < bytes.Length && bytes[count] != 0) {
                count++;
            }

            // With an embedded zero, the bytes up to and including it are written, so that zero
            // ends the string. Otherwise all the bytes are written, and the check below adds the
            // terminating zero.
            AppendRange(bytes, 0, count < bytes.Length ? count + 1 : count);
            bool truncated = !(count == bytes.Length);
            if (!truncated) {
                WriteByteValue(0);
            }
        }

        public void WriteBool(bool value) {
            AppendByte((byte)(value ? 1 : 0));
        }

        public void WriteByteValue(int value) {
            AppendByte((byte)value);
        }

        public void AppendByte(byte value) {
            EnsureCapacity(1);
            Buffer[Position++] = value;
            Length++;
        }

        public void WriteUInt16(int value) {
            this.WriteInteger(value, 2);
        }

        public void WriteInt16(short value) {
            this.WriteInteger(value, 2);
        }

        public void WriteInt16Wide(long value) {
            this.WriteInteger(value, 2);
        }

        public void WriteUInt24(int value) {
            this.WriteInteger(value, 3);
        }

        public void WriteInt32(int value) {
            this.WriteInteger(value, 4);
        }

        public void WriteUInt32(long value) {
            this.WriteInteger(value, 4);
        }

        public void WriteInt64(long value) {
            this.WriteInteger(value, 8);
        }

        /// <summary>
        /// This is shared by every WriteIntN method. The size is the number of bytes the converter
        /// fills, so a value written with size 2 keeps only what fits in two bytes.
        /// </summary>
        void WriteInteger(long value, int size) {
            EnsureCapacity(size);
            Converter.Write(value, Buffer, Position, size);
            Position += size;
            Length += size;
        }

        public void WriteStringRange(string text, int start, int end) {
            WritePrefixedBytes(PemConverter.EncodeDefault(TextConverter.Substring(text, start, end)));
        }

        public void WriteEncodedString(string text, string encoding) {
            WritePrefixedBytes(PemConverter.EncodeWithName(text, encoding));
        }

        public void WriteString(string text) {
            WritePrefixedBytes(PemConverter.EncodeDefault(text));
        }

        public virtual void WritePrefixedBytes(byte[] data) {
            WriteLengthPrefixed(data, 0, data.Length);
        }

        public void WriteLengthPrefixed(byte[] data, int offset, int count) {
            // Room for the four-byte prefix and the data is reserved together, so the WriteInt32
            // and AppendRange below need no further growth.
            EnsureCapacity(count + 4);
            WriteInt32(count);
            AppendRange(data, offset, count);
        }

        /// <summary>
        /// These bytes are filled by CryptoHelper.FillRandom rather than with zeros, and they count
        /// toward Length like any other appended data.
        /// </summary>
        public void WritePadding(int count) {
            EnsureCapacity(count);
            CryptoHelper.FillRandom(Buffer, Position, count);
            Position += count;
            Length += count;
        }

        internal sealed class CachedValue {
            internal string Key;
            internal byte[] Data;
            internal CachedValue() {}
        }

        protected internal void EnsureReadable(int count) {
            // The limit is Length, not Buffer.Length, so spare capacity past the valid data can
            // never be read.
            bool enough = Position + count <= Length;
            if (!enough) {
                throw new CodecException(0, "Packet too short.");
            }
        }

        public int ReadBytesInto(byte[] destination, int offset, int count) {
            // This method is lenient: it reads fewer bytes when fewer remain and returns the count
            // it read. ReadBytes checks first and throws instead.
            count = DecryptStream.ClampToLimit(Length - Position, count, '˹', 748);
            ByteHelper.CopyArray(Buffer, Position, destination, offset, count);
            Position += count;
            int read = count;
            return read;
        }

        public byte[] ReadBytes(int count) {
            EnsureReadable(count);
            var data = new byte[count];
            ReadBytesInto(data, 0, count);
            return data;
        }

        public byte[] ReadRemaining() {
            var data = ReadBytes(Length - Position);
            return data;
        }

        public string ReadCString() {
            int end = Position;
            // The scan stops at Length, so a terminator in spare capacity past the valid data is
            // not found.
            while (end < Length && Buffer[end] != 0) {
                end++;
            }

            bool found = end < Length;
            if (!found) {
                throw new CodecException(0, "Could not find null terminator for string.");
            }

            var text = PemConverter.DecodeRange(Buffer, Position, end - Position);
            // Position moves past the zero byte, which is not part of the returned text.
            Position = end + 1;
            return text;
        }

        public bool ReadBool() {
            bool value = !(ReadByte() == 0);
            return value;
        }

        public byte ReadByte() {
            EnsureReadable(1);
            byte value = Buffer[Position++];
            return value;
        }

        public long ReadInteger(int size) {
            EnsureReadable(size);
            long value = Converter.Read(Buffer, Position, size);
            Position += size;
            long result = value;
            return result;
        }

        public short ReadInt16() {
            short value = (short)ReadInteger(2);
            return value;
        }

        public int ReadInt24() {
            int value = (int)ReadInteger(3);
            return value;
        }

        public int ReadInt32() {
            int value = (int)ReadInteger(4);
            return value;
        }

        public long ReadInt64() {
            var value = ReadInteger(8);
            return value;
        }

        public string ReadEncodedString(string encoding) {
            var text = PemConverter.DecodeWithEncoding(ReadLengthPrefixedBytes(), encoding);
            return text;
        }

        public string ReadLengthPrefixedString() {
            var text = PemConverter.DecodeDefault(ReadLengthPrefixedBytes());
            return text;
        }

        public virtual byte[] ReadLengthPrefixedBytes() {
            // The four-byte count is read first and then used as the number of bytes to take. A
            // count larger than the bytes left throws through ReadBytes.
            var data = ReadBytes(ReadInt32());
            return data;
        }

        public virtual byte[] ReadBitFieldBytes() {
            // The prefix is a number of bits, rounded up to whole bytes. For example, 9 gives (9 +
            // 7) / 8 = 2 bytes, and 16 gives 2 bytes.
            var data = ReadBytes((ReadInt32() + 7) / 8);
            return data;
        }

        /// <summary>
        /// This forwards to HashAlgorithm.ComputeHash and ignores the two int arguments.
        /// </summary>
        internal static byte[] ComputeHash<T0>(T0 algorithm, byte[] data, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm {
        	return algorithm.ComputeHash(data);
        }

        /// <summary>
        /// This returns DateTime.Ticks and ignores the int and char arguments.
        /// </summary>
        internal static long DateTimeToTicks(ref System.DateTime time, int key1, char key2) {
        	return time.Ticks;
        }

        /// <summary>
        /// This returns ArrayList.IndexOf, which is -1 when the item is absent, and ignores the int
        /// arguments.
        /// </summary>
        internal static int IndexOfItem<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : System.Collections.ArrayList {
        	return list.IndexOf(item);
        }
    }

    internal sealed class LittleEndianPacketBuffer : PacketBuffer {
        static internal char[] Alphabet;
        internal LittleEndianPacketBuffer() {
        }

        internal LittleEndianPacketBuffer(byte[] data, int offset, int count) : this() {
            Load(data, offset, count);
        }

        internal LittleEndianPacketBuffer(byte[] data) : this(data, 0, data.Length) {
        }

        /// <summary>
        /// As in the base class, this empties Length after the chained constructor counted the
        /// whole new array as data.
        /// </summary>
        internal LittleEndianPacketBuffer(int capacity) : this(new byte[capacity]) {
            Length = 0;
        }

        /// <summary>
        /// This is the only behaviour the subclass changes. Integer reads and writes go through
        /// SocketArchiveStream instead of LocalArchiveStream.
        /// </summary>
        protected internal override ArchiveStream CreateConverter() {
            var converter = new SocketArchiveStream();
            return converter;
        }
    }
}
