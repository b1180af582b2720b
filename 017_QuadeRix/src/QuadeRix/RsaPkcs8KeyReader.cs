/*
 * Parses a DER-encoded RSA public key and calls ValidateRsaKey, which builds only the public key
 * since d is never read. It accepts either a bare sequence of n and e or one wrapped with an
 * algorithm sequence and a bit string. GetVersion values are masked with 16, 3 and 2, which are
 * the ASN.1 tag numbers of SEQUENCE, BIT STRING and INTEGER.
 */
using System;

namespace QuadeRix
{
    internal sealed class RsaPkcs8KeyReader : RsaKeyBase
    {
        public RsaPkcs8KeyReader(byte[] data, string provider)
        {
            BerCodec codec = new BerCodec(data);
            byte[] keyBytes;
            try
            {
                codec.TruncateToValue();
                keyBytes = codec.ReadBytes();
            }
            catch (Exception exception)
            {
                string str1 = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str1);
            }
            // The algorithm sequence's OID and NULL are read and discarded, then the element after
            // it is read.
            if ((codec.GetVersion() & 16) == 16)
            {
                BerCodec algorithm = new BerCodec(keyBytes);
                algorithm.ReadObjectIdString();
                algorithm.ReadNull();
                keyBytes = codec.ReadBytes();
            }
            if ((codec.GetVersion() & 3) == 3)
            {
                // The leading unused-bits byte is dropped before the rest is parsed as the inner
                // n, e sequence.
                int unusedBits = (int)keyBytes[0];
                codec = new BerCodec(EncodingHelper.SliceBytes(keyBytes, 1, (int)keyBytes.Length - 1));
                codec.TruncateToValue();
                keyBytes = codec.ReadBytes();
            }
            if ((codec.GetVersion() & 2) != 2)
            {
                string str2 = "Unknown ASN.1 format for RSA key.";
                throw new ConnectionException(280, str2);
            }
            try
            {
                this.Modulus = new BigNumber(1, keyBytes);
                this.PublicExponent = new BigNumber(1, codec.ReadBytes());
            }
            catch (Exception exception)
            {
                string message = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, message);
            }
            base.ValidateRsaKey(provider);
        }
    }
}
