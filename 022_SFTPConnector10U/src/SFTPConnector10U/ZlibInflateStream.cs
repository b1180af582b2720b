/*
 * Decompresses a zlib-wrapped stream. The first Read parses and checks the two-byte zlib header,
 * and each decompressed chunk from the base class is then also written into a running hash held in
 * checksumState. VerifyAdler32 reads the trailing four checksum bytes and compares them with that
 * hash's final value, so it belongs after all data is read.
 */
namespace SFTPConnector10U {
    using System.Runtime.CompilerServices;
    using System.IO;
    using System.Web;
    using System.Security.Cryptography;
    using System.Resources;
    using System.IO.Compression;
    using MelmeTro;
    using Microsoft.VisualBasic.CompilerServices;

    internal sealed partial class ZlibInflateStream : InflateStreamBase {
        public ZlibInflateStream(ChainedStream _data) : this(_data, true) {}
        public override int Read(byte[] buffer, int offset, int count) {
            int num;
            // IsEnabled doubles as the header-read flag and is set only by ReadHeader, so the
            // header is parsed once.
            if (!this.checksumState.IsEnabled) { this.ReadHeader(); }
            num = base.Read(buffer, offset, count);
            // Only bytes actually returned are hashed; zero means no more data.
            if (num > 0) { this.checksumState.Source.Write(buffer, offset, num); }
            return num;
        }
        protected internal override void VerifyAdler32() {
            byte[] expected = this.ReadBytes(ZlibInflateStream.AdlerChecksumSize);
            byte[] actual = this.checksumState.Source.HashFinal() as byte[];
            for (int i = 0; i < expected.Length; i = i + 1) {
                if (expected[i] != actual[i]) { throw new SftpException2(127, "The Adler-32 checksum is incorrect."); }
            }
        }
        private void ReadHeader() {
            int num = Input.ReadByte();
            if (num == -1) { throw new IOException("The ZLIB header is invalid."); }
            int num2 = Input.ReadByte();
            if (num2 == -1) { throw new IOException("The ZLIB header is invalid."); }

            // A low nibble of 8 selects deflate; a first byte above 127 means the window-size
            // field exceeds 7.
            if ((num & 15) != 8) { throw new IOException("Unsupported compression algorithm, or stream is not in zlib format."); }
            if (num > 127) { throw new IOException("Unsupported LZ77 window size."); }
            if ((num2 & 32) == 32) { throw new IOException("Dictionaries are not supported."); }
            // CMF*256+FLG must be a multiple of 31; for example 0x78 0x9C gives 30876 = 31*996.
            if ((((num << 8) + num2) % 31) != 0) { throw new IOException("FCHECK value is incorrect."); }
            this.Position += 2L;
            this.checksumState.IsEnabled = true;
        }
        private static int AdlerChecksumSize = 4;
        private SmimeSignatureStream.MimeOptions checksumState;
    }

}
