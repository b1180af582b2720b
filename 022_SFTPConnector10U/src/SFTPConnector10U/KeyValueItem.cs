/*
 * Holds one named entry made of a name, alias, prefix and value, and gives it string matching,
 * equality and text output. MatchesName compares a plain name, or a "prefix:name" form when the
 * text has a colon, and Equals sends string arguments through it. ToString builds the reverse
 * form, so prefix, name and value print as prefix:name="value".
 */
using System;
using System.Security.Cryptography;
namespace SFTPConnector10U
{
	internal sealed class KeyValueItem : SessionBase
	{
		internal string Name;

		internal string Alias;

		internal string Prefix;

		internal string Value;

		public KeyValueItem(string name, string alias, string prefix, string value)
		{
			this.Name = name;
			this.Alias = alias;
			this.Prefix = prefix;
			this.Value = value;
		}

		public KeyValueItem()
		{
			this.Name = "";
			this.Alias = "";
			this.Prefix = "";
			this.Value = "";
		}

		public string GetName()
		{
			return this.Name;
		}

		public string GetAlias()
		{
			return this.Alias;
		}

		public string GetPrefix()
		{
			return this.Prefix;
		}

		public string GetValue()
		{
			return this.Value;
		}

		/// <summary>
		/// When the colon lookup returns an index above zero, the text is compared with Prefix, ":"
		/// and Name joined together; otherwise it must equal Name exactly, so "p:n" matches only an
		/// item with Prefix "p" and Name "n".
		/// </summary>
		public bool MatchesName(string text)
		{
			bool matches;
			if (TextSearchHelper.FindTextIndex<string, string>(text, ":", 862, 820) > 0)
			{
				matches = CodeLengthEncoder.AreStringsEqual<string, string>(text, StringJoiner2.K<string, string, string>(this.Prefix, ":", this.Name, 614, 626), '˶', 706);
			}
			else
			{
				matches = text.Equals(this.Name);
			}
			return matches;
		}

		public override bool Equals(object other)
		{
			bool equal;
			// A string argument is matched by name, while another item counts as equal only when
			// both Alias and Name match, with Prefix and Value ignored.
			if (other is string)
			{
				equal = this.MatchesName((string)other);
			}
			else if (other is KeyValueItem)
			{
				KeyValueItem item = (KeyValueItem)other;
				equal = CodeLengthEncoder.AreStringsEqual<string, string>(this.Alias, item.Alias, 'Ś', 366) && CodeLengthEncoder.AreStringsEqual<string, string>(this.Name, item.Name, 'ϳ', 967);
			}
			else
			{
				equal = base.Equals(other);
			}
			return equal;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}

		public override string ToString()
		{
			TextBuffer buffer = new TextBuffer();
			if (HttpFileReceiver.GetStringLength<string>(this.Prefix, 58, 'o') > 0)
			{
				buffer.Append(StringJoiner.JoinStrings<string, string>(this.Prefix, ":", 81, '#'));
			}
			// The value is wrapped in single quotes when the double-quote lookup in Value returns
			// above zero, and in double quotes otherwise, so Name "a" with Value "x" and Prefix
			// "p" gives p:a="x".
			char quote = TextSearchHelper.FindTextIndex<string, string>(this.Value, "\"", 990, 948) > 0 ? '\'' : '"';
			buffer.Append(string.Concat(new object[] { this.Name, "=", quote, this.Value, quote }));
			object text = buffer.ToText();
			return (string)text;
		}

		public override object Clone()
		{
			// The copy is a shallow member-by-member copy, which shares the four string fields
			// with the original.
			object copy = base.MemberwiseClone();
			return copy;
		}
	}
}
