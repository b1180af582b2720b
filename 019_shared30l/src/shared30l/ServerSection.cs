using System.Web;
using System.Web.UI;

namespace shared30l
{
    /// <summary>
    /// Tag-48 section: content type, signature, then an optional key block.
    /// </summary>
    internal sealed class ServerSection : Asn1Object
    {
        internal ContentTypeSetter ContentType = new ContentTypeSetter();

        internal SignatureAlgorithmReader Signature = new SignatureAlgorithmReader();

        internal OptionalKeyBlock KeyBlock = new OptionalKeyBlock();
        public ServerSection()
        {
            Tag = 48;
            // KeyBlock uses tag 128 in place of the octet-string tag.
            KeyBlock.SetTag(128);
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            ContentType.Encode(asn1Encoder);
            Signature.Encode(asn1Encoder);
            // An empty KeyBlock adds no bytes to the section.
            KeyBlock.Encode(asn1Encoder);
            asn1Encoder.SetTag(Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            ContentType.DecodeFrom(asn1Decoder);
            Signature.DecodeFrom(asn1Decoder);
            KeyBlock.DecodeFrom(asn1Decoder);
            // Fails if data follows KeyBlock.
            asn1Decoder.ReadEndOfContents();
        }

        internal static HttpServerUtility GetServer(Page page, int guard1, int guard2)
        {
            return page.Server;
        }
    }
}
