/*
 * Splits a string of name=value entries into an ObjectList of NameValuePair items, then rejoins
 * and decodes the values of entries whose names end in "*0*". ParsePairs scans the characters with
 * a two-state loop and uses Extract to trim each name and value and strip surrounding quotes;
 * ParseList is ParsePairs with ';' as the separator. A second pass joins each "*0*" entry with its
 * numbered continuation entries, removes those entries, and rebuilds the value through a
 * ByteBuffer set to the charset written in it. ContainsName and GetValueByName look entries up
 * with MatchesName, which ignores case.
 */
using System.Collections;

namespace SyleNia
{
    sealed class NameValuePair
    {
        /// <summary>
        /// Holds the name in First and the value in Second; the setters overwrite these in place.
        /// </summary>
        private SetOfValues.StringPair pair;

        /// <summary>
        /// Narrows the range [start, end) by dropping leading and trailing characters that
        /// ConnectionHelper.IsSeparator accepts, then at most one double quote at each end. If
        /// trimming empties the range, start equals end and an empty string is returned.
        /// </summary>
        private static string Extract(char[] chars, int start, int end, bool trim, bool unquote)
        {
            if (trim)
            {
                while (start < chars.Length && ConnectionHelper.IsSeparator(chars[start], '\u031F', 835))
                {
                    start++;
                }
                while (end > start && ConnectionHelper.IsSeparator(chars[end - 1], '\u0215', 585))
                {
                    end--;
                }
            }
            if (unquote)
            {
                if (start < end && chars[start] == '"')
                {
                    start++;
                }
                if (start < end && chars[end - 1] == '"')
                {
                    end--;
                }
            }
            return new string(chars, start, end - start);
        }

        public static ObjectList ParseList(string text)
        {
            return ParsePairs(text, ';');
        }

