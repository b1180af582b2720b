/*
 * Codec for a two-part element, ContentWriter then TagWriter, from which CertificateKeyReader
 * derives. Encode puts both parts into a scratch BerReader, sets its length from th and appends
 * the chunk to the caller's writer. Decode reads the parts in the same order, each starting where
 * the last ended. Gated helpers for equality, socket state and stream capability sit beside a
 * plain ItemRecord holder.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace HttpOpsl
{
    internal class SequenceCodec : AsnElement
    {
        internal CharTable ContentWriter = new CharTable();
        internal Asn1Container TagWriter = new Asn1Container();

        public SequenceCodec()
        {
            this.th = 48;
        }

        public override void Encode(BerReader obj)
        {
            BerReader asn1_out_ = new BerReader();
            this.ContentWriter.Encode(asn1_out_);
            this.TagWriter.Encode(asn1_out_);
            asn1_out_.SetLength(this.th);
            obj.WriteEncodedChunk(asn1_out_.EncodeChunk());
        }

        protected internal override int Decode(byte[] buffer, int offset)
        {
            offset = this.ContentWriter.x(buffer, offset);
            if (!this.ContentWriter.a)
                return offset;
            offset = this.TagWriter.x(buffer, offset);
            if (!this.TagWriter.a)
                return offset;
            offset = this.j(buffer, offset);
            return offset;
        }

        internal static bool CompareValues<T0, T1>(T0 first, T1 second, int a, int b)
        {
            // When b XOR a is not 95, the values are reported equal without being compared. When
            // the check does run, a null first argument throws on Equals.
            if ((b ^ a) - 95 != 0)
                return true;
            return ((object)first).Equals((object)second);
        }

        internal static bool IsSocketConnected<T0>(T0 socket, int a, int b) where T0 : Socket
        {
            if ((b ^ a) - 16 != 0)
                return true;
            return socket.Connected;
        }

        internal static bool SupportsReadWrite<T0>(T0 stream, int a, char b) where T0 : Stream
        {
            // The XOR result picks the check: 9 asks CanRead, 10 asks CanWrite, and anything else
            // returns true. For example, a = 3 and b = 10 XOR to 9, so CanRead is returned.
            switch ((a ^ b) - 9)
            {
                case 0:
                    return stream.CanRead;
                case 1:
                    return stream.CanWrite;
                default:
                    return true;
            }
        }

        internal sealed class ItemRecord
        {
            internal string Key;
            internal string Value;
            internal string Label;
            internal bool IsRequired;
            internal bool IsEmpty;
        }
    }
}
