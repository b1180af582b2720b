/*
 * Wraps a string in delimiters and doubles any closing delimiter inside it. Square brackets are
 * the default. Null, empty, or input longer than 128 characters returns null. For example, "a]b"
 * becomes "[a]]b]", and "it's" with "'" becomes "'it''s'".
 */
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class quotename : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='QUOTENAME(character_string [, quote_character])' desc='Returns a Unicode string with the delimiters added to make the input string a valid SQL Server delimited identifier.'>"+FSQLSTRING+@"<input name='character_string' desc='A string of Unicode character data. The string is limited to 128 characters. Inputs greater than 128 characters return NULL.' req='true' /><input name='quote_character' desc='Optional single character to be used as the delimiter. Can be a single quotation mark, a left or right bracket, or a double quotation mark. If quote_character is not specified, brackets are used.' /><output desc='The quoted string.'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			if (param.Length < 1)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at least 1 valued parameter.");
			if (param.Length > 2)
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at most 2 valued parameter.");




			// The 128-character limit counts UTF-16 characters.
			if (param[0] == null || param[0].Length <= 0 || param[0].Length > 128) return null;

			string src = param[0];
			char delimeter = ']';
			// Only the first character of the second argument is used. A null or empty second
			// argument keeps the bracket default.
			if (param.Length > 1 && param[1] != null && param[1].Length > 0)
			{
				delimeter = param[1][0];
			}
			// A left bracket is stored as its closing partner, so "[" and "]" both give bracket
			// quoting. The delimiter variable always holds the closing character.
			if (delimeter == '[') delimeter = ']';

			TextBuilder sb = new TextBuilder();
			// Brackets open with '['. Every other delimiter opens with itself.
			if (delimeter == ']')
				sb.Append('[');
			else
				sb.Append(delimeter);


			for (int i = 0; i < src.Length; i++)
			{
				char c = src[i];
				// Only the closing character is doubled, so "[" inside bracket quoting is copied
				// once.
				if (c == delimeter)
				{
					sb.Append(c).Append(c);
				} else
				{
					sb.Append(c);
				}
			}

			sb.Append(delimeter);

			return sb.Text();

		}
	}
}
