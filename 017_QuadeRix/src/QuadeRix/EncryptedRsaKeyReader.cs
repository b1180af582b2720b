/*
 * Parses a DER-encoded RSA private key into all eight RSA numbers and calls ValidateRsaKey. It
 * accepts both a flat sequence of version, n, e, d, p, q, dp, dq and qinv and a form with an
 * algorithm sequence and a wrapped inner sequence. After each read the GetVersion value is masked
 * with 16, 4 and 2, which are the ASN.1 tag numbers of SEQUENCE, OCTET STRING and INTEGER.
 */
using System;

namespace QuadeRix
{
    internal sealed class EncryptedRsaKeyReader : RsaKeyBase
    {
        public EncryptedRsaKeyReader(byte[] data, string provider)
        {
            BerCodec codec = new BerCodec(data);
            int version;
            try
            {
                codec.TruncateToValue();
                version = codec.ReadInteger();
            }
            catch (Exception exception)
            {
                string str1 = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str1);
            }
            byte[] keyBytes = codec.ReadBytes();
            // With an algorithm sequence, its OID and NULL are read and discarded, and the next
            // element is opened with its own leading integer skipped.
            if ((codec.GetVersion() & 16) == 16)
            {
                BerCodec algorithm = new BerCodec(keyBytes);
                algorithm.ReadObjectIdString();
                algorithm.ReadNull();
                keyBytes = codec.ReadBytes();
                if ((codec.GetVersion() & 4) == 4)
                {
                    codec = new BerCodec(keyBytes);
                    codec.TruncateToValue();
                    codec.ReadInteger();
                    keyBytes = codec.ReadBytes();
                }
            }
            // This check is outside the try, so a format error keeps its own message.
            if ((codec.GetVersion() & 2) != 2)
            {
                string str2 = "Unknown ASN.1 format for RSA key.";
                throw new ConnectionException(280, str2);
            }
            try
            {
                this.Modulus = new BigNumber(1, keyBytes);
                this.PublicExponent = new BigNumber(1, codec.ReadBytes());
                this.PrivateExponent = new BigNumber(1, codec.ReadBytes());
                this.Prime1 = new BigNumber(1, codec.ReadBytes());
                this.Prime2 = new BigNumber(1, codec.ReadBytes());
                this.Exponent1 = new BigNumber(1, codec.ReadBytes());
                this.Exponent2 = new BigNumber(1, codec.ReadBytes());
                this.Coefficient = new BigNumber(1, codec.ReadBytes());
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
