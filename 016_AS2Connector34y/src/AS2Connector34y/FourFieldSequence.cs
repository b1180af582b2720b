/*
 * Encodes and decodes a DER SEQUENCE of four members in fixed order. The last member is a set
 * written through WriteSegment under context tag [0]. Decode stops at the first member that does
 * not decode and returns the offset it reached; FinishDecode is applied only when all four decode.
 */
namespace AS2Connector34y
{
    internal sealed class FourFieldSequence : Asn1Node
    {
        internal TextLineEncoder firstField = new TextLineEncoder();

        internal TbsCertificateEncoder secondField = new TbsCertificateEncoder();

        internal SubjectPublicKeyInfo thirdField = new SubjectPublicKeyInfo();

        internal SetOfEncoder fourthField = new SetOfEncoder();

        public FourFieldSequence()
        {
            Tag = 48;
            // Retags the fourth member with 160, context tag [0], so that WriteSegment emits it
            // under that tag.
            fourthField.Tag = 160;
        }

        public override void Encode(DerCodec codec)
        {
            // Members go into a scratch buffer first so that their combined bytes can be wrapped
            // in one element tagged 48 (SEQUENCE).
            DerCodec buffer = new DerCodec();
            this.firstField.Encode(buffer);
            this.secondField.Encode(buffer);
            this.thirdField.Encode(buffer);
            this.fourthField.WriteSegment(buffer);
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            offset = this.firstField.Parse(data, offset);
            int result;
            if (!this.firstField.Decoded)
            {
                result = offset;
            }
            else
            {
                // secondField is read through its own Decode rather than Parse, yet its Decoded
                // flag is checked the same way as the others.
                offset = this.secondField.Decode(data, offset);
                if (!this.secondField.Decoded)
                {
                    result = offset;
                }
                else
                {
                    offset = this.thirdField.Parse(data, offset);
                    if (!this.thirdField.Decoded)
                    {
                        result = offset;
                    }
                    else
                    {
                        offset = this.fourthField.Parse(data, offset);
                        if (!this.fourthField.Decoded)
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
            }
            return result;
        }
    }
}
