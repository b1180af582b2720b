namespace SmtpOpsu
{
    /// <summary>
    /// A subject public key info: SEQUENCE of the key's algorithm identifier and its key bits (a
    /// BIT STRING), read and written in that order.
    /// </summary>
    internal sealed class PublicKeyInfo : AsnElement
    {
        internal SignatureAlgorithm algorithmId = new SignatureAlgorithm();

        internal ValueFrame keyBits = new ValueFrame();

        public PublicKeyInfo()
        {
            ExpectedTag = 48;
        }

        public override void Encode(Asn1Codec output)
        {
            Asn1Codec sequence = new Asn1Codec();
            algorithmId.Encode(sequence);
            keyBits.Encode(sequence);
            sequence.SetIdentifier(ExpectedTag);
            output.WriteEncoded(sequence.BuildEncoding());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            offset = algorithmId.ReadFrom(data, offset);
            if (!algorithmId.IsComplete)
            {
                return offset;
            }
            offset = keyBits.ReadFrom(data, offset);
            if (!keyBits.IsComplete)
            {
                return offset;
            }
            return this.SkipEndOfContent(data, offset);
        }
    }
}
