using System;
using System.IO;

namespace FenreNix {
    /// <summary>
    /// A read-only .NET stream over a decompressing input stream; closing it closes that stream.
    /// </summary>
    internal sealed class CodecStreamReader : Stream {
        internal static int l(IntPtr certContext, int key1, int key2) {
            return nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateContext(certContext);
        }

        private readonly CompressionInputStream input;

        internal CodecStreamReader(CompressionInputStream input) {
            this.input = input;
        }

        public override bool CanRead { get { return true; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return false; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count) {
            int read = input.Read(buffer, offset, count);
            return read < 0 ? 0 : read;
        }

        public override void Close() {
            input.Close();
            base.Close();
        }

        public override void Flush() {
        }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }
    }
}
