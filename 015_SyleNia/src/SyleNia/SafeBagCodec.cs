/*
 * Encodes and decodes a SEQUENCE made of an identifier, a [0]-tagged wrapped value and an optional
 * SET of attributes. During decoding, the identifier text picks the handler that DecodeWith uses
 * for the tagged value. Whether the attribute set was present is stored on Bags through
 * SetImplicit, and Encode reads that flag back to decide whether to write the set.
 */
namespace SyleNia {
    internal sealed class SafeBagCodec : AsnElementBase {
        internal SystemHelpers Helper = new SystemHelpers();
        internal WrapperCodec Tagged = new WrapperCodec(160);
        internal BagCollection Bags = new BagCollection();
        public SafeBagCodec() {
            this.Tag = 0x30;
        }
        public override void Encode(BerStream a) {
            object c = new BerStream();
            this.Helper.Encode((BerStream) c);
            this.Tagged.Encode((BerStream) c);
            // Bags is written only when its implicit flag is set. Its tag is reset to 0x31 before
            // encoding.
            if (this.Bags.IsImplicit())
            {
                this.Bags.SetTag(0x31);
                this.Bags.Encode((BerStream) c);
            }
            ((BerStream) c).SetTagValue(this.Tag);
            a.WriteRaw(((BerStream) c).FinishEncoding(), ((BerStream) c).IsDefiniteLength(), ((BerStream) c).GetBytesWritten(), ((BerStream) c).IsNoPadding());
        }
        public override void Decode(BerStream a) {
            object b = a.CreateChildReader();
            this.CheckTagStrict(b as BerStream);
            this.Helper.Decode(b as BerStream);
            SslChainException q = null;
            // Only two identifier strings are recognised. For example, text equal to the one
            // ending in .1.3 selects ContentTypeValidator for the tagged value.
            if (this.Helper.text.Equals("1.2.840.113549.1.12.10.1.2")) {
                this.Tagged.DecodeWith(b as BerStream, new NumberFormatter());
            }
            else if (this.Helper.text.Equals("1.2.840.113549.1.12.10.1.3"))
            {
                this.Tagged.DecodeWith(b as BerStream, new ContentTypeValidator());
            }
            else
            {
                // The error is kept instead of thrown, so the optional attribute set and the
                // end-of-contents are still read before the failure is raised.
                q = new SslChainException(0xe0, "Unrecognized Content-Type object identifier " + this.Helper.text);
            }
            // The value read next is compared with the SET tag 0x31. A match means attributes
            // follow, and any other value marks them absent.
            if (((BerStream) b).TryReadInt() == 0x31)
            {
                this.Bags.SetImplicit(true);
                this.Bags.Decode(b as BerStream);
            }
            else
            {
                this.Bags.SetImplicit(false);
            }
            ((BerStream) b).SkipEndOfContents();
            if (q != null)
            {
                throw q as SslChainException;
            }
        }
    }
}
