using System;

namespace shared30l
{
    /// <summary>
    /// Holds an ordered set of SecBufferSequence entries under tag 49.
    /// </summary>
    internal sealed class NameEntryList : Asn1Object
    {
        internal StringList Entries = new StringList();
        public NameEntryList()
        {
            Tag = 49;
        }

        public void Add(SecBufferSequence entry)
        {
            // Additions from callers pass the codes 997 and 1001, while decoding passes 514 and
            // 526.
            AddOrIndexOf(Entries, entry, 997, 1001);
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            for (int i = 0; i < Entries.GetCount(); i++)
            {
                // Entries is untyped, so each item is checked before the cast, and a wrong type
                // aborts the whole encode with code 222.
                if (!(Entries.GetItem(i) is SecBufferSequence))
                {
                    throw new ServiceException(222, "Type validation error in RDNSequence.");
                }
                ((SecBufferSequence)Entries.GetItem(i)).Encode(asn1Encoder);
            }
            // The tag is applied only after all children are written, so the length covers every
            // entry.
            asn1Encoder.SetTag(Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            // The list is replaced rather than appended to, so decoding twice leaves only the
            // second input's entries.
            Entries = new StringList();
            // An empty body yields an empty list.
            while (!asn1Decoder.IsAtEnd())
            {
                SecBufferSequence entry = new SecBufferSequence();
                entry.DecodeFrom(asn1Decoder);
                AddOrIndexOf(Entries, entry, 514, 526);
            }
            asn1Decoder.ReadEndOfContents();
        }
    }
}
