/*
 * Encodes and decodes a DER SEQUENCE (tag 48) made of a FourFieldSequence header, a
 * ConditionalEncoder body and a RequestSettings footer, in that order; the footer is written
 * through WriteHeader. Decode returns at the first section that does not decode and applies
 * FinishDecode only after all three succeed.
 */
using System.Collections.Specialized;

namespace AS2Connector34y
{
    internal sealed class ThreeSectionSequence : Asn1Node
    {
        internal FourFieldSequence header = new FourFieldSequence();

        internal ConditionalEncoder body = new ConditionalEncoder();

        internal RequestSettings footer = new RequestSettings();

        public ThreeSectionSequence()
        {
            Tag = 48;
        }

        public override void Encode(DerCodec codec)
        {
            // Sections are written into a scratch buffer so that SetMarker can wrap their combined
            // bytes in one element.
            DerCodec buffer = new DerCodec();
            this.header.Encode(buffer);
            this.body.Encode(buffer);
            this.footer.WriteHeader(buffer);
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            offset = this.header.Parse(data, offset);
            int result;
            if (!this.header.Decoded)
            {
                result = offset;
            }
            else
            {
                offset = this.body.Parse(data, offset);
                if (!this.body.Decoded)
                {
                    result = offset;
                }
                else
                {
                    offset = this.footer.Parse(data, offset);
                    if (!this.footer.Decoded)
                    {
                        result = offset;
                    }
                    else
                    {
                        offset = this.FinishDecode(data, offset);
                        result = offset;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns NameValueCollection.GetValues for name, which is null when the key is absent.
        /// Name is cast to string, so a non-string argument throws InvalidCastException.
        /// </summary>
        internal static string[] GetValuesArray<T0, T1>(T0 collection, T1 name, char key, char seed) where T0 : NameValueCollection where T1 : class
        {
            return collection.GetValues((string)(object)name);
        }
    }
}
