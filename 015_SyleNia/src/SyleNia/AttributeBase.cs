/*
 * Encodes and decodes a SEQUENCE (tag 0x30) holding a type value followed by a set of values.
 * Pkcs12Attribute takes this layout unchanged.
 */
using System.Runtime.InteropServices;

namespace SyleNia
{
    internal class AttributeBase : AsnElementBase {
        internal AttributeTypeValue Algorithm = new AttributeTypeValue();
        internal SetOfValues Parameters = new SetOfValues();
        public AttributeBase() {
            this.Tag = 0x30;
        }
        /// <summary>
        /// The two fields go into a separate stream first, so their finished bytes can be written
        /// to b as one element, together with that stream's length and padding flags.
        /// </summary>
        public override void Encode(BerStream b) {
            object b2 = new BerStream();
            this.Algorithm.Encode(b2 as BerStream);
            this.Parameters.Encode((BerStream) b2);
            ((BerStream) b2).BeginSequence();
            b.WriteRaw(((BerStream) b2).FinishEncoding(), ((BerStream) b2).IsDefiniteLength(), ((BerStream) b2).GetBytesWritten(), ((BerStream) b2).IsNoPadding());
        }
        public override void Decode(BerStream b) {
            object b2 = b.CreateChildReader();
            this.CheckTagStrict(b2 as BerStream);
            // Decoding must follow the encode order: the type value first, then the value set,
            // both read from the child reader.
            this.Algorithm.Decode(b2 as BerStream);
            this.Parameters.Decode(b2 as BerStream);
            (b2 as BerStream).SkipEndOfContents();
        }
        internal sealed class DerBuffers {
            internal byte[] Bytes;
            internal byte[] Encoded;
            internal DerBuffers() {
            }
        }
        [StructLayout(LayoutKind.Auto)]
        internal struct ParameterPair {
            internal XmlTreeNode Left;
            internal XmlTreeNode Right;
        }
    }
}
