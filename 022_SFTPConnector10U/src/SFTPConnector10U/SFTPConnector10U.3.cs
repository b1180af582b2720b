/*
 * Encodes and decodes PKCS#12-style ASN.1 structures: a safe bag that picks a shrouded-key or
 * certificate body by its object identifier and may carry a SET of attributes, the attribute
 * entries themselves, a private-key-info sequence, an algorithm-plus-encrypted-data sequence,
 * salt-and-iteration parameters and a certificate bag. Each WriteTo encodes its children in order
 * into a fresh Asn1Reader, passes its own tag (48 for SEQUENCE, 49 for SET, 160 for context [0])
 * to that buffer, and appends the built bytes to the caller's writer. Decoding walks the same
 * children in the same order, threading a byte offset through each Decode call, and ends with
 * DecodeEndOfContent. Optional trailing attribute blocks are detected by peeking at the next tag
 * byte.
 */
namespace SFTPConnector10U
{
    /// <summary>
    /// Safe bag: an object identifier, a [0]-tagged body whose concrete type is chosen from that
    /// identifier, and an optional attribute SET.
    /// </summary>
    internal sealed class EncodingDecoder : AsnElement {
        internal BagTypeIdentifier BagId = new BagTypeIdentifier();
        internal TaggedValue2 BagValue = new TaggedValue2(160);
        internal AttributeSet Attributes = new AttributeSet();
        /// <summary>
        /// Set once the first peek at the byte after the bag body has decided whether Attributes is
        /// present. Later decodes on the same instance reuse that decision instead of peeking
        /// again.
        /// </summary>
        private bool attributesChecked = false;
        public EncodingDecoder() {
            this.Tag = 48;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            BagId.WriteTo(content);
            BagValue.WriteTo(content);
            // Attributes are emitted only when they are marked as accepting input, either by a
            // decode that found a SET or by the caller. SetTag(49) runs first so the SET tag is
            // used whatever tag the object held before.
            if (Attributes.GetAcceptsInput()) {
                Attributes.SetTag(49);
                Attributes.WriteTo(content);
            }
            // The children are built in a separate buffer, so nothing reaches the outer writer
            // until the whole content has been encoded under this element's tag.
            content.SetOffset(this.Tag);
            writer.WriteEncoded(content.BuildEncoded());
        }
        /// <summary>
        /// Each Decode returns the offset just past what it consumed. A child that is not complete
        /// makes this method return at once with the offset reached so far.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = BagId.Decode(data, offset);
            if (!BagId.IsComplete) {
                return offset;
            }
            System.Exception error = null;
            // The bag identifier selects the body type. The shrouded-key identifier gets a
            // ShroudedKeyBag, the certificate identifier gets a HandleValidator, and any other
            // identifier is rejected before any body bytes are read.
            if (CodeLengthEncoder.AreStringsEqual<string, string>(BagId.ObjectIdentifier, "1.2.840.113549.1.12.10.1.2", 'Ȯ', 538)) {
                offset = BagValue.DecodeTagged(data, offset, new ShroudedKeyBag());
                if (!BagValue.IsComplete) {
                    return offset;
                }
            } else if (CodeLengthEncoder.AreStringsEqual<string, string>(BagId.ObjectIdentifier, "1.2.840.113549.1.12.10.1.3", 'v', 66)) {
                offset = BagValue.DecodeTagged(data, offset, new HandleValidator());
                if (!BagValue.IsComplete) {
                    return offset;
                }
            } else {
                // An unknown identifier throws SftpException2 code 224, with the identifier text
                // in the message.
                error = new SftpException2(224, StringJoiner.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", BagId.ObjectIdentifier, 621, 'ȟ'));
                throw error;
            }
            // Attributes are considered only if bytes remain after the body. If the body ends
            // exactly at the end of the array, the attribute state is left untouched.
            if (offset < data.Length) {
                if (!attributesChecked) {
                    this.CheckAttributesPresent(data, offset);
                }
                if (Attributes.GetAcceptsInput()) {
                    offset = Attributes.Decode(data, offset);
                }
            }
            offset = DecodeEndOfContent(data, offset);
            return offset;
        }
        /// <summary>
        /// A next byte of 49 (SET) turns attribute decoding on. Any other byte turns it off, so a
        /// later WriteTo also omits the attributes.
        /// </summary>
        private void CheckAttributesPresent(byte[] data, int offset) {
            if (base.ReadByteAt(data, offset) == 49) {
                Attributes.SetAcceptsInput(true);
            } else {
                Attributes.SetAcceptsInput(false);
            }
            attributesChecked = true;
        }
        internal sealed class ReaderState {
            internal char QuoteChar;
            internal TextBuffer Name;
            internal TextBuffer Value;
            internal TextBuffer Buffer;
            internal bool Quoted;
            internal string Text;
            internal bool Escaped;
            internal int Position;
            internal ReaderState() {
            }
        }
    }
    internal sealed class BagTypeIdentifier : AsnObjectIdentifierElement {
        public BagTypeIdentifier() {
        }
    }
    /// <summary>
    /// An attribute entry is a SEQUENCE of an attribute type followed by its set of values.
    /// </summary>
    internal class CipherFactory : AsnElement {
        internal MathStreamHelpers AttributeType = new MathStreamHelpers();
        internal AttributeValueSet AttributeValues = new AttributeValueSet();
        public CipherFactory() {
            this.Tag = 48;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            AttributeType.WriteTo(content);
            this.AttributeValues.WriteTo(content);
            content.rw();
            writer.WriteEncoded(content.BuildEncoded());
        }
        /// <summary>
        /// The type must decode completely before the value set is attempted, and both must be
        /// complete before the end-of-content check.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = AttributeType.Decode(data, offset);
            if (!AttributeType.IsComplete) {
                return offset;
            }
            offset = this.AttributeValues.Decode(data, offset);
            if (!this.AttributeValues.IsComplete) {
                return offset;
            }
            offset = DecodeEndOfContent(data, offset);
            return offset;
        }
    }
    internal sealed class HashSizeHelper : CipherFactory {
        public HashSizeHelper() {
        }
    }
    /// <summary>
    /// The attribute SET. Its decoded children come from CreateChildElement, so every decoded entry
    /// is a HashSizeHelper.
    /// </summary>
    internal sealed class AttributeSet : AsnConstructedElement {
        public AttributeSet() {
            this.Tag = 49;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            for (int index = 0; index < this.Children.M(); index++) {
                // Any child that is not a HashSizeHelper throws SftpException2 code 222. Entries
                // before it are already in the temporary buffer, but the outer writer receives
                // nothing.
                if (!(this.Children.K(index) is HashSizeHelper)) {
                    throw new SftpException2(222, "Type validation error in PKCS12AttrSet.");
                }
                ((HashSizeHelper)this.Children.K(index)).WriteTo(content);
            }
            content.SetOffset(this.Tag);
            writer.WriteEncoded(content.BuildEncoded());
        }
        /// <summary>
        /// Factory used by the base class for each element found inside the SET while decoding.
        /// </summary>
        protected internal override AsnElement CreateChildElement() {
            return new HashSizeHelper();
        }
    }
    /// <summary>
    /// A SEQUENCE of version, algorithm and private key, followed by optional [0]-tagged
    /// attributes.
    /// </summary>
    internal sealed class ArrayListWrapper : AsnElement {
        internal PreAuthenticationHelper Version;
        internal BinaryPayload Algorithm;
        internal ClientSettings PrivateKey;
        internal SetOfAttributeEntries Attributes;
        /// <summary>
        /// Records whether the optional attribute tag has already been inspected. It starts false,
        /// and only CheckAttributesPresent sets it.
        /// </summary>
        private FormatBase.FlagBox attributesChecked;
        public ArrayListWrapper() {
            attributesChecked = new FormatBase.FlagBox();
            Version = new PreAuthenticationHelper();
            Algorithm = new BinaryPayload();
            PrivateKey = new ClientSettings();
            Attributes = new SetOfAttributeEntries();
            attributesChecked.L = false;
            this.Tag = 48;
            // Attributes start out disabled with tag 160, so a freshly built instance writes only
            // the three required fields.
            Attributes.SetAcceptsInput(false);
            Attributes.Tag = 160;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            Version.WriteTo(content);
            Algorithm.WriteTo(content);
            PrivateKey.WriteTo(content);
            if (Attributes.GetAcceptsInput()) {
                Attributes.SetTag(160);
                Attributes.WriteTo(content);
            }
            content.SetOffset(this.Tag);
            writer.WriteEncoded(content.BuildEncoded());
        }
        protected internal override int DecodeContent(byte[] data, int offset) {
            // The end of this element's content is used to tell whether anything follows the
            // private key. For example, with offset 100 and ContentLength 20, end is 120, and a
            // private key ending at 120 means there are no attributes.
            int end = offset + ContentLength;
            offset = Version.Decode(data, offset);
            if (!Version.IsComplete) {
                return offset;
            }
            offset = Algorithm.Decode(data, offset);
            if (!Algorithm.IsComplete) {
                return offset;
            }
            offset = PrivateKey.Decode(data, offset);
            if (!PrivateKey.IsComplete) {
                return offset;
            }
            if (offset == end) {
                offset = DecodeEndOfContent(data, offset);
                return offset;
            }
            if (!attributesChecked.L) {
                // If the data runs out before the next tag byte, the method returns without
                // setting the flag. The peek is then retried on a later decode.
                if (offset >= data.Length) {
                    return offset;
                }
                CheckAttributesPresent(data, offset);
            }
            // When the peek found no [0] tag, Attributes stays disabled from the constructor and
            // the remaining bytes go straight to DecodeEndOfContent.
            if (Attributes.GetAcceptsInput()) {
                offset = Attributes.Decode(data, offset);
            }
            offset = DecodeEndOfContent(data, offset);
            return offset;
        }
        /// <summary>
        /// Unlike the safe bag's check, this only ever enables attributes. A non-160 byte leaves
        /// the constructor's false in place.
        /// </summary>
        private void CheckAttributesPresent(byte[] data, int offset) {
            if (this.ReadByteAt(data, offset) == 160) {
                Attributes.SetAcceptsInput(true);
            }
            attributesChecked.L = true;
        }
    }
    /// <summary>
    /// A SEQUENCE of an algorithm description followed by an OCTET STRING of encrypted bytes.
    /// ShroudedKeyBag is the shape decoded for the shrouded-key bag body.
    /// </summary>
    internal class Guard : AsnElement {
        internal DefaultLookup Algorithm = new DefaultLookup();
        internal AsnOctetStringElement EncryptedData = new AsnOctetStringElement();
        public Guard() {
            this.Tag = 48;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            Algorithm.WriteTo(content);
            EncryptedData.WriteTo(content);
            content.SetOffset(this.Tag);
            writer.WriteEncoded(content.BuildEncoded());
        }
        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = Algorithm.Decode(data, offset);
            if (!Algorithm.IsComplete) {
                return offset;
            }
            offset = EncryptedData.Decode(data, offset);
            if (!EncryptedData.IsComplete) {
                return offset;
            }
            offset = DecodeEndOfContent(data, offset);
            return offset;
        }
    }
    internal sealed class ShroudedKeyBag : Guard {
        public ShroudedKeyBag() {
        }
    }
    /// <summary>
    /// Password-based parameters: a salt OCTET STRING followed by an INTEGER iteration count, in
    /// that order.
    /// </summary>
    internal sealed class PbeParameters : AsnElement {
        internal AsnOctetStringElement Salt = new AsnOctetStringElement();
        internal AsnIntegerElement Iterations = new AsnIntegerElement();
        public PbeParameters() {
            this.Tag = 48;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            Salt.WriteTo(content);
            Iterations.WriteTo(content);
            content.SetOffset(this.Tag);
            writer.WriteEncoded(content.BuildEncoded());
        }
        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = Salt.Decode(data, offset);
            if (!Salt.IsComplete) {
                return offset;
            }
            offset = Iterations.Decode(data, offset);
            if (!Iterations.IsComplete) {
                return offset;
            }
            offset = DecodeEndOfContent(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// Certificate bag: an identifier naming the certificate kind and a [0]-tagged body whose type
    /// that identifier decides.
    /// </summary>
    internal sealed class HandleValidator : AsnElement {
        internal CertTypeIdentifier CertId = new CertTypeIdentifier();
        internal TaggedValue2 CertValue = new TaggedValue2(160);
        public HandleValidator() {
            this.Tag = 48;
        }
        public override void WriteTo(Asn1Reader writer) {
            Asn1Reader content = new Asn1Reader();
            CertId.WriteTo(content);
            CertValue.WriteTo(content);
            content.SetOffset(this.Tag);
            writer.WriteEncoded(content.BuildEncoded());
        }
        protected internal override int DecodeContent(byte[] data, int offset) {
            offset = CertId.Decode(data, offset);
            if (!CertId.IsComplete) {
                return offset;
            }
            System.Exception error = null;
            // Only the X.509 certificate identifier is accepted, and its body is decoded as a
            // WebRequestHelpers element inside the [0] wrapper.
            if (CodeLengthEncoder.AreStringsEqual<string, string>(CertId.ObjectIdentifier, "1.2.840.113549.1.9.22.1", 'ŵ', 321)) {
                offset = CertValue.DecodeTagged(data, offset, new WebRequestHelpers());
                if (!CertValue.IsComplete) {
                    return offset;
                }
            } else {
                // Any other certificate identifier throws SftpException2 code 224 before the body
                // is read, using the same message text as the safe bag.
                error = new SftpException2(224, StringJoiner.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", CertId.ObjectIdentifier, 573, 'ɏ'));
                throw error;
            }
            offset = this.DecodeEndOfContent(data, offset);
            return offset;
        }
        internal sealed class RawData {
            internal byte[] Bytes;
            internal RawData() {
            }
        }
    }
    internal sealed class CertTypeIdentifier : AsnObjectIdentifierElement {
        public CertTypeIdentifier() {
        }
    }
}
