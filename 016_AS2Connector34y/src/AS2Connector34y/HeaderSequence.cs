/*
 * Encodes and decodes a DER SEQUENCE (tag 48) of three CipherBase members: headerName, headerValue
 * and headerTail, in that order. Encode collects them in a scratch buffer and wraps it in one
 * tagged element. Decode parses them in the same order and returns at the first member that does
 * not decode. AttributeList requires each of its elements to be one of these.
 */
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
    internal sealed class HeaderSequence : Asn1Node
    {
        internal CipherBase headerName = new CipherBase();

        internal CipherBase headerValue = new CipherBase();

        internal CipherBase headerTail = new CipherBase();

        public HeaderSequence()
        {
            Tag = 48;
        }

        public override void Encode(DerCodec codec)
        {
            DerCodec buffer = new DerCodec();
            this.headerName.Encode(buffer);
            this.headerValue.Encode(buffer);
            this.headerTail.Encode(buffer);
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            // On success, the returned offset is the one FinishDecode produces after all three
            // members; on failure, it is the offset where the failing member stopped.
            offset = this.headerName.Parse(data, offset);
            int result;
            if (!this.headerName.Decoded)
            {
                result = offset;
            }
            else
            {
                offset = this.headerValue.Parse(data, offset);
                if (!this.headerValue.Decoded)
                {
                    result = offset;
                }
                else
                {
                    offset = this.headerTail.Parse(data, offset);
                    if (!this.headerTail.Decoded)
                    {
                        result = offset;
                    }
                    else
                    {
                        offset = this.FinishDecode(data, offset);
                        result = offset;
                    }
                }
            }
            return result;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct LengthInfo
        {
            internal ContentSource lengthField;

            internal int lengthValue;
        }
    }
}
