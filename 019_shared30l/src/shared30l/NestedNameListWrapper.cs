namespace shared30l
{
    /// <summary>
    /// Adds no tag of its own; encoding and decoding pass straight through to Inner.
    /// </summary>
    internal sealed class NestedNameListWrapper : Asn1Object
    {
        internal NestedNameList Inner = new NestedNameList();
        public NestedNameListWrapper()
        {
        }

        public override void Encode(AsnStream output)
        {
            // Writes the inner list directly, so the output is identical to encoding Inner.
            Inner.Encode(output);
        }

        public override void DecodeFrom(AsnStream input)
        {
            Inner.DecodeFrom(input);
        }
    }
}
