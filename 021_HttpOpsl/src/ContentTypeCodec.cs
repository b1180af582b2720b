/*
 * Decodes a two-part element whose first part, ContentTypeWriter, carries an object identifier in
 * its h field. The second part is read through OutputBuffer only when that identifier matches one
 * fixed string. Encode writes both parts into a scratch BerReader, sets its length from th and
 * appends the chunk to the caller's writer.
 */
using System;
using System.Text;

namespace HttpOpsl
{
    internal sealed class ContentTypeCodec : AsnElement
    {
        internal AttributeListCodec ContentTypeWriter = new AttributeListCodec();
        internal ChainedStage OutputBuffer = new ChainedStage(160);

        public ContentTypeCodec()
        {
            this.th = 48;
        }

        public override void Encode(BerReader obj)
        {
            BerReader asn1_out_ = new BerReader();
            this.ContentTypeWriter.Encode(asn1_out_);
            this.OutputBuffer.WriteTo(asn1_out_);
            asn1_out_.SetLength(this.th);
            obj.WriteEncodedChunk(asn1_out_.EncodeChunk());
        }

        protected internal override int Decode(byte[] buffer, int offset)
        {
            offset = this.ContentTypeWriter.x(buffer, offset);
            if (!this.ContentTypeWriter.a)
                return offset;
            HttpOpsException mpVar = (HttpOpsException)null;
            // The match is checked through CharsetComparer.y with the fixed arguments '¿' and 252.
            // For any other identifier nothing is read through OutputBuffer, and decoding goes
            // straight on to j at the current offset.
            if (CharsetComparer.y<string, string>(this.ContentTypeWriter.h, "1.2.840.113549.1.9.22.1", '¿', 252))
            {
                offset = this.OutputBuffer.ChainTo(buffer, offset, (AsnElement)new StringReplacer());
                if (!this.OutputBuffer.a)
                    return offset;
            }
            else
                mpVar = new HttpOpsException(224, "Unrecognized Content-Type object identifier " + this.ContentTypeWriter.h);
            offset = this.j(buffer, offset);
            return offset;
        }

        internal static Encoding GetEncoding(char c1, char c2)
        {
            if ((c2 ^ c1) - 123 != 0)
                return null;
            return Encoding.UTF8;
        }
    }
}