        public static ObjectList ParsePairs(string text, char separator)
        {
            ObjectList list = new ObjectList();
            // State 0 reads a name up to '='; state 1 reads a value up to an unquoted separator.
            int state = 0;
            int start = 0;
            string name = "";
            string value = "";
            bool quoted = false;
            char[] chars = new char[0];
            // A null or empty text leaves chars empty, so the loop is skipped and an empty list is
            // returned.
            if (!(text == null || !(CharReader.GetStringLength<string>(text, 989, '\u039C') > 0)))
            {
                chars = ZipOutputStream.ToCharArray2<string>(text, '\u031C', 875);
            }
            int index;
            for (index = 0; index < chars.Length; index++)
            {
                char ch = chars[index];
                switch (state)
                {
                    case 0:
                        // Text after the last separator that never reaches an '=' stays in state 0
                        // and is dropped, so "a=1;b" yields only a.
                        if (ch == '=')
                        {
                            name = Extract(chars, start, index, true, false);
                            start = index + 1;
                            state = 1;
                        }
                        break;
                    case 1:
                        // quoted flips on each '"', so a separator inside quotes, as in a="x;y",
                        // stays part of the value.
                        if (ch == '"')
                        {
                            quoted = !quoted;
                        }
                        else if (ch == separator && !quoted)
                        {
                            value = Extract(chars, start, index, true, true);
                            list.AddItem(new NameValuePair(name, value));
                            start = index + 1;
                            state = 0;
                        }
                        break;
                }
            }
            // The last value has no separator after it, so it is added here, ending at
            // chars.Length.
            if (state == 1)
            {
                value = Extract(chars, start, index, true, true);
                list.AddItem(new NameValuePair(name, value));
            }
            for (int current = 0; current < list.GetCount(); current++)
            {
                NameValuePair item = (NameValuePair)list.GetItem(current);
                // Only names ending in "*0*" start a rebuild; every other entry keeps its parsed
                // value.
                if (!Rc4Stubs.EndsWithValue<string, string>(item.GetName(), "*0*", 263, 345))
                {
                    continue;
                }
                name = item.GetName();
                // Cuts the three characters "*0*", so "title*0*" becomes "title".
                name = TextCodec.Slice(name, 0, CharReader.GetStringLength<string>(name, 787, '\u0352') - 3);
                value = item.GetValue();
                int part = 1;
                // On each match the continuation is joined onto value and removed, and the scan
                // restarts at other = -1, so title*1* and title*2* are found in either list order.
                // current is moved back when an earlier entry is removed, so it keeps pointing at
                // item. The loop ends once no entry is named name*part*.
                for (int other = 0; other < list.GetCount(); other++)
                {
                    NameValuePair continuation = (NameValuePair)list.GetItem(other);
                    object[] parts = new object[] { name, "*", part, "*" };
                    if (continuation.MatchesName(ClientHelpers.JoinObjects(parts, 1013, 923)))
                    {
                        value = DsaKeyBase.JoinStrings<string, string>(value, continuation.GetValue(), 128, '\u00B4');
                        TarEntry.RemoveItem<ArrayList, object>(list, other, '\u019D', '\u01FE');
                        if (other < current)
                        {
                            current--;
                        }
                        part++;
                        other = -1;
                    }
                }
                // The charset is the text before the first apostrophe, and the bytes come from the
                // text after the second; anything between the two apostrophes is not used.
                int first = IndexOfCharFrom.y<string>(value, '\'', 0, '\u03AE', 916);
                int second = IndexOfCharFrom.y<string>(value, '\'', first + 1, '\u0247', 637);
                string charset = TextCodec.Slice(value, 0, first);
                byte[] encoded = (byte[])ByteArrayHelper.xR(TextCodec.SubstringFrom(value, second + 1));
                ByteBuffer buffer = new ByteBuffer();
                buffer.WithEncoding(charset);
                int position = 0;
                while (position < encoded.Length)
                {
                    byte current_byte = encoded[position++];
                    // Byte 37 is '%'; it is replaced by DigestComputer.y read at the following
                    // position, and position then skips those two bytes.
                    if (current_byte == 37)
                    {
                        current_byte = DigestComputer.y(encoded, position);
                        position += 2;
                    }
                    buffer.AppendInt(current_byte);
                }
                // The entry keeps its place in the list but now has the base name and the decoded
                // text.
                item.SetName(name);
                item.SetValue(buffer.GetText());
            }
            return list;
        }

        public static bool ContainsName(ObjectList list, string name)
        {
            for (int index = 0; index < list.GetCount(); index++)
            {
                NameValuePair item = (NameValuePair)list.GetItem(index);
                if (item.MatchesName(name))
                {
                    return true;
                }
            }
            return false;
        }

        public static string GetValueByName(ObjectList list, string name)
        {
            for (int index = 0; index < list.GetCount(); index++)
            {
                NameValuePair item = (NameValuePair)list.GetItem(index);
                if (item.MatchesName(name))
                {
                    return item.GetValue();
                }
            }
            // A missing name yields an empty string, not null, so it looks the same as an empty
            // value; ContainsName tells the two apart.
            return "";
        }

        public NameValuePair(string name, string value)
        {
            pair.First = name;
            pair.Second = value;
        }

        public void SetName(string name)
        {
            pair.First = name;
        }

        public string GetName()
        {
            return pair.First;
        }

        public void SetValue(string value)
        {
            pair.Second = value;
        }

        public string GetValue()
        {
            return pair.Second;
        }

        public bool MatchesName(string name)
        {
            // Case is ignored, so a lookup for "Charset" matches an entry named "charset".
            return TextCodec.EqualsIgnoreCase(name, pair.First);
        }

        public override string ToString()
        {
            // The value is always written inside double quotes, as name="value".
            return SafeBagCodec.ConcatStrings<string, string, string, string>(pair.First, "=\"", pair.Second, "\"", '\u023A', '\u0261');
        }

        internal sealed class SessionState
        {
            internal ByteStream Session;
            internal bool IsReady;
            internal SessionState()
            {
            }
        }
    }
}
