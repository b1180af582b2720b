/*
 * Encodes and decodes a composite element made of four parts, Header, Body, Footer and Trailer,
 * always in that order. c writes the parts into a scratch Asn1Writer and then hands the result to
 * the caller's writer, while h reads them back from a byte array, passing the offset from one part
 * to the next. The constructor stores 48 in this element's x and 160 in Trailer's x before either
 * direction runs.
 */
using System.Security.Cryptography;
namespace XmlOpsu {
    internal sealed class KeyPacket : AsnElement {
        internal DefaultTagHolder Header = new DefaultTagHolder();
        internal ExplicitWrapper Body = new ExplicitWrapper();
        internal SubjectPublicKeyInfo Footer = new SubjectPublicKeyInfo();
        internal AttributeValueSequence Trailer = new AttributeValueSequence();
        public KeyPacket() {
            base.x = 48;
            ((AsnElement)Trailer).x = 160;
        }

        public override void c(Asn1Writer output) {
            // The parts go into a separate writer so that writer.f(base.x) runs after all four are
            // written and before output.I receives writer.we().
            Asn1Writer writer = new Asn1Writer();
            this.Header.c(writer);
            Body.Encode(writer);
            Footer.Encode(writer);
            Trailer.Encode(writer);
            writer.f(base.x);
            output.I(writer.we());
        }

        /// <summary>
        /// Each part resumes at the offset the previous part returned. When a part's io is false
        /// after reading, h returns that offset at once and the later parts are not read; k runs
        /// only after all four parts succeed.
        /// </summary>
        protected internal override int h(byte[] data, int offset) {
            offset = this.Header.P(data, offset);
            int result;
            bool ok = this.Header.io;
            if (!ok) {
                result = offset;
            } else {
                offset = Body.Process(data, offset);
                ok = Body.io;
                if (!ok) {
                    result = offset;
                } else {
                    offset = Footer.P(data, offset);
                    ok = Footer.io;
                    if (!ok) {
                        result = offset;
                    } else {
                        offset = Trailer.P(data, offset);
                        ok = Trailer.io;
                        if (!ok) {
                            result = offset;
                        } else {
                            offset = this.k(data, offset);
                            result = offset;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the given parameters into dsa; key1 and key2 are not used.
        /// </summary>
        internal static void ImportDsaParameters(DSA dsa, DSAParameters parameters, int key1, int key2) {
            dsa.ImportParameters(parameters);
        }
    }
}
