namespace FenreNix {
    /// <summary>This class represents an input stream filter that provides the ability to read compressed data in the GZip format.</summary>
    /// <remarks>This class represents an input stream filter that provides the ability to read compressed data in the GZip format.</remarks>
    internal sealed class GZipInputStream : CompressionInputStream {
        private const int BufferSize = 4096;

        private string fileName;

        private int timestamp;

        private ArchiveStream.PositionHolder position;

        /// <summary>
        /// Reads gzip members from b through a FileInfoProbe, which takes back what the inflater
        /// read past a member.
        /// </summary>
        public GZipInputStream(ByteSink b) : base(WrapStream(b, BufferSize), new Inflater(), BufferSize) {
            position = new ArchiveStream.PositionHolder();
        }

        /// <summary>Returns the comment field or null if no comment was defined.</summary>
        /// <remarks>Returns the comment field or null if no comment was defined.</remarks>
        internal string GetCommentText() {
            return Comment;
        }

        /// <summary>Returns the archive name or null if no name was defined.</summary>
        /// <remarks>Returns the archive name or null if no name was defined.</remarks>
        internal new string SkipHeaderByte() {
            return this.fileName;
        }

        /// <summary>Returns the file modification time or 0 if no value was defined.</summary>
        /// <remarks>Returns the file modification time or 0 if no value was defined.</remarks>
        internal long GetModifiedMillis() {
            // The header stores seconds; multiplying by 1000L in long avoids int overflow.
            return timestamp * 1000L;
        }

        private static FileInfoProbe WrapStream(ByteSink b, int d) {
            FileInfoProbe probe = b as FileInfoProbe;
            return probe ?? new FileInfoProbe(b, d);
        }

        /// <summary>
        /// Reads bytes up to a zero terminator; the terminator counts toward BytesConsumed, and
        /// going past the limit of 500 characters throws.
        /// </summary>
        private string ReadZeroTerminatedString() {
            string str = "";
            int b;
            int i = 0;
            while ((b = base.Source.ReadByte()) > 0 && i++ < 500) {
                str = EntryContext.j<object, object>(str, (char)(byte)b, 29, 48);
            }
            BytesConsumed += i + ((b > 0) ? 0 : 1);
            if (b == -1 || i > 500) {
                throw new CodecException(102, "File name unreadable.");
            }
            return str;
        }

        /// <summary>Is the underlying input stream readable?</summary>
        /// <remarks>Is the underlying input stream readable?</remarks>
        public bool IsAvailable() {
            try {
                return base.Source.Available() > 0;
            } catch (System.IO.IOException) {
                return false;
            }
        }

        private void SkipToPosition() {
            base.Source.Skip(position.Position);
        }

        public void ReadHeader() {
            // The first three bytes must be the GZIP identification 31, 139 and the deflate method
            // 8.
            if (base.Source.ReadByte() != 31) {
                throw new CodecException(102, "The GZIP header is invalid.");
            }
            if (base.Source.ReadByte() != 139) {
                throw new CodecException(102, "The GZIP header is invalid.");
            }
            if (base.Source.ReadByte() != 8) {
                throw new CodecException(102, "The GZIP header is invalid.");
            }
            int hdr = base.Source.ReadByte();
            // Bits 5 to 7 of the flag byte are reserved and must be zero.
            if ((hdr & 224) != 0) {
                throw new CodecException(102, "The GZIP header is invalid.");
            }
            // Covers the four bytes just read by hand; the helpers below count their own.
            BytesConsumed += 4L;
            timestamp = ReadLittleEndianInt();
            // Skips the extra-flags and operating-system bytes.
            base.SkipHeaderByte();
            base.SkipHeaderByte();
            if ((hdr & 4) != 0) {
                int len = base.Source.ReadByte();
                BytesConsumed++;
                if (len == -1) {
                    throw new CodecException(102, "The GZIP header is invalid.");
                }
                int count = (byte)(len & 255);
                len = base.Source.ReadByte();
                BytesConsumed++;
                if (len == -1) {
                    throw new CodecException(102, "The GZIP header is invalid.");
                }
                int countHigh = (byte)(len & 255);
                // The extra field length is two bytes, low byte first; its contents are only
                // skipped.
                byte[] extra = new byte[count + (countHigh << 8)];
                for (int i = 0; i < extra.Length; i++) {
                    base.SkipHeaderByte();
                }
            }
            if ((hdr & 8) != 0) {
                this.fileName = ReadZeroTerminatedString();
            }
            if ((hdr & 16) != 0) {
                Comment = ReadZeroTerminatedString();
            }
            // Skips the two-byte header CRC without checking it.
            if ((hdr & 2) != 0) {
                base.SkipHeaderByte();
                base.SkipHeaderByte();
            }
            // Starts a fresh checksum so the footer compares against the inflated data only.
            Checksum = new ChecksumState();
        }

        /// <summary>
        /// Gives bytes the Inflater read past the end back to the FileInfoProbe source and starts a
        /// new Inflater, so a following member can be read.
        /// </summary>
        public void Rewind() {
            byte[] remainder = Window.GetRemainingBytes();
            ((FileInfoProbe)base.Source).T(remainder, 0, remainder.Length);
            BytesConsumed -= remainder.Length;
            Window = new Inflater();
        }

        protected internal override void VerifyFooter() {
            byte[] footer = ReadBytes(footerLength);
            // The first four footer bytes hold the CRC-32; masking keeps it unsigned in a long.
            long crc32 = DecodeBigEndian(footer, 0, 4) & 4294967295L;
            if (crc32 != Checksum.GetLength()) {
                throw new CodecException(127, "The CRC-32 checksum is incorrect.");
            }
        }

        /// <summary>
        /// Unlike the base Close, this never reads or checks the footer.
        /// </summary>
        public override void Close() {
            if (!IsClosed) {
                if (base.ExpectedCrc != 0 && Checksum != null) {
                    if ((uint)base.ExpectedCrc != Checksum.GetLength()) {
                        throw new CodecException(127, "The CRC checksum is incorrect.");
                    }
                }
                if (CloseSource) {
                    base.Source.Close();
                }
                IsClosed = true;
            }
        }

        /// <summary>
        /// Eight footer bytes: the CRC-32 followed by the four-byte size.
        /// </summary>
        private static int footerLength = 8;
    }
}
