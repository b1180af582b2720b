/*
 * Holds a map's text plus two independent sets of parallel string lists: primary keys with values,
 * and secondary keys with tertiary values. AddEntry and AddSecondEntry each add a pair, so every
 * key keeps the same position as its value. The lookups scan keys in order and return the value at
 * the first matching position. PathParser and ResolveCursor compare rule paths and names against
 * the text from GetText.
 */
namespace QuadeRix
{
    internal sealed class StringPairMap
    {
        private StringList values;
        private bool flag;
        private TagReader.NodeSet nodes;

        // Methods
        public StringPairMap()
        {
            this.nodes = new TagReader.NodeSet();
            this.nodes.primary = new StringList();
            this.values = new StringList();
            this.nodes.secondary = new StringList();
            this.nodes.tertiary = new StringList();
            this.nodes.extra = new TextBuffer2();
            this.Reset();
        }

        public void Reset()
        {
            this.nodes.primary.w();
            this.values.w();
            this.nodes.secondary.w();
            this.nodes.tertiary.w();
            this.nodes.extra.Reset();
            // Reset clears the lists, the text and the flag together; the flag is otherwise only
            // stored and returned.
            this.flag = false;
        }

        public string GetText()
        {
            string text = this.nodes.extra.GetText();
            return text;
        }

        public void SetText(string value)
        {
            this.nodes.extra.Set(value);
        }

        public bool GetFlag()
        {
            bool value = this.flag;
            return value;
        }

        public void SetFlag(bool value)
        {
            this.flag = value;
        }

        public void AddEntry(string key, string value)
        {
            this.nodes.primary.q(key);
            this.values.q(value);
        }

        public void AddSecondEntry(string key, string value)
        {
            this.nodes.secondary.q(key);
            this.nodes.tertiary.q(value);
        }

        public bool TryGetValue(string key, TextBuffer2 value)
        {
            var keyBuffer = new TextBuffer2();
            keyBuffer.Set(key);

            int index;
            for (index = 0; index < this.nodes.primary.S(); ++index)
            {
                // The first key passing dn wins, so later duplicates are never reached; a miss
                // leaves value untouched.
                if (keyBuffer.dn(this.nodes.primary.G(index)))
                {
                    value.Set(this.values.G(index));
                    return true;
                }
            }

            return false;
        }

        public bool TryGetReverse(string key, TextBuffer2 value)
        {
            var keyBuffer = new TextBuffer2();
            keyBuffer.Set(key);

            int index;
            for (index = 0; index < this.nodes.secondary.S(); ++index)
            {
                if (keyBuffer.dn(this.nodes.secondary.G(index)))
                {
                    value.Set(this.nodes.tertiary.G(index));
                    return true;
                }
            }

            return false;
        }

        public bool TryGetByPrefix(string posNumber, TextBuffer2 value)
        {
            var keyBuffer = new TextBuffer2();
            var entryBuffer = new TextBuffer2();

            keyBuffer.Set(posNumber);
            // Both the key and each secondary entry go through db(colon + 1) before comparing; for
            // "a:b", IndexOf gives 1, so db gets 2. A side with no colon is compared as is.
            int colon = keyBuffer.IndexOf(":");
            if (colon >= 0)
            {
                keyBuffer.db(colon + 1);
            }

            for (int index = 0; index < this.nodes.secondary.S(); ++index)
            {
                entryBuffer.Set(this.nodes.secondary.G(index));
                colon = entryBuffer.IndexOf(":");
                if (colon >= 0)
                {
                    entryBuffer.db(colon + 1);
                }
                // Only the secondary and tertiary lists are searched; primary entries are never
                // seen here.
                if (keyBuffer.dn(entryBuffer.GetText()))
                {
                    value.Set(this.nodes.tertiary.G(index));
                    return true;
                }
            }

            return false;
        }

        public void CopyKeysTo(StringList values)
        {
            this.CopyItems(values, false);
        }

        public void CopyItems(StringList values, bool ignoreDuplicates)
        {
            // values is the parameter here, not the field of the same name. With ignoreDuplicates,
            // a key is skipped when values.b reports anything other than -1 for it.
            for (int index = 0; index < this.nodes.primary.S(); ++index)
            {
                if (ignoreDuplicates && values.b(this.nodes.primary.G(index)) != -1)
                {
                    continue;
                }
                values.q(this.nodes.primary.G(index));
            }
        }

        public void CopyValues(StringList values)
        {
            // Copies the secondary key list, not the tertiary values.
            for (int index = 0; index < this.nodes.secondary.S(); ++index)
            {
                values.q(this.nodes.secondary.G(index));
            }
        }
    }
}
