/// <summary>
/// Splits a string into fields at a settable delimiter, ignoring delimiters inside double quotes
/// and keeping the quotes in the returned field. The span holds the current field's start in Length
/// and the distance scanned past it in Value, so each ReadField moves past the previous delimiter.
/// For NAME;TYPE=x:val with ':', ReadField returns NAME;TYPE=x, and ReadRest returns val.
/// </summary>
internal sealed class Tokenizer
{
	private string input;
	private Rc2Parameters.KeyHeader span;

	public Tokenizer()
	{
		span.Marker = ':';
		span.Length = 0;
		span.Value = 0;
	}

	public void SetInput(string text)
	{
		span.Length = 0;
		span.Value = 0;
		input = text;
	}

	public void SetDelimiter(char delimiter)
	{
		span.Marker = delimiter;
	}

	public bool HasNext()
	{
		if (TextHelper.IsBlank(input))
			return false;

		return span.Length + span.Value < ConnectionBase.MeasureLength<string>(input, 282, 'Ď');
	}

	public string ReadField()
	{
		string result = "";
		bool quoted = false;

		span.Length = span.Length + span.Value;
		span.Value = 0;

		while (span.Length + span.Value < ConnectionBase.MeasureLength<string>(input, 312, 'Ĭ'))
		{
			char c = CharAccessor.V<string>(input, span.Length + span.Value, 'ň', 259);
			if (c == '"')
				quoted = !quoted;

			if (c == span.Marker && !quoted)
			{
				if (span.Value > 0)
					result = ByteConverter.SubstringRange(input, span.Length, span.Length + span.Value);
				span.Value = span.Value + 1;
				return result;
			}

			span.Value = span.Value + 1;
		}

		if (span.Value > 0)
			result = ByteConverter.SubstringRange(input, span.Length, span.Length + span.Value);

		return result;
	}

	public string ReadRest()
	{
		if (span.Length + span.Value >= ConnectionBase.MeasureLength<string>(input, 891, 'ͯ'))
			return "";

		return ByteConverter.SubstringFrom(input, span.Length + span.Value);
	}
}
