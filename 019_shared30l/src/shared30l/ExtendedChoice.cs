using System;

namespace shared30l
{
    /// <summary>
    /// A SEQUENCE of the signed header, a marker element and a BIT STRING.
    /// </summary>
    internal sealed class ExtendedChoice : Asn1Object
    {
        internal SignedHeader Primary = new SignedHeader();


        internal EmptyMarker Marker = new EmptyMarker();


        internal Asn1BitString Padding = new Asn1BitString();
        public ExtendedChoice()
        {

            this.Tag = 48;

        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.Primary.Encode(content);

            // The marker is always written. It has no enabled check.
            this.Marker.Encode(content);

            this.Padding.Encode(content);


            content.SetTag(this.Tag);

            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }


        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.Primary.DecodeFrom(reader);

            this.Marker.DecodeFrom(reader);

            this.Padding.DecodeFrom(reader);


            reader.ReadEndOfContents();

        }

        internal static System.Type GetTypeOf(object value, int key1, int key2)
        {

            return value.GetType();

        }
        internal static string FormatDate(ref System.DateTime date, string format, int key1, int key2)
        {

            return date.ToString(format);

        }

        internal static bool EndsWithText(string text, string suffix, System.StringComparison comparison, int key1, int key2)
        {

            return text.EndsWith(suffix, comparison);

        }
    }

    /// <summary>
    /// Holds exactly one of two alternatives, and encoding chooses SignedChoice when both are set.
    /// </summary>
    internal sealed class CertificateChoice : Asn1Set
    {
        public const int ChoiceTag = 226;


        internal SignedAttributes SignedChoice = null;


        internal ExtendedChoice ExtendedChoiceValue = null;
        public CertificateChoice()
        {
        }


        public override void Encode(AsnStream output)
        {

            // Encoding with neither alternative set raises error 226 rather than writing nothing.
            if ((this.SignedChoice == null) &&

                (this.ExtendedChoiceValue == null))
            {

                throw new ServiceException(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");

            }


            if (this.SignedChoice != null)
            {

                this.SignedChoice.Encode(output);

            }
            else
            {

                if (this.ExtendedChoiceValue != null)
                {

                    this.ExtendedChoiceValue.Encode(output);

                }

            }

        }


        /// <summary>
        /// Writes straight into the caller's stream without a buffer of its own, because each
        /// alternative carries its own outer tag.
        /// </summary>
        public override void DecodeFrom(AsnStream input)
        {

            // Both alternatives are cleared first, so a failed decode leaves neither alternative
            // set.
            this.SignedChoice = null;
            this.ExtendedChoiceValue = null;


            // Context tag [0] selects the extended form, and a plain SEQUENCE (48) selects the
            // signed form.
            if (input.TryReadRawInt() == 160)
            {

                this.ExtendedChoiceValue = new ExtendedChoice();

                this.ExtendedChoiceValue.Tag = 160;

                this.ExtendedChoiceValue.DecodeFrom(input);

            }
            else
            {

                if (input.TryReadRawInt() == 48)
                {

                    this.SignedChoice = new SignedAttributes();

                    this.SignedChoice.DecodeFrom(input);

                }
                else
                {

                    // Any other leading tag raises error 222.
                    throw new ServiceException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");

                }

            }

        }


    }


}
