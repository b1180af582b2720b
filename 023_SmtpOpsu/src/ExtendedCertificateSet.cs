/*
 * Encodes and decodes a SEQUENCE (tag 48) of three parts in fixed order: a RecipientInfoSet, a
 * SignatureAlgorithm and a ValueFrame. Encode writes the parts into a separate codec and wraps
 * them with the tag once at the end.
 */
namespace SmtpOpsu
{
    internal sealed class ExtendedCertificateSet : AsnElement
    {
        internal RecipientInfoSet CertificateSet = new RecipientInfoSet();
        internal SignatureAlgorithm RevocationSet = new SignatureAlgorithm();
        internal ValueFrame SignerSet = new ValueFrame();
        public ExtendedCertificateSet()
        {
            ExpectedTag = 48;
        }

        public override void Encode(Asn1Codec output)
        {
            object sequence = new Asn1Codec();
            CertificateSet.Encode((Asn1Codec)sequence);
            this.RevocationSet.Encode((Asn1Codec)sequence);
            SignerSet.Encode((Asn1Codec)sequence);
            ((Asn1Codec)sequence).SetIdentifier(ExpectedTag);
            output.WriteEncoded(((Asn1Codec)sequence).BuildEncoding());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            // Decode reads the parts in order and stops at the first one that is not complete,
            // returning the offset reached so far. Later parts are left unread until the earlier
            // ones finish.
            offset = CertificateSet.ReadFrom(data, offset);
            int result;
            bool complete = CertificateSet.IsComplete;
            if (!complete)
            {
                result = offset;
            }
            else
            {
                offset = this.RevocationSet.ReadFrom(data, offset);
                complete = this.RevocationSet.IsComplete;
                if (!complete)
                {
                    result = offset;
                }
                else
                {
                    offset = SignerSet.ReadFrom(data, offset);
                    complete = SignerSet.IsComplete;
                    if (!complete)
                    {
                        result = offset;
                    }
                    else
                    {
                        // SkipEndOfContent runs only after all three parts are complete.
                        offset = this.SkipEndOfContent(data, offset);
                        result = offset;
                    }
                }
            }
            return result;
        }
    }
}
