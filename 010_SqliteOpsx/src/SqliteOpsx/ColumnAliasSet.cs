using System.Collections;

namespace SqliteOpsx
{
    /// <summary>
    /// A table of named values (records, column types, open transactions). Enumerating it gives
    /// its keys.
    /// </summary>
    public class ColumnAliasSet : Hashtable
    {
        public object Get(object key)
        {
            return this[key];
        }

        public void Put(object key, object value)
        {
            this[key] = value;
        }

        public int Size()
        {
            return Count;
        }

        public ReaderCursor GetKeys()
        {
            return new ReaderCursor(new ArrayList(Keys).GetEnumerator());
        }

        public new IEnumerator GetEnumerator()
        {
            return new ArrayList(Keys).GetEnumerator();
        }

        /// <summary>
        /// Upper-cases text for a keyword comparison.
        /// </summary>
        internal static string j(string text, int key1, int key2)
        {
            return text.ToUpper();
        }
    }
}
