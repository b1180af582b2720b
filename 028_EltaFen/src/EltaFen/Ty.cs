using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace EltaFen
{
    #region SystemHelpers
    internal sealed class SystemHelpers : AsnObjectId
    {
        public SystemHelpers()
        {
        }

        /// <summary>
        /// Returns the Assembly object of the current assembly for accessing assembly info.
        /// </summary>
        internal static System.Reflection.Assembly GetExecutingAssembly(short key1, short key2) {
            // Each helper below runs its call only when the two keys combine by XOR to the
            // expected constant; otherwise it returns a fixed fallback without doing the work.
            // Here the constant is 103, e.g. 100 ^ 3 = 103.
            if ((key1 ^ key2) != 103)
            {
                return null;
            }
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Returns the default Encoding object for getting encoding information.
        /// </summary>
        internal static System.Text.Encoding GetDefaultEncoding(short key1, short key2) {
            if ((key1 ^ key2) != 103)
            {
                return null;
            }
            return System.Text.Encoding.Default;
        }

        /// <summary>
        /// Concatenates three objects.
        /// </summary>
        internal static string ConcatValues<T0, T1, T2>(T0 first, T2 second, T1 third, short key1, short key2) {
            if ((key1 ^ key2) != 103)
            {
                return null;
            }
            return string.Concat(first, second, third);
        }

        /// <summary>
        /// Returns the preamble of the given encoding.
        /// </summary>
        internal static byte[] GetEncodingPreamble<T0>(T0 encoding, short key1, char key2) where T0 : System.Text.Encoding {
            // The XOR is taken on a char and a short, both widened to int, and must give 125.
            if ((key2 ^ key1) != 125)
            {
                return null;
            }
            return encoding.GetPreamble();
        }

        /// <summary>
        /// Returns a WebProxy object that is initially populated with the values from the local computer.
        /// </summary>
        internal static System.Net.WebProxy GetDefaultWebProxy(int key1, int key2) {
            if ((key1 ^ key2) != 5)
            {
                return null;
            }
            return System.Net.WebProxy.GetDefaultProxy();
        }

        /// <summary>
        /// Converts an Internet address to its numeric representation.
        /// </summary>
        internal static long GetAddressValue<T0>(T0 address, int key1, int key2) where T0 : System.Net.IPAddress {
            // On a key mismatch this returns 10 rather than reading the address.
            if ((key1 ^ key2) != 49)
            {
                return 10L;
            }
            return address.Address;
        }

        internal sealed class ParseState {
            internal int Tag;
            internal int Position;
            internal bool IsConstructed;
            internal ParseState() {
            }
        }
    }
    #endregion

    #region NullableRowEncoder
    internal class NullableRowEncoder : AsnElement
    {
        internal DigestFactory HeaderCodec = new DigestFactory();
        internal AttributeValueSet BodyCodec = new AttributeValueSet();
        public NullableRowEncoder() {
            // 48 is the universal constructed SEQUENCE tag.
            tag = 48;
        }

        public override void Encode(BerStream output) {
            BerStream stream = new BerStream();
            HeaderCodec.Encode(stream);
            this.BodyCodec.Encode(stream);
            // Header and body are written first, then the buffer is marked as a sequence so the
            // two become the content of one SEQUENCE.
            stream.MarkAsSequence();
            output.AppendEncoded(stream.FinalizeEncoding(), stream.GetIsFinal(), stream.GetWrittenCount(), stream.GetNeedsPadding());
        }
        /// <summary>
        /// Read into encodeable object
        /// </summary>
        public override void Decode(BerStream input) {
            // Reading goes through a sub-reader scoped to this element; the tag is checked before
            // any field is read, and the sub-sequence is closed only after both fields are
            // consumed.
            BerStream reader = input.CreateSubReader();
            this.ValidateTag(reader);
            // Fields are read in the same order Encode writes them, header before body.
            HeaderCodec.Decode(reader);
            this.BodyCodec.Decode(reader);
            reader.CloseSubSequence();
        }
        /// <summary>
        /// Indicates whether a particular value in the System.Data.DataRow is a null
        /// reference (Nothing in Visual Basic) for the DataColumn identified by the specified
        /// name.
        /// </summary>
        internal static bool IsNullValue<T0, T1>(T1 row, T0 columnName, char key1, short key2) where T0 : class where T1 : System.Data.DataRow {
            // On a key mismatch this reports the column as null without looking at the row.
            if ((key1 ^ key2) != 4)
            {
                return true;
            }
            // The column name is cast to string, so the generic argument must be a string at run
            // time or the cast throws.
            return row.IsNull((string)(object)columnName);
        }
    }
    #endregion

    #region AttributeEncoder
    internal sealed class AttributeEncoder : NullableRowEncoder
    {
        public AttributeEncoder() {
        }
        
        /// <summary>
        /// Concatenates three strings.
        /// </summary>
        internal static string JoinText<T0, T1, T2>(T1 first, T0 second, T2 third, char key1, int key2) where T0 : class where T1 : class where T2 : class {
            if ((key2 ^ key1) != 86)
            {
                return null;
            }
            // All three arguments are cast to string; a non-string argument throws at run time.
            return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
        }

        /// <summary>
        /// Returns a copy of the string converted to lowercase using the given culture.
        /// </summary>
        internal static string ToLowerName<T0, T1>(T0 value, T1 culture, short key1, int key2) where T0 : class where T1 : System.Globalization.CultureInfo {
            if ((key1 ^ key2) != 24)
            {
                return null;
            }
            return ((string)(object)value).ToLower(culture);
        }

        internal sealed class AttributeState {
            internal int Count;
            internal ArchiveMetadata Value;
            internal ICertificateStore Label;
            internal AttributeState() {
            }
        }
    }
    #endregion

    #region AttributeSetEncoder
    internal sealed class AttributeSetEncoder : AsnElement
    {
        internal ObjectList AttributeList = new ObjectList();
        public AttributeSetEncoder() {
            tag = 49;
        }
        public void AddAttribute(AttributeEncoder attribute) {
            ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(AttributeList, attribute, 603, 605);
        }

        public override void Encode(BerStream output) {
            BerStream stream = new BerStream();
            for (int index = 0; index < AttributeList.t(); index++)
            {
                // Every entry must be an AttributeEncoder; any other object stops encoding with
                // error 222 before the set is written out.
                if (!(AttributeList.G(index) is AttributeEncoder))
                {
                    throw new ArchiveException(222, "Type validation error in PKCS12AttrSet.");
                }
                ((AttributeEncoder)AttributeList.G(index)).Encode(stream);
            }
            // 49 is the universal constructed SET tag, applied after all members are written so it
            // wraps the whole content.
            stream.SetTagNumber(tag);
            output.AppendEncoded(stream.FinalizeEncoding(), stream.GetIsFinal(), stream.GetWrittenCount(), stream.GetNeedsPadding());
        }
        /// <summary>
        /// Read into encodeable object
        /// </summary>
        public override void Decode(BerStream input) {
            BerStream reader = input.CreateSubReader();
            ValidateTag(reader);
            // The list is replaced rather than appended to, so decoding into a reused object never
            // keeps attributes from an earlier value.
            AttributeList = new ObjectList();
            // Reads attributes until the set's contents run out; an empty set yields an empty
            // list.
            while (!reader.IsAtEnd())
            {
                AttributeEncoder attribute = new AttributeEncoder();
                // Each attribute is decoded with the constructed flag cleared before reading, as
                // the caller requires.
                attribute.SetConstructed(false);
                attribute.Decode(reader);
                ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(AttributeList, attribute, 228, 226);
            }
            reader.CloseSubSequence();
        }
    }
    #endregion

    #region SequenceEncoder
    internal class SequenceEncoder : AsnElement
    {
        internal CertificateKeyHelper VersionField = new CertificateKeyHelper();
        internal ConnectionStringLoader OidField = new ConnectionStringLoader();
        internal SymmetricPaddingReader DataField = new SymmetricPaddingReader();
        internal AttributeValueRowSet ValueField = new AttributeValueRowSet();
        public SequenceEncoder() {
            base.tag = 48;
            // Starts absent, so a freshly built sequence encodes only the version, identifier and
            // data fields until the [0] field is marked present.
            ValueField.SetDefiniteLength(false);
            // 160 is the context-specific constructed tag [0] that marks the optional trailing
            // field.
            ValueField.tag = 160;
        }

        public override void Encode(BerStream output) {
            BerStream stream = new BerStream();
            // Field order here must match Decode: version, identifier, data, then the optional [0]
            // field.
            this.VersionField.Encode(stream);
            OidField.Encode(stream);
            this.DataField.Encode(stream);
            // The [0] field is written only when a decode found it or a caller marked it present,
            // so a value that arrived without it is encoded again without it.
            if (ValueField.IsDefiniteLength())
            {
                // The tag is set again just before writing so the field always goes out as [0],
                // whatever tag it holds at that point.
                ValueField.SetTag(160);
                ValueField.Encode(stream);
            }
            stream.SetTagNumber(base.tag);
            output.AppendEncoded(stream.FinalizeEncoding(), stream.GetIsFinal(), stream.GetWrittenCount(), stream.GetNeedsPadding());
        }
        /// <summary>
        /// Read into encodeable object
        /// </summary>
        public override void Decode(BerStream input) {
            BerStream reader = input.CreateSubReader();
            ValidateTag(reader);
            this.VersionField.Decode(reader);
            OidField.Decode(reader);
            this.DataField.Decode(reader);
            // The trailing [0] field is optional: a next byte of 160 (context-specific,
            // constructed, tag 0) means it is present, and any other value leaves it marked absent
            // so that Encode will skip it.
            if (reader.TryReadByte() == 160)
            {
                ValueField.SetDefiniteLength(true);
                ValueField.Decode(reader);
            }
            else
            {
                ValueField.SetDefiniteLength(false);
            }
            reader.CloseSubSequence();
        }
        internal static void SetKeySize<T0>(T0 algorithm, int keySize, char key1, char key2) where T0 : System.Security.Cryptography.AsymmetricAlgorithm {
            if ((key2 ^ key1) != 109)
            {
                // On a key mismatch the algorithm's key size is left unchanged.
                return;
            }
            algorithm.KeySize = keySize;
        }
        internal static System.OperatingSystem GetOperatingSystem(char key1, char key2) {
            if ((key1 ^ key2) != 82)
            {
                return null;
            }
            return System.Environment.OSVersion;
        }
        internal static int CountMatches<T0>(T0 matches, short key1, int key2) where T0 : System.Text.RegularExpressions.MatchCollection {
            if ((key1 ^ key2) != 27)
            {
                // On a key mismatch this returns 0, the same as an empty match collection.
                return 0;
            }
            return matches.Count;
        }
        internal static byte[] ReadFileBytes<T0>(T0 path, char key1, int key2) where T0 : class {
            if ((key1 ^ key2) != 98)
            {
                return null;
            }
            // The path argument is cast to string; the whole file is read into memory at once.
            return System.IO.File.ReadAllBytes((string)(object)path);
        }
        internal static double ReadDouble<T0>(T0 reader, int ordinal, short key1, char key2) where T0 : System.Data.Common.DbDataReader {
            if ((key1 ^ key2) != 127)
            {
                // On a key mismatch this returns a fixed constant instead of reading the column.
                return 0.7651410384252872;
            }
            // The reader must be positioned on a row and the column must hold a double.
            return reader.GetDouble(ordinal);
        }
    }
    #endregion

    #region RequestEncoder
    /// <summary>
    /// Access System.Web.HttpRequest properties and methods.
    /// </summary>
    internal sealed class RequestEncoder : SequenceEncoder
    {
        public RequestEncoder() {
        }
        /// <summary>
        /// Gets the HTTP Request object of the given System.Web.UI.Page.
        /// </summary>
        internal static System.Web.HttpRequest GetRequest<T0>(T0 page, char key1, char key2) where T0 : System.Web.UI.Page {
            // On a key mismatch this returns null instead of the page's request.
            if ((key1 ^ key2) != 18)
            {
                return null;
            }
            return page.Request;
        }
    }
    #endregion
}
