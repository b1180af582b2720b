using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
    internal sealed class OptionalTaggedValue : AsnElement
    {
        #region "Public Methods"

        // Constructors
        public OptionalTaggedValue()
            : base()
        {
            ExpectedTag = 160;
        }

        public OptionalTaggedValue(int a)
            : base()
        {
            ExpectedTag = a;
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            {
                this.Wrapped.Encode(c as Asn1Codec);
                ((Asn1Codec)c).SetIdentifier(ExpectedTag);
                a.WriteEncoded(((Asn1Codec)c).BuildEncoding());
            }
        }

        public override int ReadFrom(byte[] a, int c)
        {
            int result;
            bool flag = IsComplete;
            if (flag)
            {
                result = c;
            }
            else
            {
                c = base.ReadFrom(a, c);
                flag = this.Wrapped == null;
                if (flag)
                {
                    this.Wrapped = new AsnElement();
                }
                c = this.Wrapped.ReadFrom(a, c);
                flag = this.Wrapped.IsComplete;
                if (flag)
                {
                    c = this.SkipEndOfContent(a, c);
                    result = c;
                }
                else
                {
                    result = c;
                }
            }
            return result;
        }

        public int ParseWithField(byte[] a, int c, AsnElement d)
        {
            int result;
            c = base.ReadFrom(a, c);
            bool flag = this.Wrapped == null;
            if (flag)
            {
                this.Wrapped = d;
            }
            c = this.Wrapped.ReadFrom(a, c);
            flag = this.Wrapped.IsComplete;
            if (flag)
            {
                c = this.SkipEndOfContent(a, c);
                result = c;
            }
            else
            {
                result = c;
            }
            return result;
        }

        protected internal override int Decode(byte[] a, int c)
        {
            return c;
        }

        #endregion

        #region "Protected Fields"

        // Fields
        internal AsnElement Wrapped = null;

        #endregion
    }
}
