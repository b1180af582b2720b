/*
 * Keeps ConfigEntry objects parsed from text, keyed by their lowercased key, so lookups ignore
 * case and a later Put with the same key replaces the earlier entry. A missing key reads as false,
 * -1 or an empty string, depending on the getter.
 */
namespace FormulaEngine
{
    /// <summary>
    /// Stores configuration entries by their key, case-insensitively.
    /// </summary>
    internal class ValueStore
    {
        private GenericTable<string, ConfigEntry> entries = new GenericTable<string, ConfigEntry>();

        public void Put(string text)
        {
            ConfigEntry entry = new ConfigEntry(text);
            // The key comes from the parsed entry itself, not from the caller.
            entries.Exchange(entry.GetKey().ToLower(), entry);
        }

        public bool IsFlagged(string key)
        {
            ConfigEntry entry = entries.Lookup(key.ToLower());
            if (entry != null)
                return entry.GetBool();
            return false;
        }

        public int GetSize(string key)
        {
            ConfigEntry entry = entries.Lookup(key.ToLower());
            if (entry != null)
                return entry.GetInt();
            return -1;
        }

        public string GetText(string key)
        {
            ConfigEntry entry = entries.Lookup(key.ToLower());
            if (entry != null)
                return entry.GetStringValue();
            return "";
        }

        public ValueStore()
        {
        }
    }
}
