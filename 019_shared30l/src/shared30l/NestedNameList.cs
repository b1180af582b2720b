using System;

namespace shared30l
{
    /// <summary>
    /// Holds NameEntryList items under tag 48, one level above NameEntryList.
    /// </summary>
    internal sealed class NestedNameList : Asn1Object
    {
        internal StringList Entries = new StringList();
        public NestedNameList()
        {
            Tag = 48;
        }

        public void Add(NameEntryList entry)
        {
            AddOrIndexOf(Entries, entry, 997, 1001);
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            for (int i = 0; i < Entries.GetCount(); i++)
            {
                // A foreign item in Entries makes encoding throw code 222 before anything reaches
                // the output.
                if (!(Entries.GetItem(i) is NameEntryList))
                {
                    throw new ServiceException(222, "Type validation error in RDNSequence.");
                }
                ((NameEntryList)Entries.GetItem(i)).Encode(asn1Encoder);
            }
            asn1Encoder.SetTag(Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            // Decoding discards entries held before the call.
            Entries = new StringList();
            // Zero NameEntryList children decode to an empty list.
            while (!asn1Decoder.IsAtEnd())
            {
                NameEntryList entry = new NameEntryList();
                entry.DecodeFrom(asn1Decoder);
                AddOrIndexOf(Entries, entry, 514, 526);
            }
            asn1Decoder.ReadEndOfContents();
        }
    }
}
