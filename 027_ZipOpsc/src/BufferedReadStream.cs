/*
 * Layers a push-back buffer over another ReadStream. Bytes handed to WriteBuffered are queued in a
 * fixed-size array, and ReadByte and Read return them before any byte of the underlying stream.
 * The offset and count fields mark the unread window in that array, and every read or write must
 * move them together.
 */
using System;
using System.Globalization;
using System.IO;

namespace ZipOpsc
{
    sealed class BufferedReadStream : ReadStream
    {
        /// <summary>
        /// Both arguments are cast to Array, so anything that is not an array fails the cast; the
        /// copy itself is done by Array.Copy.
        /// </summary>
        internal static void CopyRange<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key1, int key2) where T0 : class where T1 : class
        {
            System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
        }

        int offset;
        int count;
        TripleTeaCore.CipherBuffer buffer = new TripleTeaCore.CipherBuffer();

        internal BufferedReadStream(ReadStream input, int bufferSize) : base((Stream)input)
        {
            buffer.Buffer = new byte[bufferSize];
            this.offset = 0;
            this.count = 0;
        }

        public override int ReadByte()
        {
            if ((this.count > 0))
            {
                return this.ReadBufferedByte();
            }
            return base.ReadByte();
        }

        public override int Read(byte[] data, int index, int length)
        {
            // While bytes are queued, a read returns only queued bytes, even if there are fewer
            // than requested, and does not continue into the underlying stream.
            if ((this.count > 0))
            {
                return this.ReadBuffered(data, index, length);
            }
            return base.Read(data, index, length);
        }

        public override int Length()
        {
            return (this.count + base.Length());
        }

        int ReadBufferedByte()
        {
            this.count--;
            return buffer.Buffer[this.offset++];
        }

        int ReadBuffered(byte[] data, int index, int length)
        {
            length = BlockMath.Min(this.count, length, 'ʯ', '˥');
            CopyRange<Array, Array>(this.buffer.Buffer, this.offset, data, index, length, 333, 329);
            this.offset += length;
            this.count -= length;
            return length;
        }

        public int WriteBuffered(byte[] data, int index, int length)
        {
            // The unread bytes are moved to the front first (offset 3 and count 2 copy indexes
            // 3..4 to 0..1), so new bytes land right after them. Unread bytes plus length must fit
            // in the size given to the constructor, or Array.Copy throws.
            CopyRange<Array, Array>(this.buffer.Buffer, this.offset, this.buffer.Buffer, 0, this.count, 172, 168);
            this.offset = 0;
            CopyRange<Array, Array>(data, index, this.buffer.Buffer, this.count, length, 827, 831);
            this.count += length;
            return length;
        }

        internal static FileAttributes GetAttributes<T>(T info, char key1, int key2) where T : FileSystemInfo
        {
            return info.Attributes;
        }

        internal static int ParseInt<T>(T text, NumberStyles styles, char key1, char key2) where T : class
        {
            return int.Parse((string)(object)text, styles);
        }

        internal sealed class ReaderState
        {
            internal bool Eof;
            internal bool Closed;
            internal int Offset;
            internal int Count;

            internal ReaderState()
            {
            }
        }
    }
}
