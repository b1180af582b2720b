using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class OptionalRdnSequence : AsnElement
    {
        #region "Public Methods"

        // Constructors
        public OptionalRdnSequence()
            : base()
        { }

        // Methods
        public override void Encode(Asn1Codec a)
        {
            this.Rdns.Encode(a);
        }

        public override int ReadFrom(byte[] a, int c)
        {
            int result;
            bool flag = base.IsComplete;
            if (flag)
            {
                result = c;
            }
            else
            {
                c = this.Rdns.ReadFrom(a, c);
                this.IsComplete = this.Rdns.IsComplete;
                result = c;
            }
            return result;
        }

        #endregion

        #region "Public Fields"

        // Fields
        internal RdnSequence Rdns = new RdnSequence();

        #endregion
    }
}
