using System;
using System.Collections;

namespace SqliteOpsx
{
    /// <summary>
    /// Walks the keys of a ColumnAliasSet or NameMap; MoveNext advances, GetCurrent reads.
    /// </summary>
    public class ReaderCursor
    {
        private IEnumerator keys;

        public ReaderCursor(IEnumerator keys)
        {
            this.keys = keys;
        }

        public bool MoveNext()
        {
            return keys.MoveNext();
        }

        public object GetCurrent()
        {
            return keys.Current;
        }

        /// <summary>
        /// Resolves a type by its assembly-qualified name, or null when it cannot be loaded.
        /// </summary>
        internal static Type x(string typeName, int key1, int key2)
        {
            return Type.GetType(typeName, false);
        }
    }
}
