/*
 * Holds a list of ContentInfoHandler items and writes or reads them as one ASN.1 SEQUENCE (tag 48)
 * in BER. EncodeTo encodes each item into a fresh inner BerCodec, then tags that buffer and passes
 * its bytes, length and form flags to the outer codec as one chunk. DecodeFrom works on a cloned
 * reader, checks the tag, and decodes items until the reader reports its end.
 */
using System;
using System.Collections;

namespace FenreNix {
    internal sealed class ContentInfoCollection: AsnElement
    {
        /// <summary>
        /// Items is internal, so other code may put any object in it; EncodeTo rejects anything
        /// that is not a ContentInfoHandler with CodecException 222.
        /// </summary>
        internal TrackedArrayList Items=new TrackedArrayList();
        public ContentInfoCollection()
        {
            Tag=48;
        }
        public void AddItem(ContentInfoHandler item)
        {
            CollectionHelper.K<ArrayList,object>(Items,item,107,24);
        }
        public override void EncodeTo(BerCodec output)
        {
            BerCodec writer=new BerCodec();
            for (int index=0; index<Items.CountItems(); index++) {
                if (!(Items.ValueAt(index) is ContentInfoHandler)) {
                    throw new CodecException(222,"Type validation error in ContentInfos.");
                }
                (Items.ValueAt(index) as ContentInfoHandler).EncodeTo(writer);
            }
            writer.SetCounter(Tag);
            output.WriteChunk(writer.ToEncodedBytes(),writer.GetIsPrimary(),writer.GetWrittenCount(),writer.GetUseIndefinite());
        }
        public override void DecodeFrom(BerCodec input)
        {
            BerCodec reader=(BerCodec) input.CloneReader();
            CheckExactTag(reader);
            // A new list replaces the old one, so decoding discards earlier items rather than
            // appending to them.
            Items=new TrackedArrayList();
            while (!reader.IsAtEnd()) {
                ContentInfoHandler item=new ContentInfoHandler();
                item.DecodeFrom(reader);
                CollectionHelper.K<ArrayList,object>(Items,item,926,1005);
            }
            reader.ConsumeEndOfContents();
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ValueEntry
        {
            internal long Ticks;
            internal ContentEntry Entry;
        }
    }
}
