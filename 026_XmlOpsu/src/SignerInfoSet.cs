/*
 * Holds SignerInfo entries and encodes them as one SET (tag 49, 0x31). Each member is written, in
 * collection order, into a private writer. The SET tag is then applied to that block, and the
 * result is inserted into the caller's writer.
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

    // SET OF SignerInfo.
    internal sealed class SignerInfoSet : Asn1Collection {
            public SignerInfoSet() {
                tag = 49;   // SET
            }

            public override void Encode(Asn1Writer bA) {
                Asn1Writer accum = new Asn1Writer();

                for (int i = 0; i < SerializableObjects.GetCount(); i++) {
                    // A member of any other type aborts encoding with error code 222. Because
                    // insertion happens last, bA is left unchanged in that case.
                    if (!(SerializableObjects.GetItem(i) is SignerInfo))
                        throw new AsnDecodeException(222, "Type validation error in SignerInfos.");
                    ((SignerInfo)SerializableObjects.GetItem(i)).Encode(accum);
                }
                accum.accumTag(tag);

                bA.insert(accum.accumulated());
            }

            /// <summary>
            /// Returns a newly constructed SignerInfo on each call; its optional signed and
            /// unsigned attributes start out absent.
            /// </summary>
            protected internal override AsnElement CreateElement() {
                AsnElement newItem = new SignerInfo();
                return newItem;
            }
    }
}
