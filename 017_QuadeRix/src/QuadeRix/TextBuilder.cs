using System;
using System.Text;

namespace QuadeRix
{
    /// <remarks>
    /// A String class that can be reused without incremental memory allocation.
    /// </remarks>
    public class TextBuilder
    {
        /// <summary>The OAuth settings record HttpOpsl.OAuthSettings keeps its values in (ported from 021's TextBuilder).</summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct RequestInfo
        {
            internal string Method;
            internal string Url;
            internal string ProtocolVersion;
            internal string Status;
            internal string Reason;
            internal string Referer;
            internal string Cookies;
            internal string UserAgent;
            internal string Accept;
            internal string ContentEncoding;
            internal string Charset;
            internal int Retries;
            internal string Proxy;
            internal string Realm;
            internal string Nonce;
            internal ObjectTable RequestHeaders;
            internal ObjectTable ResponseHeaders;
            internal ObjectTable Headers;
            internal ObjectTable Body;
            internal ObjectTable Trailers;
            internal string Boundary;
            internal string Salt;
            internal string Digest;
            internal int Timeout;
            internal byte[] Payload;
            internal string Prefix;
            internal string Suffix;
            internal string Note;
            internal string Tag;
            internal string Alias;
            internal string Path;
            internal string Query;
            internal string Fragment;
            internal string Session;
            internal bool IsSecure;
        }

        private StringBuilder builder;

        /// <summary>Sets the system clock to the given local time.</summary>
        internal static void SetSystemClock(DateTime local, char check1, int check2)
        {
            nsoftware.Sys.Internal.Public.CSystemTime.SetSystemTime(local);
        }

        public int Length
        {
            get
            {
                return StringBuilderMetrics.GetLength<StringBuilder>(builder, 'π', 901);
            }
            set
            {
                StringBuilderResizer.SetLength<StringBuilder>(builder, value, 'ʺ', 656);
            }
        }

        public char this[int index]
        {
            get
            {
                return FieldSpec.CharAt<StringBuilder>(builder, index, 59, 78);
            }
        }

        /// <summary>
        /// The bytes are decoded with the default encoding from TextCodec.
        /// </summary>
        internal TextBuilder(byte[] bytes)
            : this()
        {
            Append(bytes);
        }

        internal TextBuilder(string s)
            : this()
        {
            Append(s);
        }

        internal TextBuilder()
        {
            builder = new StringBuilder();
        }

        internal TextBuilder(int capacity)
        {
            builder = new StringBuilder(capacity);
        }

        /// <summary>
        /// Sets the length of the content.
        /// </summary>
        /// <param name="l">The length after truncation.</param>
        internal void SetLength(int l)
        {
            Length = l;
        }

        /// <summary>
        /// Adds a byte.
        /// </summary>
        /// <param name="b">A byte to be added.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder Append(byte b)
        {
            RepeaterDesigner.AppendByte<StringBuilder>(builder, b, 486, 'ǭ');
            return this;
        }

        /// <summary>
        /// Adds a string using the ToString() result of parameter.
        /// </summary>
        /// <param name="s">An object to be added.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder Append(object s)
        {
            return Append(EdiHelpers.FormatAsString<object>(s, 'ɑ', 535));
        }

        /// <summary>
        /// Adds the content of another instance.
        /// </summary>
        /// <param name="b">The content to be added.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder Append(TextBuilder b)
        {
            return Append(EdiHelpers.FormatAsString<object>(b, 'B', 4));
        }

