/*
 * Splits a block of CRLF-separated header text into name/value entries, stored as RemoteEndpoint
 * objects in an UntypedList, and reads, searches and serialises such lists. An instance keeps the
 * raw text in source and the parsed entries in headers. SetSource only stores text, so Parse must
 * follow before Count, GetName or GetValue reflect it. The static ParseHeaders does the real work:
 * it joins folded continuation lines, drops blank and colon-less lines, and trims names and
 * values. The other static helpers take any such list, so they work the same on lists built
 * elsewhere.
 */
using System;

namespace QuadeRix
{
	internal sealed class HeaderParser
	{
        private UntypedList headers;
        /// <summary>
        /// Only Value is used; it holds the raw text that Parse reads.
        /// </summary>
        private CDataMySqlProvider.ProviderInfo source;

        private static bool IsSpaceOrTab(char c)
        {
            return c == ' ' || c == '\t';
        }

        internal HeaderParser()
        {
            source = new CDataMySqlProvider.ProviderInfo();
            source.Value = "";
            headers = new UntypedList();
        }

        internal HeaderParser(string text)
        {
            source = new CDataMySqlProvider.ProviderInfo();
            source.Value = "";
            headers = new UntypedList();
            SetSource(text);
            Parse();
        }

        /// <summary>
        /// Stores text only; the entries keep their old values until Parse runs again.
        /// </summary>
        public void SetSource(string text)
        {
            source.Value = text;
        }

        public int Count()
        {
            return headers.CountItems();
        }

        public string GetName(int index)
        {
            return ((RemoteEndpoint)headers.GetAt(index)).GetFirstChild();
        }

        public string GetValue(int index)
        {
            return ((RemoteEndpoint)headers.GetAt(index)).GetLabel();
        }

        public void Parse()
        {
            ParseHeaders(headers, source.Value);
        }

        internal static string GetHeaderName(string header)
        {
            // A line starting with a space or tab continues the previous header, so it has no name
            // of its own.
            if (header == null || EncodeStream.GetStringLength<string>(header, 72, 127) == 0 || IsSpaceOrTab(DotStuffedReader.CharAt<string>(header, 0, '\u034F', 863)))
            {
                return "";
            }
            int colon = SocketSupport.IndexOfChar<string>(header, ':', 99, 37);
            if (colon == -1)
            {
                // With no colon, the end index comes from the same length helper as the emptiness
                // check, so the name is the whole line.
                colon = EncodeStream.GetStringLength<string>(header, 566, 513);
            }
            return TextCodec.Substring(header, 0, colon);
        }

        internal static string GetHeaderValue(string header)
        {
            if (header == null || EncodeStream.GetStringLength<string>(header, 121, 78) == 0 || IsSpaceOrTab(DotStuffedReader.CharAt<string>(header, 0, '͋', 859)))
            {
                return TextCodec.TailOfString(header, 0);
            }
            // ": " is tried first and nothing is trimmed: for "Host:  a" it is found at 4, and the
            // tail from 6 is " a".
            int index = ConnectionHandlerBase2.FindTextIndex<string, string>(header, ": ", 738, 650);
            if (index != -1)
            {
                return TextCodec.TailOfString(header, index + 2);
            }
            // Without ": " a bare ':' is skipped instead; with no colon at all the value is "".
            index = SocketSupport.IndexOfChar<string>(header, ':', 498, 436);
            return index == -1 ? "" : TextCodec.TailOfString(header, index + 1);
        }

