namespace SmtpOpsu
{
    internal class SignatureAlgorithm : AsnElement
    {
        #region "Public Fields"

        // Fields
        internal AsnBase Identifier;
        public AsnElement Parameters;

        #endregion

        #region "Public Methods"

        // Constructors
        public SignatureAlgorithm()
            : base()
        {
            Identifier = new AsnBase();
            Parameters = new AsnElement();
            base.IsFinal = false;
            ExpectedTag = 48;
            Parameters.SetCheckLength(false);
            Parameters.SetAllowEmpty(true);
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            Identifier.Encode((Asn1Codec)c);
            if (Parameters.IsAllowEmpty())
            {
                Parameters.Encode((Asn1Codec)c);
            }
            (c as Asn1Codec).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override int Decode(byte[] a, int c)
        {
            c = Identifier.ReadFrom(a, c);
            bool flag = Identifier.IsComplete && (!IsIndefinite || c + 1 < a.Length);
            if (!flag)
            {
                return c;
            }
            if (!base.IsFinal)
            {
                ApplyLengthCheck(Identifier.HeaderLength + Identifier.ContentLength, a, c);
            }
            if (Parameters.IsAllowEmpty())
            {
                if (NodeLocation.MatchesText<string, string>(Identifier.Oid, "1.2.840.113549.1.1.10", 593, 'ɮ'))
                {
                    Parameters = new AlgorithmSet();
                }
                else if (NodeLocation.MatchesText<string, string>(Identifier.Oid, "1.2.840.10045.2.1", 783, '̰'))
                {
                    Parameters = new AsnBase();
                }
                else if (NodeLocation.MatchesText<string, string>(Identifier.Oid, "1.2.840.113549.1.1.7", 593, 'ɮ'))
                {
                    Parameters = new DigestAlgorithmIdentifier();
                }
                else if (NodeLocation.MatchesText<string, string>(Identifier.Oid, "1.2.840.113549.1.1.9", 774, '̹'))
                {
                    Parameters = new KeyFrame();
                }
                c = Parameters.ReadFrom(a, c);
                if (!Parameters.IsComplete)
                {
                    return c;
                }
                Parameters.CaptureTag();
            }
            c = this.SkipEndOfContent(a, c);
            return c;
        }

        protected internal void ApplyLengthCheck(int a, byte[] c, int d)
        {
            if (IsIndefinite)
            {
                if (ReadByte(c, d) == 0 && ReadByte(c, d + 1) == 0)
                {
                    Parameters.SetAllowEmpty(false);
                }
            }
            else
            {
                if (a >= ContentLength)
                {
                    Parameters.SetAllowEmpty(false);
                }
            }
            base.IsFinal = true;
        }

        #endregion
    }
}
