/*
 * Wraps one StringBuilder and exposes it through fluent methods. Every Append, Insert, Remove,
 * AppendChars and ReplaceRange edits that shared builder in place and returns the same instance,
 * so calls can be chained. Byte arrays are added by handing the encoding from
 * TextCodec.GetDefaultEncoding and the byte range to EncodingDecoder.r, and ToBytes goes out
 * through TextCodec.EncodeDefault. Searches and Substring run over the builder's current content.
 * Reverse alone produces a new instance and leaves this one untouched.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;

namespace shared30h
{
    internal class StringAccumulator
    {
        /// <summary>
        /// The only storage, and never null: every constructor sets it, two of them by chaining to
        /// the parameterless one.
        /// </summary>
        private StringBuilder builder;

        public int Length
        {
            get
            {
                int count = this.builder.Length;
                return count;
            }
            // A smaller value truncates the text; a larger one pads with '\0' characters, as
            // StringBuilder does.
            set
            {
                this.builder.Length = value;
            }
        }

        /// <summary>
        /// IndexerName gives the indexer's underlying property the name q, which is what reflection
        /// and other .NET languages see in place of Item.
        /// </summary>
        [IndexerName("q")]
        public char this[int index]
        {
            get
            {
                char result = this.builder[index];
                return result;
            }
        }
        /// <summary>
        /// Chains to the parameterless constructor first so the builder exists before the bytes are
        /// appended.
        /// </summary>
        internal StringAccumulator(byte[] b) : this()
        {
            this.Append(b);
        }
        internal StringAccumulator(string str) : this()
        {
            this.Append(str);
        }
        internal StringAccumulator()
        {
            this.builder = new StringBuilder();
        }
        /// <summary>
        /// Capacity is only a size hint; Length still starts at 0.
        /// </summary>
        internal StringAccumulator(int initialCapacity)
        {
            this.builder = new StringBuilder(initialCapacity);
        }
        /// <summary>
        /// Goes through the Length property, so the same truncate-or-pad rule applies.
        /// </summary>
        internal void SetLength(int length)
        {
            this.Length = length;
        }
        public virtual StringAccumulator Append(byte value)
        {
            BuilderByteAppender.v<StringBuilder>(this.builder, value, 129, 225);
            return this;
        }
        public virtual StringAccumulator Append(object value)
        {
            StringAccumulator result = this.Append(ObjectStringifier.n<object>(value, 873, 839));
            return result;
        }
        public virtual StringAccumulator Append(StringAccumulator value)
        {
            StringAccumulator result = this.Append(ObjectStringifier.n<object>(value, 976, 1022));
            return result;
        }
        public virtual StringAccumulator Append(byte[] value)
        {
            // Covers the whole array; a null array throws at value.Length before anything is
            // appended.
            StringAccumulator result = AppendBytesRange(value, 0, value.Length);
            return result;
        }
        public virtual StringAccumulator AppendBytesRange(byte[] value, int start, int count)
        {
            this.builder.Append(EncodingDecoder.r<Encoding>(TextCodec.GetDefaultEncoding(), value, start, count, 524, 'ɚ'));
            return this;
        }
        public virtual StringAccumulator Append(string str)
        {
            this.builder.Append(str);
            return this;
        }
        public virtual StringAccumulator Append(char value)
        {
            this.builder.Append(value);
            return this;
        }
        public virtual StringAccumulator Insert(int index, string value)
        {
            this.builder.Insert(index, value);
            return this;
        }
        /// <summary>
        /// The second argument is an exclusive end index, not a count: Remove(2, 5) on "abcdefg"
        /// deletes "cde" and leaves "abfg".
        /// </summary>
        public virtual StringAccumulator Remove(int start, int end)
        {
            this.builder.Remove(start, end - start);
            return this;
        }
        /// <summary>
        /// Unlike Remove, the last argument here is a count of characters taken from value,
        /// starting at start.
        /// </summary>
        public virtual StringAccumulator AppendChars(char[] value, int start, int count)
        {
            this.builder.Append(value, start, count);
            return this;
        }
        public char CharAt(int index)
        {
            char result = this.builder[index];
            return result;
        }
        public void SetChar(int index, char value)
        {
            this.builder[index] = value;
        }
        public virtual byte[] ToBytes()
        {
            byte[] result = TextCodec.EncodeDefault(ObjectStringifier.n<object>(this, 669, 691));
            return result;
        }
        public override string ToString()
        {
            string result = ObjectStringifier.n<object>(this.builder, 157, 179);
            return result;
        }
        /// <summary>
        /// Builds the reversed text into a new instance; this instance keeps its own text.
        /// </summary>
        public StringAccumulator Reverse()
        {
            char[] array = CharArrayConverter.r<string>(ObjectStringifier.n<object>(this.builder, 949, 923), 'Ɨ', 417);
            Array.Reverse(array);
            StringAccumulator kAX = new StringAccumulator(new string(array));
            return kAX;
        }
        /// <summary>
        /// Takes a length; TextCodec.SubstringOfBuilder turns an exclusive end into that length
        /// before calling here.
        /// </summary>
        public string Substring(int start, int length)
        {
            string result = BuilderSubstring.r<StringBuilder>(this.builder, start, length, 'ţ', 320);
            return result;
        }
        public int IndexOf(string value)
        {
            int result = StringIndexFinder.y<string, string>(ObjectStringifier.n<object>(this.builder, 832, 878), value, 241, 'ò');
            return result;
        }
        public int LastIndexOf(string value)
        {
            int result = StringLastIndexer.h<string, string>(ObjectStringifier.n<object>(this.builder, 326, 360), value, 821, 885);
            return result;
        }
        public int IndexOfFrom(string value, int start)
        {
            int result = StringSearcher.q<string, string>(ObjectStringifier.n<object>(this.builder, 294, 264), value, start, 800, 865);
            return result;
        }
        public StringAccumulator ReplaceRange(int start, int end, string value)
        {
            // The range must satisfy 0 <= start < end <= Length, otherwise nothing changes and
            // this is still returned. Because start must be below end, an empty range cannot be
            // used to insert. ReplaceRange(1, 3, "XY") on "abcd" gives "aXYd".
            if (start >= 0 && start < end && end <= this.builder.Length)
            {
                this.builder.Remove(start, end - start);
                this.builder.Insert(start, value);
            }
            return this;
        }
    }
}
