/*
 * Keeps a list of distinct key strings, plus an index and a profile map that are only stored and
 * returned. Contains compares with dn in a linear scan, AddIfMissing uses Contains to skip
 * duplicates, and CopyTo passes every item to another StringList.
 */
using System;
using System.Linq;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class ResourceList
    {
        private int index;
        private StringPairMap profile;
        private StringList items = new StringList();

        // Methods
        public ResourceList()
        {
            this.Reset();
        }

        public void Reset()
        {
            this.items.w();
            // -1 and null mark that no index and no profile are set after Reset.
            this.index = -1;
            this.profile = null;
        }

        public int GetIndex()
        {
            int value = this.index;
            return value;
        }

        public StringPairMap GetProfile()
        {
            var value = this.profile;
            return value;
        }

        public void SetIndex(int value)
        {
            this.index = value;
        }

        public void SetProfile(StringPairMap value)
        {
            this.profile = value;
        }

        public bool Contains(string key)
        {
            var keyBuffer = new TextBuffer2();
            keyBuffer.Set(key);

            int position;
            for (position = 0; position < this.items.S(); ++position)
            {
                // The first item passing dn ends the scan; an empty list gives false.
                if (keyBuffer.dn(this.items.G(position)))
                {
                    return true;
                }
            }
            return false;
        }

        public int Count()
        {
            int value = this.items.S();
            return value;
        }

        public void AddIfMissing(string key)
        {
            bool found = this.Contains(key);
            if (!found)
            {
                this.items.q(key);
            }
        }

        public void CopyTo(StringList restoreList)
        {
            // w is called on restoreList first, and then each item is passed to q in list order.
            restoreList.w();

            for (int position = 0; position < this.items.S(); ++position)
            {
                restoreList.q(this.items.G(position));
            }
        }
    }
}
