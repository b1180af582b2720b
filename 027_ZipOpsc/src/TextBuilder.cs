/*
 * Wraps a StringBuilder and adds chainable appends of strings, chars, objects and bytes. Byte
 * arrays become text through the encoding returned by PemEncoding.DefaultEncoding, and ToBytes
 * turns the text back through PemEncoding.EncodeDefault. Every Append and Remove returns the same
 * instance, so calls can be chained.
 */
using System.Collections;
using System.Reflection;
using System.Text;

namespace ZipOpsc
{
    [DefaultMember("Item")]
    sealed class TextBuilder
    {
        StringBuilder builder;

        public int Capacity
        {
            get
            {
                return Tea256Decryptor.GetCapacity<StringBuilder>(builder, 27, 26);
            }
            set
            {
                CipherOutputStreamBase.SetCapacity<StringBuilder>(builder, value, 'ɔ', 'ȝ');
            }
        }

        /// <summary>
        /// Chaining to the parameterless constructor creates the StringBuilder before Append uses
        /// it.
        /// </summary>
        internal TextBuilder(string text) : this()
        {
            Append(text);
        }

        internal TextBuilder()
        {
            builder = new StringBuilder();
        }

        internal TextBuilder(int capacity)
        {
            builder = new StringBuilder(capacity);
        }

        internal void SetCapacity(int capacity)
        {
            Capacity = capacity;
        }

        public TextBuilder Append(byte value)
        {
            TeaEncryptor.AppendByte<StringBuilder>(builder, value, 'ǿ', 475);
            return this;
        }

        public TextBuilder Append(object value)
        {
            return Append((string)BuilderHelper.ConvertToString<object>(value, '˸', 654));
        }

        public TextBuilder Append(TextBuilder other)
        {
            // Copies the other builder's text as it stands now, so later changes to that builder
            // are not reflected here.
            return Append(other.ToText());
        }

        public TextBuilder Append(byte[] bytes)
        {
            return AppendRange(bytes, 0, bytes.Length);
        }

        public TextBuilder AppendRange(byte[] bytes, int offset, int count)
        {
            TextAppender.AppendText<StringBuilder>(builder, ForwardingStream.DecodeChars<Encoding>(PemEncoding.DefaultEncoding(), bytes, offset, count, 35, 6), 25, 111);
            return this;
        }

        public TextBuilder Append(string text)
        {
            HmacMd5.AppendString<string, StringBuilder>(builder, text, 'ǈ', 461);
            return this;
        }

        public TextBuilder Append(char value)
        {
            HmacRipemd160.AppendChar<StringBuilder>(builder, value, 392, 478);
            return this;
        }

        public TextBuilder AppendRange(char[] chars, int offset, int count)
        {
            HmacSha1.AppendChars<StringBuilder>(builder, chars, offset, count, 'ȶ', 631);
            return this;
        }

        public TextBuilder Remove(int start, int end)
        {
            // The second argument is an end index, which is converted here to a length: Remove(2,
            // 5) removes the three characters at indexes 2, 3 and 4.
            TextRemover.Remove<StringBuilder>(builder, start, end - start, '̐', 'ͪ');
            return this;
        }

        public byte[] ToBytes()
        {
            // The text is encoded anew on each call, so the result is rebuilt from the current
            // contents rather than kept from earlier byte appends.
            return PemEncoding.EncodeDefault(ToText());
        }

        public string ToText()
        {
            return BuilderHelper.ConvertToString<object>(builder, '͑', 807) as string;
        }

        /// <summary>
        /// Returns the ArrayList's own enumerator, which throws if the list is changed during
        /// enumeration.
        /// </summary>
        internal static IEnumerator EnumerateList<T>(T list, char key1, int key2) where T : ArrayList
        {
            return list.GetEnumerator();
        }
    }
}
