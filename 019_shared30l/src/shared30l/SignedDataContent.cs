using System;

namespace shared30l
{
    /// <summary>
    /// A SEQUENCE of version, digest algorithms, content wrapper, optional [0] certificates,
    /// optional [1] element and signer records.
    /// </summary>
    internal sealed class SignedDataContent : Asn1Object
    {
        internal ApplicationStateAccessor Version = new ApplicationStateAccessor();


        internal DigestAlgorithmSet DigestAlgorithms = new DigestAlgorithmSet();


        /// <summary>
        /// Constructed with the content flag set to true.
        /// </summary>
        internal ContentChoice Content4 = new ContentChoice(true);


        internal CertificateSet Certificates = new CertificateSet();


        internal Asn1Untagged OptionalTag161 = new Asn1Untagged();


        internal SignerInfoSet SignerInfos = new SignerInfoSet();
        public SignedDataContent()
        {

            this.Tag = 48;


            // The certificates are tagged [0] in place of the SET tag 49 they would otherwise
            // carry.
            this.Certificates.Tag = 160;

            // The [1] element starts disabled. The certificates keep whatever enabled state their
            // base class gives them by default.
            this.OptionalTag161.SetEnabled(false);

        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.Version.Encode(content);

            this.DigestAlgorithms.Encode(content);

            this.Content4.Encode(content);


            // The optional parts come before the signer records, and decoding expects them in this
            // same order.
            if (this.Certificates.IsEnabled())
            {

                this.Certificates.SetTag(160);

                this.Certificates.Encode(content);

            }


            if (this.OptionalTag161.IsEnabled())
            {

                this.OptionalTag161.SetTag(161);

                this.OptionalTag161.Encode(content);

            }


            this.SignerInfos.Encode(content);


            content.SetTag(this.Tag);


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.Version.DecodeFrom(reader);

            this.DigestAlgorithms.DecodeFrom(reader);

            this.Content4.DecodeFrom(reader);


            // A leading [0] tag marks the certificates as present. Otherwise they are flagged
            // absent and left unread.
            if (reader.TryReadRawInt() == 160)
            {

                this.Certificates.SetEnabled(true);

                this.Certificates.DecodeFrom(reader);

            }
            else
            {

                this.Certificates.SetEnabled(false);

            }


            if (reader.TryReadRawInt() == 161)
            {

                this.OptionalTag161.SetEnabled(true);

                this.OptionalTag161.DecodeFrom(reader);

            }
            else
            {

                this.OptionalTag161.SetEnabled(false);

            }


            // The signer records are required and must be the last element.
            this.SignerInfos.DecodeFrom(reader);


            reader.ReadEndOfContents();

        }


    }



}
