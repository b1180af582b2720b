using System;

namespace shared30l
{
    /// <summary>
    /// Signer details: version, identifier, digest algorithm, optional [0] attributes, signature
    /// algorithm, octet string and optional [1] attributes.
    /// </summary>
    internal sealed class SignerInfo : Asn1Object
    {
        internal ApplicationStateAccessor Version = new ApplicationStateAccessor();

        internal MetadataSection Sid = new MetadataSection();

        internal ManifestResource DigestAlgorithm = new ManifestResource();

        internal CertAttributeSet SignedAttributesField = new CertAttributeSet();

        internal NullableText SignatureAlgorithm = new NullableText();

        internal CertContextProperty CertificateProperty = new CertContextProperty();

        internal Asn1Untagged OptionalTag161 = new Asn1Untagged();
        public SignerInfo()
        {

            this.Tag = 48;


            // Both optional parts start disabled, so a new instance omits them until they are
            // enabled.
            this.SignedAttributesField.SetEnabled(false);

            this.OptionalTag161.SetEnabled(false);


            // The [0] and [1] tags are fixed here and set again before encoding.
            this.SignedAttributesField.Tag = 160;

            this.OptionalTag161.Tag = 161;

        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.Version.Encode(content);

            this.Sid.Encode(content);

            this.DigestAlgorithm.Encode(content);


            // The [0] attributes must sit between the digest algorithm and the signature
            // algorithm, because decoding looks for them only at that position.
            if (this.SignedAttributesField.IsEnabled())
            {

                this.SignedAttributesField.SetTag(160);

                this.SignedAttributesField.Encode(content);

            }


            this.SignatureAlgorithm.Encode(content);

            this.CertificateProperty.Encode(content);


            if (this.OptionalTag161.IsEnabled())
            {

                this.OptionalTag161.SetTag(161);

                this.OptionalTag161.Encode(content);

            }


            content.SetTag(this.Tag);


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.Version.DecodeFrom(reader);

            this.Sid.DecodeFrom(reader);

            this.DigestAlgorithm.DecodeFrom(reader);


            // The next tag is looked at without being consumed. If it is not [0], the attributes
            // are marked absent and decoding continues.
            if (reader.TryReadRawInt() == 160)
            {

                this.SignedAttributesField.SetEnabled(true);

                this.SignedAttributesField.DecodeFrom(reader);

            }
            else
            {

                this.SignedAttributesField.SetEnabled(false);

            }


            this.SignatureAlgorithm.DecodeFrom(reader);

            this.CertificateProperty.DecodeFrom(reader);


            // A trailing [1] element is optional. Anything else at this point is left for the
            // end-of-contents check, which fails on extra data.
            if (reader.TryReadRawInt() == 161)
            {

                this.OptionalTag161.SetEnabled(true);

                this.OptionalTag161.DecodeFrom(reader);

            }
            else
            {

                this.OptionalTag161.SetEnabled(false);

            }


            reader.ReadEndOfContents();

        }


    }


}
