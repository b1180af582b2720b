/**
 * This is the SignedData type according to the CMS standard, or rather, it is the
 * type to which the SignedData is packaged with.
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

    /// <summary>
    /// Fields are kept in the order they appear on the wire; Certificates and Crls are optional and
    /// tagged.
    /// </summary>
    internal sealed class SignedData : AsnElement {
        internal DefaultTagHolder Header = new DefaultTagHolder();
        internal DigestAlgorithmIdentifierSet DigestAlgorithms = new DigestAlgorithmIdentifierSet();
        internal ContentInfo EncapsulatedContent = new ContentInfo();
        internal ExtendedCertificatesSet Certificates = new ExtendedCertificatesSet();
        internal ImplicitTag Crls = new ImplicitTag();
        internal SignerInfoSet SignerInfos = new SignerInfoSet();

        private bool certificatesChecked = false;
        private bool crlsChecked = false;

        /// <summary>
        /// Certificates keep their SET class but carry context tag 160; Crls start absent until
        /// detected or set.
        /// </summary>
        public SignedData() {
            tag = 48;
            Certificates.tag = 160;
            Crls.SetHasTag(false);
        }
        /// <summary>
        /// Same as the default constructor, but the encapsulated content is built around the given
        /// sink.
        /// </summary>
        public SignedData(IByteSink b) {
            EncapsulatedContent = new ContentInfo(b);
            tag = 48;
            Certificates.tag = 160;
            Crls.SetHasTag(false);
        }

        /// <summary>
        /// Optional parts are written only when flagged, between the content and the signer set,
        /// matching the decode order.
        /// </summary>
        public override void Encode(Asn1Writer bA) {
            Asn1Writer accum = new Asn1Writer();

            Header.Encode(accum);
            DigestAlgorithms.Encode(accum);
            EncapsulatedContent.Encode(accum);
            if (Certificates.HasTag()) {
                Certificates.SetTag(160);
                Certificates.Encode(accum); // [0] IMPLICIT
            }
            if (Crls.HasTag()) {
                Crls.SetTag(161);
                Crls.Encode(accum); // [1] IMPLICIT
            }
            SignerInfos.Encode(accum);

            accum.accumTag(tag);
            bA.insert(accum.accumulated());
        }

        // Must override decode block on some, because decoding differs with IMPLICIT encodings
        // such as OPTIONAL values and those which are encoded with tags which are not the correct encoded type
        protected internal override int Decode(byte[] bytes, int i) {
            // Any missing required part ends decoding early and returns the offset reached so far.
            i = Header.Parse(bytes, i);
            if (!Header.isSet)
                return i;
            i = DigestAlgorithms.Parse(bytes, i);
            if (!DigestAlgorithms.isSet)
                return i;
            i = EncapsulatedContent.Parse(bytes, i);
            if (!EncapsulatedContent.isSet)
                return i;

            // Certificates and CRLs are tagged and optional.
            if (!certificatesChecked) {
                // Stops when input ends after the content, so ReadTag never reads past the array.
                if (i >= bytes.Length)
                    return i;
                checkCertsSynonymFix(bytes, i);
            }

            if (Certificates.HasTag()) {
                i = Certificates.Parse(bytes, i); // [0] IMPLICIT
            }

            // Same situation for tag 161 (crls)
            if (!crlsChecked) {
                if (i >= bytes.Length)
                    return i;
                checkCRLsSynonymFix(bytes, i);
            }

            if (Crls.HasTag()) {
                i = Crls.Parse(bytes, i); // [1] IMPLICIT
            }

            // The signer set is required and must come last; a missing one returns the partial
            // offset.
            i = SignerInfos.Parse(bytes, i);
            if (!SignerInfos.isSet)
                return i;

            return this.encodedLength(bytes, i);
        }

        // Checks whether the optional [0] certificates (tag 160) or [1] CRLs (tag 161) are present.
        private void checkCertsSynonymFix(byte[] bytes, int i) {
            if (ReadTag(bytes, i) == 160) {
                Certificates.SetHasTag(true);
            }
            else {
                Certificates.SetHasTag(false);
            }
            certificatesChecked = true;
        }
        /// <summary>
        /// Tag 161 is [1] constructed; any other value marks CRLs absent.
        /// </summary>
        private void checkCRLsSynonymFix(byte[] bytes, int i) {
            if (ReadTag(bytes, i) == 161) {
                Crls.SetHasTag(true);
            }
            else {
                Crls.SetHasTag(false);
            }
            crlsChecked = true;
        }
    }
}
