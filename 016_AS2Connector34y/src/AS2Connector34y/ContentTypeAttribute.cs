/*
 * Encodes and decodes a DER SEQUENCE of an object identifier followed by a value under explicit
 * context tag [0]. On decode, the tagged value is read, with a StreamLength as its content, only
 * when the identifier equals one fixed OID.
 */
using System;
using System.Web;

namespace AS2Connector34y
{
    internal sealed class ContentTypeAttribute : Asn1Node
    {
        internal PrimitiveEncoderBase contentType = new PrimitiveEncoderBase();

        /// <summary>
        /// Built with 160 so that its content is wrapped in explicit context tag [0].
        /// </summary>
        internal ExplicitTaggedEncoder contentLength = new ExplicitTaggedEncoder(160);

        public ContentTypeAttribute()
        {
            Tag = 48;
        }

        public override void Encode(DerCodec codec)
        {
            DerCodec buffer = new DerCodec();
            this.contentType.Encode(buffer);
            contentLength.Encode(buffer);
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            offset = this.contentType.Parse(data, offset);
            Exception error;
            int result;
            if (!this.contentType.Decoded)
            {
                result = offset;
            }
            else
            {
                error = null;
                // For any other identifier the tagged value is not parsed, and FinishDecode runs
                // at the offset just past the identifier.
                if (ConnectorBase.AreEqual<string, string>(this.contentType.Value, "1.3.6.1.4.1.311.20.2.3", 1016, 'ρ'))
                {
                    offset = this.contentLength.DecodeWith(data, offset, new StreamLength());
                    // A failed tagged value returns its offset directly, skipping FinishDecode.
                    if (!this.contentLength.Decoded)
                    {
                        return offset;
                    }
                }
                else
                {
                    error = new ConnectorException2(224, ContextHelper.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", this.contentType.Value, '\u030B', '\u0342'));
                }
                offset = this.FinishDecode(data, offset);
                result = offset;
            }
            return result;
        }

        /// <summary>
        /// Returns the hash code of value; a null reference-type argument throws
        /// NullReferenceException because GetHashCode is called on it.
        /// </summary>
        internal static int ReadContentTypeValue<T0>(T0 value, int seed, short key)
        {
            return ((object)value).GetHashCode();
        }

        internal sealed class RequestBuffer
        {
            internal HttpWorkerRequest httpRequest;

            internal byte[] bufferBytes;

            internal int bufferOffset;
        }

        internal sealed class ValueHolder
        {
            internal IAdapter adapter;
        }
    }
}
