using System;

namespace shared30l
{
    /// <summary>
    /// A SEQUENCE of two big integers, always written and read in the order NotBefore, NotAfter.
    /// </summary>
    internal sealed class ValidityPeriod : Asn1Object
    {
        internal Asn1BigInteger NotBefore = new Asn1BigInteger();


        internal Asn1BigInteger NotAfter = new Asn1BigInteger();
        public ValidityPeriod()
        {

            this.Tag = 48;

        }


        /// <summary>
        /// No range or ordering check is made between the two values on either encode or decode.
        /// </summary>
        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.NotBefore.Encode(content);

            this.NotAfter.Encode(content);


            content.SetTag(this.Tag);

            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.NotBefore.DecodeFrom(reader);

            this.NotAfter.DecodeFrom(reader);

            // Bytes left over after the second integer make the end-of-contents read fail, so a
            // third element is not accepted.
            reader.ReadEndOfContents();

        }

        internal static double SecondsOf(ref System.TimeSpan span, int key1, int key2)
        {

            return span.TotalSeconds;

        }

    }



}
