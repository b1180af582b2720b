/*
 * Parses a DER-encoded DSA public key into P, Q, G and Y and hands them to ValidateDsaKey, which
 * then builds only the public key object because no private value is read. After each read the
 * codec's GetVersion value is masked with 16, 3 and 2, which are the ASN.1 tag numbers of
 * SEQUENCE, BIT STRING and INTEGER, to pick a branch.
 */
using System;

namespace QuadeRix
{
    internal sealed class DsaDerAltKeyReader : DsaKeyBase
    {
        internal DsaDerAltKeyReader(byte[] data, string provider)
        {
            string message = null;
            try
            {
                BerCodec codec = new BerCodec(data);
                BerCodec parameters = codec;
                byte[] keyBytes = null;
                try
                {
                    codec.TruncateToValue();
                    keyBytes = codec.ReadBytes();
                }
                catch (Exception exception)
                {
                    message = "Error decoding key: password was incorrect.";
                    throw new ConnectionException(280, message);
                }
                // With an algorithm sequence first, its OID is skipped and the parameters sequence
                // opened; otherwise parameters stays the outer codec, and P, Q and G are read from
                // it directly.
                if ((codec.GetVersion() & 16) == 16)
                {
                    BerCodec algorithm = new BerCodec(keyBytes);
                    algorithm.ReadObjectIdString();
                    parameters = new BerCodec(algorithm.ReadBytes());
                    keyBytes = parameters.ReadBytes();
                }
                if ((parameters.GetVersion() & 2) != 2)
                {
                    message = "Unknown ASN.1 format for DSA key.";
                    throw new ConnectionException(280, message);
                }
                this.Prime = new BigNumber(1, keyBytes);
                this.SubPrime = new BigNumber(1, parameters.ReadBytes());
                this.Generator = new BigNumber(1, parameters.ReadBytes());
                keyBytes = codec.ReadBytes();
                if ((codec.GetVersion() & 3) == 3)
                {
                    // The first content byte is the unused-bits count, so it is dropped before the
                    // rest is parsed to reach Y.
                    int unusedBits = (int)keyBytes[0];
                    codec = new BerCodec(EncodingHelper.SliceBytes(keyBytes, 1, (int)keyBytes.Length - 1));
                    keyBytes = codec.ReadBytes();
                }
                if ((codec.GetVersion() & 2) != 2)
                {
                    message = "Unknown ASN.1 format for DSA key.";
                    throw new ConnectionException(280, message);
                }
                this.PublicValue = new BigNumber(1, keyBytes);
            }
            catch (Exception exception)
            {
                // Every failure, including the format errors thrown above, is rethrown here with
                // the same decode message.
                message = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, message);
            }
            base.ValidateDsaKey(provider);
        }
    }
}
