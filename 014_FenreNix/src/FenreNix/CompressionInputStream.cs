/*
 * Decompresses bytes pulled from a Source ByteSink. Read asks the Inflater for output, and
 * whenever the Inflater needs more input, ReadSource refills Buffer from Source and appends it to
 * the Inflater. This loops until bytes come out or the Inflater reports it is finished. Each
 * inflated chunk is also fed to Checksum when one exists; Close compares that checksum with
 * ExpectedCrc and, once the Inflater is finished, calls the virtual VerifyFooter. BytesConsumed
 * counts compressed-side bytes taken from Source, including those read by the helpers
 * SkipHeaderByte, ReadLittleEndianInt and ReadBytes that GZipInputStream uses around the
 * compressed body.
 */
namespace FenreNix {
    /// <summary>
    /// This class represents an input stream filter that provides the
    /// addition of reading from compressed files.
    /// </summary>
    /// <remarks>
    /// This class represents an input stream filter that provides the
    /// addition of reading from compressed files.
    /// </remarks>
    internal class CompressionInputStream : ByteSink, IClock {
        /// <summary>
        /// Set true by Close, after which Read and Available throw an IOException.
        /// </summary>
        protected internal bool IsClosed;

        /// <summary>
        /// Holds the decompression state: Read pulls output from it, ReadSource feeds it, and its
        /// IsFinished result drives Available, Read's end-of-data return and Close's footer step.
        /// </summary>
        protected internal Inflater Window;

        /// <summary>
        /// Chunk buffer for compressed bytes. Its length, 4096 or the caller's j, caps how much
        /// ReadSource asks Source for at once.
        /// </summary>
        protected internal byte[] Buffer;

        /// <summary>
        /// Count returned by the most recent Source.Read in ReadSource, negative when Source
        /// reported its end.
        /// </summary>
        protected internal int LastRead;

        /// <summary>
        /// Running count of compressed-side bytes taken from Source, exposed through ReadTicks.
        /// </summary>
        protected internal long BytesConsumed;

        /// <summary>
        /// Stays null unless the third constructor is called with m true. When present, it receives
        /// every chunk Read inflates, and Close compares its GetLength result with ExpectedCrc.
        /// </summary>
        protected internal ChecksumState Checksum;

        /// <summary>
        /// Zero turns off the comparison in Close, so an expected value of 0 is never checked.
        /// </summary>
        internal int ExpectedCrc;

        /// <summary>
        /// True makes Close also close Source.
        /// </summary>
        protected internal bool CloseSource;

        protected internal ByteSink Source;

        /// <summary>
        /// One-byte scratch array that ReadByte reuses for each call to Read.
        /// </summary>
        internal byte[] x;

        /// <summary>
        /// Only its IsSet flag is used: when SetVerify sets it, Read returns 0 instead of looping
        /// again if Source delivers an empty chunk.
        /// </summary>
        private KeyAlgorithm.OperationState digest;

        internal string Comment;

        /// <summary>
        /// Ignores key1 and key2; the result depends only on whether c is an uppercase letter.
        /// </summary>
        internal static bool ClassifyChars(char c, char key1, int key2) { return char.IsUpper(c); }

        public void SetCloseSource(bool b) {
            CloseSource = b;
        }

        /// <summary>
        /// Uses a fresh Inflater and a 4096-byte Buffer; no checksum is kept and Close leaves
        /// Source open.
        /// </summary>
        public CompressionInputStream(ByteSink b) {
            digest = new KeyAlgorithm.OperationState();
            BytesConsumed = 0L;
            Checksum = null;
            ExpectedCrc = 0;
            x = new byte[1];
            CloseSource = false;
            digest.IsSet = false;
            Source = b;
            Window = new Inflater();
            LastRead = 0;
            Buffer = new byte[4096];
            IsClosed = false;
        }

        /// <summary>
        /// Takes the caller's Inflater d and sizes Buffer to j bytes; no checksum is kept.
        /// </summary>
        public CompressionInputStream(ByteSink b, Inflater d, int j) {
            digest = new KeyAlgorithm.OperationState();
            BytesConsumed = 0L;
            Checksum = null;
            ExpectedCrc = 0;
            x = new byte[1];
            CloseSource = false;
            digest.IsSet = false;
            Source = b;
            Window = d;
            LastRead = 0;
            Buffer = new byte[j];
            ExpectedCrc = 0;
            IsClosed = false;
        }

