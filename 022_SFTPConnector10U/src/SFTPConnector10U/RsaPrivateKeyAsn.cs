/*
 * Decodes an RSA private key from ASN.1 bytes. It accepts a bare key sequence or a wrapped form
 * holding an algorithm identifier and an octet-string-wrapped inner key. It reads the modulus and
 * seven more integers in fixed order, so BuildKeys receives every CRT value and derives none.
 */
namespace SFTPConnector10U
{
    using System;
    internal sealed class RsaPrivateKeyAsn : RsaKey
    {
        public RsaPrivateKeyAsn(byte[] data, string provider)
        {
            Asn1Reader reader = new Asn1Reader(data);
            try
            {
                reader.G();
                reader.y();
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            object value = reader.P();
            // Tag bit 0x10 on the first element marks an algorithm identifier, so D and ReadNull
            // run on its bytes. If the next element has tag bit 4, a fresh reader on its contents
            // repeats G and y before the modulus is read.
            if ((reader.GetTag() & 0x10) == 0x10)
            {
                Asn1Reader algorithmReader = new Asn1Reader((byte[]) value);
                ICloneable algorithm = algorithmReader.D();
                algorithmReader.ReadNull();
                value = reader.P();
                if ((reader.GetTag() & 4) == 4)
                {
                    reader = new Asn1Reader((byte[]) value);
                    reader.G();
                    int version = reader.y();
                    value = reader.P();
                }
            }
            // This check is outside the try, so a non-integer element surfaces with the RSA format
            // message.
            if ((reader.GetTag() & 2) != 2)
            {
                throw new SftpException2(280, "Unknown ASN.1 format for RSA key.");
            }
            try
            {
                // The order is modulus, public exponent, private exponent, prime1, prime2,
                // exponent1, exponent2, coefficient. A missing trailing element throws and becomes
                // code 280.
                this.modulus = new BigNumber(1, (byte[]) value);
                this.publicExponent = new BigNumber(1, reader.P());
                this.privateExponent = new BigNumber(1, reader.P());
                this.prime1 = new BigNumber(1, reader.P());
                this.prime2 = new BigNumber(1, reader.P());
                this.exponent1 = new BigNumber(1, reader.P());
                this.exponent2 = new BigNumber(1, reader.P());
                this.coefficient = new BigNumber(1, reader.P());
            }
            catch (Exception)
            {
                throw new SftpException2(280, "Error decoding key: password was incorrect.");
            }
            this.BuildKeys(provider);
        }
    }
}
