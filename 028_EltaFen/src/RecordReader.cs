/*
 * Parses text made of name:value lines, such as vCard content, and passes each part to a handler.
 * ParseLines joins folded lines and splits on CRLF. ParseLine splits each line into a name part
 * and a value, then splits the name part on ';' into a leading name and key=value parameters. A
 * single Tokenizer is reused, so each parse resets it through SetInput.
 */
using MelmeTro.BeldeVio;

internal sealed class RecordReader
{
	private rv handler;
	private Tokenizer tokenizer;

	public RecordReader(rv handler)
	{
		this.handler = handler;
		this.tokenizer = new Tokenizer();
	}

	public void ParseLines(string text)
	{
		// Removing CRLF followed by a space joins a folded continuation line onto the line before
		// it.
		text = ListFormatters.ReplaceText<string, string, string>(text, "\r\n ", "", 135, 'Ç');
		int start = 0;
		int end = 0;

		while (start < text.Length)
		{
			end = CacheAccess.T<string, string>(text, "\r\n", start, 30, 60);
			if (end == -1)
				end = ConnectionBase.MeasureLength<string>(text, 884, '͠');

			string line = ByteConverter.SubstringRange(text, start, end);
			line = AssemblyNames.M<string>(line, 112, 11);
			ParseLine(line);
			// Adding 2 skips the CRLF pair to reach the next line.
			start = end + 2;
		}
	}

	private void ParseLine(string line)
	{
		tokenizer.SetDelimiter(':');
		tokenizer.SetInput(line);
		string name = tokenizer.ReadField();
		// ReadRest must run before SetInput(name), because SetInput resets the position it reads
		// from.
		string value = tokenizer.ReadRest();

		tokenizer.SetDelimiter(';');
		tokenizer.SetInput(name);

		if (handler != null)
		{
			// For TEL;TYPE=home:123 the handler receives lM("TEL", "123"), then lA("TYPE",
			// "home").
			if (tokenizer.HasNext())
				handler.lM(tokenizer.ReadField(), value);

			while (tokenizer.HasNext())
			{
				KeyValue2 pair = SplitPair(tokenizer.ReadField(), '=');
				handler.lA(pair.Key, pair.Unquote());
			}
		}
	}

	private KeyValue2 SplitPair(string text, char separator)
	{
		Tokenizer parser = new Tokenizer();
		KeyValue2 pair = new KeyValue2();
		parser.SetDelimiter(separator);
		parser.SetInput(text);

		if (parser.HasNext())
			pair.Key = parser.ReadField();

		// A parameter without '=' gets an empty value, which Unquote turns into null.
		pair.Value = parser.ReadRest();
		return pair;
	}
}
