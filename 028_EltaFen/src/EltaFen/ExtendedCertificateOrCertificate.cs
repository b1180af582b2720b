/*
 * Models a choice between two certificate forms: Encode writes whichever member is set, and Decode
 * picks the member to fill from the leading BER tag byte of the next element, so at most one
 * member is populated after decoding.
 */
namespace EltaFen
{
    internal sealed class ExtendedCertificateOrCertificate : AsnGenericElement
    {
        /// <summary>
        /// This matches the error code Encode throws when neither choice is set.
        /// </summary>
        public const int NoChoiceErrorCode = 226;
        internal CertificateCodec2 Certificate = null;
        internal ConnectionCodec ExtendedCertificate = null;

        public ExtendedCertificateOrCertificate()
        {
        }

        public override void Encode(BerStream d)
        {
            bool e = this.Certificate != null || this.ExtendedCertificate != null;
            if (!e)
            {
                throw new ArchiveException(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");
            }
            // When both members are set, the certificate wins and the extended certificate is not
            // written at all.
            e = (this.Certificate == null);
            if (!e)
            {
                this.Certificate.Encode(d);
            }
            else
            {
                e = (this.ExtendedCertificate != null);
                if (e)
                {
                    this.ExtendedCertificate.Encode(d);
                }
            }
        }

        public override void Decode(BerStream d)
        {
            // Clearing both members first means a reused instance ends up holding only the choice
            // just read.
            this.Certificate = null;
            this.ExtendedCertificate = null;
            // 160 (0xA0) is the context-specific constructed [0] tag byte, which marks the
            // extended-certificate alternative; the codec's tag is set to match before it decodes.
            bool e = d.TryReadByte() == 160;
            if (e)
            {
                this.ExtendedCertificate = new ConnectionCodec();
                this.ExtendedCertificate.tag = 160;
                this.ExtendedCertificate.Decode(d);
            }
            else
            {
                // 48 (0x30) is the universal SEQUENCE tag; any other byte is rejected with error
                // 222.
                e = (d.TryReadByte() == 48);
                if (e)
                {
                    this.Certificate = new CertificateCodec2();
                    this.Certificate.Decode(d);
                }
                else
                {
                    throw new ArchiveException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
                }
            }
        }
    }
}
