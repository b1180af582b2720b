using System;

namespace shared30l
{
    /// <summary>
    /// A SET (tag 49) of certificate choices, kept in insertion order. Encoding does not sort the
    /// elements.
    /// </summary>
    internal sealed class CertificateSet : Asn1Object
    {
        internal StringList Items = new StringList();


        public CertificateSet()
        {

            this.Tag = 49;

        }


        public void Add(shared30l.CertificateChoice item)
        {
            Asn1Object.AddOrIndexOf(this.Items, item, 997, 1001);

        }


        /// <summary>
        /// The count is zero when no items have been added.
        /// </summary>
        public int Count()
        {
            int count = this.Items.nU();
            return count;
        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            // Each item is checked at encode time, because the list accepts any object.
            for (int index = 0; index < this.Items.nU(); index++)
            {

                if (!(this.Items.N(index) is shared30l.Asn1Object))
                {

                    // A non-ASN.1 item aborts the whole encode. Items written before it stay only
                    // in the buffer that is discarded.
                    throw new ServiceException(222, "Type validation error in ExtendedCertificatesAndCertificates.");

                }


                ((shared30l.CertificateChoice)this.Items.N(index)).Encode(content);

            }


            content.SetTag(this.Tag);


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            // The existing items are replaced, not added to, so decoding twice does not duplicate
            // entries.
            this.Items = new StringList();


            // An empty SET gives an empty list.
            while (!reader.IsAtEnd())
            {
                shared30l.CertificateChoice item = new shared30l.CertificateChoice();
                item.DecodeFrom(reader);
                Asn1Object.AddOrIndexOf(this.Items, item, 514, 526);

            }


            reader.ReadEndOfContents();

        }

        internal static System.Exception BaseExceptionOf(System.Exception exception, int key1, int key2)
        {

            return exception.GetBaseException();

        }

        internal static bool TryParseFloat(string text, ref float value, int key1, int key2)
        {

            return float.TryParse(text, out value);

        }
    }


}
