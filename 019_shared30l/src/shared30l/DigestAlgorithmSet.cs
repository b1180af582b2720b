using System;

namespace shared30l
{
    /// <summary>
    /// A SET (tag 49) of algorithm identifiers.
    /// </summary>
    internal sealed class DigestAlgorithmSet : Asn1Object
    {
        internal StringList Items = new StringList();


        public DigestAlgorithmSet()
        {

            this.Tag = 49;

        }


        /// <summary>
        /// Items are appended through the shared helper used by every list in these files.
        /// </summary>
        public void Add(shared30l.ManifestResource item)
        {
            Asn1Object.AddOrIndexOf(this.Items, item, 997, 1001);

        }


        public int Count()
        {
            int count = this.Items.nU();
            return count;
        }


        /// <summary>
        /// Throws InvalidCastException if the stored item is not a ManifestResource.
        /// </summary>
        public shared30l.ManifestResource ItemAt(int index)
        {
            shared30l.ManifestResource item = (shared30l.ManifestResource)this.Items.N(index);
            return item;
        }


        public override void Encode(AsnStream output)
        {

            AsnStream content = new AsnStream();


            for (int index = 0; index < this.Items.nU(); index++)
            {

                // A foreign item raises error 222 before anything reaches the output stream.
                if (!(this.Items.N(index) is shared30l.ManifestResource))
                {

                    throw new ServiceException(222, "Type validation error in DigestAlgorithmIdentifiers.");

                }


                ((shared30l.ManifestResource)this.Items.N(index)).Encode(content);

            }


            content.SetTag(this.Tag);


            output.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());

        }

        public override void DecodeFrom(AsnStream input)
        {

            AsnStream reader = input.Duplicate();

            CheckTagExact(reader);


            // Decoding starts from a new list, so earlier contents are discarded.
            this.Items = new StringList();


            // Items are read until the SET contents are exhausted, and an empty SET is valid.
            while (!reader.IsAtEnd())
            {
                shared30l.ManifestResource item = new shared30l.ManifestResource();
                item.DecodeFrom(reader);
                Asn1Object.AddOrIndexOf(this.Items, item, 514, 526);

            }


            reader.ReadEndOfContents();

        }

        internal static byte[] DecryptBlock(System.Security.Cryptography.RSACryptoServiceProvider provider, byte[] data, bool useOaep, int key1, int key2)
        {

            return provider.Decrypt(data, useOaep);

        }

        internal static bool DelegatesDiffer(System.Delegate first, System.Delegate second, int key1, int key2)
        {

            return first != second;

        }
    }


}
