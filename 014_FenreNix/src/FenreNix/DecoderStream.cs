namespace FenreNix {
    /// <summary>
    /// Reads zlib data (RFC 1950): the two header bytes, the deflate data, and the Adler-32 of
    /// the inflated bytes, checked at the end.
    /// </summary>
    internal sealed class DecoderStream : CompressionInputStream {
        private readonly Adler32Checksum adler = new Adler32Checksum();

        public DecoderStream(ByteSink b) : base(b) {
            int method = Source.ReadByte();
            int flags = Source.ReadByte();
            BytesConsumed += 2;
            if (method < 0 || flags < 0 || (method & 15) != 8 || ((method << 8) | flags) % 31 != 0) {
                throw new System.IO.IOException("The zlib header is invalid.");
            }
        }

        public override int Read(byte[] b, int d, int j) {
            int count = base.Read(b, d, j);
            if (count > 0) {
                adler.Write(b, d, count);
            }
            return count;
        }

        protected internal override void VerifyFooter() {
            byte[] footer = ReadBytes(4);
            long expected = ((long) (footer[0] & 255) << 24) | ((long) (footer[1] & 255) << 16) | ((long) (footer[2] & 255) << 8) | (long) (footer[3] & 255);
            if (expected != adler.GetLength()) {
                throw new CodecException(127, "The Adler-32 checksum is incorrect.");
            }
        }
    }
}
