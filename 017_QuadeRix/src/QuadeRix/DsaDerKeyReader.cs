/*
 * Parses a DER-encoded DSA private key into P, Q, G, X and sometimes Y, then calls ValidateDsaKey.
 * It accepts either a flat sequence or one with an algorithm identifier and a wrapped private
 * value. The leading integer is read and discarded. After each read the GetVersion value is masked
 * with 16, 4 and 2, which are the ASN.1 tag numbers of SEQUENCE, OCTET STRING and INTEGER.
 */
using System;

namespace QuadeRix
{
    internal sealed class DsaDerKeyReader : DsaKeyBase
    {
        internal DsaDerKeyReader(byte[] data, string provider)
        {
            string str3 = null;
            try
            {
                BerCodec codec = new BerCodec(data);
                BerCodec parameters = codec;
                try
                {
                    codec.TruncateToValue();
                    codec.ReadInteger();
                }
                catch (Exception exception)
                {
                    string str1 = "Error decoding key: password was incorrect.";
                    throw new ConnectionException(280, str1);
                }
                byte[] keyBytes = codec.ReadBytes();
                // Without an algorithm sequence, parameters stays the outer codec, so P, Q and G
                // are the elements that follow the leading integer.
                if ((codec.GetVersion() & 16) == 16)
                {
                    BerCodec algorithm = new BerCodec(keyBytes);
                    algorithm.ReadObjectIdString();
                    parameters = new BerCodec(algorithm.ReadBytes());
                    keyBytes = parameters.ReadBytes();
                }
                if ((parameters.GetVersion() & 2) != 2)
                {
                    string str2 = "Unknown ASN.1 format for DSA key.";
                    throw new ConnectionException(280, str2);
                }
                this.Prime = new BigNumber(1, keyBytes);
                this.SubPrime = new BigNumber(1, parameters.ReadBytes());
                this.Generator = new BigNumber(1, parameters.ReadBytes());
                keyBytes = codec.ReadBytes();
                if ((codec.GetVersion() & 4) == 4)
                {
                    // The wrapped contents are parsed on their own, so the value read next is the
                    // first integer inside them.
                    codec = new BerCodec(keyBytes);
                    keyBytes = codec.ReadBytes();
                }
                if ((codec.GetVersion() & 2) != 2)
                {
                    str3 = "Unknown ASN.1 format for DSA key.";
                    throw new ConnectionException(280, str3);
                }
                // More data after this integer means it is Y and X follows, as in a flat layout of
                // version, p, q, g, y, x. Otherwise it is X alone and ValidateDsaKey derives Y.
                if (codec.HasMoreData())
                {
                    this.PublicValue = new BigNumber(1, keyBytes);
                    keyBytes = codec.ReadBytes();
                    if ((codec.GetVersion() & 2) != 2)
                    {
                        str3 = "Unknown ASN.1 format for DSA key.";
                        throw new ConnectionException(280, str3);
                    }
                }
                this.PrivateValue = new BigNumber(1, keyBytes);
            }
            catch (Exception exception)
            {
                str3 = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str3);
            }
            base.ValidateDsaKey(provider);
        }
    }
}
