/*
 * Holds a SET (tag 0x31) of Pkcs12Attribute entries. Encode writes each entry, in list order, into
 * a child stream and passes the result to the parent as one element. Decode rebuilds the list from
 * a child reader until that reader is exhausted.
 */
namespace SyleNia {
    internal sealed class BagCollection : AsnElementBase {
        internal ObjectList Attributes = new ObjectList();
        public BagCollection() {
            this.Tag = 0x31;
        }
        public void AddAttribute(Pkcs12Attribute a) {
            this.Attributes.Add(a);
        }
        public override void Encode(BerStream a) {
            object c = new BerStream();
            for (int i = 0; i < this.Attributes.GetCount(); i++) {
                // ObjectList accepts any object, so each entry is type-checked during encoding.
                // The first entry that is not an attribute aborts with code 0xde before anything
                // reaches a.
                if (!(this.Attributes.GetValue(i) is Pkcs12Attribute)) {
                    throw new SslChainException(0xde, "Type validation error in PKCS12AttrSet.");
                }
                ((Pkcs12Attribute) this.Attributes.GetValue(i)).Encode(c as BerStream);
            }
            ((BerStream) c).SetTagValue(this.Tag);
            a.WriteRaw(((BerStream) c).FinishEncoding(), ((BerStream) c).IsDefiniteLength(), ((BerStream) c).GetBytesWritten(), ((BerStream) c).IsNoPadding());
        }
        public override void Decode(BerStream a) {
            object b = a.CreateChildReader();
            this.CheckTagStrict(b as BerStream);
            // Replacing the list drops any attributes added earlier, so after a decode the list
            // holds only what the stream contained. An empty set leaves the list empty.
            this.Attributes = new ObjectList();
            while (!(b as BerStream).AtEnd()) {
                object a2 = new Pkcs12Attribute();
                (a2 as Pkcs12Attribute).SetStrict(false);
                (a2 as Pkcs12Attribute).Decode(b as BerStream);
                this.Attributes.Add((Pkcs12Attribute) a2);
            }
            ((BerStream) b).SkipEndOfContents();
        }
    }
}
