/*
 * Encodes a collection as one element. Each child is encoded in turn into a scratch BerReader, the
 * scratch length is set from th, and the finished chunk is appended to the caller's writer. A
 * gated helper forwards to HashAlgorithm.TransformBlock.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
    internal sealed class AttributeSetWriter : Asn1Collection
    {
        public AttributeSetWriter()
        {
            this.th = 49;
        }

        public override void Encode(BerReader obj)
        {
            BerReader asn1_out_ = new BerReader();
            // Every item must be an AsnElement. The first one that is not stops encoding with
            // error 222, and nothing has been written to obj by then.
            for (int index = 0; index < this.x.G(); ++index)
            {
                if (!(this.x.N(index) is AsnElement))
                    throw new HttpOpsException(222, "Type validation error in SetOfAttributeValues.");
                ((AsnElement)this.x.N(index)).Encode(asn1_out_);
            }
            asn1_out_.SetLength(this.th);
            obj.WriteEncodedChunk(asn1_out_.EncodeChunk());
        }

        protected internal override AsnElement CreateChild()
        {
            return new AsnElement();
        }

        internal static int TransformHashBlock<u>(
          u hash,
          byte[] input,
          int offset,
          int count,
          byte[] output,
          int outputOffset,
          int a,
          short b)
          where u : HashAlgorithm
        {
            // When a XOR b is not 101, the hash is left untouched and count is returned unchanged.
            if ((a ^ b) - 101 != 0)
                return count;
            return hash.TransformBlock(input, offset, count, output, outputOffset);
        }
    }
}
