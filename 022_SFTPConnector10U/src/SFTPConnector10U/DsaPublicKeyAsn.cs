/*
 * Decodes a DSA public key from ASN.1 bytes. The wrapped form has a first element holding an
 * algorithm identifier and the domain parameters; the flat form has the parameters inline. After
 * prime, subprime and generator it reads the public value, unwrapping it from a bit-string
 * container when one is present. privateValue stays null, so BuildKeys builds only the public key.
 */
namespace SFTPConnector10U
{
    using System;
    using System.Net;
    internal sealed class DsaPublicKeyAsn : BufferFiller
    {
        internal DsaPublicKeyAsn(byte[] data, string provider)
        {
            try
            {
                Asn1Reader algorithmReader;
                Asn1Reader reader = new Asn1Reader(data);
                byte[] buffer = null;
                try
                {
                    reader.G();
                    buffer = reader.P();
                }
                catch (Exception)
                {
                    throw new SftpException2(280, "Error decoding key: password was incorrect.");
                }
                Asn1Reader parameterReader = reader;
                // Tag bit 0x10 on the first element selects the wrapped form; otherwise
                // parameterReader stays on the outer reader.
                if ((reader.GetTag() & 0x10) == 0x10)
                {
                    algorithmReader = new Asn1Reader(buffer);
                    ICloneable algorithm = algorithmReader.D();
                    parameterReader = new Asn1Reader(algorithmReader.P());
                    buffer = parameterReader.P();
                }
                if ((parameterReader.GetTag() & 2) != 2)
                {
                    throw new SftpException2(280, "Unknown ASN.1 format for DSA key.");
                }
                this.prime = new BigNumber(1, buffer);
                this.subprime = new BigNumber(1, parameterReader.P());
                this.generator = new BigNumber(1, parameterReader.P());
                buffer = reader.P();
                // With tag bits 3 set, the first byte is the BIT STRING unused-bit count and is
                // skipped, and the rest is parsed as a nested ASN.1 value. For example, a 5-byte
                // buffer yields a 4-byte slice from index 1. An empty buffer throws at buffer[0]
                // and ends as code 280.
                if ((reader.GetTag() & 3) == 3)
                {
                    int unusedBits = buffer[0];
                    reader = new Asn1Reader(PemCodec.Slice(buffer, 1, buffer.Length - 1));
                    buffer = reader.P();
                }
                if ((reader.GetTag() & 2) != 2)
                {
                    throw new SftpException2(280, "Unknown ASN.1 format for DSA key.");
                }
                // No private value is set here, so BuildKeys leaves privateKey null for this
                // class.
                this.publicValue = new BigNumber(1, buffer);
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }

        internal static void SetSendChunked<T0>(T0 request, bool value, char key1, int key2) where T0 : HttpWebRequest
        {
            request.SendChunked = value;
        }

        /// <summary>
        /// Holds fields only and has no behaviour; fields start at null or false.
        /// </summary>
        internal sealed class ProfileSettings
        {
            internal string name;
            internal string value;
            internal bool enabled;
            internal XmlDomBuilder builder;
            internal IErrorSink errorSink;
        }
    }
}
