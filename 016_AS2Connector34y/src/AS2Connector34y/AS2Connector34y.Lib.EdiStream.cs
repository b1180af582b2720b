namespace AS2Connector34y {
    using System;
    using System.Net.Sockets;
    using System.IO;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    
    
    /// <summary>
    /// Wraps a <see cref="System.IO.Stream">Stream</see> with helper methods for reading and writing bytes and text.
    /// </summary>
    /// <remarks>
    /// Implicit conversions exist between Stream and EdiStream, so either can be passed where the other is expected.
    /// </remarks>
    internal class EdiStream {
        
        /// <summary>
        /// The underlying stream.
        /// </summary>
        protected internal System.IO.Stream InnerStream;
        
        internal EdiStream NextLink;
        
        internal EdiStream PreviousLink;
        
        internal EdiStream RootLink;
        
        internal long StreamPosition;
        
        internal int ReadCount;
        
        internal long StartOffset;
        
        internal long EndOffset;
        
        internal long Length;
        
        internal object Tag;
        
        internal MimeBuilder State;
        
        internal EdiStream Sibling;
        
        internal byte[] ScratchBuffer;
        
        internal int Counter;
        
        internal int Index;
        
        internal bool IsDirty;
        
        internal string Label;
        
        internal bool HasValue;
        
        internal int Depth;
        
        internal EdiStream ParentNode;
        
        internal byte[] HeaderBytes;
        
        internal byte[] BodyBytes;
        
        internal byte[] FooterBytes;
        
        internal bool IsComplete;
        
        internal bool IsValid;
        
        internal string NameText;
        
        internal string DisplayText;
        
        internal string Description;
        
        internal IChunkReader Options;
        
        internal bool IsLocked;
        
        internal int LineNumber;
        
        internal byte[] RawBuffer;
        
        /// <summary>
        /// Initializes a new instance over the given stream.
        /// </summary>
        /// <param name="baseValue">
        /// The stream to wrap.
        /// </param>
        internal EdiStream(System.IO.Stream baseValue) {
            // The stream is stored as given, with no null check. A null stream fails only when a
            // member that uses it is called, except Close, which checks for null.
            InnerStream = baseValue;
        }
        
        /// <summary>
        /// Initializes a new instance over a new memory stream.
        /// </summary>
        internal EdiStream() : 
                this(new System.IO.MemoryStream()) {
        }
        
        /// <summary>
        /// Returns the underlying stream, or null if the value is null.
        /// </summary>
        public static implicit operator System.IO.Stream(EdiStream value) {
            // A null wrapper converts to a null stream rather than throwing, so the conversion is
            // safe to use on optional values.
            return ((System.IO.Stream)((value == null) ? null : value.InnerStream));
        }
        
        /// <summary>
        /// Wraps a stream in a new EdiStream, or returns null if the stream is null.
        /// </summary>
        public static implicit operator EdiStream(System.IO.Stream value) {
            // Each conversion creates a new wrapper. Fields set on one wrapper are never seen
            // through another wrapper over the same stream.
            return ((value == null) ? null : new EdiStream(value));
        }
        
        /// <summary>
        /// Answers whether the underlying stream can be read.
        /// </summary>
        public virtual bool IsReadable() {
            bool stream = AttributeList.CanReadSeek<System.IO.Stream>(InnerStream, 310, 369);
            return stream;
        }
        
        /// <summary>
        /// Answers the number of bytes remaining from the current position to the end of the stream.
        /// </summary>
        public virtual int ComputeLength() {
            // The mask clears the sign bit so the result is never negative. For example, a length
            // of 100 at position 40 gives 60. A remainder above int.MaxValue keeps only its low 31
            // bits.
            int stream = ((int)((StreamLength.GetLength<System.IO.Stream>(InnerStream, 81, 116) - CertificateSequenceEncoder.ReadStreamLength<System.IO.Stream>(InnerStream, 888, '͉')) & 2147483647L));
            return stream;
        }
        
        /// <summary>
        /// Moves the position of the underlying stream relative to the current position.
        /// </summary>
        /// <param name="offset">
        /// The number of bytes to move by.
        /// </param>
        /// <returns>
        /// The new position.
        /// </returns>
        public virtual long Seek(long offset) {
            long stream = StreamHelpers.SeekStream<System.IO.Stream>(InnerStream, offset, System.IO.SeekOrigin.Current, 116, 51);
            return stream;
        }
        
        /// <summary>
        /// Reads a single byte from the stream.
        /// </summary>
        public virtual int ReadByte() {
            int stream = StreamReadHelper.ReadByte<System.IO.Stream>(InnerStream, 'Ī', 'ş');
            return stream;
        }
        
        /// <summary>
        /// Reads bytes into the whole of the given buffer.
        /// </summary>
        /// <param name="buffer">
        /// The buffer to fill.
        /// </param>
        /// <returns>
        /// The number of bytes read, or -1 at the end of the stream.
        /// </returns>
        public virtual int FillBuffer(byte[] buffer) {
            // A null buffer throws here when its length is read. An empty buffer reports -1, the
            // same as the end of the stream.
            int stream = ReadBytes(buffer, 0, buffer.Length);
            return stream;
        }
        
        /// <summary>
        /// Reads up to <c>length</c> bytes into the buffer at the given offset.
        /// </summary>
        /// <param name="buffer">The buffer to read into.
        /// </param>
        /// <param name="offset">
        /// The offset into the buffer.
        /// </param>
        /// <param name="length">
        /// The maximum number of bytes to read.
        /// </param>
        /// <returns>
        /// The number of bytes read, or -1 when nothing was read.
        /// </returns>
        public virtual int ReadBytes(byte[] buffer, int offset, int length) {
            // A read of zero bytes is reported as -1. Callers cannot tell the end of the stream
            // apart from a request with length zero.
            int stream = nsoftware.Sys.Internal.Public.CertMgrLib.ReadStream<System.IO.Stream>(InnerStream, buffer, offset, length, 663, 658);
            return ((int)((stream == 0) ? -1 : stream));
        }
        
        /// <summary>
        /// Writes the encoded bytes of a string.
        /// </summary>
        /// <param name="stv">
        /// The string to write.
        /// </param>
        public virtual void Write(string stv) {
            Write(CertificateCodec.EncodeDefault(stv));
        }
        
        /// <summary>
        /// Writes the low byte of an integer.
        /// </summary>
        /// <param name="v">
        /// The value to write.
        /// </param>
        public virtual void Write(int v) {
            // Only the low eight bits are written. For example, 0x1FF writes the single byte 0xFF.
            SecurityUtil.EmitMarkedByte<System.IO.Stream>(InnerStream, ((byte)(v)), 80, 'c');
        }
        
        /// <summary>
        /// Writes the low byte of a long value.
        /// </summary>
        /// <param name="v">
        /// The value to write.
        /// </param>
        public virtual void Write(long v) {
            // As with the int overload, only the low eight bits are written, so 256 writes 0.
            SecurityUtil.EmitMarkedByte<System.IO.Stream>(InnerStream, ((byte)(v)), 330, 'Ź');
        }
        
        /// <summary>
        /// Writes a character as a single byte.
        /// </summary>
        /// <param name="v">
        /// The character to write.
        /// </param>
        public virtual void Write(char v) {
            // Characters above 0xFF lose their high byte. Multi-byte text should go through
            // Write(string), which encodes it.
            SecurityUtil.EmitMarkedByte<System.IO.Stream>(InnerStream, ((byte)(v)), 517, 'ȶ');
        }
        
        /// <summary>
        /// Writes <c>count</c> bytes from the given <c>buffer</c> to the underlying stream.
        /// </summary>
        /// <param name="buffer">
        /// The buffer to write bytes from.
        /// </param>
        /// <param name="offset">
        /// The starting index in <c>buffer</c>.
        /// </param>
        /// <param name="count">
        /// The number of bytes to write.
        /// </param>
        public virtual void WriteBytes(byte[] buffer, int offset, int count) {
            TbsCertificate.WriteToStream<System.IO.Stream>(InnerStream, buffer, offset, count, '͍', 853);
        }
        
        /// <summary>
        /// Writes a whole buffer of bytes.
        /// </summary>
        /// <param name="buffer">
        /// The buffer of bytes to write to the stream.
        /// </param>
        public virtual void Write(byte[] buffer) {
            // A null buffer throws here when its length is read.
            WriteBytes(buffer, 0, buffer.Length);
        }
        
        /// <summary>
        /// Returns the contents of the stream when it is a memory stream.
        /// </summary>
        /// <returns>
        /// The bytes of the memory stream, or null for any other stream.
        /// </returns>
        public virtual byte[] ToArray() {
            // Any stream other than a MemoryStream gives null, so callers must check the result
            // before using it.
            return ((byte[])(((InnerStream is System.IO.MemoryStream)) ? (VdaReader.ToBytes<System.IO.MemoryStream>(((System.IO.MemoryStream)(InnerStream)), 520, 'ɿ') as byte[]) : null));
        }
        
        /// <summary>
        /// Closes the underlying stream if there is one.
        /// </summary>
        public virtual void Close() {
            if ((InnerStream != null)) {
                // The wrapper keeps its reference to the stream after closing it. Later calls
                // reach a closed stream.
                PartnerContext.CloseStream<System.IO.Stream>(InnerStream, 'Ǉ', 'Ǟ');
            }
        }
        
        /// <summary>
        /// Flushes the underlying stream.
        /// </summary>
        public virtual void Flush() {
            SchemaNode3.WriteBase64<System.IO.Stream>(InnerStream, 594, 'ɳ');
        }
        
        /// <summary>
        /// Writes a byte to unmanaged memory at the given offset.
        /// </summary>
        internal static void WriteUnmanagedByte(System.IntPtr dst, int dstoff, byte src, char unused1, int unused2) {
            System.Runtime.InteropServices.Marshal.WriteByte(dst, dstoff, src);
        }

        /// <summary>
        /// Writes a formatted line to a <see cref="T:System.IO.TextWriter" />.
        /// </summary>
        /// <param name="writer">The writer to write to</param>
        /// <param name="v">The format string</param>
        /// <param name="args">The arguments for the placeholders in the format string</param>
        /// <param name="unused1">Not used</param>
        /// <param name="unused2">Not used</param>
        internal static void WriteFormattedLine<TValue, TWriter>(TWriter writer, TValue v, object[] args, short unused1, char unused2) where TValue : class where TWriter : System.IO.TextWriter {
            // The cast throws InvalidCastException when v is not a string. The class constraint
            // only rules out value types.
            writer.WriteLine(((string)((object)(v))), args);
        }
        
        internal sealed class WordDigestState {
            
            internal uint[] Values;
            
            internal uint[] Scratch;
            
            internal WordDigestState() {
            }
        }
        
        internal sealed class WordDigestBuffer {
            
            internal uint[] Values;
            
            internal uint[] Scratch;
            
            internal WordDigestBuffer() {
            }
        }
        
        internal sealed class SegmentListPair {
            
            internal System.Collections.IList First;

            internal System.Collections.IList Second;
            
            internal SegmentListPair() {
            }
        }
    }
}
