using System;
using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using SmtpOpsu;

namespace SmtpOpsu
{
    internal sealed class CertificateSequence : AsnElement
    {
        #region "Public Fields"

        // Fields
        internal PublicKeyInfo2 PublicKey;
        internal VersionNumber Version = new VersionNumber();
        internal TbsCertificateSet Attributes = new TbsCertificateSet();

        #endregion

        #region "Public Methods"

        // Constructors
        public CertificateSequence()
            : base()
        {
            ((AsnElement)this).ExpectedTag = 48;
            this.PublicKey = new PublicKeyInfo2();
        }

        public CertificateSequence(ContextArgs a)
            : base()
        {
            ((AsnElement)this).ExpectedTag = 48;
            this.PublicKey = new PublicKeyInfo2(a);
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            Version.Encode((Asn1Codec)c);
            Attributes.Encode((Asn1Codec)c);
            this.PublicKey.Encode(c as Asn1Codec);
            ((Asn1Codec)c).SetIdentifier(ExpectedTag);
            a.WriteEncoded(((Asn1Codec)c).BuildEncoding());
        }

        protected internal override int Decode(byte[] a, int c)
        {
            c = Version.ReadFrom(a, c);
            bool flag = Version.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = Attributes.ReadFrom(a, c);
            flag = Attributes.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = this.PublicKey.ReadFrom(a, c);
            flag = this.PublicKey.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = this.SkipEndOfContent(a, c);
            return c;
        }

        #endregion

        #region "Internal Types"

        internal sealed class Timestamp
        {
            internal long Ticks;
        }

        internal sealed class ExtensionList
        {
            internal int[] Items;
        }

        #endregion
    }

}
