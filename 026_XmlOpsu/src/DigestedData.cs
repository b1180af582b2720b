/*
 * Models a SEQUENCE (tag 48) of a digest algorithm identifier followed by a version. Encode and
 * Decode walk the two fields in the same order, so a new field must go at the matching position in
 * both methods.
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

    internal sealed class DigestedData : AsnElement {
        internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();
        internal CmsVersion Version = new CmsVersion();

        public DigestedData() {
            tag = 48;
        }

        public override void Encode(Asn1Writer bA) {
            Asn1Writer accum = new Asn1Writer();
            DigestAlgorithm.Encode(accum);
            Version.Encode(accum);

            accum.accumTag(tag);
            bA.insert(accum.accumulated());
        }

        /// <summary>
        /// Each Parse returns the next read position. If a field is not set after parsing, Decode
        /// returns that position at once and leaves the later fields unparsed; otherwise the final
        /// position is passed through encodedLength.
        /// </summary>
        protected internal override int Decode(byte[] bytes, int i) {
            i = DigestAlgorithm.Parse(bytes, i);
            if (!DigestAlgorithm.isSet)
                return i;
            i = Version.Parse(bytes, i);
            if (!Version.isSet)
                return i;
            return this.encodedLength(bytes, i);
        }
    }
}
