/*
 * Wraps a StringBuilder with chainable append, insert and remove methods that each return the same
 * instance. Byte input is either widened one byte per char (AppendByte) or decoded with the
 * Encoding from StringUtil.GetDotNetTag (AppendBytes, AppendBytesRange). ToBytes encodes the text
 * back with StringUtil.GetBytesDefault.
 */
using System;
using System.Text;

namespace AS2Connector34y
{
    [System.Reflection.DefaultMember("Item")]
    public class TextBuilder
    {
        private StringBuilder _sb;
        [System.Runtime.CompilerServices.SpecialName]
        public int GetLength()
        {
            int size = this._sb.Length;
            return size;
        }
        internal TextBuilder() : base()
        {
            TextBuilder builder = this;
            builder._sb = new System.Text.StringBuilder();
        }
        /// <summary>
        /// Each byte becomes the char with the same code, with no decoding, so 0xE9 appends U+00E9.
        /// </summary>
        public virtual TextBuilder AppendByte(byte ch)
        {
            this._sb.Append((char)ch);
            TextBuilder result = this;
            return result;
        }
        public virtual TextBuilder AppendObject(object obj)
        {
            // obj must not be null, because ToString is called on it.
            TextBuilder ret = AppendString(obj.ToString());
            return ret;
        }
        public virtual TextBuilder AppendBuilder(TextBuilder sb)
        {
            // sb.ToString() is taken before anything is appended, so passing this builder to
            // itself doubles its text.
            TextBuilder ret = AppendString(sb.ToString());
            return ret;
        }
        public virtual TextBuilder AppendBytes(byte[] value)
        {
            TextBuilder ret = AppendBytesRange(value, 0, value.Length);
            return (TextBuilder)ret;
        }
        public virtual TextBuilder AppendBytesRange(byte[] value, int startIndex, int count)
        {
            this._sb.Append(StringUtil.GetDotNetTag().GetChars(value, startIndex, count));
            TextBuilder result = this;
            return (TextBuilder)result;
        }
        public virtual TextBuilder AppendString(string bytes)
        {
            this._sb.Append(bytes);
            TextBuilder result = this;
            return (TextBuilder)result;
        }
        public virtual TextBuilder AppendChar(char ch)
        {
            this._sb.Append(ch);
            TextBuilder result = this;
            return result;
        }
        public virtual TextBuilder Insert(int index, string value)
        {
            this._sb.Insert(index, value);
            TextBuilder result = this;
            return (TextBuilder)result;
        }
        /// <summary>
        /// endIndex is exclusive, so Remove(2, 5) on "abcdefg" leaves "abfg".
        /// </summary>
        public virtual TextBuilder Remove(int startIndex, int endIndex)
        {
            this._sb.Remove(startIndex, endIndex - startIndex);
            TextBuilder result = this;
            return (TextBuilder)result;
        }
        public virtual TextBuilder AppendCharsRange(char[] value, int startIndex, int count)
        {
            this._sb.Append(value, startIndex, count);
            TextBuilder result = this;
            return (TextBuilder)result;
        }
        /// <summary>
        /// Uses StringUtil.GetBytesDefault, which relies on the same Encoding that AppendBytesRange
        /// decodes with.
        /// </summary>
        public virtual byte[] ToBytes()
        {
            byte[] ret = StringUtil.GetBytesDefault(this.ToString());
            return ret;
        }
        public override string ToString()
        {
            string ret = this._sb.ToString();
            return ret;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct KeyValueEntry
	    {
		    internal string[] Values;
		    internal string Name;
		    internal bool IsSet;
		    internal string Value;
        }
        internal sealed class StateInfo
        {
	        internal bool IsActive;
	        internal int StartIndex;
	        internal int EndIndex;
	        internal string Label;
		    internal nint Handle;
	    }
    }
}
