/*
 * Splits a raw header block into name/value entries in a BracketList and writes such a list back
 * as text. ParseHeaders walks the block by CRLF, joins folded lines (a line starting with space or
 * tab) into one logical line, and splits it at the first colon outside double quotes. ToText
 * writes each entry as name, colon, space, value and CRLF, and HasHeader and FindHeader scan
 * entries in order with TextHolder.Contains. The single-string helpers share isWhitespace, which
 * counts only space and tab.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace HttpOpsl
{
    internal sealed class HttpHeaderParser
    {
        #region Private Fields
        private string text;
        private BracketList entries;
        #endregion
        #region Private Methods
        private static bool isWhitespace(char c)
        {
            return c == ' ' || c == '\t';
        }
        #endregion
        #region Internal Constructors & Finalizers
        internal HttpHeaderParser() {
            this.text = "";
            this.entries = new BracketList();
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Returns everything before the first colon, untrimmed, so "Host: x" gives "Host" and a
        /// string with no colon comes back whole; a null, empty or whitespace-led string gives an
        /// empty name.
        /// </summary>
        internal static string GetHeaderName(string header)
        {
            if (header == null || header.Length == 0 || isWhitespace(header[0]))
                return "";

            int index = header.IndexOf(':');

            if (index == -1)
                index = header.Length;

            return header.Substring(0, index);
        }

        internal static string GetHeaderValue(string header)
        {
            if (header == null || header.Length == 0 || isWhitespace(header[0]))
                return CertificateCodec.SubstringFrom(header, 0);

            // The colon-space form is tried first so exactly one separating space is dropped:
            // "Host: x" and "Host:x" both give "x", while "Host:  x" keeps one leading space.
            int index = header.IndexOf(": ");

            if (index != -1)
                return header.Substring(index + 2);

            index = header.IndexOf(':');
            if (index != -1)
                return header.Substring(index + 1);
            return "";
        }


        public static void ParseBlock(BracketList col, string lines)
        {
            ParseHeaders(col, lines, null);
        }

        public static void ParseHeaders(BracketList col, string lines, string[] failedLines)
        {
            // The list is emptied first, so a null or empty block leaves col empty rather than
            // unchanged.
            col.Clear();

            if (lines == null || lines.Length == 0)
                return;

            int pos = 0;

            while (pos < lines.Length)
            {
                string line = "";

                // Builds one logical line: a CRLF followed by space or tab is kept and reading
                // goes on, so "A: 1\r\n 2\r\nB: 3" yields "A: 1\r\n 2" and then "B: 3".
                while (pos < lines.Length)
                {
                    int nextLineStart = lines.IndexOf("\r\n", pos);

                    // last header line
                    if (nextLineStart == -1)
                    {
                        line += lines.Substring(pos);
                        pos = lines.Length;
                        break;
                    }

                    line += lines.Substring(pos, nextLineStart - pos);
                    pos = nextLineStart + 2;

                    // new header line
                    if (pos == lines.Length || !isWhitespace(lines[pos]))
                        break;

                    // continuation of folded header
                    line += "\r\n";
                }

                // Blank lines, such as the empty line ending a header block, are skipped; pos has
                // already moved past them.
                if (line.Length == 0)
                    continue;

                int index = 0;
                bool quoted = false;
                // Colons inside double quotes do not end the name, so an unbalanced quote makes
                // the rest of the line name text.
                for (; index < line.Length; index++)
                {
                    char c = line[index];
                    if (c == '"')
                        quoted = !quoted;
                    if (c == ':' && !quoted)
                        break;
                }

                if (index >= line.Length)
                {
                    // Only one message slot is written, so when several lines fail only the last
                    // one's message remains.
                    if (failedLines != null)
                        failedLines[0] = "Invalid header line '" + line + "'.";
                    continue;
                }

                // The post-increment steps past the colon; Trim leaves inner folded CRLFs, so the
                // example above gets the value "1\r\n 2".
                string name = line.Substring(0, index++).Trim();
                while (index < line.Length && isWhitespace(line[index]))
                    index++;
                string value = line.Substring(index).Trim();

                // A line starting with a colon has an empty name and is appended to the previous
                // entry when one exists in col; otherwise it is kept as an entry with an empty name.
                if (name.Length == 0 && col.GetCount() > 0)
                    ((TextHolder)col.PeekLast()).Append(value);
                else
                    col.AddItem(new TextHolder(name, value));
            }
        }

        // Includes the last CRLF in the string.
        public static string ToText(BracketList col)
        {
            string s = "";

            for (int i = 0; i < col.GetCount(); i++)
            {
                TextHolder header = (TextHolder)col.ElementAt(i);
                // An entry with an empty name is written as a space, its value and CRLF, which a
                // reparse would fold into the previous entry; "Host" with "a" becomes "Host:
                // a\r\n".
                if (header.GetText().Length > 0)
                    s += header.GetText() + ":";

                s += " " + header.GetStored() + "\r\n";
            }

            return s;
        }

        public static bool HasHeader(BracketList col, string name)
        {
            for (int i = 0; i < col.GetCount(); i++)
            {
                TextHolder header = (TextHolder)col.ElementAt(i);
                if (header.Contains(name))
                    return true;
            }

            return false;
        }

        public static TextHolder FindHeader(BracketList col, string name)
        {
            // A null list is treated as having no match.
            if (col == null)
                return null;

            for (int i = 0; i < col.GetCount(); i++)
            {
                TextHolder header = (TextHolder)col.ElementAt(i);
                if (header.Contains(name))
                    return header;
            }

            return null;
        }

        /// <summary>
        /// Drops each CRLF followed by space or tab but keeps the whitespace, so "A: b\r\n c"
        /// becomes "A: b c"; a CRLF at the very end of s is dropped too, since nothing follows it.
        /// </summary>
        public static string UnfoldLines(string s)
        {
            string ret = "";
            int pos = 0;

            while (pos < s.Length)
            {
                int index = s.IndexOf("\r\n", pos);
                if (index < 0)
                {
                    ret += s.Substring(pos);
                    pos = s.Length;
                    continue;
                }

                ret += s.Substring(pos, index - pos);
                pos = index + 2;

                // Keep the line break unless the next line is a continuation
                if (pos < s.Length && !isWhitespace(s[pos]))
                    ret += "\r\n";
            }

            return ret;
        }
        #endregion

        internal sealed class HeaderSlot
        {
            internal MimeMessage Item;
            internal HeaderSlot()
            {
            }
        }
    }
}
