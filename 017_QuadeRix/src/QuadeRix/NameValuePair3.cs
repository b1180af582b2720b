/*
 * Splits a delimited list of name=value parameters into NameValuePair3 items held in an
 * UntypedList, then merges numbered continuation parts and decodes a
 * charset'language'percent-encoded value form. ParseKeyValues scans characters with a two-state
 * loop, trimming and unquoting each piece through TrimRange. A second pass rewrites each pair
 * whose name ends in "*0*" in place. ContainsKey and FindValue then search the finished list with
 * MatchesKey.
 */
using System;
using System.Text;



namespace QuadeRix
{
    /// <summary>
    /// Summary description for NameValue.
    /// </summary>
    internal sealed class NameValuePair3
    {
        private string name = "";
        private string value = "";
        #region SetGet


        public NameValuePair3(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public void SetKey(string value)
        {
            this.name = value;
        }

        public string GetKey()
        {
            return this.name;
        }

        public void SetValue(string value)
        {
            this.value = value;
        }

        public string GetValue()
        {
            return this.value;
        }

        #endregion

        #region Matching

        /// <summary>
        /// The comparison goes through TextCodec.EqualsIgnoreCase. Lookups and continuation
        /// matching all go through this method.
        /// </summary>
        public bool MatchesKey(string name)
        {
            bool bl;
            bl = TextCodec.EqualsIgnoreCase(name, this.name);
            return bl;
        }

        #endregion


        public override string ToString()
        {
            return this.name + '=' + '"' + this.value + '"';
        }

        #region utilities

        private const int StateName = 0, StateValue = 1;


        /// <summary>
        /// Cuts chars[pS..pF) into a string. Optionally it trims spaces, then drops at most one
        /// leading and one trailing quote, each on its own. For example, ' "ab" ' becomes ab.
        /// </summary>
        private static string TrimRange(char[] chars, int pS, int pF, bool tria, bool unq)
        {
            if (tria)
            {
                while (pS < chars.Length && chars[pS] == ' ') pS++;
                while (pF > pS && chars[pF-1] == ' ') pF--;
            }
            if (unq)
            {
                if (pS < pF && chars[pS] == '\"') pS++;
                if (pS < pF && chars[pF-1] == '\"') pF--;
            }

            return new string(chars, pS, pF-pS);
        }


        public static UntypedList ParseList(string s)
        {
            UntypedList list = NameValuePair3.ParseKeyValues(s, ';');
            return list;
        }


        public static UntypedList ParseKeyValues(string s, char delim)
        {
            UntypedList l = new UntypedList();

            // State 0 reads a name and state 1 reads a value. s0 marks where the current piece
            // starts.
            int state = 0;
            int s0 = 0;
            int k = 0;
            string name = "";
            string value = "";
            bool inQuote = false;

            char[] chars = new char[0];

            if (s != null && s.Length > 0) chars = s.ToCharArray();

            s0 = k = 0;
            while (k < chars.Length)
            {
                char ch = chars[k];
                switch (state)
                {
                    case 0: // scanning name
                        // In state 0 only '=' ends a name, so a delimiter before any '=' stays
                        // part of the name. A trailing name with no '=' is never pushed.
                        if (ch == '=') // end of name encountered...
                        {
                            name = TrimRange(chars, s0, k, true, false);
                            s0 = k + 1; // start of value...
                            state = 1;
                        }
                        break;
                    
                    case 1:  // scanning value
                        // Quotes only switch delimiter handling. They stay in the text until
                        // TrimRange strips the outer pair.
                        if (ch == '\"') // toggle quote status not testing special cases like \"
                        {
                            inQuote = !inQuote;
                        }
                        else if (ch == delim && !inQuote) // delimiter encountered... (but not in a quoted string)
                        {
                            value = TrimRange(chars, s0, k, true, true);
                            l.Push(new NameValuePair3(name, value));
                            s0 = k + 1; // start of next name...
                            state = 0;
                        }
                        break;
                }
                k++;
            }
            // The last value has no closing delimiter, so it is flushed here. An input ending
            // right after '=' yields an empty value.
            if (state == 1) // if not finished naturally... (last value)
            {
                value = TrimRange(chars, s0, k, true, true);
                l.Push(new NameValuePair3(name, value));
            }

            int n;
            for (n = 0; n < l.CountItems(); n++)
            {
                NameValuePair3 nvi = (NameValuePair3) l.GetAt(n);
                string nam = nvi.GetKey();
                string val;

                // Given "t*0*=us-ascii'en'%41b; t*1*=c", the parts join to "us-ascii'en'%41bc",
                // which decodes to "Abc" under name t.
                if (nam.EndsWith("*0*", StringComparison.Ordinal))
                {

                    nam = nam.Substring(0, nam.Length-3);
                    val = nvi.GetValue();

                    int k2 = 1;

                    // Parts are taken in list order, and each match must carry the next number k2.
                    // The outer index k is reused here as a scratch counter.
                    for (k = 0; k < l.CountItems(); k++)
                    {
                        NameValuePair3 nv = (NameValuePair3) l.GetAt(k);
                        if (nv.MatchesKey(string.Concat(new object[] {nam, "*", k2, "*"})))
                        {

                            val = val + nv.GetValue();

                            // When a part is removed before the current pair, n is shifted down so
                            // it still points at nvi. k-- rechecks the slot that moved down.
                            l.RemoveAt(k);
                            if (k < n) n--;
                            k--;
                            k2++;

                        }
                    }

                    int delimPos = val.IndexOf('\'');
                    int delim2Pos = delimPos < 0 ? -1 : val.IndexOf('\'', delimPos+1);

                    // Without two apostrophes the joined text is kept as it is, and only the "*0*"
                    // suffix is removed.
                    if (delim2Pos < 0)
                    {
                        nvi.SetKey(nam);
                        nvi.SetValue(val);
                        continue;
                    }

                    string charset = val.Substring(0, delimPos);
                    string lang = val.Substring(delimPos+1, delim2Pos-delimPos-1);

                    // The text after the second apostrophe is turned back into bytes, so that the
                    // %XX escapes can be rebuilt as raw bytes before the charset decode.
                    byte[] ba = DataCodec.EncodeAsciiOrLatin1(val.Substring(delim2Pos+1));

                    ByteBuffer6 buffer = new ByteBuffer6();
                    buffer.SetEncoding(charset);

                    int n2 = 0;

                    while (n2 < ba.Length)
                    {
                        byte c = ba[n2++];
                        // 37 is '%'. The escape is used only when two hex digits follow. Otherwise
                        // the '%' byte is copied as it is.
                        if (c == 37 && n2 + 1 < ba.Length && Uri.IsHexDigit((char) ba[n2]) && Uri.IsHexDigit((char) ba[n2+1])) // percent-encoded hex
                        {
                            c = Convert.ToByte(Encoding.ASCII.GetString(ba, n2, 2), 16);
                            n2 += 2;
                        }
                        buffer.AppendInt(c);
                    }

                    nvi.SetKey(nam);
                    nvi.SetValue(buffer.DecodeText());
                }
            }


            return l;
        }



        public static bool ContainsKey(UntypedList nvl, string name)
        {
            int i;
            for (i = 0; i < nvl.CountItems(); i++)
            {
                NameValuePair3 nv = (NameValuePair3) nvl.GetAt(i);
                if (nv.MatchesKey(name)) return true;
            }
            return false;
        }



        /// <summary>
        /// Returns the first match, or "" when none matches. ContainsKey tells a missing name apart
        /// from an empty value.
        /// </summary>
        public static string FindValue(UntypedList nvl, string name)
        {
            int i;
            for (i = 0; i < nvl.CountItems(); i++)
            {
                NameValuePair3 nv = (NameValuePair3) nvl.GetAt(i);
                if (nv.MatchesKey(name)) return nv.GetValue();
            }
            return "";
        }




        #endregion

    }
}
