/*
 * Decodes a zlib-wrapped deflate stream. The first ReadBlock call checks the two-byte zlib header,
 * and the base class does the decompression. Each decompressed block is fed into a running
 * checksum held in state.Connection. VerifyFooter then compares that checksum with the four footer
 * bytes. The state field is shared by every method and carries both the header-read flag and the
 * checksum.
 */
using System.IO;

#pragma warning disable
namespace QuadeRix
{
    internal sealed class ZlibInflateStream : InflateStream
    {
        private MelmeTro.IdocportOps.AutomationService.ExecutionState state;

        public ZlibInflateStream(StreamWrapper stream, bool leaveOpen) : base(stream, leaveOpen)
        {

        }

        public ZlibInflateStream(StreamWrapper stream) : this(stream, true)
        {

        }

        private void ReadHeader()
        {
            int m = this.innerStream.ReadByte();
            bool v = m == -1;
            if (v)
            {
                throw new IOException("The ZLIB header is invalid.");
            }
            int r = this.innerStream.ReadByte();
            v = (r == -1);
            if (v)
            {
                throw new IOException("The ZLIB header is invalid.");
            }
            // The low nibble of the first byte is the compression method, and only 8 (deflate) is
            // accepted.
            v = (m & 15) == 8;
            if (v)
            {
                // Any value above 127 means the window-size nibble in the high bits is above 7.
                v = m > 127;
                if (v)
                {
                    throw new IOException("Unsupported LZ77 window size.");
                }
                // Bit 5 of the second byte marks a preset dictionary.
                v = (r & 32) == 32;
                if (v)
                {
                    throw new IOException("Dictionaries are not supported.");
                }
                // The two bytes as a 16-bit number must divide by 31, for example 0x78 0x9C gives
                // 30876, which is 31 × 996.
                v = ((m << 8) + r) % 31 != 0;
                if (v)
                {
                    throw new IOException("FCHECK value is incorrect.");
                }
                // Both header bytes count toward totalRead.
                this.totalRead += 2L;
                ZlibInflateStream self = this;
                bool flag = true;
                // Setting this flag means later ReadBlock calls skip the header check.
                self.state.AutomationFlag = flag;
            }
            else
            {
                throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
            }
        }

        public override int ReadBlock(byte[] buffer, int offset, int count)
        {
            bool flag = !this.state.AutomationFlag;
            if (flag)
            {
                this.ReadHeader();
            }
            int num = base.ReadBlock(buffer, offset, count);
            // Only a positive count reaches the checksum, so a zero-length read adds nothing.
            flag = num > 0;
            int result;
            if (flag)
            {
                this.state.Connection.Update(buffer, offset, num);
            }
            result = num;
            return result;
        }

        protected internal override void VerifyFooter()
        {
            byte[] array = this.ReadFooterBytes(ZlibInflateStream.ChecksumLength);
            byte[] checksum = this.state.Connection.GetChecksumBytes();
            // Each footer byte must equal the checksum byte at the same position, and the first
            // mismatch throws.
            for (int i = 0; i < array.Length; i++)
            {
                bool flag = array[i] != checksum[i];

                if (flag)
                {
                    throw new ConnectionException(127, "The Adler-32 checksum is incorrect.");
                }
            }
        }

        private static int ChecksumLength = 4;
    }
}
