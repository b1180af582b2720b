using System;

namespace shared30l
{
    /// <summary>
    /// Key-size parameters stored as an integer code plus an octet string.
    /// </summary>
    internal sealed class Rc2Parameters : Asn1Object
    {
        public const int KeySizeErrorCode = 223;

        internal Asn1Int Cipher = new Asn1Int();

        internal Asn1OctetString Options = new Asn1OctetString();

        public Rc2Parameters()
        {
            Tag = 48;
        }

        /// <summary>
        /// Hides the base SetTag; it sets Cipher from a key size and leaves Tag alone.
        /// </summary>
        public new void SetTag(int keySize)
        {
            int num = keySize;
            switch (num)
            {
                case 40:
                    Cipher.IntValue = 160;
                    break;
                case 64:
                    Cipher.IntValue = 120;
                    break;
                case 128:
                    Cipher.IntValue = 58;
                    break;
                // Any other size throws 223, and Cipher keeps its previous value.
                default:
                    throw new ServiceException(223, "Unsupported key size for RC2.");
            }
        }

        /// <summary>
        /// Reverses SetTag; a decoded code outside the three known values throws 223.
        /// </summary>
        public int GetKeySize()
        {
            int result;
            switch (Cipher.IntValue)
            {
                case 160:
                    result = 40;
                    break;
                case 120:
                    result = 64;
                    break;
                case 58:
                    result = 128;
                    break;
                default:
                    throw new ServiceException(223, "Unsupported key size for RC2.");
            }
            return result;
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            Cipher.Encode(asn1Encoder);
            Options.Encode(asn1Encoder);
            asn1Encoder.SetTag(Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            Cipher.DecodeFrom(asn1Decoder);
            Options.DecodeFrom(asn1Decoder);
            asn1Decoder.ReadEndOfContents();
        }

        /// <summary>
        /// Returns Year when guard1 XOR guard2 equals 122, for example 0 and 122, and Millisecond
        /// otherwise.
        /// </summary>
        internal static int GetDateComponent(ref DateTime date, int guard1, int guard2)
        {
            if ((guard2 ^ guard1) == 122)
            {
                return date.Year;
            }
            return date.Millisecond;
        }
    }
}