        /// <summary>
        /// Like the previous constructor, but when m is true it also creates a ChecksumState and
        /// stores l as the value Close checks it against; with m false, l is ignored.
        /// </summary>
        public CompressionInputStream(ByteSink b, Inflater d, int j, int l, bool m) {
            digest = new KeyAlgorithm.OperationState();
            BytesConsumed = 0L;
            Checksum = null;
            ExpectedCrc = 0;
            x = new byte[1];
            CloseSource = false;
            digest.IsSet = false;
            Source = b;
            Window = d;
            LastRead = 0;
            Buffer = new byte[j];
            if (m) {
                Checksum = new ChecksumState();
                ExpectedCrc = l;
            }
            IsClosed = false;
        }

        /// <summary>
        /// Returns 0 after EOF has been reached, otherwise
        /// always return 1.
        /// </summary>
        /// <remarks>
        /// Returns 0 after EOF has been reached, otherwise
        /// always return 1.
        /// </remarks>
        public override int Available() {
            // IsClosed is checked first, so a closed stream throws rather than reporting 0.
            if (IsClosed) {
                throw new System.IO.IOException("Input stream was already closed.");
            }
            int result;
            if (Window.IsFinished()) {
                result = 0;
            } else {
                result = 1;
            }
            return result;
        }

        /// <summary>Disposes this input stream.</summary>
        /// <remarks>Disposes this input stream.</remarks>
        public override void Close() {
            if (!IsClosed) {
                // Runs before anything else. A mismatch throws with IsClosed still false and
                // Source not closed, so Close can be called again.
                if (ExpectedCrc != 0 && Checksum != null) {
                    if ((uint)ExpectedCrc != Checksum.GetLength()) {
                        throw new CodecException(127, "The CRC checksum is incorrect.");
                    }
                }
                // VerifyFooter does nothing here; subclasses override it to read and check
                // trailing data once the Inflater has reached the end of the compressed body.
                if (Window.IsFinished()) {
                    VerifyFooter();
                }
                if (CloseSource) {
                    Source.Close();
                }
                IsClosed = true;
            }
        }

        /// <summary>Reads the next chunk of compressed data.</summary>
        /// <remarks>Reads the next chunk of compressed data.</remarks>
        protected internal int ReadSource() {
            // Asks Source for up to Buffer.Length bytes. A negative count means Source ended
            // before the Inflater finished, and ThrowEndedEarly is called; otherwise the chunk,
            // even an empty one, is handed to the Inflater.
            LastRead = Source.Read(Buffer, 0, Buffer.Length);
            BytesConsumed += LastRead;
            if (LastRead < 0) {
                Window.ThrowEndedEarly();
            } else {
                if (LastRead > -1) {
                    Window.AppendInput(Buffer, 0, LastRead);
                }
            }
            return LastRead;
        }

        /// <summary>Reads data from the decompressed stream.</summary>
        /// <remarks>Reads data from the decompressed stream.</remarks>
        public override int ReadByte() {
            // Masking with 255 keeps a byte such as 0xFF as 255 rather than -1, so -1 stays free
            // to signal no data. A 0 returned by Read also maps to -1 here.
            int num = Read(x, 0, 1);
            int result;
            if (num > 0) {
                result = x[0] & 255;
            } else {
                result = -1;
            }
            return result;
        }

