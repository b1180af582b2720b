/*
 * Holds one key and value pair and converts the value between its quoted, backslash-escaped form
 * and its plain text. RecordReader fills Key and Value and reads the value back through Unquote.
 */
using MelmeTro.BeldeVio;

internal sealed class KeyValue2
{
	public string Key;
	public string Value;

	public string Unquote()
	{
		// A blank value gives null rather than an empty string.
		if (TextHelper.IsBlank(Value))
			return null;

		TextBuffer buffer = new TextBuffer(ConnectionBase.MeasureLength<string>(Value, 785, '̅'));
		bool escaped = false;

		for (int i = 0; i < ConnectionBase.MeasureLength<string>(Value, 888, 'ͬ'); i++)
		{
			char c = CharAccessor.V<string>(Value, i, 'Ȧ', 621);
			switch (c)
			{
				// A doubled backslash yields one backslash; a single one only marks the next
				// character as escaped.
				case '\\':
					if (escaped)
					{
						buffer.Append(c);
						escaped = false;
					}
					else
					{
						escaped = true;
					}
					break;
				// An escaped quote is kept, while an unescaped quote is dropped, so "a\"b" becomes
				// a"b.
				case '"':
					if (escaped)
					{
						buffer.Append(c);
						escaped = false;
					}
					break;
				// The escaped sequence \n becomes a newline; a plain n is kept as is.
				case 'n':
					if (escaped)
					{
						buffer.Append('\n');
						escaped = false;
					}
					else
					{
						buffer.Append(c);
					}
					break;
				default:
					// A backslash before any other character is dropped and that character is
					// kept, so \x gives x.
					if (escaped)
						escaped = false;
					buffer.Append(c);
					break;
			}
		}

		return buffer.ToString();
	}

	/// <summary>
	/// Only values containing a comma, quote or backslash are quoted, with backslashes escaped as \\
	/// and inner quotes escaped as \", e.g. a,"b becomes "a,\"b".
	/// </summary>
	public string Quote()
	{
		string text = TextHelper.ToText(Value);
		if (ItemFilter.IndexOfChar<string>(text, ',', 253, 247) > -1 || text.IndexOf('"') > -1 || text.IndexOf('\\') > -1)
		{
			text = text.Replace("\\", "\\\\");
			text = ListFormatters.ReplaceText<string, string, string>(text, "\"", "\\\"", 647, 'ˇ');
			text = AttributeEncoder.JoinText<string, string, string>("\"", text, "\"", 'ȗ', 577);
		}
		return text;
	}
}
