using System;
using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class SetOfAttributeValues : FrameStream
    {
    	internal static object DecodeBase64<T0>(T0 a, int c, int d) where T0 : class { return System.Convert.FromBase64String((string)(object)a); }

        #region "Public Methods"

        // Constructors
        public SetOfAttributeValues()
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
                bool b = Frames.ItemAt(i_0) is ContentTypeInfo;
                if (b == false)
                {
                    throw new SmtpException(222, "Type validation error in SetOfAttributeValues.");
                }
                ((ContentTypeInfo)Frames.ItemAt(i_0)).Encode(c as Asn1Codec);
                i_0++;
            }
            ((Asn1Codec)c).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            object a = new ContentTypeInfo();
            return (AsnElement)a;
        }

        #endregion

        #region "Internal Types"

        internal sealed class KeyMaterial
        {
            internal uint[] Words;
            internal int Count;
        }

        #endregion
    }
}
