/*
 * Base for sequential enumerators. It holds a read cursor over an optional item list, plus
 * tokenizer fields that StringTokenizer fills in and uses. Both public methods are virtual so a
 * subclass can supply its own walk.
 */
using System.Collections;

namespace ZipOpsc
{
    internal class BaseEnumerator
    {
        private int position;
        internal int cachedIndex;
        internal int count;
        internal string text;
        internal string separators;
        internal bool isCached;
        internal char maxSeparator;
        private ArrayList items;

        internal BaseEnumerator()
        {
            position = 0;
            items = null;
        }

        public virtual object NextElement()
        {
            bool available = items != null && !(position > items.Count);
            if (!available)
            {
                throw new EndOfDataException();
            }
            return items[position++];
        }

        public virtual bool HasNextElement()
        {
            // Returns false while items is null, so an enumerator with no list reports nothing
            // left.
            return items != null && position < items.Count;
        }
    }
}
