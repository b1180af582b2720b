using System;
using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class RdnSequence : FrameStream
    {
        #region "Public Methods"

        // Constructors
        public RdnSequence()
            : base()
        {
            ((AsnElement)this).ExpectedTag = 48;
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            int i_0 = 0;
            while (i_0 < Frames.GetSize())
            {
                bool b = Frames.ItemAt(i_0) is RelativeDistinguishedName;
                if (b == false)
                {
                    throw new SmtpException(222, "Type validation error in RDNSequence.");
                }
                ((RelativeDistinguishedName)Frames.ItemAt(i_0)).Encode((Asn1Codec)c);
                i_0++;
            }
            (c as Asn1Codec).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            object a = new RelativeDistinguishedName();
            return (AsnElement)a;
        }

        #endregion
    }
}
