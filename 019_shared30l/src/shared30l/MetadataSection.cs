using System.Collections;

namespace shared30l
{
    /// <summary>
    /// Tag-48 section holding Records followed by Timestamp.
    /// </summary>
    internal sealed class MetadataSection : Asn1Object
    {
        internal NestedNameListWrapper Records = new NestedNameListWrapper();

        internal FileTimestampSetter Timestamp = new FileTimestampSetter();

        public MetadataSection()
        {
            base.Tag = 48;
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            // Records is written before Timestamp, and DecodeFrom reads in that same order.
            Records.Encode(asn1Encoder);
            Timestamp.Encode(asn1Encoder);
            asn1Encoder.SetTag(base.Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            Records.DecodeFrom(asn1Decoder);
            Timestamp.DecodeFrom(asn1Decoder);
            // Fails if bytes remain after the two fields.
            asn1Decoder.ReadEndOfContents();
        }

        /// <summary>
        /// The two int arguments are ignored.
        /// </summary>
        internal static string ConcatStrings(string[] values, int guard1, int guard2)
        {
            return string.Concat(values);
        }

        internal static int CountEntries(Hashtable table, int guard1, int guard2)
        {
            return table.Count;
        }
    }
}
