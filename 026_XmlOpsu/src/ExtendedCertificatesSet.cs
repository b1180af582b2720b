/*
 * Holds certificate choices and encodes them as one SET (tag 49, 0x31), built in a private writer
 * and then inserted into the caller's writer. SignedData uses this type for its certificates and
 * retags it 160, which is [0].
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

    // SET OF certificate choices (ExtendedCertificatesAndCertificates).
    internal sealed class ExtendedCertificatesSet : Asn1Collection {
            public ExtendedCertificatesSet() {
                tag = 49;   // SET
            }

            public override void Encode(Asn1Writer bA) {
                Asn1Writer accum = new Asn1Writer();

                for (int i = 0; i < SerializableObjects.GetCount(); i++) {
                    // An item that is not an AsnElement aborts encoding with error code 222 before
                    // bA receives anything. Accepted items are encoded as CertificateChoice, in
                    // collection order.
                    if (!(SerializableObjects.GetItem(i) is AsnElement))
                        throw new AsnDecodeException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
                    ((CertificateChoice)SerializableObjects.GetItem(i)).Encode(accum);
                }
                accum.accumTag(tag);

                bA.insert(accum.accumulated());
            }

            /// <summary>
            /// New members are always built as CertificateChoice, which is the same type that
            /// Encode casts each item to.
            /// </summary>
            protected internal override AsnElement CreateElement() {
                AsnElement newItem = new CertificateChoice();
                return newItem;
            }
    }
}
