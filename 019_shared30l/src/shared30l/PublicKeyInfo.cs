namespace shared30l
{
    /// <summary>
    /// Algorithm identifier plus a BIT STRING holding the key. Decoding parses the key bytes with a
    /// parser chosen by the algorithm identifier.
    /// </summary>
    internal sealed class PublicKeyInfo : Asn1Object
    {
        public const int KeyFormatTag = 225;


        internal ConfigurationSection2 Algorithm = new ConfigurationSection2();


        internal Asn1BitString PublicKeyBits = new Asn1BitString();
        /// <summary>
        /// Stays null until DecodeFrom succeeds. Encode never reads it and writes only the raw
        /// bits.
        /// </summary>
        internal Asn1Object KeyParser = null;
        public PublicKeyInfo()
        {

            this.Tag = 48;
        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.Algorithm.Encode(content);

            this.PublicKeyBits.Encode(content);


            content.SetTag(this.Tag);

            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
        }


        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.Algorithm.DecodeFrom(reader);

            this.PublicKeyBits.DecodeFrom(reader);


            byte[] bits = this.PublicKeyBits.Bytes;


            // The first BIT STRING byte is the unused-bit count. Only zero, meaning whole bytes,
            // is accepted. An empty byte array fails here on the index rather than with the format
            // error.
            if (bits[0] != 0)
            {

                throw new ServiceException(225, "Unrecognized public key format.");

            }


            // Drops the unused-bit byte. For example, 271 bit-string bytes leave 270 bytes of key
            // data.
            byte[] keyBytes = new byte[bits.Length - 1];


            BufferCopier.c(bits, 1, keyBytes, 0, keyBytes.Length);


            AsnStream keyStream = new AsnStream(keyBytes);


            if (shared30l.StringChecks.p(this.Algorithm.Header.Oid, shared30l.ObjectIdentifiers.RsaEncryption, 997, 902))
            {

                this.KeyParser = new shared30l.ValidityPeriod();

                this.KeyParser.DecodeFrom(keyStream);

            }
            else
            {

                if (shared30l.StringChecks.p(this.Algorithm.Header.Oid, shared30l.ObjectIdentifiers.DsaKey, 514, 609))
                {

                    this.KeyParser = new shared30l.Asn1BigInteger();

                    this.KeyParser.DecodeFrom(keyStream);

                }
                else
                {

                    // Only the two listed algorithms are accepted. Any other one raises error 225,
                    // which matches KeyFormatTag.
                    throw new ServiceException(225, "Unrecognized public key format.");

                }

            }


            reader.ReadEndOfContents();

        }

        internal static bool IsInfinite(double value, int key1, int key2)
        {

            return double.IsPositiveInfinity(value);

        }
    }


}
