/*
 * Implements BER encoding and decoding for collection-shaped ASN.1 values: three SET OF classes
 * (tag 49), a SEQUENCE OF class (tag 48) that holds RdnSequence2 sets, and an adapter that
 * forwards to that sequence. Each Encode writes its children into a fresh BerStream, stamps its
 * own tag on that stream and appends the finalized result to the caller's stream. Each Decode
 * opens a sub-reader and checks the tag. It then rebuilds Values from scratch until the reader is
 * exhausted and closes the sub-sequence. The element types fix the nesting: RdnSequenceList
 * decodes RdnSequence2, which decodes ControlStateCodec.
 */
using System;
using System.Collections;

namespace EltaFen
{
    /// <summary>
    /// SET OF generic AsnElement values, where Values is the list that Encode reads and Decode
    /// replaces.
    /// </summary>
    internal sealed class AttributeValueSet : AsnElement
    {
        internal ObjectList Values = new ObjectList();

        public AttributeValueSet() : base()
        {
            // 49 is 0x31, the BER identifier of a constructed universal SET; Encode writes it
            // through SetTagNumber and Decode checks input against it.
            this.tag = 49;
        }
        public void AddItem(AsnElement d)
        {
            // d is stored without checks, so a null d is accepted here but later makes Encode
            // throw, because null fails the is AsnElement test.
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, d, 653, 651);
        }
        public override void Encode(BerStream d)
        {
            // Children are collected in a separate stream that is tagged and finalized only after
            // all of them are written, and it then reaches d as one unit.
            BerStream e = new BerStream();
            int j = 0;
            for (; ; ++j)
            {
                if (j < this.Values.t())
                {
                    if (this.Values.G(j) is AsnElement)
                    {
                        ((AsnElement) this.Values.G(j)).Encode(e);
                        continue;
                    }
                    // Any entry that is not an AsnElement, null included, aborts with code 222
                    // before AppendEncoded runs, so this call adds either the whole set to d or
                    // nothing.
                    throw new ArchiveException(222, "Type validation error in SetOfAttributeValues.");
                }
                else
                {
                    break;
                }
            }
            e.SetTagNumber(this.tag);
            // C# evaluates arguments left to right, so FinalizeEncoding runs before GetIsFinal,
            // GetWrittenCount and GetNeedsPadding, and those calls see the finalized stream.
            d.AppendEncoded(e.FinalizeEncoding(), e.GetIsFinal(), e.GetWrittenCount(), e.GetNeedsPadding());
        }
        public override void Decode(BerStream d)
        {
            // The sub-reader bounds the loop below to this element's contents, and ValidateTag
            // checks the incoming tag against this.tag.
            BerStream e = (BerStream) d.CreateSubReader();
            this.ValidateTag(e);
            // Values is replaced rather than appended to, so decoding into a used instance drops
            // earlier items, and empty contents leave Values empty.
            this.Values = new ObjectList();
            while (!e.IsAtEnd())
            {
                // Each child is read as a non-constructed generic element and then takes the tag
                // that e reports after that Decode.
                object j = new AsnElement();
                ((AsnElement) j).SetConstructed(false);
                ((AsnElement) j).Decode(e);
                ((AsnElement) j).SetTag(e.GetTag());
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, (AsnElement) j, 998, 992);
            }
            // Reached only once IsAtEnd is true, that is after every child has been consumed.
            e.CloseSubSequence();
        }
        internal static string GetParameterName<T0>(T0 d, short e, int j) where T0 : System.Data.Common.DbParameter
        {
            return d.ParameterName;
        }
        internal static System.Data.DataTable LoadSchema<T0, T1>(T0 d, T1 e, string[] j, short l, char m) where T0 : System.Data.Common.DbConnection where T1 : class
        {
            // e is cast through object to string, so an e of any other type throws
            // InvalidCastException.
            return d.GetSchema((string) (object) e, j);
        }
        internal static int ParseInt<T0, T1>(T1 d, System.Globalization.NumberStyles e, T0 j, char l, int m) where T0 : System.IFormatProvider where T1 : class
        {
            // d must be a string or null; int.Parse throws on null, on text outside the given
            // style, or on values past Int32 range, e.g. "2147483648".
            return int.Parse((string) (object) d, e, (System.IFormatProvider) j);
        }
        /// <summary>
        /// Mutable holder whose Data array starts out null.
        /// </summary>
        internal sealed class ByteHolder
        {
            internal byte[] Data;

            internal ByteHolder()
            {
            }
        }
    }
    /// <summary>
    /// Same SET OF layout as AttributeValueSet, but every entry must be a NullableRowEncoder and no
    /// tag is copied onto decoded children.
    /// </summary>
    internal sealed class AttributeValueRowSet : AsnElement
    {
        internal ObjectList Values = new ObjectList();

        public AttributeValueRowSet() : base()
        {
            this.tag = 49;
        }
        public void AddItem(NullableRowEncoder d)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, d, 83, 85);
        }
        public override void Encode(BerStream d)
        {
            BerStream e = new BerStream();
            int j = 0;
            for (; ; ++j)
            {
                if (j < this.Values.t())
                {
                    if (this.Values.G(j) is NullableRowEncoder)
                    {
                        ((NullableRowEncoder) this.Values.G(j)).Encode(e);
                        continue;
                    }
                    // Entries that are null or not a NullableRowEncoder abort with code 222.
                    throw new ArchiveException(222, "Type validation error in SetOfAttributeValues.");
                }
                else
                {
                    break;
                }
            }
            e.SetTagNumber(this.tag);
            d.AppendEncoded(e.FinalizeEncoding(), e.GetIsFinal(), e.GetWrittenCount(), e.GetNeedsPadding());
        }
        public override void Decode(BerStream d)
        {
            BerStream e = (BerStream)d.CreateSubReader();
            this.ValidateTag(e);
            this.Values = new ObjectList();
            while (!e.IsAtEnd())
            {
                // Children are marked non-constructed before decoding, as in AttributeValueSet,
                // but no SetTag call follows.
                AsnElement j = new NullableRowEncoder();
                ((NullableRowEncoder)(object)j).SetConstructed(false);
                ((NullableRowEncoder)(object)j).Decode(e);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, (NullableRowEncoder)(object)j, 737, 743);
            }
            e.CloseSubSequence();
        }
        /// <summary>
        /// DataRow's indexer throws ArgumentException if no column has the name e.
        /// </summary>
        internal static void SetColumnValue<T0, T1, T2>(T0 d, T1 e, T2 j, char l, int m) where T0 : System.Data.DataRow where T1 : class
        {
            ((System.Data.DataRow) d)[(string) (object) e] = (object) j;
        }
    }
    /// <summary>
    /// SET OF ControlStateCodec entries; unlike the two sets above, Decode calls no SetConstructed
    /// on its children.
    /// </summary>
    internal sealed class RdnSequence2 : AsnElement
    {
        internal ObjectList Values = new ObjectList();

        public RdnSequence2() : base()
        {
            this.tag = 49;
        }
        public void AddItem(ControlStateCodec d)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, d, 832, 838);
        }
        public override void Encode(BerStream d)
        {
            BerStream e = new BerStream();
            int j = 0;
            for (; ; ++j)
            {
                if (j < this.Values.t())
                {
                    if (this.Values.G(j) is ControlStateCodec)
                    {
                        ((ControlStateCodec) this.Values.G(j)).Encode(e);
                        continue;
                    }
                    throw new ArchiveException(222, "Type validation error in RDNSequence.");
                }
                else
                {
                    break;
                }
            }
            e.SetTagNumber(this.tag);
            d.AppendEncoded(e.FinalizeEncoding(), e.GetIsFinal(), e.GetWrittenCount(), e.GetNeedsPadding());
        }
        public override void Decode(BerStream d)
        {
            BerStream e = (BerStream)d.CreateSubReader();
            this.ValidateTag(e);
            this.Values = new ObjectList();
            while (!e.IsAtEnd())
            {
                AsnElement j = new ControlStateCodec();
                ((ControlStateCodec)(object)j).Decode(e);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, (ControlStateCodec)(object)j, 50, 52);
            }
            e.CloseSubSequence();
        }
        /// <summary>
        /// Replaces the builder's whole connection string with e, which must be a string or null.
        /// </summary>
        internal static void SetConnectionString<T0, T1>(T1 d, T0 e, int j, char l) where T0 : class where T1 : System.Data.Common.DbConnectionStringBuilder
        {
            d.ConnectionString = (string) (object) e;
        }
    }
    internal sealed class RdnSequenceList : AsnElement
    {
        internal ObjectList Values = new ObjectList();

        public RdnSequenceList() : base()
        {
            // 48 is 0x30, the BER identifier of a constructed universal SEQUENCE, which is the
            // outer level around the RdnSequence2 sets.
            this.tag = 48;
        }
        public void AddItem(RdnSequence2 d)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, d, 998, 992);
        }
        public override void Encode(BerStream d)
        {
            BerStream e = new BerStream();
            int j = 0;
            for (; ; ++j)
            {
                if (j < this.Values.t())
                {
                    if (this.Values.G(j) is RdnSequence2)
                    {
                        ((RdnSequence2) this.Values.G(j)).Encode(e);
                        continue;
                    }
                    throw new ArchiveException(222, "Type validation error in RDNSequence.");
                }
                else
                {
                    break;
                }
            }
            e.SetTagNumber(this.tag);
            d.AppendEncoded(e.FinalizeEncoding(), e.GetIsFinal(), e.GetWrittenCount(), e.GetNeedsPadding());
        }
        public override void Decode(BerStream d)
        {
            BerStream e = (BerStream)d.CreateSubReader();
            this.ValidateTag(e);
            this.Values = new ObjectList();
            // Children are appended in stream order and Encode walks Values in index order, so a
            // decode followed by an encode keeps the SEQUENCE order.
            while (!e.IsAtEnd())
            {
                AsnElement j = new RdnSequence2();
                ((RdnSequence2)(object)j).Decode(e);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Values, (RdnSequence2)(object)j, 39, 33);
            }
            e.CloseSubSequence();
        }
        internal static int CountBytes<T0>(T0 d, char[] e, int j, int l, char m, short n) where T0 : System.Text.Encoding
        {
            // Encoding.GetByteCount throws ArgumentOutOfRangeException when index j and count l
            // fall outside array e.
            return d.GetByteCount(e, j, l);
        }
        internal static string GetAbsolutePath<T0>(T0 d, char e, char j) where T0 : System.Uri
        {
            return d.AbsolutePath;
        }
        internal static object ReadPropertyValue<T0, T1>(T0 d, T1 e, object[] j, int l, char m) where T0 : System.Reflection.PropertyInfo
        {
            return d.GetValue((object) e, j);
        }
        internal static bool MatchesPrefix<T0, T1>(T0 d, T1 e, StringComparison j, char l, char m) where T0 : class where T1 : class
        {
            // j picks the comparison rules, e.g. OrdinalIgnoreCase makes "CN=x" start with "cn=".
            return ((string) (object) d).StartsWith((string) (object) e, j);
        }
    }
    /// <summary>
    /// Adds no tag of its own: Encode and Decode both forward to Inner, so the bytes are exactly
    /// those of the inner SEQUENCE.
    /// </summary>
    internal sealed class RdnSequenceAdapter : AsnElement
    {
        public override void Encode(BerStream d)
        {
            this.Inner.Encode(d);
        }
        public override void Decode(BerStream d)
        {
            this.Inner.Decode(d);
        }
        /// <summary>
        /// Created eagerly, so Encode on a fresh adapter writes an empty tag-48 SEQUENCE instead of
        /// hitting a null Inner.
        /// </summary>
        internal RdnSequenceList Inner = new RdnSequenceList();

        public RdnSequenceAdapter() : base()
        {
        }
        internal static int ParseNumber<T0>(T0 d, System.Globalization.NumberStyles e, int j, int l) where T0 : class
        {
            return int.Parse((string) (object) d, e);
        }
        internal static string SubstringFrom<T0>(T0 d, int e, char j, char l) where T0 : class
        {
            // e equal to the string's length yields an empty string, and a larger e throws
            // ArgumentOutOfRangeException.
            return ((string) (object) d).Substring(e);
        }
        internal static byte[] ConvertBytes<T0, T1>(T1 d, T0 e, byte[] j, int l, int m, int n, int u) where T0 : System.Text.Encoding where T1 : System.Text.Encoding
        {
            // Converts m bytes of j, starting at index l, from encoding d to encoding e.
            return System.Text.Encoding.Convert((System.Text.Encoding) d, (System.Text.Encoding) e, j, l, m);
        }
        internal static bool IsAlphaNumeric(char d, int e, int j)
        {
            // char.IsLetterOrDigit accepts Unicode letters and digits, not just ASCII ones.
            return char.IsLetterOrDigit(d);
        }
        internal static object GetColumnValue<T0, T1>(T0 d, T1 e, char j, int l) where T0 : System.Data.DataRow where T1 : class
        {
            return ((System.Data.DataRow) d)[(string) (object) e];
        }
    }
    /// <summary>
    /// AsnBinary subtype whose only added member is a static accessor that returns the host entry's
    /// AddressList.
    /// </summary>
    internal sealed class HostAddressResolver : AsnBinary
    {
        public HostAddressResolver()
        {
        }
        internal static System.Net.IPAddress[] GetAddresses<T0>(T0 d, int e, int j) where T0 : System.Net.IPHostEntry
        {
            return d.AddressList;
        }
    }
}