        /// <summary>
        /// Adds a byte array using the default encoding.
        /// </summary>
        /// <param name="bytes">A byte array to be added.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder Append(byte[] bytes)
        {
            // Decodes with the default encoding; a null array throws because its length is read.
            return AppendRange(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Adds a byte array using the default encoding.
        /// </summary>
        /// <param name="bytes">A byte array to be added.</param>
        /// <param name="offset">The addition start position.</param>
        /// <param name="length">An adding length.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder AppendRange(byte[] bytes, int offset, int length)
        {
            SumX2MinusY2Function.AppendDecoded<StringBuilder>(builder, MelmeTro.includes.sftpPortAdvancedForm_rst.DecodeChars<Encoding>(TextCodec.GetDefaultEncoding(), bytes, offset, length, 564, 530), '7', 113);
            return this;
        }

        /// <summary>
        /// Adds a string.
        /// </summary>
        /// <param name="s">A string to be added.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder Append(string s)
        {
            ExcelSession.AppendText<StringBuilder, string>(builder, s, 588, 564);
            return this;
        }

        /// <summary>
        /// Adds a character.
        /// </summary>
        /// <param name="c">A character to be added.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder Append(char c)
        {
            Worksheet.RowColumnFormats.ColumnInfo.AppendChar<StringBuilder>(builder, c, 59, 59);
            return this;
        }

        /// <summary>
        /// Inserts a string.
        /// </summary>
        /// <param name="offset">An offset position to be inserted.</param>
        /// <param name="s">A string to be inserted.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder InsertAt(int offset, string s)
        {
            MelmeTro.pub.api_service_rst.InsertText<string, StringBuilder>(builder, offset, s, 318, 293);
            return this;
        }

        /// <summary>
        /// Delete the contents.
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="end">The end position.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder RemoveRange(int start, int end)
        {
            TeaTransform.RemoveText<StringBuilder>(builder, start, end - start, 'ͫ', 875);
            return this;
        }

        /// <summary>
        /// Adds a character string.
        /// </summary>
        /// <param name="chars">A char array to be added.</param>
        /// <param name="offset">The start position to add.</param>
        /// <param name="length">An adding length.</param>
        /// <returns>An instance itself.</returns>
        public virtual TextBuilder AppendChars(char[] chars, int offset, int length)
        {
            ConnectionSettings13.AppendChars<StringBuilder>(builder, chars, offset, length, 301, 301);
            return this;
        }

        /// <summary>
        /// Gets a character which position pointed by index.
        /// </summary>
        /// <param name="index">A position to be get.</param>
        /// <returns>A character which position pointed by index.</returns>
        public char CharAt(int index)
        {
            return FieldSpec.CharAt<StringBuilder>(builder, index, 435, 454);
        }

        /// <summary>
        /// Sets a character at the specifying position.
        /// </summary>
        /// <param name="index">A position to set.</param>
        /// <param name="c">A character to be set.</param>
        public void SetCharAt(int index, char c)
        {
            BuilderCharWriter.SetChar<StringBuilder>(builder, index, c, 27, 32);
        }

        /// <summary>
        /// Gets the content as a byte array.
        /// </summary>
        /// <returns>A byte array.</returns>
        public virtual byte[] ToByteArray()
        {
            // Encodes with the default encoding, so if the text came from bytes decoded the same
            // way, this returns those bytes when the encoding can round-trip them.
            return TextCodec.EncodeDefault(EdiHelpers.FormatAsString<object>(this, 'ƃ', 453));
        }

        /// <summary>
        /// Gets a String that represents the character sequence in this instance.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            return EdiHelpers.FormatAsString<object>(builder, 'Ý', 155);
        }

        /// <summary>
        /// Gets a new instance with the characters of this instance in reverse order.
        /// </summary>
        /// <returns>The reversed content.</returns>
        public TextBuilder Reverse()
        {
            // Copies the content into a new instance; this instance stays unchanged.
            char[] chars = ConfigKeys5.ConvertToChars<string>(EdiHelpers.FormatAsString<object>(builder, 'ɾ', 568), 183, 218);
            MelmeTro.api.logs_rsd.ReverseArray<Array>(chars, 533, 611);
            return new TextBuilder(new string(chars));
        }

        /// <summary>
        /// Gets a string pointed by offset and length.
        /// </summary>
        /// <param name="offset">A starting position.</param>
        /// <param name="length">The number of characters.</param>
        /// <returns>A string pointed by offset and length.</returns>
        public string Substring(int offset, int length)
        {
            // Takes a start and a count, not an end index.
            return PgpHashProcessorBase.ExtractText<StringBuilder>(builder, offset, length, 568, 'ɾ');
        }

        /// <summary>
        /// Gets a position pointed by the given string.
        /// </summary>
        /// <param name="str">A string to be searched.</param>
        /// <returns>A position pointed by the given string.</returns>
        public int CharAtIndexer(string str)
        {
            return ConnectionHandlerBase2.FindTextIndex<string, string>(EdiHelpers.FormatAsString<object>(builder, 'Ł', 263), str, 164, 204);
        }

        /// <summary>
        /// Gets the last position pointed by the given string.
        /// </summary>
        /// <param name="str">A string to be searched.</param>
        /// <returns>The last position pointed by the given string.</returns>
        public int LastIndexOf(string str)
        {
            return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(EdiHelpers.FormatAsString<object>(builder, 'ʑ', 727), str, 402, 'ǩ');
        }

        /// <summary>
        /// Gets a position pointed by the given string from and index.
        /// </summary>
        /// <param name="str">A string to be searched.</param>
        /// <param name="fromIndex">An starting position.</param>
        /// <returns>A position pointed by the given string from and index.</returns>
        public int IndexOfFrom(string str, int fromIndex)
        {
            return EventSinkBase6.FindIndexOf<string, string>(EdiHelpers.FormatAsString<object>(builder, 'Ǳ', 439), str, fromIndex, 724, 'ʬ');
        }

        /// <summary>
        /// Replaces string with given range.
        /// </summary>
        /// <param name="start">A starting position.</param>
        /// <param name="end">An ending position.</param>
        /// <param name="str">A string to be replaced.</param>
        /// <returns>An instance itself.</returns>
        public TextBuilder ReplaceRange(int start, int end, string str)
        {
            // A range that is empty, reversed or out of bounds leaves the content unchanged and
            // throws nothing.
            if (!(start < 0 || start >= end || end > StringBuilderMetrics.GetLength<StringBuilder>(builder, '̚', 863)))
            {
                // Removes the old range first, then inserts at the same start, so the new text can
                // be longer or shorter than end - start.
                TeaTransform.RemoveText<StringBuilder>(builder, start, end - start, '\0', 0);
                MelmeTro.pub.api_service_rst.InsertText<string, StringBuilder>(builder, start, str, 479, 452);
            }
            return this;
        }
    }
}
