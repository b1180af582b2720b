/*
 * Adapts a System.IO.Stream behind byte-level read and write methods. Every method delegates to
 * baseStream. Implicit conversions let a wrapper be passed where a Stream is needed, and the
 * reverse. Subclasses such as CarriageReturnFilter override ReadByte and ReadBlock and reuse the
 * shared fields below.
 */
namespace QuadeRix
{
	using System;
	using System.IO;

	internal class StreamWrapper {

		internal StreamWrapper(Stream stream)
        {
            this.baseStream = stream;
        }
		internal StreamWrapper() : this(new MemoryStream()) { }

		/// <summary>
		/// The text or bytes are written into a fresh MemoryStream, which leaves its position after
		/// the data. A read straight after construction therefore finds nothing until the position
		/// is moved.
		/// </summary>
		internal StreamWrapper(String text) : this(new MemoryStream()) {
			Write(text);
		}

		internal StreamWrapper(byte[] data) : this(new MemoryStream()) {
			Write(data);
		}


		public static implicit operator Stream(StreamWrapper wrapper){
			return (wrapper == null) ? null : (Stream)wrapper.baseStream;
		}

		/// <summary>
		/// Each conversion creates a new wrapper, and null stays null.
		/// </summary>
		public static implicit operator StreamWrapper(Stream stream) {
			return (stream == null) ? null : new StreamWrapper (stream);
		}


		public virtual bool EnsureDirectory()
        {
            bool v = MelmeTro.help.mft.pg_op_filemakedir_rst.IsStreamSeekable<Stream>(this.baseStream, 'ǟ', 415);
            return v;
        }

		public virtual int GetAvailable()
		{
			// Takes the difference of the two helper results and masks it to 31 bits, so the int
			// is never negative. For example, 10 minus 4 gives 6.
			int num = (int)((MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(this.baseStream, 674, 'ʌ') - AtanFunction.StreamPosition<Stream>(this.baseStream, 525, 'ɤ')) & 2147483647);
			return num;
		}

		public virtual long SeekTo(long offset)
        {
            // The offset is relative to the current position, not to the start of the stream.
            long v = ItemSequenceEncoder.SeekStream<Stream>(this.baseStream, offset, SeekOrigin.Current, 56, 30);
            return v;
        }

		public virtual int ReadByte()
		{
			int num = ConnectionEventsBase4.ReadDecoded<Stream>(this.baseStream, 981, 'Ϩ');
			return num;
		}
		public virtual int Read(byte[] data)
        {
            int v = this.ReadBlock(data, 0, data.Length);
            return v;
        }

		public virtual int ReadBlock(byte[] data, int start, int length)
        {
            // Stream.Read returns 0 at end of data, which is mapped to -1. A zero length request
            // also yields -1.
            int num = this.baseStream.Read(data, start, length);
            int v2 = (num == 0) ? -1 : num;
            return v2;
        }

		public virtual void Write(String text)
        {
            this.Write(EncodingHelper.EncodeDefault(text));
        }

		public virtual void Write(int value)
        {
            // Only the low 8 bits are written. For example, 0x141 writes 0x41, and the long and
            // char overloads behave the same way.
            this.baseStream.WriteByte((byte)value);
        }

		public virtual void Write(long value)
        {
            this.baseStream.WriteByte((byte)value);
        }

		public virtual void Write(char value)
        {
            this.baseStream.WriteByte((byte)value);
        }
        public virtual void WriteBlock(byte[] data, int start, int length)
        {
            this.baseStream.Write(data, start, length);
        }
		public virtual void Write(byte[] data)
        {
            this.WriteBlock(data, 0, data.Length);
        }

        public virtual byte[] ToArray()
        {
            // Only a MemoryStream can give its bytes, and it gives all of them whatever the
            // position. Any other stream yields null.
            object obj = (this.baseStream is MemoryStream) ? ((MemoryStream)this.baseStream).ToArray() : null;
            return (byte[])obj;
        }
		public virtual void Flush()
        {
            // Flush tolerates a null base stream, but Close does not check for null.
            bool flag = this.baseStream != null;
            if (flag)
            {
                this.baseStream.Flush();
            }
        }

		public virtual void Close()
        {
            this.baseStream.Close();
        }

        protected internal Stream baseStream;
        /// <summary>
        /// pendingChar and afterCr carry CarriageReturnFilter's line-ending state between ReadByte
        /// calls.
        /// </summary>
        internal int pendingChar;
        internal bool afterCr;
        internal StreamWrapper inner;

		internal byte[] buffer;
		internal int bufferPos;
		internal long position;
		internal object state;
		internal bool isOpen;
		internal int count;
		internal int readCount;
		internal int writeCount;
		internal byte[] outBuffer;
		internal long length;
		internal string name;
		internal int codeValue;
		internal long total;
		internal int offset;
		internal int step;
		internal int flag;
		internal int queued;
		internal int outCount;
		internal byte[] hashBuffer;
		internal int unitSize;
		internal int classCode;
		internal int width;
		internal byte[] keyBuffer;
		internal byte[] extraBuffer;
		internal bool pending;
		internal string upperName;
		internal string suffix;
		internal StreamWrapper chained;
		internal bool active;
		internal int bitCount;
		internal byte[] clientBuffer;
		internal CertificateRecord clientState;
		internal int countLeft;
		internal int gap;
		internal int accumulator;
    }
}
