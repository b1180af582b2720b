using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// An ASN.1 SET OF values of any type, such as the values of an attribute; each value keeps
    /// the tag it was decoded with.
    /// </summary>
    internal sealed class SetOfEncoder : FrameStream
    {
        public SetOfEncoder()
        {
            ExpectedTag = 49;
        }

        public override void Encode(Asn1Codec a)
        {
            Asn1Codec c = new Asn1Codec();
            for (int i = 0; i < FrameCount(); i++)
            {
                FrameAt(i).Encode(c);
            }
            c.SetIdentifier(ExpectedTag);
            a.WriteEncoded(c.BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            return new FlagField();
        }

        internal static void InitializeHash<T0>(T0 a, int c, int d) where T0 : HashAlgorithm
        {
            a.Initialize();
        }
    }
}
