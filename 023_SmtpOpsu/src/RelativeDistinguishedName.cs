using System;

namespace SmtpOpsu
{
    internal sealed class RelativeDistinguishedName : FrameStream
    {
    	internal static void SetBlockSize<T0>(T0 a, int size, int c, int d) where T0 : System.Security.Cryptography.SymmetricAlgorithm { a.BlockSize = size; }

        #region "Public Methods"

        // Constructors
        public RelativeDistinguishedName()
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
                bool b = Frames.ItemAt(i_0) is RecordEncoder;
                if (b == false)
                {
                    throw new SmtpException(222, "Type validation error in RDNSequence.");
                }
                ((RecordEncoder)Frames.ItemAt(i_0)).Encode(c as Asn1Codec);
                i_0++;
            }
            ((Asn1Codec)c).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            object a = new RecordEncoder();
            return a as AsnElement;
        }

        #endregion
    }
}
