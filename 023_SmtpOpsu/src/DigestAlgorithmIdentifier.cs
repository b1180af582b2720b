using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
    internal sealed class DigestAlgorithmIdentifier : AsnBase
    {
        #region "Public Fields"

        // Fields
        internal SignatureAlgorithm HashAlgorithm = new SignatureAlgorithm();
        internal SignerInfo EncryptionAlgorithm = new SignerInfo();
        internal SignatureAlgorithm KeyAlgorithm = new SignatureAlgorithm();

        #endregion

        #region "Public Methods"

        // Constructors
        public DigestAlgorithmIdentifier()
            : base()
        {
            ExpectedTag = 48;
            HashAlgorithm.Identifier.Oid = "1.3.14.3.2.26";
        }

        protected internal override void OnComplete()
        { }

        protected internal override int Decode(byte[] a, int c)
        {
            object d = null;
            bool flag = ReadByte(a, c) == 160;
            if (flag)
            {
                d = new AsnElement();
                (d as AsnElement).SetTag(160);
                c = (d as AsnElement).ReadFrom(a, c);
                HashAlgorithm = new SignatureAlgorithm();
                HashAlgorithm.DecodeExact((d as AsnElement).Content);
            }
            flag = ReadByte(a, c) == 161;
            if (flag)
            {
                d = new AsnElement();
                (d as AsnElement).SetTag(161);
                c = ((AsnElement)d).ReadFrom(a, c);
                EncryptionAlgorithm = new SignerInfo();
                EncryptionAlgorithm.DecodeExact((d as AsnElement).Content);
            }
            flag = ReadByte(a, c) == 162;
            if (flag)
            {
                d = new AsnElement();
                (d as AsnElement).SetTag(162);
                c = ((AsnElement)d).ReadFrom(a, c);
                KeyAlgorithm = new SignatureAlgorithm();
                KeyAlgorithm.DecodeExact((d as AsnElement).Content);
            }
            IsComplete = true;
            int int_0 = c;
            return int_0;
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            if (!NodeLocation.MatchesText<string, string>(HashAlgorithm.Identifier.Oid, "1.3.14.3.2.26", 572, 'ȃ'))
            {
                object d = new Asn1Codec();
                HashAlgorithm.Encode((Asn1Codec)d);
                ((Asn1Codec)d).SetIdentifier(160);
                ((Asn1Codec)c).WriteEncoded((d as Asn1Codec).BuildEncoding());
            }
            if (!NodeLocation.MatchesText<string, string>(EncryptionAlgorithm.DigestAlgorithm.Identifier.Oid, "1.3.14.3.2.26", 281, 'Ħ'))
            {
                object d = new Asn1Codec();
                EncryptionAlgorithm.Encode(d as Asn1Codec);
                ((Asn1Codec)d).SetIdentifier(161);
                (c as Asn1Codec).WriteEncoded(((Asn1Codec)d).BuildEncoding());
            }
            {
                object d = new Asn1Codec();
                KeyAlgorithm.Encode(d as Asn1Codec);
                (d as Asn1Codec).SetIdentifier(162);
                (c as Asn1Codec).WriteEncoded(((Asn1Codec)d).BuildEncoding());
            }
            (c as Asn1Codec).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        #endregion

        #region "Internal Types"

        internal sealed class DigestFieldSet
        {
            internal uint[] Digest;
        }

        #endregion
    }
}
