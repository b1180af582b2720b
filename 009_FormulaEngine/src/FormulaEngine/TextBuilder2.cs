using System;
using System.Reflection;
using System.Text;

namespace FormulaEngine
{

	/// <summary> Represents a basic, randomly accessible, string-based character buffer of
	/// type char.
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	internal sealed class TextBuilder2
	{
		private System.Text.StringBuilder builder;
		
		public int Length()
		{
			return this.builder.Length;
		}
		
		/// <summary> Sets the length of the String.  If the length is shortened, characters are
		/// truncated from its end.
		/// 
		/// </summary>
		/// <param name="length">The length of the buffer desired.
		/// </param>
		public void SetLength(int length)
		{
			// StringBuilder pads with '\0' when the length grows and throws on a negative length.
			this.builder.Length = length;
		}
		
		/// <summary> Initializes the string buffer with the value of the string.
		/// 
		/// </summary>
		/// <param name="s">The value to initialize the string buffer contents with.
		/// </param>
		internal TextBuilder2(System.String s):this()
		{
			// A null string appends nothing.
			this.AppendText(s);
		}
		
		/// <summary> Initializes the string buffer with a capacity of 2048.
		/// 
		/// </summary>
		internal TextBuilder2():this(2048)
		{
		}
		
		/// <summary> Initializes the string buffer with a capacity of  
		/// the value provided.
		/// 
		/// </summary>
		/// <param name="capacity">The capacity of the string buffer.
		/// </param>
		internal TextBuilder2(int capacity)
		{
			// Capacity only sizes the first allocation; the builder still grows past it.
			this.builder = new System.Text.StringBuilder(capacity);
		}
		
		/// <summary> Fast truncation.
		/// 
		/// </summary>
		/// <param name="newLen">The length of the buffer's contents after truncation.
		/// </param>
		internal void TruncateTo(int newLen)
		{
			this.SetLength(newLen);
		}
		
		/// <summary> Append the numeric value of a byte to the string buffer.
		/// 
		/// </summary>
		/// <param name="b">The byte to append.</param>
		public TextBuilder2 AppendByte(byte b)
		{
			// Appends the decimal text of the byte, e.g. 65 becomes "65", not "A".
			this.builder.Append(b);
			return this;
		}
		
		/// <summary> Append an object to the string buffer.  The toString()
		/// method is called and its string is appended.
		/// 
		/// </summary>
		/// <param name="o">The object to append.
		/// </param>
		public TextBuilder2 AppendObject(System.Object o)
		{
			// Throws on a null object.
			TextBuilder2 result = this.AppendText(o.ToString());
			return result;
		}
		
		/// <summary> Append another string-based buffer of elements to this buffer.
		/// 
		/// </summary>
		/// <param name="b">The buffer of characters to append.
		/// </param>
		public TextBuilder2 AppendBuilder(TextBuilder2 b)
		{
			TextBuilder2 result = this.AppendText(b.ToText());
			return result;
		}
		
		/// <summary> Append an array of bytes to the string buffer.
		/// 
		/// </summary>
		/// <param name="b">The array of bytes.
		/// </param>
		public TextBuilder2 AppendBytes(byte[] b)
		{
			TextBuilder2 result = this.AppendByteRange(b, 0, b.Length);
			return result;
		}
		
		/// <summary> Append a range of an array of bytes to this buffer, decoding the bytes
		/// to characters.
		/// 
		/// </summary>
		/// <param name="b">The byte array.
		/// </param>
		/// <param name="off">The starting index.
		/// </param>
		/// <param name="len">The number of bytes.
		/// </param>
		public TextBuilder2 AppendByteRange(byte[] b, int off, int len)
		{
			// The bytes are decoded with the encoding returned by EncodingHelpers.GetNewLine.
			this.builder.Append(EncodingHelpers.GetNewLine().GetChars(b, off, len));
			return this;
		}
		
		/// <summary> Append a string to the buffer.
		/// 
		/// </summary>
		/// <param name="s">The string to append.
		/// 
		/// </param>
		public TextBuilder2 AppendText(System.String s)
		{
			this.builder.Append(s);
			return this;
		}
		
		/// <summary> Append a character to the buffer.
		/// 
		/// </summary>
		/// <param name="c">The character to append.
		/// </param>
		public TextBuilder2 AppendChar(char c)
		{
			this.builder.Append(c);
			return this;
		}
		
		/// <summary> Append an array of characters to the buffer.
		/// 
		/// </summary>
		/// <param name="c">The array of characters.
		/// </param>
		public TextBuilder2 AppendCharRange(char[] c, int off, int len)
		{
			this.builder.Append(c, off, len);
			return this;
		}
		
		/// <summary> Removes characters from this buffer starting at start and ending at stop.
		/// The method will disect the string from start to stop - 1.  This method will
		/// not silently truncate values; it will allow exceptions to be thrown.
		/// 
		/// </summary>
		/// <param name="start">The starting index.
		/// </param>
		/// <param name="stop">The ending index.
		/// </param>
		public TextBuilder2 RemoveRange(int start, int stop)
		{
			// stop is exclusive: RemoveRange(2, 5) removes indices 2, 3 and 4.
			this.builder.Remove(start, stop - start);
			return this;
		}
		
		/// <summary> Gets the character at a specified index.
		/// 
		/// </summary>
		/// <param name="index">The index of the character to retreive.
		/// </param>
		public char CharAt(int index)
		{
			return this.builder[index];
		}
		
		/// <summary> Converts the contents of the buffer to bytes.
		/// 
		/// </summary>
		/// <returns>The newly converted byte array.
		/// </returns>
		public byte[] ToBytes()
		{
			byte[] bytes = EncodingHelpers.GetBytesDefault(this.ToText());
			return bytes;
		}
		
		/// <summary> This method converts the string buffer to a plain vanilla string.
		/// 
		/// </summary>
		/// <returns>A string that represents this one.
		/// </returns>
		public System.String ToText()
		{
			System.String text = this.builder.ToString();
			return text;
		}
		
		/// <summary> Retreives a substring from this buffer.
		/// 
		/// </summary>
		/// <param name="start">The starting index.
		/// </param>
		/// <param name="length">The number of characters.
		/// </param>
		public System.String Substring(int start, int length)
		{

			// Takes a start and a length, not an end index as RemoveRange does.
			System.String text = this.builder.ToString(start, length);
			return text;
		}
	}
}
