/*
 * Reads zlib-wrapped data by checking the two-byte header lazily on the first Read, passing each
 * chunk returned by the base read to x.S, and letting VerifyChecksum compare the bytes A returns
 * for ChecksumLength with those from x.lv, throwing on the first mismatch.
 */
namespace AS2Connector34y
{
    using System.IO;

    internal sealed partial class ZlibInputStream : Kr
    {
        public ZlibInputStream(EdiStream stream) : this(stream, true)
        {
        }

        private void ReadHeader()
        {
            // ReadByte returns -1 at end of stream, so a header shorter than two bytes is
            // rejected.
            int first = D.ReadByte();
            if (!(first != -1))
            {
                throw new IOException("The ZLIB header is invalid.");
            }
            int second = D.ReadByte();
            if (!(second != -1))
            {
                throw new IOException("The ZLIB header is invalid.");
            }
            // The low nibble of the first byte is the compression method, and 8 means deflate.
            if ((first & 15) != 8)
            {
                throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
            }
            // Values above 0x7f put the window-size field above 7, meaning a window beyond 32 KB.
            if (first > 0x7f)
            {
                throw new IOException("Unsupported LZ77 window size.");
            }
            // Bit 0x20 of the second byte is the preset-dictionary flag.
            if ((second & 0x20) == 0x20)
            {
                throw new IOException("Dictionaries are not supported.");
            }
            // For example, 0x78 0x9C gives 0x789C = 30876 = 31 × 996, which passes.
            if ((((first << 8) + second) % 0x1f) != 0)
            {
                throw new IOException("FCHECK value is incorrect.");
            }
            // Adds the two header bytes to Q and sets the flag so the header is checked only once.
            this.Q += 2L;
            this.ash = true;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!this.ash)
            {
                this.ReadHeader();
            }
            int read = base.Read(buffer, offset, count);
            // A zero count at end of stream passes nothing to x.S.
            if (read > 0)
            {
                this.x.S(buffer, offset, read);
            }
            return read;
        }

        protected internal override void VerifyChecksum()
        {
            byte[] stored = (byte[])this.A(ChecksumLength);
            byte[] computed = this.x.lv() as byte[];
            for (int i = 0; i < stored.Length; i++)
            {
                if (stored[i] != computed[i])
                {
                    throw new ConnectorException2(0x7f, "The Adler-32 checksum is incorrect.");
                }
            }
        }

        private static int ChecksumLength = 4;
    }
}
