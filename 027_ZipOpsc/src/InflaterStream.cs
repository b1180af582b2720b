using FenreNix;
using System;

namespace ZipOpsc
{
	/// <summary>
	/// Input stream that decompresses the data read from an underlying
	/// input stream.
	/// </summary>
    internal class InflaterStream : ReadStream, ILengthProvider
    {
        /// <summary>
        /// Set by Finish; every later Read or Available call throws an IOException, while a
        /// repeated Finish returns without doing anything.
        /// </summary>
        protected internal bool IsClosed;
        
        /// <summary>
        /// The decompressor that owns the bit-level state; GZipInputStream.Rewind replaces it with
        /// a fresh instance.
        /// </summary>
        protected internal Inflater Engine;
        
        /// <summary>
        /// Staging buffer for compressed input; its length, fixed at construction, caps how much
        /// FillInput pulls from the base stream per call.
        /// </summary>
        protected internal byte[] Buffer;
        
        /// <summary>
        /// Result of the last base-stream read; it stays negative after end of stream.
        /// </summary>
        protected internal int BytesRead = 0;
        
        /// <summary>
        /// Count of compressed and header bytes taken from the base stream, reported by GetLength;
        /// a negative read also lowers it, and pushed-back input is subtracted.
        /// </summary>
        protected internal long TotalIn = 0;
        
        /// <summary>
        /// An instance of the CRC checksumming algorithm which will be used if
        /// checksumming is enabled on the data read from the underlying
        /// stream.
        /// </summary>
        protected internal IBlockStream Crc = null;
        
        /// <summary>
        /// The expected CRC checksum of the uncompressed data.
        /// </summary>
        internal int ExpectedCrc = 0;

        /// <summary>
        /// When true, Finish also finishes the base stream.
        /// </summary>
        protected internal bool LeaveOpen = false;
        
        /// <summary>
        /// The underlying input stream.
        /// </summary>
        protected internal ReadStream BaseStream = null;
        
        /// <summary>
        /// The ISIZE value from the footer, kept as an unsigned 32-bit amount inside a long.
        /// </summary>
        internal long UncompressedLength = 0;

		/// <summary>
		/// Sets whether the underlying stream is finished as well when this
		/// stream is finished.
		/// </summary>
		/// <param name="d">
		/// The value which the flag will be set to.
		/// </param>
		public void SetLeaveOpen(bool d)
        {
            LeaveOpen = d;
        }

		/// <summary>
		/// Creates a new input stream from which data can be read from an
		/// underlying input stream according to a specified decompression
		/// algorithm and buffer size.  Checksumming is not enabled on the
		/// resulting input stream.
		/// </summary>
		/// <param name="d">
		/// The underlying input stream.
		/// </param>
		/// <param name="g">
		/// The decompression algorithm.
		/// </param>
		/// <param name="m">
		/// The size of the buffer in bytes.
		/// </param>
		public InflaterStream(ReadStream d, Inflater g, int m) : base()
        {
            // Single-byte scratch array that lets ReadByte reuse the bulk Read path.
            this.hd = new byte[1];
            this.hg = false;
            this.BaseStream = d;
            this.Engine = g;
            this.BytesRead = 0;
            this.Buffer = new byte[m];
            this.ExpectedCrc = 0;
            this.IsClosed = false;
        }

		/// <summary>
		/// Creates a new input stream from which data can be read from an
		/// underlying input stream according to a specified decompression
		/// algorithm and buffer size, optionally with a CRC checksum on the
		/// data read.  Checksumming is enabled on the resulting input stream
		/// if and only if <c>t</c> is true.
		/// </summary>
		/// <param name="d">
		/// The underlying input stream.
		/// </param>
		/// <param name="g">
		/// The decompression algorithm.
		/// </param>
		/// <param name="m">
		/// The size of the buffer in bytes.
		/// </param>
		/// <param name="n">
		/// The expected CRC checksum of the uncompressed data.
		/// </param>
		/// <param name="t">
		/// Whether or not to enable checksumming on the resulting input
		/// stream.
		/// </param>
		public InflaterStream(ReadStream d, Inflater g, int m, int n, bool t) : base()
        {
            this.hd = new byte[1];
            this.hg = false;
            this.BaseStream = d;
            this.Engine = g;
            this.BytesRead = 0;
            this.Buffer = new byte[m];
            // Without checksumming Crc stays null, so Read skips the checksum update and Finish
            // skips the CRC comparison.
            if (t)
            {
                this.Crc = new ChecksumState();
                this.ExpectedCrc = n;
            }
            this.IsClosed = false;
        }

        /// <summary>
        /// Answers only 0 or 1, meaning finished or not, never a byte count.
        /// </summary>
        public override int Available()
        {
            if (this.IsClosed)
            {
                throw new System.IO.IOException(
                    "Input stream was already closed.");
            }

            return this.Engine.IsFinished() ? 0 : 1;
        }

        public override void Finish()
        {
            if (this.IsClosed)
            {
                return;
            }

            // An expected value of zero turns this check off; the int is widened through uint so a
            // negative stored CRC compares with the unsigned running value.
            if (this.ExpectedCrc != 0 && this.Crc != null
                && (long) (uint) this.ExpectedCrc != this.Crc.GetLength())
            {
                throw new ZipException(
                    (short) 127, "The CRC checksum is incorrect.");
            }

            // The trailer is only verified once the engine has decoded the final block and has no
            // output pending; finishing early skips it.
            if (this.Engine.IsFinished())
            {
                this.VerifyTrailer();
            }

            if (this.LeaveOpen)
            {
                this.BaseStream.Finish();
            }

            this.IsClosed = true;
        }

