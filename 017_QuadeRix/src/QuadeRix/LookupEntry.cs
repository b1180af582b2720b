/*
 * Holds one name-value pair. FormFiller casts each item of its configured list to this type and
 * uses the value of the first entry whose name matches a field's qualified name. The parameterless
 * constructor gives an empty name and a null value.
 */
namespace QuadeRix
{
    internal sealed class LookupEntry : EdiNodeBase
    {
        private string key;
        private string value;

        public LookupEntry()
        {
            value = null;
            key = "";
        }

        public LookupEntry(string aKey, string aValue)
        {
            value = null;
            key = aKey;
            this.value = aValue;
        }

        public string GetName()
        {
            return key;
        }

        public void SetName(string aKey)
        {
            key = aKey;
        }

        public string GetValue()
        {
            return value;
        }

        public void SetValue(string aValue)
        {
            this.value = aValue;
        }

        internal sealed class EntryState
        {
            internal int Row;
            internal int Column;
            internal byte[] buffer;
            internal bool isActive;

            internal EntryState()
            {
            }
        }

        /// <summary>
        /// Compares only the two pointers; key1 and key2 do not affect the result.
        /// </summary>
        internal static bool IsDifferent(System.IntPtr first, System.IntPtr second, int key1, int key2)
        {
            return first != second;
        }
    }
}
