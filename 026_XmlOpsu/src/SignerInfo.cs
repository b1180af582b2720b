/*
 * Models one CMS signer entry as a SEQUENCE (tag 48): a header, the signer identifier, the digest
 * algorithm, optional [0] signed attributes, the signature algorithm, the signature and optional
 * [1] unsigned attributes. Encode writes an optional part only when its HasTag flag is set. Decode
 * parses the fixed parts in order; before each optional part it reads the tag at the current
 * position to decide whether that part is present.
 */
namespace XmlOpsu {
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography;
    using System.Net;
    using System.Net.Sockets;

    using Array = System.Array;
    using DateTime = System.DateTime;
    using Console = System.Console;
    using Convert = System.Convert;
    using WebRequest = System.Net.WebRequest;

    // This is the primary type class that handles general signer information, as defined by CMS.
    internal sealed class SignerInfo : AsnElement {
        internal DefaultTagHolder Header = new DefaultTagHolder();
        internal SignedDataBlock SignerIdentifier = new SignedDataBlock();
        internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();
        /// <summary>
        /// The two optional fields record their presence in HasTag. The constructor clears HasTag,
        /// and the Detect methods set it from the input.
        /// </summary>
        internal AttributeValueSequence SignedAttributes = new AttributeValueSequence();
        internal CommonUtilities SignatureAlgorithm = new CommonUtilities();
        internal HelperMethods Signature = new HelperMethods();
        internal ImplicitTag UnsignedAttributes = new ImplicitTag();

        private bool signedAttributesChecked = false;
        private bool unsignedAttributesChecked = false;

        /// <summary>
        /// Both optional parts start out absent, so a newly built SignerInfo encodes without them
        /// until HasTag is set. Tags 160 (0xA0) and 161 (0xA1) are context-specific [0] and [1],
        /// constructed.
        /// </summary>
        public SignerInfo() {
            tag = 48;
            SignedAttributes.SetHasTag(false);
            UnsignedAttributes.SetHasTag(false);
            SignedAttributes.tag = 160;
            UnsignedAttributes.tag = 161;
        }

        public override void Encode(Asn1Writer bA) {
            Asn1Writer accum = new Asn1Writer();
            Header.Encode(accum);
            SignerIdentifier.Encode(accum);
            DigestAlgorithm.Encode(accum);
            if (SignedAttributes.HasTag()) {
                // The tag is set to 160 right before encoding, so the field is written as [0] even
                // if its tag was changed after construction.
                SignedAttributes.SetTag(160);
                SignedAttributes.Encode(accum); // [0] IMPLICIT signedAttributes CMSAttributes OPTIONAL
            }
            SignatureAlgorithm.Encode(accum);
            Signature.Encode(accum);
            if (UnsignedAttributes.HasTag()) {
                UnsignedAttributes.SetTag(161);
                UnsignedAttributes.Encode(accum); // [1] IMPLICIT unsignedAttributes CMSAttributes OPTIONAL
            }

            accum.accumTag(tag);
            bA.insert(accum.accumulated());
        }

        // Must override decode block on some, because decoding differs with IMPLICIT encodings.
        protected internal override int Decode(byte[] bytes, int i) {
            i = Header.Parse(bytes, i);
            if (!Header.isSet)
                return i;
            i = SignerIdentifier.Parse(bytes, i);
            if (!SignerIdentifier.isSet)
                return i;
            i = DigestAlgorithm.Parse(bytes, i);
            if (!DigestAlgorithm.isSet)
                return i;

            // Presence is detected only once per instance; a later Decode on the same object
            // reuses the first result. At the end of the input, Decode returns here, before the
            // signature fields are read.
            if (!signedAttributesChecked) {
                if (i >= bytes.Length)
                    return i;
                DetectSignedAttributes(bytes, i);
            }

            // Example: if the tag at i reads as 160, the attributes are parsed and i moves past
            // them. For any other tag, such as 48, i is unchanged and SignatureAlgorithm starts at
            // that same byte.
            if (SignedAttributes.HasTag()) {
                i = SignedAttributes.Parse(bytes, i); // [0] IMPLICIT signedAttributes CMSAttributes OPTIONAL
            }

            i = SignatureAlgorithm.Parse(bytes, i);
            if (!SignatureAlgorithm.isSet)
                return i;
            i = Signature.Parse(bytes, i);
            if (!Signature.isSet)
                return i;

            // Do the same for unsigned attributes.
            if (i < bytes.Length) {
                // Unsigned attributes come last, so they are looked for only while bytes remain.
                // Unlike the signed case, running out of input here falls through to encodedLength
                // instead of returning early.
                if (!unsignedAttributesChecked) {
                    DetectUnsignedAttributes(bytes, i);
                }

                if (UnsignedAttributes.HasTag()) {
                    i = UnsignedAttributes.Parse(bytes, i); // [1] IMPLICIT unsignedAttributes CMSAttributes OPTIONAL
                }
            }

            return this.encodedLength(bytes, i);
        }

        // Checks whether the optional [0] signed attributes are present at the given position.
        protected internal void DetectSignedAttributes(byte[] bytes, int i) {
            // Only the exact tag 160 counts as present. The checked flag is set in both cases, so
            // Decode does not look again.
            if (ReadTag(bytes, i) == 160) {
                SignedAttributes.SetHasTag(true);
            }
            else {
                SignedAttributes.SetHasTag(false);
            }
            signedAttributesChecked = true;
        }

        protected internal void DetectUnsignedAttributes(byte[] bytes, int i) {
            // Follows the same rule as DetectSignedAttributes, using tag 161 for the [1] unsigned
            // attributes.
            if (ReadTag(bytes, i) == 161) {
                UnsignedAttributes.SetHasTag(true);
            }
            else {
                UnsignedAttributes.SetHasTag(false);
            }
            unsignedAttributesChecked = true;
        }
    }
}
