/*
 * Decodes an RSA public key from ASN.1 bytes, optionally wrapped in an algorithm identifier and a
 * bit-string container. It then reads the modulus and public exponent, so BuildKeys builds only
 * the public key.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class RsaPublicKeyAsn : RsaKey
    {
        public RsaPublicKeyAsn(byte[] data, string provider)
        {
            Asn1Reader algorithmReader;
            byte[] buffer;
            object algorithm;
            Asn1Reader reader = new Asn1Reader(data);
            try
            {
                reader.G();
                buffer = reader.P();
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            // Tag bit 0x10 marks an algorithm identifier: D and ReadNull run on its bytes, and the
            // next element of the outer reader is taken.
            if ((reader.GetTag() & 0x10) == 0x10)
            {
                algorithmReader = new Asn1Reader(buffer);
                algorithm = algorithmReader.D();
                algorithmReader.ReadNull();
                buffer = reader.P();
            }
            // With tag bits 3 set, the leading unused-bit byte is dropped and a new reader is
            // opened on the rest. That is why G is called again before the modulus.
            if ((reader.GetTag() & 3) == 3)
            {
                int unusedBits = buffer[0];
                reader = new Asn1Reader(PemCodec.Slice(buffer, 1, buffer.Length - 1));
                reader.G();
                buffer = reader.P();
            }
            // This check sits outside the try, so the format message reaches the caller unchanged.
            if ((reader.GetTag() & 2) != 2)
            {
                throw new SftpException2(280, "Unknown ASN.1 format for RSA key.");
            }
            try
            {
                this.modulus = new BigNumber(1, buffer);
                this.publicExponent = new BigNumber(1, reader.P());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
