/*
 * Models a SEQUENCE (tag 48) of three parts in a fixed order: a DefaultTagHolder header, a
 * CultureHelper and a ContentInfo. Encode writes the parts into a private writer, adds the
 * sequence tag and inserts the result into the caller's writer. Decode reads the parts back in the
 * same order.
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

    internal sealed class LocalizedInfo : AsnElement {
        internal DefaultTagHolder Header = new DefaultTagHolder();
        internal CultureHelper CultureSetter = new CultureHelper();
        internal ContentInfo Content = new ContentInfo();

        public LocalizedInfo() {
            tag = 48;
        }
        /// <summary>
        /// Replaces the default Content with a ContentInfo built from the given sink; Header and
        /// CultureSetter keep their default instances.
        /// </summary>
        public LocalizedInfo(IByteSink B) {
            tag = 48;
            Content = new ContentInfo(B);
        }
        public override void Encode(Asn1Writer bA) {
            Asn1Writer accum = new Asn1Writer();
            Header.Encode(accum);
            CultureSetter.Encode(accum);
            Content.Encode(accum);

            accum.accumTag(tag);
            bA.insert(accum.accumulated());
        }

        /// <summary>
        /// A part that is not set after its Parse ends decoding there. Decode then returns the
        /// position reached, without parsing the later parts or calling encodedLength.
        /// </summary>
        protected internal override int Decode(byte[] bytes, int i) {
            i = Header.Parse(bytes, i);
            if (!Header.isSet)
                return i;
            i = CultureSetter.Parse(bytes, i);
            if (!CultureSetter.isSet)
                return i;
            i = Content.Parse(bytes, i);
            if (!Content.isSet)
                return i;
            return this.encodedLength(bytes, i);
        }
    }
}
