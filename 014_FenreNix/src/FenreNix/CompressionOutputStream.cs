namespace FenreNix {
    /// <summary>
    /// Output filter that hands written bytes to a DeflaterEngine which writes through a
    /// BufferedTransport wrapped around the given sink.
    /// </summary>
    internal class CompressionOutputStream : ByteSink {
        protected internal DeflaterEngine Encoder = null;

        /// <summary>Data sink (another filter or underlying output stream).</summary>
        /// <remarks>Data sink (another filter or underlying output stream).</remarks>
        protected internal IBufferStream RangeCoder = null;

        /// <summary>
        /// <code>true</code>
        /// once the stream has been initialized by the first write.
        /// </summary>
        /// <remarks>
        /// <code>true</code>
        /// once the stream has been initialized by the first write.
        /// </remarks>
        protected internal bool HeaderWritten = false;

        /// <summary>
        /// Just a flag to know if <code>Close</code> has already been
        /// called.
        /// </summary>
        /// <remarks>
        /// Just a flag to know if <code>Close</code> has already been
        /// called.
        /// </remarks>
        internal bool IsOpen = true;

        /// <summary>Dummy constructor needed when buffering is not used.</summary>
        /// <remarks>Dummy constructor needed when buffering is not used.</remarks>
        public CompressionOutputStream() {
            RangeCoder = null;
            Encoder = null;
            // IsOpen is inverted here: false means the stream still accepts writes, and Close sets
            // it to true.
            IsOpen = false;
        }

        public CompressionOutputStream(ByteSink b) {
            RangeCoder = new BufferedTransport(b, null);
            Encoder = new DeflaterEngine(RangeCoder);
            HeaderWritten = false;
            IsOpen = false;
        }

        /// <summary>
        /// Does nothing when there is no RangeCoder, as with the parameterless constructor.
        /// </summary>
        internal void ApplyEndMark(bool b) {
            bool d = RangeCoder == null;
            if (!d) {
                RangeCoder.SetBuffered(b);
            }
        }

        internal void EncodeByte(int b) {
            Encoder.Output.SetTimeout(b);
        }

        /// <summary>Lazy initialization.</summary>
        /// <remarks>Lazy initialization.</remarks>
        protected internal virtual void OnBeginWrite() {
        }

        /// <summary>It's called when the data stream is closed.</summary>
        /// <remarks>It's called when the data stream is closed.</remarks>
        protected internal virtual void OnEndWrite() {
        }

        public override void WriteByte(int b) {
            byte[] d = new byte[1];
            d[0] = (byte)b;
            this.Write(d, 0, 1);
        }

        public override void WriteAll(byte[] b) {
            this.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Checks the offset and end against the array length but not a negative count; failures
        /// raise a plain Exception, not an IOException.
        /// </summary>
        public override void Write(byte[] b, int d, int h) {
            if (IsOpen) {
                throw new System.IO.IOException("Output stream was already closed.");
            }
            bool j = d >= 0 && !(d + h > b.Length);
            if (!j) {
                throw new System.Exception("Array index out of bounds.");
            }
            // OnBeginWrite runs once, before the first bytes reach the encoder, so a subclass can
            // emit its header ahead of the data.
            if (!HeaderWritten) {
                OnBeginWrite();
                HeaderWritten = true;
            }
            Encoder.Write(b, d, h);
        }

        /// <summary>
        /// A second call does nothing. A stream closed without any write still gets OnBeginWrite,
        /// so the output always carries the header.
        /// </summary>
        public override void Close() {
            if (!IsOpen) {
                if (!HeaderWritten) {
                    OnBeginWrite();
                }
                // The encoder is finished before OnEndWrite so trailer bytes follow all encoded
                // data; the transport is then started and stopped to push out what it holds.
                Encoder.WriteCentralDirectory();
                OnEndWrite();
                RangeCoder.Start();
                RangeCoder.Stop();
                IsOpen = true;
            }
        }

        public override void Flush() {
            if (IsOpen) {
                throw new System.IO.IOException("Output stream was already closed.");
            }
            // Drains the encoder first, then starts the transport so the buffered bytes move on to
            // the sink.
            Encoder.Flush();
            RangeCoder.Start();
        }

        protected internal void EncodeBit(int b) {
            Encoder.WriteShort(b);
        }

        protected internal void EncodeMatch(int b) {
            Encoder.WriteInt(b);
        }

        protected internal void EncodeRaw(int b) {
            Encoder.WriteLong(b);
        }
    }
}
