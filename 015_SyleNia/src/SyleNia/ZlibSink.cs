/*
 * Wraps a byte stream so that a fixed two-byte header goes to the sink on the first write. Every
 * written range is fed into an Adler32Checksum, and its hash bytes are appended when writing
 * finishes.
 */
using System;
using System.IO.Compression;

namespace SyleNia
{
    internal sealed class ZlibSink : OutputStreamWrapper {
        private static byte[] stream_header;

        public ZlibSink(ByteStream s)
            : base(s)
        {
            this.Properties = new Adler32Checksum();
        }

        public ZlibSink(ByteStream s, bool bZip)
            : base(s)
        {
            this.Properties = new Adler32Checksum();
            this.SetSinkFlag(bZip);
        }

        public override void WriteRange(byte[] buffer, int start, int leg)
        {
            base.WriteRange(buffer, start, leg);

            // The checksum is updated after the base write, over the same range, so it covers
            // exactly the data passed through.
            this.Properties.Update(buffer, start, leg);
        }

        protected internal override void OnFirstWrite()
        {
            sink.Write(stream_header, 0, stream_header.Length);
        }

        protected internal override void OnFinishing()
        {
            Object buff = Properties.GetHash();

            sink.Write(buff as byte[], 0, ((buff as byte[]).Length));
        }

        static ZlibSink()
        {
            AsnResolverElement.RegisterResolver();
            stream_header = new byte[] { 0x78, 0x9C };
        }
    }

}
