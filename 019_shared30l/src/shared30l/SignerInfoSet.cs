using System;
using System.IO;

namespace shared30l
{
    /// <summary>
    /// A SET (tag 49) of signer records, kept in insertion order.
    /// </summary>
    internal sealed class SignerInfoSet : Asn1Object
    {
        internal StringList Items = new StringList();
        public SignerInfoSet()
        {

            this.Tag = 49;

        }


        public void Add(shared30l.SignerInfo item)
        {
            Asn1Object.AddOrIndexOf(this.Items, item, 997, 1001);

        }


        public int Count()
        {
            int count = this.Items.nU();
            return count;
        }


        /// <summary>
        /// The index is not range-checked here.
        /// </summary>
        public shared30l.SignerInfo ItemAt(int index)
        {
            shared30l.SignerInfo item = (shared30l.SignerInfo)this.Items.N(index);
            return item;
        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            for (int index = 0; index < this.Items.nU(); index++)
            {

                // A non-signer item raises error 222 and aborts the encode.
                if (!(this.Items.N(index) is shared30l.SignerInfo))
                {

                    throw new ServiceException(222, "Type validation error in SignerInfos.");

                }


                ((shared30l.SignerInfo)this.Items.N(index)).Encode(content);

            }


            content.SetTag(this.Tag);


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            // A new list replaces any previous items before reading.
            this.Items = new StringList();


            while (!reader.IsAtEnd())
            {
                shared30l.SignerInfo item = new shared30l.SignerInfo();
                item.DecodeFrom(reader);
                Asn1Object.AddOrIndexOf(this.Items, item, 514, 526);

            }


            reader.ReadEndOfContents();

        }

        internal static byte[] LoadBytes(string value, int key1, int key2)
        {

            // The key pair selects the source. When the two keys XOR to 117, the value is treated
            // as Base64 text. Otherwise it is treated as a file path and the file's bytes are
            // read.
            if ((key2 ^ key1) == 117)
            {

                return System.Convert.FromBase64String(value);

            }


            return File.ReadAllBytes(value);

        }
    }


}