        /// <summary>Reads data from the decompressed stream.</summary>
        /// <remarks>Reads data from the decompressed stream.</remarks>
        public override int Read(byte[] b, int d, int j) {
            if (IsClosed) {
                throw new System.IO.IOException("Input stream was already closed.");
            }
            // Requires d >= 0 and d + j within b: for b of length 10, d=8 with j=3 fails.
            bool ok = d >= 0 && !(d + j > b.Length);
            if (!ok) {
                throw new System.Exception("Array index out of bounds.");
            }
            while (true) {
                // Each pass first drains what the Inflater can produce. Only when it yields
                // nothing, is not finished and needs input does ReadSource fetch another chunk for
                // the loop to retry.
                int bytes = Window.Inflate(b, d, j);
                if (Checksum != null) {
                    // Called even when bytes is 0, so the checksum sees exactly the bytes handed
                    // to the caller.
                    Checksum.Write(b, d, bytes);
                }
                if (bytes > 0) {
                    return bytes;
                }
                if (Window.IsFinished()) {
                    return -1;
                }
                // Zero output while neither finished nor waiting for input means the Inflater
                // cannot progress, reported as CodecException 199.
                if (!Window.NeedsInput()) {
                    throw new CodecException(199, "Internal error.");
                }
                try {
                    int size = ReadSource();
                    // With SetVerify(true), an empty chunk from Source ends the call with 0
                    // instead of another pass.
                    if (size == 0 && digest.IsSet) {
                        return 0;
                    }
                } catch (CodecException) {
                    if (bytes > 0) {
                        return bytes;
                    }
                    throw;
                }
            }
        }

        /// <summary>Skips bytes of data from the decompressed stream.</summary>
        /// <remarks>Skips bytes of data from the decompressed stream.</remarks>
        public override long Skip(long b) {
            // Discards output in chunks of at most 1000 bytes and returns how many were skipped.
            // Skip(2500) reads 1000, 1000 and 500 and returns 2500; a stream that ends after 1200
            // bytes leaves b at 1300 and returns 1200.
            byte[] buf = new byte[1000];
            long skipped = b;
            int len;
            while ((len = Read(buf, 0, (int)(b > 1000L ? 1000L : b))) > 0) {
                b -= len;
                if (b == 0L) {
                    return skipped;
                }
            }
            return skipped - b;
        }

        /// <summary>
        /// Reports compressed-side bytes, not decompressed ones.
        /// </summary>
        public long ReadTicks() {
            return BytesConsumed;
        }

        public void SetVerify(bool b) {
            digest.IsSet = b;
        }

        /// <summary>
        /// Counts each read attempt in BytesConsumed before checking for end of stream, then
        /// decodes the four bytes with the first byte least significant.
        /// </summary>
        protected internal int ReadLittleEndianInt() {
            byte[] buf = new byte[4];
            for (int i = 0; i < 4; i++) {
                int value = Source.ReadByte();
                BytesConsumed++;
                if (value == -1) {
                    throw new System.IO.IOException("Could not read from underlying input stream.");
                }
                buf[i] = (byte)value;
            }
            return DecodeBigEndian(buf, 0, 4);
        }

        /// <summary>
        /// Walks from the last byte to the first, shifting left 8 each step, so b[d] ends up least
        /// significant: bytes 01 02 00 00 give 0x0201, which is 513.
        /// </summary>
        protected internal int DecodeBigEndian(byte[] b, int d, int j) {
            int num = 0;
            for (int k = j - 1; k >= 0; k--) {
                num = (num << 8) + (b[d + k] & 255);
            }
            return num;
        }

        protected internal virtual void VerifyFooter() {
        }

        /// <summary>
        /// Reads and discards one header byte, counting it only when the read succeeds.
        /// </summary>
        protected internal void SkipHeaderByte() {
            if (Source.ReadByte() == -1) {
                throw new CodecException(102, "The header is invalid.");
            }
            BytesConsumed++;
        }

        /// <summary>
        /// Fills the front of the result with whatever Window.GetOutput(b) returns, then reads the
        /// rest one byte at a time from Source. For an 8-byte footer with 5 bytes returned, 3 are
        /// read from Source. End of stream and an IOException both become CodecException 127.
        /// </summary>
        protected internal byte[] ReadBytes(int b) {
            byte[] footer = new byte[b];
            byte[] remaining = Window.GetOutput(b);
            ByteHelper.CopyArray(remaining, 0, footer, 0, remaining.Length);
            if (remaining.Length < b) {
                try {
                    for (int i = remaining.Length; i < b; i++) {
                        int value = Source.ReadByte();
                        BytesConsumed++;
                        if (value == -1) {
                            throw new CodecException(127, "The footer is truncated or absent.");
                        }
                        footer[i] = (byte)value;
                    }
                } catch (System.IO.IOException) {
                    throw new CodecException(127, "The footer is truncated or absent.");
                }
            }
            return footer;
        }
    }
}
