using System.Text;

namespace SFTPConnector10U
{
	/// <summary>
	/// Growable text the codecs and parsers build their output in. GetCapacity is the length of
	/// the text so far, J and SetLength cut it (or pad it with '\0').
	/// </summary>
	internal sealed class TextBuffer
	{
		private StringBuilder builder;

		internal TextBuffer()
		{
			builder = new StringBuilder();
		}

		internal TextBuffer(int capacity)
		{
			builder = new StringBuilder(capacity);
		}

		internal TextBuffer(string text)
		{
			builder = new StringBuilder(text);
		}

		internal TextBuffer Append(string value)
		{
			builder.Append(value);
			return this;
		}

		internal TextBuffer Append(char value)
		{
			builder.Append(value);
			return this;
		}

		internal TextBuffer Append(object value)
		{
			builder.Append(value);
			return this;
		}

		internal string ToText()
		{
			return builder.ToString();
		}

		internal int GetCapacity()
		{
			return builder.Length;
		}

		internal void J(int length)
		{
			builder.Length = length;
		}

		internal void SetLength(int length)
		{
			builder.Length = length;
		}

		internal char CharAt(int index)
		{
			return builder[index];
		}

		internal char GetChar(int index)
		{
			return builder[index];
		}

		internal void SetChar(int index, char value)
		{
			builder[index] = value;
		}

		internal int IndexOf(string value)
		{
			return builder.ToString().IndexOf(value);
		}

		internal int IndexOfFrom(string value, int start)
		{
			return builder.ToString().IndexOf(value, start);
		}

		internal string Substring(int start, int length)
		{
			return builder.ToString(start, length);
		}

		internal TextBuffer InsertOrNull(int index, string value)
		{
			builder.Insert(index, value);
			return this;
		}

		internal TextBuffer InsertChars(int index, char[] value)
		{
			builder.Insert(index, value);
			return this;
		}
	}
}
