/*
 * Encodes and decodes a DER SEQUENCE (tag 48) of two ExtensionBase members, first and then second.
 * Encode wraps both in one tagged element. Decode returns the offset where the first failing
 * member stopped, or runs FinishDecode after both succeed.
 */
namespace AS2Connector34y
{
    internal sealed class TwoPartSequence : Asn1Node
    {
        internal ExtensionBase first = new ExtensionBase();

        internal ExtensionBase second = new ExtensionBase();

        public TwoPartSequence()
        {
            Tag = 48;
        }

        public override void Encode(DerCodec codec)
        {
            DerCodec buffer = new DerCodec();
            // first must precede second here and in Decode, since the sequence is read back in the
            // order it was written.
            this.first.Encode(buffer);
            this.second.Encode(buffer);
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            offset = this.first.Parse(data, offset);
            int result;
            if (!this.first.Decoded)
            {
                result = offset;
            }
            else
            {
                offset = this.second.Parse(data, offset);
                if (!this.second.Decoded)
                {
                    result = offset;
                }
                else
                {
                    offset = this.FinishDecode(data, offset);
                    result = offset;
                }
            }
            return result;
        }
    }
}
