namespace SmtpOpsu
{
    internal sealed class PublicKeyInfo2 : AsnElement
    {
        #region "Public Fields"

        // Fields
        internal DataContentInfo KeyBits;
        internal NullSequence Algorithm = new NullSequence();
        internal SignatureParameters KeyParameters = new SignatureParameters();

        #endregion

        #region "Public Methods"

        // Constructors
        public PublicKeyInfo2()
            : base()
        {
            ExpectedTag = 48;
            KeyBits = new DataContentInfo();
            KeyBits.SetTag(128);
        }

        public PublicKeyInfo2(ContextArgs a)
            : base()
        {
            ExpectedTag = 48;
            KeyBits = new DataContentInfo(a);
            KeyBits.SetTag(160);
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            this.Algorithm.Encode((Asn1Codec)c);
            KeyParameters.Encode(c as Asn1Codec);
            KeyBits.Encode((Asn1Codec)c);
            ((Asn1Codec)c).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override int Decode(byte[] a, int c)
        {
            c = this.Algorithm.ReadFrom(a, c);
            bool flag = this.Algorithm.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = KeyParameters.ReadFrom(a, c);
            flag = KeyParameters.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = KeyBits.ReadFrom(a, c);
            flag = KeyBits.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = this.SkipEndOfContent(a, c);
            return c;
        }

        #endregion
    }
}
