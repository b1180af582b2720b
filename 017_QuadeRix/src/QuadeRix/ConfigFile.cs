/*
 * Holds one configuration section as an ordered list of lines: ParseLine builds it one input line
 * at a time, then HasKey, GetValue, FindValues and SetValue read or edit it, and Serialize writes
 * it back. The keyIndex table maps each key to the position of its line in the list, so every
 * insertion or removal in SetValue must keep those positions in step. Blank and comment lines are
 * kept for output but are never put in the index.
 */
using System;
using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Reads configuration text line by line and keeps it as a list of ConfigLine entries.
    /// Key/value lines are indexed by their lower-case key so that they can be looked up,
    /// changed or removed, and the whole list can be written back as text.
    /// </summary>
    internal sealed class ConfigFile
    {
        /// <summary>
        /// Written as a bracketed header by Serialize; null or empty means no header line.
        /// </summary>
        private string sectionName = null;
        private TypedList<ConfigLine> lines = null;
        /// <summary>
        /// Its PathCounts table maps a key to the index of its key/value line in lines; ParseLine
        /// and SetValue keep it current.
        /// </summary>
        private MelmeTro.SftpportOps.RemoveDirectory.PathCountHolder keyIndex = new MelmeTro.SftpportOps.RemoveDirectory.PathCountHolder();

        public ConfigFile(string c)
        {
            this.keyIndex.PathCounts = new TypedTable<string, int>();
            this.lines = new TypedList<ConfigLine>();
            this.sectionName = c;
        }

        public string GetText()
        {
            return this.sectionName;
        }

        /// <summary>
        /// Collects the keys, not the values, of key/value lines that pass the pattern test; a null
        /// or empty pattern passes every key line.
        /// </summary>
        public TypedList<string> FindValues(string c)
        {
            TypedList<string> result = new TypedList<string>();
            ConfigLine line;
            int index;

            for (index = 0; index < lines.CountItems(); index++)
            {
                line = lines.PeekAt(index);
                if (line.Kind == ConfigLine.KeyValue)
                {
                    if (FileUtils.IsNullOrEmpty(c)
                        || TextHelper2.Matches<string, string>(c, "*", 531, 548)
                        || WildcardMatcher2.MatchPattern(TransferEventsBase.EncodeValue<string>(line.Key, 'ǘ', 451), TransferEventsBase.EncodeValue<string>(c, '˖', 717)))
                    {
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(result, line.Key, 368, 277);
                    }
                }
            }
            return result;
        }

        public bool HasKey(string c)
        {
            if (c == null) { c = ""; }
            // A null key is looked up as the empty string.
            return SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(this.keyIndex.PathCounts, TransferEventsBase.EncodeValue<string>(c, 'ɥ', 638), 533, 'Ɏ');
        }

        public string GetValue(string c)
        {
            if (c == null) { c = ""; }
            c = TransferEventsBase.EncodeValue<string>(c, 'ī', 304);

            if (!SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(this.keyIndex.PathCounts, c, 408, 'ǃ'))
            {
                // Null here means the key is absent; a present key whose line had no separator
                // also yields null.
                return null;
            }
            return lines.PeekAt(this.keyIndex.PathCounts.Get(c)).Value;
        }

        public void SetValue(string c, string d)
        {
            string key;
            ConfigLine line;
            int index;
            ListCursor cursor;
            string otherKey;
            int otherIndex;

            if (c == null) { c = ""; }
            key = TransferEventsBase.EncodeValue<string>(c, 'Ȓ', 521);
            line = null;

            // When the key is absent and d is null, nothing changes.
            if (!SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(this.keyIndex.PathCounts, key, 278, 'ō'))
            {
                if (d != null)
                {
                    line = new ConfigLine();
                    line.Kind = ConfigLine.KeyValue;
                    line.Key = c;
                    line.Value = d;
                    // The new line goes after the last non-blank line, so trailing blank lines
                    // stay at the end. Example: lines [A, B, blank, blank] gives index 1 and
                    // insertion at 2. Only blank lines shift, and they are not indexed, so no
                    // stored position needs updating.
                    index = lines.CountItems() - 1;
                    while (index >= 0 && lines.PeekAt(index).Kind == ConfigLine.Blank)
                    {
                        index--;
                    }
                    this.keyIndex.PathCounts.Put(key, index + 1);
                    lines.InsertValue(line, index + 1);
                }
            }
            else
            {
                index = this.keyIndex.PathCounts.Get(key);
                if (d == null)
                {
                    // Removing a line moves every later line up by one, so each indexed position
                    // above the removed one is decreased. Example: removing position 2 turns a
                    // stored 5 into 4.
                    lines.RemoveIndex(index);
                    this.keyIndex.PathCounts.RemoveAndGet(key);
                    cursor = FileUtils.CopyMap<string, int>(this.keyIndex.PathCounts) as ListCursor;
                    while (cursor.HasNext())
                    {
                        otherKey = (string)cursor.Next();
                        otherIndex = this.keyIndex.PathCounts.Get(otherKey);
                        if (otherIndex > index)
                        {
                            this.keyIndex.PathCounts.Put(otherKey, otherIndex - 1);
                        }
                    }
                }
                else
                {
                    line = lines.PeekAt(index);
                }
            }
            // For a new line this repeats the value already set; for an existing line it is the
            // update itself.
            if (d != null) { line.Value = d; }
        }

        public void AddComment(string c)
        {
            ConfigLine line;

            // Null text is ignored. The comment is appended at the very end, after any blank
            // lines, and is not indexed.
            if (c == null) { return; }
            c = PathAndCryptoSupport.JoinPaths<string, string>("; ", c, 582, 609);
            line = new ConfigLine();
            line.Kind = ConfigLine.Comment;
            line.Value = c;
            lines.Add((object)line);
        }

        public string Serialize()
        {
            TextBuilder builder = new TextBuilder();
            ConfigLine line;
            int index;

            if (!FileUtils.IsNullOrEmpty(sectionName))
            {
                builder.Append("[").Append(sectionName).Append("]");
                builder.Append(FileUtils.ValueSeparator);
            }
            line = null;
            for (index = 0; index < lines.CountItems(); index++)
            {
                line = lines.PeekAt(index);
                if (line.Kind == ConfigLine.KeyValue)
                {
                    // A null value writes the key alone; an empty value writes "key =" with
                    // nothing after it.
                    builder.Append(IniFile.Escape(line.Key));
                    if (line.Value != null)
                    {
                        builder.Append(" ").Append('=');
                        if (EncodeStream.GetStringLength<string>(line.Value, 297, 286) > 0)
                        {
                            builder.Append(" ").Append(IniFile.Escape(line.Value));
                        }
                    }
                }
                else
                {
                    builder.Append(line.Value);
                }
                builder.Append(FileUtils.ValueSeparator);
            }
            // If the last line is not blank, a further separator is added so the output ends with
            // an empty line; an empty list adds nothing.
            if (line != null && line.Kind != ConfigLine.Blank)
            {
                builder.Append(FileUtils.ValueSeparator);
            }
            return (string)(object)EdiHelpers.FormatAsString<object>(builder, 'Ϡ', 934);
        }

        public void ParseLine(string c)
        {
            ConfigLine line;
            bool quoted;
            char quote;
            int index;
            char current;

            // The line is trimmed first, so indented comments and whitespace-only lines are
            // classified correctly.
            c = FileUtils.TrimOrEmpty(c);
            line = new ConfigLine();
            if (FileUtils.IsNullOrEmpty(c))
            {
                line.Kind = ConfigLine.Blank;
                line.Value = c;
            }
            else if (TextHelper2.Matches<string, string>(c, ";", 477, 485) || TextHelper2.Matches<string, string>(c, "#", 654, 694))
            {
                line.Kind = ConfigLine.Comment;
                line.Value = c;
            }
            else
            {
                line.Kind = ConfigLine.KeyValue;
                quoted = TextHelper2.Matches<string, string>(c, "\"", 7, 63) || TextHelper2.Matches<string, string>(c, "'", 872, 848);
                // Only used when quoted is true.
                quote = DotStuffedReader.CharAt<string>(c, 0, 'ĩ', 313);
                // The scan stops at the first '=' or ':' outside quotes, and a backslash skips the
                // character after it. Example: for "k=1" = v the '=' inside the quotes is passed
                // over and the scan stops at index 6, giving the key "k=1" with its quotes.
                for (index = quoted ? 1 : 0; index < EncodeStream.GetStringLength<string>(c, 904, 959); index++)
                {
                    current = DotStuffedReader.CharAt<string>(c, index, 'Ɉ', 600);
                    if (current == '\\' && index < EncodeStream.GetStringLength<string>(c, 589, 634) - 1)
                    {
                        index++;
                    }
                    else if (quoted && current == quote)
                    {
                        quoted = false;
                    }
                    else if (!quoted && (current == '=' || current == ':'))
                    {
                        break;
                    }
                }
                line.Key = IniFile.Unescape(FileUtils.TrimOrEmpty(TextCodec.Substring(c, 0, index)));
                // With no separator the scan ends at the string length and the value stays null.
                if (index < EncodeStream.GetStringLength<string>(c, 248, 207))
                {
                    line.Value = IniFile.Unescape(FileUtils.TrimOrEmpty(TextCodec.TailOfString(c, index + 1)));
                }
                // The count before Add is the position the new line will take. A repeated key
                // overwrites the earlier entry, so lookups find its last occurrence.
                this.keyIndex.PathCounts.Put(line.Key.ToLower(), lines.CountItems());
            }
            lines.Add((object)line);
        }
    }
}
