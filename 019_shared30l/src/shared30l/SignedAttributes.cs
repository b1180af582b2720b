using System;
using System.Timers;

namespace shared30l
{
    /// <summary>
    /// A SEQUENCE of the inner body, an algorithm identifier and a BIT STRING, in that fixed order.
    /// </summary>
    internal sealed class SignedAttributes : Asn1Object
    {
        internal ExtendedAttributes Tbs = new ExtendedAttributes();


        internal ConfigurationSection2 Signature = new ConfigurationSection2();


        internal Asn1BitString Extras = new Asn1BitString();
        public SignedAttributes()
        {

            this.Tag = 48;

        }


        /// <summary>
        /// The order of the three parts must match DecodeFrom, because decoding is purely
        /// positional.
        /// </summary>
        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.Tbs.Encode(content);

            this.Signature.Encode(content);

            this.Extras.Encode(content);


            content.SetTag(this.Tag);

            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }


        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.Tbs.DecodeFrom(reader);

            this.Signature.DecodeFrom(reader);

            this.Extras.DecodeFrom(reader);


            // Any element after the BIT STRING makes this read fail.
            reader.ReadEndOfContents();

        }

        internal static void SetEnabled(System.Timers.Timer timer, bool enabled, int key1, int key2)
        {

            timer.Enabled = enabled;

        }

        internal static void CopyBlock(System.Array source, int sourceOffset, System.Array destination, int destinationOffset, int count, int key1, int key2)
        {

            System.Buffer.BlockCopy(source, sourceOffset, destination, destinationOffset, count);

        }
        internal static System.TimeSpan Elapsed(System.DateTime end, System.DateTime start, int key1, int key2)
        {

            return end - start;

        }
    }


}
