using MelmeTro;
using System;

namespace FormulaEngine
{
	/// <summary>
	/// Token statement element.
	/// </summary>
	public class ColumnSpec
	{
		public ValueKind Kind;
		public string Text;
		public bool IsQuoted;

		/// <summary>
		/// Constructor for default delimiter, and non-quoted string token.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="kind"></param>
		public ColumnSpec(string text, ValueKind kind) : this(text, false, kind) { }

		/// <summary>
		/// Constructor for default delimiter.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="quoted"></param>
		/// <param name="kind"></param>
		public ColumnSpec(string text, bool quoted, ValueKind kind)
		{
			this.Kind = kind;
			this.Text = text;
			this.IsQuoted = quoted;
		}

		/// <summary>
		/// Whether the token is the EOS token.
		/// </summary>
		public bool IsEndOfInput()
		{
			// Any Word token with empty text counts as end of input, because Equals compares text
			// and kind, not identity.
			return this.Equals(ColumnSpec.Empty);
		}

		/// <summary>
		/// Gets the string representation of the parser token.
		/// </summary>
		public override string ToString()
		{
			return Text;
		}

		/// <summary>
		/// Checks whether keyword.
		/// </summary>
		public bool IsKeyword(string keyword)
		{
			// Quoted words never count as keywords, so quoting lets a keyword be used as a name.
			if (this.Kind != ValueKind.Word)
			{
				return false;
			}
			if (IsQuoted)
			{
				return false;
			}
			return TextHelper.EqualsIgnoreCase(Text, keyword);
		}

		/// <summary>
		/// Checks whether an unquoted literal with the given text.
		/// </summary>
		public bool IsStringLiteral(string value)
		{
			if (this.Kind != ValueKind.String)
			{
				return false;
			}
			if (IsQuoted)
			{
				return false;
			}
			return TextHelper.EqualsIgnoreCase(Text, value);
		}

		/// <summary>
		/// Checks if it's the same parser token object, or if string compare matches token.
		/// </summary>
		public override bool Equals(object other)
		{
			bool result;
			if (other is ColumnSpec)
			{
				ColumnSpec token = (ColumnSpec)other;
				// Against another token both text (ignoring case) and Kind must match. Against a
				// string only the text is compared, so a quoted "FROM" equals "FROM".
				result = (TextHelper.EqualsIgnoreCase(Text, token.Text) & token.Kind == this.Kind);
			}
			else
			{
				if (other is string)
				{
					string text = (string)other;
					result = TextHelper.EqualsIgnoreCase(Text, text);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Checks if this token is a variable.
		/// </summary>
		public bool IsParameter()
		{
			// A parameter is the "?" placeholder or a word starting with "@".
			return Equals(Placeholder) || this.Kind == ValueKind.Word & Text.StartsWith("@");
		}

		/// <summary>
		/// Get token name.
		/// </summary>
		public string ToSqlText(SqlNameFormatter formatter)
		{
			if (IsParameter())
			{
				// The first character is replaced by the formatter's prefix, e.g. "@id" becomes
				// prefix plus "id", and "?" becomes the prefix alone.
				return formatter.GetParameterPrefix() + (!string.IsNullOrEmpty(Text) ? Text.Substring(1) : Text);
			}
			return Text;
		}

		/// <summary>
		/// Empty token.
		/// </summary>
		public static ColumnSpec Empty = new ColumnSpec("", ValueKind.Word);

		/// <summary>
		/// Null token.
		/// </summary>
		public static ColumnSpec Null = new ColumnSpec("NULL", ValueKind.Null);

		/// <summary>
		/// Parameter token.
		/// </summary>
		public static ColumnSpec Placeholder = new ColumnSpec("?", ValueKind.Word);
	}
}
