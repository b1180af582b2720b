/*
 * Encodes a DER SEQUENCE (tag 48, 0x30) whose elements must all be HeaderSequence nodes. Each
 * element is written into a scratch buffer, which is then tagged and emitted as one element.
 * CreateSegment supplies HeaderSequence as the element type.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
    internal sealed class AttributeList : ComposedSegment
    {
        public AttributeList()
        {
            Tag = 48;
        }

        public override void WriteSegment(DerCodec codec)
        {
            DerCodec buffer = new DerCodec();
            for (int i = 0; i < items.Count(); i++)
            {
                // An element of any other type aborts encoding with ConnectorException2 code 222
                // before anything reaches the outer codec.
                if (!(items.GetAt(i) is HeaderSequence))
                {
                    throw new ConnectorException2(222, "Type validation error in OtherPrimeInfos.");
                }
                ((CompositeCodec)items.GetAt(i)).Encode(buffer);
            }
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override Asn1Node CreateSegment()
        {
            return new HeaderSequence();
        }

        /// <summary>
        /// Reports whether the stream supports seeking, read straight from Stream.CanSeek.
        /// </summary>
        internal static bool CanReadSeek<T0>(T0 stream, short key, short seed) where T0 : Stream
        {
            return stream.CanSeek;
        }
    }
}