        /// <summary>
        /// Hands the engine a new chunk of compressed data, or tells it the input ended, and
        /// returns the raw read count.
        /// </summary>
        protected internal int FillInput()
        {
            this.BytesRead = this.BaseStream.Read(this.Buffer, 0, this.Buffer.Length);
            // This runs before the sign check, so a negative end-of-stream result also lowers the
            // total.
            this.TotalIn += (long) this.BytesRead;
            if (this.BytesRead < 0)
            {
                // By default OnEndedEarly throws, so input running out before the engine finishes
                // is reported as an error.
                this.Engine.OnEndedEarly();
            }
            else if (this.BytesRead > -1)
            {
                this.Engine.SetInput(this.Buffer, 0, this.BytesRead);
            }

            return this.BytesRead;
        }

        public override int ReadByte()
        {
            int d = this.Read(this.hd, 0, 1);
            // Read returns -1 at the end, so anything that is not positive maps to -1; masking
            // with 255 gives values 0 to 255.
            return d > 0 ? this.hd[0] & 255 : -1;
        }

        public override int Read(byte[] d, int g, int m)
        {
            if (this.IsClosed)
            {
                throw new System.IO.IOException(
                    "Input stream was already closed.");
            }

            // Only the offset and end are checked; a negative count gets through here, and Inflate
            // rejects counts of zero or less.
            if (g < 0 || (g + m) > d.Length)
            {
                throw new System.Exception("Array index out of bounds.");
            }

            // Loops until output is produced, the stream ends, or input runs out; each pass either
            // decodes or refills.
            while (true)
            {
                int n = this.Engine.Inflate(d, g, m);
                if (this.Crc != null)
                {
                    // The checksum covers only the bytes just produced, at positions g to g+n.
                    this.Crc.WriteBlock(d, g, n);
                }

                if (n > 0)
                {
                    return n;
                }

                // The end of the compressed data is signalled with -1, not 0.
                if (this.Engine.IsFinished())
                {
                    return -1;
                }

                if (this.Engine.NeedsInput())
                {
                    try
                    {
                        int t = this.FillInput();
                        // A zero-byte read returns 0 only when hg is set; otherwise the loop
                        // retries.
                        if (t == 0 && this.hg)
                        {
                            return 0;
                        }
                    }
                    catch (ZipException w)
                    {
                        if (n > 0)
                        {
                            return n;
                        }

                        throw w;
                    }
                }
                else
                {
                    // The engine produced nothing, is not finished and still has input, so it
                    // cannot make progress.
                    throw new ZipException((short) 199, "Internal error.");
                }
            }
        }

        public override long Skip(long d)
        {
            // Skipping works by decompressing into a 1000-byte scratch buffer; a 2500-byte skip
            // takes reads of 1000, 1000 and 500.
            byte[] g = new byte[1000];
            int m = 0;
            long n = d;
            while ((m = this.Read(g, 0, (int) (d > (long) 1000 ? (long) 1000 : d)))
                   > 0)
            {
                d -= (long) m;
                if (d == 0L)
                {
                    return n;
                }
            }

            // Returns the number actually skipped, which is less than requested when the stream
            // ends early.
            return n - d;
        }

        public long GetLength()
        {
            return this.TotalIn;
        }

        protected internal int ReadInt32()
        {
            byte[] d = new byte[4];
            // A header field is always four bytes, and the total is raised before the
            // end-of-stream check.
            for (int g = 0; g < 4; g++)
            {
                int m = this.BaseStream.ReadByte();
                this.TotalIn += (long) 1;
                if (m == -1)
                {
                    throw new System.IO.IOException(
                        "Could not read from underlying input stream.");
                }

                d[g] = (byte) m;
            }

            int n = this.ReadBigEndian(d, 0, 4);
            return n;
        }

        /// <summary>
        /// Despite its name, this assembles the bytes from last to first, which is little-endian:
        /// bytes 01 02 03 04 give 0x04030201.
        /// </summary>
        protected internal int ReadBigEndian(byte[] d, int g, int m)
        {
            int n = 0;
            for (int t = m - 1; t >= 0; t--)
            {
                n = (n << 8) + (((int) d[g + t]) & 255);
            }

            int w = n;
            return w;
        }

        /// <summary>
        /// The base stream has no trailer; GZipInputStream overrides this to check the GZIP footer.
        /// </summary>
        protected internal virtual void VerifyTrailer()
        {
        }

        /// <summary>
        /// Consumes one header byte whose value does not matter and throws only if the stream has
        /// ended.
        /// </summary>
        protected internal void ExpectHeaderByte()
        {
            if (this.BaseStream.ReadByte() == -1)
            {
                throw new ZipException((short) 102, "The header is invalid.");
            }

            this.TotalIn += (long) 1;
        }

        /// <summary>
        /// The footer may already sit in the engine's unconsumed input, so those bytes are taken
        /// first and the rest come from the base stream.
        /// </summary>
        protected internal byte[] ReadFooter(int d)
        {
            byte[] g = new byte[d];
            // ReadAvailable returns no more than the engine holds, so m.Length can be less than d.
            System.Array m = this.Engine.ReadAvailable(d);
            ZipUtilities.CopyBlock(m, 0, g, 0, m.Length);
            if (m.Length < d)
            {
                try
                {
                    for (int n = m.Length; n < d; n++)
                    {
                        int t = this.BaseStream.ReadByte();
                        this.TotalIn += (long) 1;
                        if (t == -1)
                        {
                            throw new ZipException(
                                (short) 127, "The footer is truncated or absent.");
                        }

                        g[n] = (byte) t;
                    }
                }
                catch (System.IO.IOException)
                {
                    throw new ZipException(
                        (short) 127, "The footer is truncated or absent.");
                }
            }

            return g;
        }
    }
}
