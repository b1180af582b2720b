/*
 * Parses CRLF-separated "Name: value" header text into an ElementList of TextAccumulator2 entries
 * and offers lookups over such lists. The string constructor stores the text and parses it at
 * once, while the parameterless one needs SetText and then Parse. Count, GetName and GetValue then
 * read the list by position. ParseLines first unfolds continuation lines, which start with a space
 * or tab, and then splits each logical line at its first unquoted colon. The static helpers work
 * on any ElementList.
 */
using System;
using System.Collections;

namespace QuadeRix
{
    internal sealed class MessageParser2
    {
        private string text;

        /// <summary>
        /// Holds the parsed list in its h field, and each Parse call clears and refills it.
        /// </summary>
        private CertificateBody.BorderHolder entries;

        private static bool IsSpaceOrTab(char value)
        {
            bool result = value == ' ' || value == '\t';
            return result;
        }

        internal MessageParser2()
        {
            this.text = "";
            this.entries.h = new ElementList();
        }

        internal MessageParser2(string value)
        {
            this.text = "";
            this.entries.h = new ElementList();
            this.SetText(value);
            this.Parse();
        }

        public void SetText(string value)
        {
            this.text = value;
        }

        public int Count()
        {
            int result = this.entries.h.GetCount();
            return result;
        }

        public string GetName(int index)
        {
            string result = ((TextAccumulator2)this.entries.h.GetAt(index)).GetFrameworkLabel();
            return result;
        }

        public string GetValue(int index)
        {
            string result = ((TextAccumulator2)this.entries.h.GetAt(index)).GetBuffer();
            return result;
        }

        /// <summary>
        /// Replaces all entries because ParseLines clears the list first, so parsing the same text
        /// twice gives the same entries, not duplicates.
        /// </summary>
        public void Parse()
        {
            MessageParser2.ParseLines(this.entries.h, this.text);
        }

        /// <summary>
        /// Returns "" for a null or empty line and for a continuation line starting with a space or
        /// tab. Otherwise it returns the text before the first colon, or the whole line when there
        /// is no colon: "Subject: hi" gives "Subject".
        /// </summary>
        internal static string ExtractName(string line)
        {
            string result;
            if (line == null || EncodeStream.GetStringLength<string>(line, 191, 136) == 0 || IsSpaceOrTab(DotStuffedReader.CharAt<string>(line, 0, 'ĸ', 296)))
            {
                result = "";
            }
            else
            {
                int index = SocketSupport.IndexOfChar<string>(line, ':', 185, 255);
                if (index == -1)
                {
                    index = EncodeStream.GetStringLength<string>(line, 946, 901);
                }
                result = EncodingHelper.Substring(line, 0, index);
            }
            return result;
        }

        /// <summary>
        /// Prefers the text after ": ", then the text after a bare colon, and otherwise gives "".
        /// "Subject: hi" gives "hi" and "X:y" gives "y". A continuation line is returned whole,
        /// leading whitespace included.
        /// </summary>
        internal static string ExtractValue(string line)
        {
            string result;
            if (line == null || EncodeStream.GetStringLength<string>(line, 71, 112) == 0 || IsSpaceOrTab(DotStuffedReader.CharAt<string>(line, 0, ']', 77)))
            {
                result = EncodingHelper.SubstringFrom(line, 0);
            }
            else
            {
                int index = ConnectionHandlerBase2.FindTextIndex<string, string>(line, ": ", 719, 679);
                if (index != -1)
                {
                    result = EncodingHelper.SubstringFrom(line, index + 2);
                }
                else
                {
                    index = SocketSupport.IndexOfChar<string>(line, ':', 381, 315);
                    result = index == -1 ? "" : EncodingHelper.SubstringFrom(line, index + 1);
                }
            }
            return result;
        }

