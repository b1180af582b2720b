/*
 * Holds a collection of DigestAlgorithmIdentifier items and writes them as one ASN.1 SET, tag 49
 * (0x31). Encode writes every item, in collection order, into a private writer. It then applies
 * the SET tag to that whole block and hands the result to the caller's writer.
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

    // SET OF DigestAlgorithmIdentifier.
    internal sealed class DigestAlgorithmIdentifierSet : Asn1Collection {
            public DigestAlgorithmIdentifierSet() {
                tag = 49;   // SET
            }

            public override void Encode(Asn1Writer bA) {
                Asn1Writer accum = new Asn1Writer();

                for (int i = 0; i < SerializableObjects.GetCount(); i++) {
                    // Every item must be a DigestAlgorithmIdentifier. An item of any other type
                    // aborts the whole encoding with error code 222, and because insertion into bA
                    // happens last, nothing reaches bA in that case.
                    if (!(SerializableObjects.GetItem(i) is DigestAlgorithmIdentifier))
                        throw new AsnDecodeException(222, "Type validation error in DigestAlgorithmIdentifiers.");
                    ((DigestAlgorithmIdentifier)SerializableObjects.GetItem(i)).Encode(accum);
                }
                accum.accumTag(tag);

                bA.insert(accum.accumulated());
            }

            /// <summary>
            /// Returns a newly constructed DigestAlgorithmIdentifier on every call, so members
            /// never share an instance.
            /// </summary>
            protected internal override AsnElement CreateElement() {
                AsnElement newItem = new DigestAlgorithmIdentifier();
                return newItem;
            }
    }
}
