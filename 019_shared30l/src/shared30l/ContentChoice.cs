using System;
using System.Web.UI;


namespace shared30l
{
    /// <summary>
    /// Content wrapper: a content-type identifier followed by optional content under context tag
    /// [0]. The inner type is chosen from the identifier while decoding.
    /// </summary>
    internal sealed class ContentChoice : Asn1Object
    {
        public const int ChoiceTagValue = 224;


        internal ContentTypeSetter VersionField = new ContentTypeSetter();


        internal ObjectConcatenator OptionalContent = new ObjectConcatenator(160);

        internal bool IsContentSet = false;


        public ContentChoice()
        {

            // 48 is the DER tag of a constructed SEQUENCE.
            this.Tag = 48;

        }

        public ContentChoice(bool contentSet)
        {
            this.Tag = 48;

            IsContentSet = contentSet;
        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            // The identifier must come first because decoding reads it before it can pick the
            // inner type.
            this.VersionField.Encode(content);

            // When the content is disabled, only the identifier is written and the SEQUENCE holds
            // one element.
            if (this.OptionalContent.IsEnabled()) this.OptionalContent.Encode(content);



            // The tag is set after the children are written, so the outer header wraps exactly the
            // bytes gathered in the buffer.
            content.SetTag(this.Tag);

            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }


        public override void DecodeFrom(AsnStream input)
        {

            // Decoding works on a duplicate, so the caller's stream is advanced only as far as the
            // duplicate's logic allows.
            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.VersionField.DecodeFrom(reader);

            // Content is taken as present whenever any bytes remain after the identifier.
            this.OptionalContent.SetEnabled(!reader.IsAtEnd());


            if (!this.OptionalContent.IsEnabled())
            {
                reader.ReadEndOfContents();

                return;
            }


            // An unknown identifier is held rather than thrown at once, so the end of contents is
            // still read before the error is raised.
            ServiceException error = null;


            if (shared30l.StringChecks.p(((shared30l.Asn1ObjectIdentifier)this.VersionField).Oid, shared30l.ObjectIdentifiers.EnvelopedData, 997, 902))
            {

                this.OptionalContent.SetInnerAndDecode(reader, new RootSection());

            }
            else
            {

                if (shared30l.StringChecks.p(((shared30l.Asn1ObjectIdentifier)this.VersionField).Oid, shared30l.ObjectIdentifiers.SignedData, 514, 609))
                {

                    this.OptionalContent.SetInnerAndDecode(reader, new SignedDataContent());

                }
                else
                {

                    if (shared30l.StringChecks.p(((shared30l.Asn1ObjectIdentifier)this.VersionField).Oid, shared30l.ObjectIdentifiers.PkcsData, 988, 959))
                    {

                        this.OptionalContent.SetInnerAndDecode(reader, new ArrayListTrimmer());

                    }
                    else
                    {

                        if (shared30l.StringChecks.p(((shared30l.Asn1ObjectIdentifier)this.VersionField).Oid, shared30l.ObjectIdentifiers.SmimeAttributeOne, 928, 963))
                        {

                            this.OptionalContent.SetInnerAndDecode(reader, new EndpointPortSequence());

                        }
                        else
                        {

                            if (shared30l.StringChecks.p(((shared30l.Asn1ObjectIdentifier)this.VersionField).Oid, shared30l.ObjectIdentifiers.EncryptedData, 244, 151))
                            {

                                this.OptionalContent.SetInnerAndDecode(reader, new ArrayListSequence());

                            }
                            else
                            {

                                // Only the five listed identifiers are accepted. Any other one
                                // ends decoding with error code 224, which matches ChoiceTagValue.
                                error = new ServiceException(224, "Unrecognized Content-Type object identifier " + ((shared30l.Asn1ObjectIdentifier)this.VersionField).Oid);

                            }

                        }

                    }

                }

            }


            reader.ReadEndOfContents();

            if (error != null) throw error;

        }

        internal static void RenderTo(System.Web.UI.Control control, System.Web.UI.HtmlTextWriter writer, int key1, int key2)
        {

            control.RenderControl(writer);

        }

    }



}
