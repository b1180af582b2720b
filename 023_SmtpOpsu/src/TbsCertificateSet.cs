using System;

namespace SmtpOpsu
{
    internal sealed class TbsCertificateSet : FrameStream
    {
        #region "Public Fields"

        // Fields
        internal static char[] LookupChars;

        #endregion

        #region "Public Methods"

        // Constructors
        public TbsCertificateSet()
            : base()
        {
            ((AsnElement)this).ExpectedTag = 49;
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            int i_0 = 0;
            while (i_0 < Frames.GetSize())
            {
                bool b = Frames.ItemAt(i_0) is TbsCertificate;
                if (b == false)
                {
                    throw new SmtpException(222, "Type validation error in RDNSequence.");
                }
                ((TbsCertificate)Frames.ItemAt(i_0)).Encode(c as Asn1Codec);
                i_0++;
            }
            (c as Asn1Codec).SetIdentifier(ExpectedTag);
            a.WriteEncoded(((Asn1Codec)c).BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            object a = new TbsCertificate();
            return a as AsnElement;
        }

        #endregion
    }
}
