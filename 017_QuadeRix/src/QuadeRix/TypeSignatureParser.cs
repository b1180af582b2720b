/*
 * Splits a list of entries separated by ',' or ';' into a display name and an address. An entry is
 * either a bare address or a name followed by an address in angle brackets, and double quotes may
 * hide commas inside the name. ParseNext is called repeatedly and leaves each result in the fields
 * that GetBaseName and GetArgument read. ReplaceEntries uses it to swap the entries of an
 * ElementList whose GetCount equals a given value for freshly parsed ones, and JoinNames formats
 * such entries back into one comma-separated string.
 */
namespace QuadeRix
{
    using System.Collections;

    internal sealed class TypeSignatureParser
    {
        private const int StateStart = 0;
        private const int StateName = 1;
        private const int StateAddress = 2;
        /// <summary>
        /// Index of the next character to read; it persists between ParseNext calls, so each call
        /// resumes after the previous entry's separator.
        /// </summary>
        private int position;
        private string address;
        private string displayName;
        private CryptoSettings.ScanState scanState;

        public static void ReplaceEntries(ElementList a, string b, int c)
        {
            int d = a.GetCount() - 1;

            // Walks backwards so that RemoveAtIndex does not shift items not yet visited.
            while (d >= 0)
            {
                if (((DisplayText) a.GetItem(d)).GetCount() == c)
                {
                    a.RemoveAtIndex(d);
                }

                d--;
            }

            var parser = new TypeSignatureParser(b);
            while (parser.ParseNext())
            {
                SessionHandler.CollectState<ArrayList, object>(a, new DisplayText(parser.GetBaseName(), parser.GetArgument(), "", c), 301, 328);
            }
        }

        public static string JoinNames(ElementList a, int b)
        {
            TextBuffer3 c = new TextBuffer3();
            for (int d = 0; d < a.GetCount(); d++)
            {
                DisplayText f = (DisplayText) a.GetAt(d);
                if (f.GetCount() == b)
                {
                    if ((c.Capacity != 0))
                    {
                        c.AppendString(", ");
                    }

                    c.AppendString(f.BuildDisplay());
                }
            }

            return c.ToText();
        }

        internal TypeSignatureParser(string a)
        {
            this.scanState = new CryptoSettings.ScanState();
            this.scanState.State = 0;
            this.position = 0;
            this.scanState.Length = 0;
            this.scanState.Chars = (char[]) null;
            this.address = "";
            this.displayName = "";
            this.scanState.Chars = (char[]) ConfigKeys5.ConvertToChars<string>(a, 552, 581);
            // Cached as the end bound for ParseNext.
            this.scanState.Length = this.scanState.Chars.Length;
        }

        public bool ParseNext()
        {

            // Returns false once every character is consumed, and at once for empty input.
            if (this.position == this.scanState.Length)
            {
                return false;
            }

            this.displayName = this.address = "";
            // a and b mark the start and exclusive end of the span being collected; c is true
            // while inside double quotes.
            int a = this.position;
            int b = this.position;
            bool c = false;


            while (this.position < this.scanState.Length)
            {
                char d = this.scanState.Chars[this.position++];

                if (SignerInfoParser.IsDelimiter(d, 864, 781))
                {
                    continue;
                }

                if (this.scanState.State == TypeSignatureParser.StateStart)
                {
                    // Separators before an entry are skipped, so ",,x" yields a single entry.
                    if ((d == ',' || d == ';'))
                    {
                        continue;
                    }

                    a = this.position - 1;
                    this.scanState.State = TypeSignatureParser.StateName;
                }

                if (this.scanState.State == TypeSignatureParser.StateName)
                {
                    // For "Bo"<x>, the name span 0..4 is trimmed of its quotes to "Bo", and the
                    // address collection starts at the '<'.
                    if (d == '<' && b > a && !c)
                    {
                        if ((this.scanState.Chars[a] == '"'))
                        {
                            a++;
                        }

                        if ((this.scanState.Chars[b - 1] == '"'))
                        {
                            b--;
                        }

                        this.displayName = new string(this.scanState.Chars, a, b - a);
                        a = this.position - 1;
                        this.scanState.State = TypeSignatureParser.StateAddress;
                    }
                    else if (!SignerInfoParser.IsDelimiter(d, 371, 286))
                    {
                        if (d == '"')
                        {
                            c = !c;
                        }

                        // A comma ends the entry only outside quotes, a semicolon always; for
                        // "a@b,c" the address is "a@b" and the name stays empty.
                        if (((!c && d == ',') || d == ';'))
                        {
                            if ((this.scanState.Chars[a] == '<'))
                            {
                                a++;
                            }

                            if ((this.scanState.Chars[b - 1] == '>'))
                            {
                                b--;
                            }

                            this.address = new string(this.scanState.Chars, a, b - a);
                            this.scanState.State = TypeSignatureParser.StateStart;
                            return true;
                        }

                        // A backslash inside quotes skips the following character, so an escaped
                        // quote does not toggle c.
                        if ((d == '\\' && c && this.position < this.scanState.Length))
                        {
                            this.position++;
                        }
                    }

                    b = this.position;
                }
                else if (this.scanState.State == TypeSignatureParser.StateAddress)
                {
                    if (!SignerInfoParser.IsDelimiter(d, 506, 407) && (d == ',' || d == ';'))
                    {
                        if ((this.scanState.Chars[a] == '<'))
                        {
                            a++;
                        }

                        if ((this.scanState.Chars[b - 1] == '>'))
                        {
                            b--;
                        }

                        this.address = new string(this.scanState.Chars, a, b - a);
                        this.scanState.State = TypeSignatureParser.StateStart;
                        return true;
                    }

                    b = this.position;
                }
            }

            // Handles a last entry with no trailing separator; in the "Bo"<x> case the span 4..7
            // is trimmed to "x". When the trimmed span is empty, as for "<>", the call returns
            // false.
            if ((a != b))
            {
                if ((this.scanState.Chars[a] == '<'))
                {
                    a++;
                }

                if ((this.scanState.Chars[b - 1] == '>'))
                {
                    b--;
                }

                this.address = new string(this.scanState.Chars, a, b - a);
            }

            return (a != b);
        }

        public string GetArgument()
        {
            return (string) this.address;
        }

        public string GetBaseName()
        {
            return (string) this.displayName;
        }
    }
}