        public static void ParseLines(ElementList list, string source)
        {
            ListClearer.ClearList<System.Collections.ArrayList>(list, 'ɴ', 'ȧ');
            if (source != null && EncodeStream.GetStringLength<string>(source, 885, 834) != 0)
            {
                int position = 0;
                while (position < source.Length)
                {
                    string line = "";
                    // Collects one logical line from the physical lines up to each CRLF. While the
                    // following line starts with a space or tab, the CRLF is kept and that line is
                    // joined. Text after the last CRLF is taken up to the end of source. Example:
                    // "A: 1", CRLF, " 2", CRLF, "B:3" gives "A: 1", CRLF, " 2" and then "B:3".
                    while (position < EncodeStream.GetStringLength<string>(source, 174, 153))
                    {
                        int end = EventSinkBase6.FindIndexOf<string, string>(source, "\r\n", position, 482, 'ƚ');
                        if (end == -1)
                        {
                            int start = position;
                            position = EncodeStream.GetStringLength<string>(source, 921, 942);
                            line = PathAndCryptoSupport.JoinPaths<string, string>(line, EncodingHelper.SubstringFrom(source, start), 722, 757);
                            break;
                        }
                        line = PathAndCryptoSupport.JoinPaths<string, string>(line, EncodingHelper.Substring(source, position, end), 738, 709);
                        position = end + 2;
                        if (!(position != EncodeStream.GetStringLength<string>(source, 43, 28) && IsSpaceOrTab(DotStuffedReader.CharAt<string>(source, position, ']', 77))))
                        {
                            break;
                        }
                        line = PathAndCryptoSupport.JoinPaths<string, string>(line, "\r\n", 552, 527);
                    }
                    // A blank line yields an empty logical line and is skipped; position has
                    // already moved past it, so the loop still advances.
                    if (EncodeStream.GetStringLength<string>(line, 762, 717) == 0)
                    {
                        continue;
                    }
                    int colon = 0;
                    bool quoted = false;
                    // Finds the first colon outside double quotes by toggling quoted at each
                    // quote, so a name written as "a:b" in quotes stays whole.
                    while (colon < EncodeStream.GetStringLength<string>(line, 199, 240))
                    {
                        char current = DotStuffedReader.CharAt<string>(line, colon, '\u009F', 143);
                        if (current == '"')
                        {
                            quoted = !quoted;
                        }
                        if (current == ':' && !quoted)
                        {
                            break;
                        }
                        colon++;
                    }
                    // A line with no unquoted colon produces no entry.
                    if (!(colon < EncodeStream.GetStringLength<string>(line, 328, 383)))
                    {
                        continue;
                    }
                    // colon++ steps past the colon once the name is cut, and the loop below then
                    // skips the spaces and tabs before the value.
                    string name = EnumParser.TrimText<string>(EncodingHelper.Substring(line, 0, colon++), 532, 542);
                    while (colon < EncodeStream.GetStringLength<string>(line, 286, 297) && IsSpaceOrTab(line[colon]))
                    {
                        colon++;
                    }
                    // Trim removes whitespace only at the two ends of the value, so a CRLF inside
                    // a folded value stays.
                    string value = EncodingHelper.SubstringFrom(line, colon).Trim();
                    // An empty name appends the value to the previous entry, if there is one.
                    if (name.Length == 0 && list.Count > 0)
                    {
                        ((TextAccumulator2)list.GetLast()).AppendWord(value);
                    }
                    else
                    {
                        list.AddItem(new TextAccumulator2(name, value));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the entries in list order. The label step runs only for entries whose
        /// GetFrameworkLabel is non-empty. For every entry, ConcatStrings is then called with the
        /// result, a space, the entry's GetBuffer value and CRLF.
        /// </summary>
        public static string JoinHeaders(ElementList list)
        {
            string result = "";
            for (int i = 0; i < list.GetCount(); i++)
            {
                TextAccumulator2 entry = (TextAccumulator2)list.GetAt(i);
                if (EncodeStream.GetStringLength<string>(entry.GetFrameworkLabel(), 672, 663) > 0)
                {
                    result = TransferPump.ReplaceText<string, string, string>(result, entry.GetFrameworkLabel(), ":", 'Ɔ', 'ƍ');
                }
                result = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(result, " ", entry.GetBuffer(), "\r\n", 'Ɂ', 613);
            }
            return result;
        }

        /// <summary>
        /// Compares with TextAccumulator2.Matches and reports whether any entry matches. FindEntry
        /// returns the first such entry, or null when none matches or list is null.
        /// </summary>
        public static bool ContainsName(ElementList list, string name)
        {
            for (int i = 0; i < list.GetCount(); i++)
            {
                TextAccumulator2 entry = (TextAccumulator2)list.GetAt(i);
                if (entry.Matches(name))
                {
                    return true;
                }
            }
            return false;
        }

        public static TextAccumulator2 FindEntry(ElementList list, string name)
        {
            if (list == null)
            {
                return null;
            }
            for (int i = 0; i < list.GetCount(); i++)
            {
                TextAccumulator2 entry = (TextAccumulator2)list.GetAt(i);
                if (entry.Matches(name))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns "" both when no entry matches and when the matching value is empty, so the two
        /// cases look the same here; FindEntry tells them apart.
        /// </summary>
        public static string FindValue(ElementList list, string name)
        {
            TextAccumulator2 entry = MessageParser2.FindEntry(list, name);
            string result;
            if (entry != null)
            {
                result = entry.GetBuffer();
            }
            else
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Unfolds lines: a CRLF followed by a space or tab is dropped and the whitespace kept,
        /// while other CRLFs stay, except one at the very end. Example: "A", CRLF, " B", CRLF, "C",
        /// CRLF gives "A B", CRLF, "C".
        /// </summary>
        public static string NormalizeLines(string source)
        {
            string result = "";
            int position = 0;
            while (position < source.Length)
            {
                int end = EventSinkBase6.FindIndexOf<string, string>(source, "\r\n", position, 5, '}');
                if (end < 0)
                {
                    result = PathAndCryptoSupport.JoinPaths<string, string>(result, EncodingHelper.SubstringFrom(source, position), 207, 232);
                    position = EncodeStream.GetStringLength<string>(source, 847, 888);
                }
                else
                {
                    result = PathAndCryptoSupport.JoinPaths<string, string>(result, EncodingHelper.Substring(source, position, end), 294, 257);
                    position = end + 2;
                    if (!(position >= EncodeStream.GetStringLength<string>(source, 973, 1018) || IsSpaceOrTab(DotStuffedReader.CharAt<string>(source, position, 'ȼ', 556))))
                    {
                        result = result + "\r\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns parameter.Value as stored, and the constraint limits T0 to DbParameter types.
        /// </summary>
        internal static object ReadParameter<T0>(T0 parameter, char marker, char check)
            where T0 : System.Data.Common.DbParameter
        {
            return parameter.Value;
        }
    }
}
