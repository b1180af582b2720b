/*
 * Encodes and decodes a SEQUENCE (tag 48) made of a VersionNumber header, a CertificateSet body
 * and a FlagField trailer, always in that order. Encode nests the three parts in a local codec
 * before wrapping them with the tag, and Decode reads them in the same order.
 */
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    internal sealed class RecipientInfoSet : AsnElement
    {
        internal VersionNumber Header = new VersionNumber();
        internal CertificateSet Body = new CertificateSet();
        internal FlagField Trailer = new FlagField();
        public RecipientInfoSet()
        {
            ExpectedTag = 48;
        }

        public override void Encode(Asn1Codec output)
        {
            object sequence = new Asn1Codec();
            Header.Encode((Asn1Codec)sequence);
            Body.Encode(sequence as Asn1Codec);
            Trailer.Encode((Asn1Codec)sequence);
            (sequence as Asn1Codec).SetIdentifier(ExpectedTag);
            output.WriteEncoded(((Asn1Codec)sequence).BuildEncoding());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            // Each part is read only after the one before it is complete. If a part is not
            // complete, the offset reached so far is returned and the remaining parts are left
            // unread.
            offset = Header.ReadFrom(data, offset);
            int result;
            bool complete = Header.IsComplete;
            if (!complete)
            {
                result = offset;
            }
            else
            {
                offset = Body.ReadFrom(data, offset);
                complete = Body.IsComplete;
                if (!complete)
                {
                    result = offset;
                }
                else
                {
                    offset = Trailer.ReadFrom(data, offset);
                    complete = Trailer.IsComplete;
                    if (!complete)
                    {
                        result = offset;
                    }
                    else
                    {
                        // End-of-content handling happens only once the trailer is complete.
                        offset = this.SkipEndOfContent(data, offset);
                        result = offset;
                    }
                }
            }
            return result;
        }

        internal static int ApplyControlToBuffer(ref SecBuffer buffer, ref SecHandle handle, char keyA, int keyB)
        {
            // Passes the buffer and handle by reference to SSLSockFilter.ApplyControlToken and
            // returns its result.
            return SSLSockFilter.ApplyControlToken(ref buffer, ref handle);
        }
    }
}
