using System;

namespace SmtpOpsu
{
    internal sealed class TbsCertificate : AsnElement
    {
        #region "Public Fields"

        // Fields
        internal VersionNumber Version = new VersionNumber();
        internal SignedFieldSet SerialNumber = new SignedFieldSet();
        internal TaggedStringValue Issuer = new TaggedStringValue();
        internal PkcsSignatureAlgorithm Validity = new PkcsSignatureAlgorithm();
        internal RsaEncryptionAlgorithm Subject = new RsaEncryptionAlgorithm();

        #endregion

        #region "Public Methods"

        // Constructors
        public TbsCertificate()
            : base()
        {
            base.ExpectedTag = 48;
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            Version.Encode((Asn1Codec)c);
            SerialNumber.Encode(c as Asn1Codec);
            Validity.Encode((Asn1Codec)c);
            Subject.Encode(c as Asn1Codec);
            (c as Asn1Codec).SetIdentifier(base.ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override int Decode(byte[] a, int c)
        {
            c = Version.ReadFrom(a, c);
            bool flag = Version.IsComplete;
            if (!flag)
            {
                return c;
            }
            if (Version.Value == 0)
            {
                c = SerialNumber.ReadFrom(a, c);
                flag = SerialNumber.IsComplete;
                if (!flag)
                {
                    return c;
                }
            }
            else if (Version.Value == 2)
            {
                c = Issuer.ReadFrom(a, c);
                flag = Issuer.IsComplete;
                if (!flag)
                {
                    return c;
                }
            }
            c = Validity.ReadFrom(a, c);
            flag = Validity.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = Subject.ReadFrom(a, c);
            flag = Subject.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = this.SkipEndOfContent(a, c);
            return c;
        }

        #endregion

        #region "Internal Types"

        internal sealed class CertificateFields
        {
            internal int Length;
            internal StringInternPool Tag;
            internal bool IsConstructed;
            internal bool IsDefinite;
            internal string Text;
            internal int Offset;
            internal TextBuilder Buffer;
            internal bool HasValue;
            internal bool IsIndefinite;
            internal bool IsValid;
        }

        #endregion
    }
}
