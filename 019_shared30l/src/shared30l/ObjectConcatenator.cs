namespace shared30l
{
    /// <summary>
    /// Wraps Inner under a caller-chosen tag, 0 by default.
    /// </summary>
    internal sealed class ObjectConcatenator : Asn1Object
    {
        internal Asn1Object Inner = new Asn1Object();
        public ObjectConcatenator()
        {
            Tag = 0;
        }

        public ObjectConcatenator(int id)
        {
            Tag = id;
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            Inner.Encode(asn1Encoder);
            asn1Encoder.SetTag(Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            // Reads from a substream and does not call ReadEndOfContents, unlike the other
            // decoders here.
            AsnStream asn1Decoder = input.GetSubStream();
            CheckTagExact(asn1Decoder);
            Inner.DecodeFrom(asn1Decoder);
        }

        public void SetInnerAndDecode(AsnStream input, Asn1Object inner)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            // Replaces Inner with the caller's object before decoding into it.
            Inner = inner;
            Inner.DecodeFrom(asn1Decoder);
            asn1Decoder.ReadEndOfContents();
        }

        internal static string ConcatObjects(object[] values, int guard1, int guard2)
        {
            return string.Concat(values);
        }
    }
}
