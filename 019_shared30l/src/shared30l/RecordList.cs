using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Web.UI;

namespace shared30l
{
    /// <summary>
    /// Tag-49 list of CryptoSection items.
    /// </summary>
    internal sealed class RecordList : Asn1Object
    {
        internal StringList Items = new StringList();
        public RecordList()
        {
            base.Tag = 49;
        }

        public void Add(CryptoSection item)
        {
            AddOrIndexOf(Items, item, 997, 1001);
        }

        public int GetCount()
        {
            int count = Items.GetCount();
            return count;
        }

        public CryptoSection GetItem(int index)
        {
            // Casts without checking, so a non-CryptoSection item throws InvalidCastException
            // here.
            CryptoSection result = (CryptoSection)Items.GetItem(index);
            return result;
        }

        public override void Encode(AsnStream output)
        {
            AsnStream asn1Encoder = new AsnStream();
            for (int i = 0; i < Items.GetCount(); i++)
            {
                // Each item is type-checked; a mismatch throws 222 before anything is written to
                // output.
                if (!(Items.GetItem(i) is CryptoSection))
                {
                    throw new ServiceException(222, "Type validation error in RDNSequence.");
                }
                ((CryptoSection)Items.GetItem(i)).Encode(asn1Encoder);
            }
            asn1Encoder.SetTag(base.Tag);
            output.WriteRaw(asn1Encoder.BuildBytes(), asn1Encoder.GetDefiniteMode(), asn1Encoder.GetBytesWritten(), asn1Encoder.GetNullTerminated());
        }

        public override void DecodeFrom(AsnStream input)
        {
            AsnStream asn1Decoder = input.Duplicate();
            CheckTagExact(asn1Decoder);
            // Items held before decoding are discarded.
            Items = new StringList();
            // An empty body leaves the list empty.
            while (!asn1Decoder.IsAtEnd())
            {
                CryptoSection item = new CryptoSection();
                item.DecodeFrom(asn1Decoder);
                AddOrIndexOf(Items, item, 514, 526);
            }
            asn1Decoder.ReadEndOfContents();
        }

        /// <summary>
        /// Static helpers ignore their int arguments.
        /// </summary>
        internal static byte[] GetIV(SymmetricAlgorithm algorithm, int guard1, int guard2)
        {
            return algorithm.IV;
        }

        internal static bool FileExists(string path, int guard1, int guard2)
        {
            return File.Exists(path);
        }

        internal static int GetKeySizeOf(AsymmetricAlgorithm algorithm, int guard1, int guard2)
        {
            return algorithm.KeySize;
        }

        internal static IPAddress ParseIPAddress(string value, int guard1, int guard2)
        {
            // Throws FormatException for text that is not an IP address.
            return IPAddress.Parse(value);
        }

        internal static string GetClientId(Control control, int guard1, int guard2)
        {
            return control.ClientID;
        }
    }
}
