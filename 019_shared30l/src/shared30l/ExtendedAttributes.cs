using System;

namespace shared30l
{
    /// <summary>
    /// A SEQUENCE with an optional leading [0] element, six required fields and three optional
    /// trailing elements under [1], [2] and [3].
    /// </summary>
    internal sealed class ExtendedAttributes : Asn1Object
    {
        internal ObjectConcatenator Version = new ObjectConcatenator(160);

        internal FileTimestampSetter Subject = new FileTimestampSetter();

        internal ConfigurationSection2 Issuer = new ConfigurationSection2();

        internal NestedNameListWrapper Validity = new NestedNameListWrapper();

        internal ListPair SubjectKey = new ListPair();

        internal NestedNameListWrapper Extensions = new NestedNameListWrapper();

        internal PublicKeyInfo PublicKeyInfo = new PublicKeyInfo();

        internal Asn1Untagged OptionalTag161 = new Asn1Untagged();

        internal Asn1Untagged OptionalTag162 = new Asn1Untagged();

        internal Asn1Untagged OptionalTag163 = new Asn1Untagged();
        public ExtendedAttributes()
        {

            this.Tag = 48;


            // Each optional element gets its context tag here, and the tag is applied again just
            // before encoding.
            this.OptionalTag161.SetTag(161);

            this.OptionalTag162.SetTag(162);

            this.OptionalTag163.SetTag(163);


            // All optional trailers start disabled, so a new instance writes none of them until it
            // is enabled.
            this.OptionalTag161.SetEnabled(false);

            this.OptionalTag162.SetEnabled(false);

            this.OptionalTag163.SetEnabled(false);


            // The [0] element wraps a single inner value, created here so that decoding has a
            // target.
            this.Version.Inner = new ApplicationStateAccessor();

        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            // The optional elements are written only when enabled. When disabled, the field is
            // left out entirely rather than written empty.
            if (this.Version.Enabled)
            {

                this.Version.Encode(content);

            }


            this.Subject.Encode(content);

            this.Issuer.Encode(content);

            this.Validity.Encode(content);

            this.SubjectKey.Encode(content);

            this.Extensions.Encode(content);

            this.PublicKeyInfo.Encode(content);


            // The tag is set before the optional trailers are appended. They are still written
            // into the same buffer and so fall inside the outer SEQUENCE.
            content.SetTag(this.Tag);


            if (this.OptionalTag161.IsEnabled())
            {

                this.OptionalTag161.SetTag(161);

                this.OptionalTag161.Encode(content);

            }


            if (this.OptionalTag162.IsEnabled())
            {

                this.OptionalTag162.SetTag(162);

                this.OptionalTag162.Encode(content);

            }


            if (this.OptionalTag163.IsEnabled())
            {

                this.OptionalTag163.SetTag(163);

                this.OptionalTag163.Encode(content);

            }


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }


        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            // The next tag is looked at without consuming it. [0] means the optional element is
            // present, and anything else leaves it disabled.
            if (reader.TryReadRawInt() == 160)
            {

                this.Version.DecodeFrom(reader);

            }
            else
            {

                this.Version.SetEnabled(false);

            }


            this.Subject.DecodeFrom(reader);

            this.Issuer.DecodeFrom(reader);

            this.Validity.DecodeFrom(reader);

            this.SubjectKey.DecodeFrom(reader);

            this.Extensions.DecodeFrom(reader);

            this.PublicKeyInfo.DecodeFrom(reader);


            // The trailers are checked in ascending tag order. Because each check depends on the
            // one before, a [2] element that appears before [1] is not matched by the [1] check
            // and is left for the end-of-contents read.
            if (reader.TryReadRawInt() == 161)
            {

                this.OptionalTag161.SetEnabled(true);

                this.OptionalTag161.DecodeFrom(reader);

            }


            if (reader.TryReadRawInt() == 162)
            {

                this.OptionalTag162.SetEnabled(true);

                this.OptionalTag162.DecodeFrom(reader);

            }


            if (reader.TryReadRawInt() == 163)
            {

                this.OptionalTag163.SetEnabled(true);

                this.OptionalTag163.DecodeFrom(reader);

            }


            reader.ReadEndOfContents();

        }


    }



}
