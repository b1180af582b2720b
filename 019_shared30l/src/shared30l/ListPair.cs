namespace shared30l
{
    /// <summary>
    /// A SEQUENCE of exactly two time values. Their order is fixed: First is written and read
    /// before Second.
    /// </summary>
    internal sealed class ListPair : Asn1Object
    {
        internal Asn1Time First = new Asn1Time();


        internal Asn1Time Second = new Asn1Time();
        public ListPair()
        {

            this.Tag = 48;

        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            this.First.Encode(content);

            this.Second.Encode(content);


            content.SetTag(this.Tag);

            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        /// <summary>
        /// Both times are required. There is no optional path, so a SEQUENCE holding only one time
        /// cannot be decoded.
        /// </summary>
        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            this.First.DecodeFrom(reader);

            this.Second.DecodeFrom(reader);

            reader.ReadEndOfContents();

        }

        internal static object ItemAt(System.Collections.ArrayList list, int index, int key1, int key2)
        {

            return list[index];

        }
    }


}
