/*
 * Encodes and decodes a two-part element made of SymmetricReader followed by Fallback, and adds
 * gated helpers for text encodings, stream reads and native certificate contexts. Decode walks the
 * parts in order, passing each one the offset the previous call returned, and stops early when a
 * part's a flag is false. Encode writes both parts into a scratch BerReader before appending its
 * chunk to the caller's writer.
 */
using System;
using System.IO;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
    internal sealed class CertificateDecoder : AsnElement
    {
        internal CryptoInfoReader SymmetricReader = new CryptoInfoReader();
        internal AsnElement Fallback = new AsnElement();

        public CertificateDecoder()
        {
            this.th = 48;
            this.Fallback.k(false);
        }

        public override void Encode(BerReader obj)
        {
            BerReader b7 = new BerReader();
            this.SymmetricReader.Encode(b7);
            this.Fallback.Encode(b7);
            b7.WriteSequenceStart();
            obj.WriteEncodedChunk(b7.EncodeChunk());
        }

        protected internal override int Decode(byte[] buffer, int offset)
        {
            // Order matters here. Fallback is read from where SymmetricReader stopped, so swapping
            // the two reads would start Fallback at the wrong offset.
            offset = this.SymmetricReader.x(buffer, offset);
            if (!this.SymmetricReader.a)
                return offset;
            offset = this.Fallback.x(buffer, offset);
            if (!this.Fallback.a)
                return offset;
            this.Fallback.d();
            int num = this.j(buffer, offset);
            return num;
        }

        internal static Encoding GetEncodingByName<u>(u s, char j, int values) where u : class
        {
            if ((values ^ j) - 35 != 0)
                return (Encoding)null;
            return Encoding.GetEncoding((string)(object)s);
        }

        internal static int ReadFromStream<r>(r stream, byte[] input, int offset, int count, short a, short b) where r : Stream
        {
            // Reads only when b XOR a is 57. Otherwise count is returned and input is left as it
            // was.
            if ((b ^ a) - 57 != 0)
                return count;
            return stream.Read(input, offset, count);
        }

        internal static IntPtr CreateCertificateContext(int encoding, byte[] data, int size, int value, char c)
        {
            if ((c ^ value) - 21 != 0)
                return IntPtr.Zero;
            return WinSSL.CertCreateCertificateContext(encoding, data, size);
        }
    }
}
