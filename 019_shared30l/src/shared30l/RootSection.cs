namespace shared30l
{
    /// <summary>
    /// Top-level tag-48 section: integer, record list, server section.
    /// </summary>
    internal sealed class RootSection : Asn1Object
    {
        internal ApplicationStateAccessor Accessor = new ApplicationStateAccessor();

        internal RecordList Records = new RecordList();

        internal ServerSection Server = new ServerSection();
        public RootSection()
        {
            Tag = 48;
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            Accessor.Encode(asn1Encoder);
            // Records sits between Accessor and Server; the decode order must match.
            Records.Encode(asn1Encoder);
            Server.Encode(asn1Encoder);
            asn1Encoder.SetTag(Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            Accessor.DecodeFrom(asn1Decoder);
            Records.DecodeFrom(asn1Decoder);
            Server.DecodeFrom(asn1Decoder);
            // Rejects trailing bytes after Server.
            asn1Decoder.ReadEndOfContents();
        }
    }
}
