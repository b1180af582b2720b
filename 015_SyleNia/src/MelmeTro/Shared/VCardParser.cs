/*
 * Parses vCard text into callbacks on an IVCardHandler. Parse unfolds continued lines and splits
 * the text at CRLF. ParseLine uses a Tokenizer to cut each line at its first unquoted colon into a
 * name part and a raw value, then cuts the name part at unquoted semicolons into the property name
 * and its parameters. SplitPair turns each parameter into a NameValuePair, whose unescaped value
 * is reported.
 */
using System;
using System.Text;

namespace MelmeTro.Shared
{
    /// <summary>
    /// A name and its raw value, as split from a vCard parameter.
    /// </summary>
    internal sealed class NameValuePair
    {
        public string Name;
        public string Value;

        /// <summary>
        /// A backslash escapes the next character: a doubled backslash gives one backslash, an
        /// escaped quote gives a quote, \n gives a newline, and any other escaped character is kept
        /// without its backslash. Unescaped double quotes are dropped, and a trailing lone
        /// backslash is lost. Example: "a\,b" with its quotes becomes a,b. A null or empty value
        /// returns null.
        /// </summary>
        public string GetUnescapedValue()
        {
            if (String.IsNullOrEmpty(Value))
                return null;
            StringBuilder sb = new StringBuilder(Value.Length);
            bool escaped = false;
            for (int i = 0; i < Value.Length; i++)
            {
                char ch = Value[i];
                switch (ch)
                {
                    case '\\':
                        if (escaped)
                        {
                            sb.Append(ch);
                            escaped = false;
                        }
                        else
                        {
                            escaped = true;
                        }
                        break;
                    case '"':
                        if (escaped)
                        {
                            sb.Append(ch);
                            escaped = false;
                        }
                        break;
                    case 'n':
                        if (escaped)
                        {
                            sb.Append('\n');
                            escaped = false;
                        }
                        else
                        {
                            sb.Append(ch);
                        }
                        break;
                    default:
                        if (escaped)
                            escaped = false;
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Quotes get a backslash and the whole value is wrapped in double quotes only when the
        /// text from StringUtil.Escape contains a comma or a double quote.
        /// </summary>
        public string GetQuotedValue()
        {
            string result = StringUtil.Escape(Value);
            if (result.IndexOf(',') > -1 || result.IndexOf('"') > -1)
            {
                result = result.Replace("\"", "\\\"");
                result = "\"" + result + "\"";
            }
            return result;
        }
    }

    /// <summary>
    /// Splits a string into tokens at a separator, ignoring separators inside quotes.
    /// </summary>
    internal sealed class Tokenizer
    {
        private char separator;
        /// <summary>
        /// position is the start of the current token, and length counts its characters plus the
        /// separator that ended it, so position + length is where the next token starts.
        /// </summary>
        private int length;
        private int position;
        private string text;

        public Tokenizer()
        {
            separator = ':';
            position = 0;
            length = 0;
        }

        public void SetText(string value)
        {
            position = 0;
            length = 0;
            text = value;
        }

        public void SetSeparator(char value)
        {
            separator = value;
        }

        public bool HasMoreTokens()
        {
            if (String.IsNullOrEmpty(text))
                return false;
            return position + length < text.Length;
        }

        public string NextToken()
        {
            string token = "";
            bool quoted = false;
            // Skips past the previous token and its separator before scanning.
            position += length;
            length = 0;
            while (position + length < text.Length)
            {
                char ch = text[position + length];
                // Each double quote toggles quoting, so separators between a pair of quotes stay
                // inside the token.
                if (ch == '"')
                    quoted = !quoted;
                if (ch == separator && !quoted)
                {
                    // Two adjacent separators yield an empty string, not null.
                    if (length > 0)
                        token = text.Substring(position, length);
                    length++;
                    return token;
                }
                length++;
            }
            if (length > 0)
                token = text.Substring(position, length);
            return token;
        }

        public string Remainder()
        {
            // Returns everything after the last token's separator, unsplit; for
            // "TEL;TYPE=work:123" with separator ':', after one NextToken this is "123".
            if (position + length >= text.Length)
                return "";
            return text.Substring(position + length);
        }
    }

    /// <summary>
    /// Reads vCard text line by line and reports each property and its parameters.
    /// </summary>
    internal sealed class VCardParser
    {
        private IVCardHandler handler;
        private Tokenizer tokenizer;

        public VCardParser(IVCardHandler handler)
        {
            this.handler = handler;
            tokenizer = new Tokenizer();
        }

        public void Parse(string data)
        {
            // A CRLF followed by a space marks a folded line; removing all three characters
            // rejoins the line before splitting.
            data = data.Replace("\r\n ", "");
            int start = 0;
            int end = 0;
            while (start < data.Length)
            {
                end = data.IndexOf("\r\n", start);
                // The last line need not end with CRLF.
                if (end == -1)
                    end = data.Length;
                string line = data.Substring(start, end - start);
                line = line.Trim();
                // Blank lines reach ParseLine as well, and nothing is reported for them.
                ParseLine(line);
                start = end + 2;
            }
        }

        private void ParseLine(string line)
        {
            tokenizer.SetSeparator(':');
            tokenizer.SetText(line);
            string name = tokenizer.NextToken();
            string value = tokenizer.Remainder();
            tokenizer.SetSeparator(';');
            tokenizer.SetText(name);
            // With no handler the line is tokenized, but nothing is reported.
            if (handler != null)
            {
                // The property comes before its parameters: "TEL;TYPE=work:123" gives
                // OnProperty("TEL", "123") and then OnParameter("TYPE", "work"). The value is
                // passed raw, without unescaping.
                if (tokenizer.HasMoreTokens())
                    handler.OnProperty(tokenizer.NextToken(), value);
                while (tokenizer.HasMoreTokens())
                {
                    NameValuePair pair = SplitPair(tokenizer.NextToken(), '=');
                    handler.OnParameter(pair.Name, pair.GetUnescapedValue());
                }
            }
        }

        private NameValuePair SplitPair(string text, char separator)
        {
            Tokenizer pairTokenizer = new Tokenizer();
            NameValuePair pair = new NameValuePair();
            pairTokenizer.SetSeparator(separator);
            pairTokenizer.SetText(text);
            if (pairTokenizer.HasMoreTokens())
                pair.Name = pairTokenizer.NextToken();
            // Text with no '=', such as PREF, gives Name "PREF" and an empty Value, which
            // GetUnescapedValue reports as null.
            pair.Value = pairTokenizer.Remainder();
            return pair;
        }
    }
}