        public static void ParseHeaders(UntypedList list, string text)
        {
            // The target is emptied first, so a repeat call replaces the entries rather than
            // adding to them.
            ListClearer.ClearList<System.Collections.ArrayList>(list, '\u001C', 'O');
            if (text == null || EncodeStream.GetStringLength<string>(text, 995, 980) == 0)
            {
                return;
            }
            int pos = 0;
            while (pos < text.Length)
            {
                string header = "";
                while (pos < EncodeStream.GetStringLength<string>(text, 158, 169))
                {
                    int lineEnd = EventSinkBase6.FindIndexOf<string, string>(text, "\r\n", pos, 97, '\u0019');
                    if (lineEnd == -1)
                    {
                        int start = pos;
                        pos = EncodeStream.GetStringLength<string>(text, 567, 512);
                        header = PathAndCryptoSupport.JoinPaths<string, string>(header, TextCodec.TailOfString(text, start), 366, 329);
                        break;
                    }
                    header = PathAndCryptoSupport.JoinPaths<string, string>(header, TextCodec.Substring(text, pos, lineEnd), 667, 700);
                    pos = lineEnd + 2;
                    // A header ends at the end of the text or when the next line doesn't start
                    // with a space or tab; e.g. "A: 1\r\n b\r\nC: 2" gives "A: 1\r\n b" and then
                    // "C: 2".
                    if (pos == EncodeStream.GetStringLength<string>(text, 788, 803) || !IsSpaceOrTab(DotStuffedReader.CharAt<string>(text, pos, 'Ϟ', 974)))
                    {
                        break;
                    }
                    // Folded lines stay joined by CRLF, and the continuation line keeps its
                    // leading whitespace.
                    header = PathAndCryptoSupport.JoinPaths<string, string>(header, "\r\n", 912, 951);
                }
                // Blank lines give an empty header; pos has already advanced, so skipping them
                // can't loop forever.
                if (EncodeStream.GetStringLength<string>(header, 1019, 972) == 0)
                {
                    continue;
                }
                int colon = SocketSupport.IndexOfChar<string>(header, ':', 169, 239);
                if (colon < 0)
                {
                    continue;
                }
                // colon++ steps past the ':' after the name is cut off.
                string name = EnumParser.TrimText<string>(TextCodec.Substring(header, 0, colon++), 98, 104);
                while (colon < EncodeStream.GetStringLength<string>(header, 145, 166) && IsSpaceOrTab(DotStuffedReader.CharAt<string>(header, colon, 'ɬ', 636)))
                {
                    colon++;
                }
                // Trim touches only the ends, so the value from the example above is "1\r\n b".
                string value = TextCodec.TailOfString(header, colon).Trim();
                // An empty name, as in ": more", hands its value to AppendLabel on the entry that
                // list.Pop() returns, instead of adding a new entry.
                if (name.Length == 0 && list.Count > 0)
                {
                    ((RemoteEndpoint)list.Pop()).AppendLabel(value);
                }
                else
                {
                    list.Push(new RemoteEndpoint(name, value));
                }
            }
        }

        public static string ToHeaderString(UntypedList list)
        {
            string result = "";
            for (int i = 0; i < list.CountItems(); i++)
            {
                RemoteEndpoint header = (RemoteEndpoint)list.GetAt(i);
                // An entry with an empty name skips the step that passes its name and ':'; every
                // entry then passes ' ', its label and CRLF along with result.
                if (EncodeStream.GetStringLength<string>(header.GetFirstChild(), 580, 627) > 0)
                {
                    result = TransferPump.ReplaceText<string, string, string>(result, header.GetFirstChild(), ":", 'ƺ', 'Ʊ');
                }
                result = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(result, " ", header.GetLabel(), "\r\n", 'ɣ', 583);
            }
            return result;
        }

        public static bool ContainsHeader(UntypedList list, string name)
        {
            for (int i = 0; i < list.CountItems(); i++)
            {
                RemoteEndpoint header = (RemoteEndpoint)list.GetAt(i);
                if (header.MatchesAddress(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first match in list order wins; a null list or no match gives null.
        /// </summary>
        public static RemoteEndpoint FindHeader(UntypedList list, string name)
        {
            if (list == null)
            {
                return null;
            }
            for (int i = 0; i < list.CountItems(); i++)
            {
                RemoteEndpoint header = (RemoteEndpoint)list.GetAt(i);
                if (header.MatchesAddress(name))
                {
                    return header;
                }
            }
            return null;
        }

        public static string GetValueByName(UntypedList list, string name)
        {
            RemoteEndpoint header = FindHeader(list, name);
            // "" comes back both for no match and for a match with an empty label.
            return header != null ? header.GetLabel() : "";
        }
	}
}
