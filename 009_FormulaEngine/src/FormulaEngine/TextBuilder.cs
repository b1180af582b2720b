/*
 * Wraps a StringBuilder, created with a capacity of 2048 unless another is given, and offers
 * chainable methods that return the same instance. Byte conversions in both directions use
 * Encoding.Default through TextHelper, so ToBytes and AppendBytes share one encoding.
 */
using System;
using System.Text;

namespace FormulaEngine
{
	internal class TextBuilder
	{
		public int GetLength()
		{
			int result = this.builder.Length;
			return result;
		}

		/// <summary>
		/// Shortening drops trailing characters; lengthening pads with '\0' characters, as
		/// StringBuilder.Length does.
		/// </summary>
		public void SetLength(int length)
		{
			this.builder.Length = length;
		}

		public char GetCharAt(int index)
		{
			char result = this.builder[index];
			return result;
		}

		internal TextBuilder(string text) : this()
		{
			this.Append(text);
		}

		internal TextBuilder() : this(2048)
		{
		}

		internal TextBuilder(int capacity)
		{
			this.builder = new StringBuilder(capacity);
		}

		internal void Truncate(int length)
		{
			this.SetLength(length);
		}

		/// <summary>
		/// Appends the number's decimal text rather than a character: 65 adds the two characters
		/// "65".
		/// </summary>
		public virtual TextBuilder Append(byte value)
		{
			this.builder.Append(value);
			TextBuilder result = this;
			return result;
		}

		/// <summary>
		/// A null value throws NullReferenceException from ToString.
		/// </summary>
		public virtual TextBuilder Append(object value)
		{
			TextBuilder result = this.Append(value.ToString());
			return result;
		}

		public virtual TextBuilder Append(TextBuilder value)
		{
			TextBuilder result = this.Append(value.Text());
			return result;
		}

		public virtual TextBuilder Append(byte[] value)
		{
			TextBuilder result = this.AppendBytes(value, 0, value.Length);
			return result;
		}

		/// <summary>
		/// Decodes the byte range with the Encoding returned by TextHelper.GetNewLine, which is
		/// Encoding.Default.
		/// </summary>
		public virtual TextBuilder AppendBytes(byte[] value, int offset, int count)
		{
			this.builder.Append(TextHelper.GetNewLine().GetChars(value, offset, count));
			TextBuilder result = this;
			return result;
		}

		public virtual TextBuilder Append(string value)
		{
			this.builder.Append(value);
			TextBuilder result = this;
			return result;
		}

		public virtual TextBuilder Append(char value)
		{
			this.builder.Append(value);
			TextBuilder result = this;
			return result;
		}

		public virtual TextBuilder Insert(int index, string value)
		{
			this.builder.Insert(index, value);
			TextBuilder result = this;
			return result;
		}

		/// <summary>
		/// end is exclusive: on "abcdef", RemoveRange(1, 3) removes "bc" and leaves "adef".
		/// </summary>
		public virtual TextBuilder RemoveRange(int start, int end)
		{
			this.builder.Remove(start, end - start);
			TextBuilder result = this;
			return result;
		}

		public virtual TextBuilder AppendChars(char[] value, int offset, int count)
		{
			this.builder.Append(value, offset, count);
			TextBuilder result = this;
			return result;
		}

		public char CharAt(int index)
		{
			char result = this.builder[index];
			return result;
		}

		public virtual byte[] ToBytes()
		{
			byte[] result = TextHelper.GetDefaultBytes(this.Text());
			return result;
		}

		public string Text()
		{
			string result = this.builder.ToString();
			return result;
		}

		/// <summary>
		/// Builds a new builder from the reversed characters and leaves this one unchanged.
		/// </summary>
		public TextBuilder Reversed()
		{
			char[] array = this.builder.ToString().ToCharArray();
			Array.Reverse(array);
			TextBuilder result = new TextBuilder(new string(array));
			return result;
		}

		/// <summary>
		/// Takes a start and a length, not an end index.
		/// </summary>
		public string Substring(int start, int length)
		{
			string result = this.builder.ToString(start, length);
			return result;
		}

		/// <summary>
		/// Searches the current text and returns -1 when value does not occur.
		/// </summary>
		public int LastIndexOf2(string value)
		{
			int result = this.builder.ToString().LastIndexOf(value);
			return result;
		}

		private StringBuilder builder;
	}
}
