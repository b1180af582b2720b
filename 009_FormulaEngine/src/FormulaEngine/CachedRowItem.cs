/*
 * Presents a cache connection's settings as item attributes. Reads check a few reserved names in
 * order: the connection's key, its connection object, a default location, and the six empty-value
 * and null-value mode names. Any other name falls back to the raw setting. Writes are accepted
 * only for names that start with an underscore.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Exposes the settings of a cache connection as attributes.
    /// </summary>
    internal class CachedRowItem : RSBBasicItem
    {
        /// <summary>
        /// Lowercase names that GetAttr compares without regard to case.
        /// </summary>
        private static string EmptyValueReadMode = "emptyvaluereadmode";
        private static string EmptyValueUpdateMode = "emptyvalueupdatemode";
        private static string EmptyValueInsertMode = "emptyvalueinsertmode";
        private static string NullValueReadMode = "nullvaluereadmode";
        private static string NullValueUpdateMode = "nullvalueupdatemode";
        private static string NullValueInsertMode = "nullvalueinsertmode";

        internal CacheConnection cache;

        /// <summary>
        /// Constructor
        /// </summary>
        public CachedRowItem(CacheConnection cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// Returns the value of a setting.
        /// </summary>
        public string GetAttr(string name)
        {
            // This comparison is case-sensitive, unlike the mode names. SetAttr refuses this name,
            // so the key can only be read.
            if (name.Equals("_hashcode"))
                return cache.cacheKey;

            if (TextHelper.EqualsIgnoreCase(name, CacheConnection.ConnectionObjectSetting))
                return cache.L(true);

            // Uses the Location setting, or else the directory of the cache file. A failure while
            // building that path is ignored, leaving whatever GetSetting returned.
            if (name.Equals("_defaultlocation"))
            {
                string location = cache.GetSetting("Location");
                if (location == null || location.Length == 0)
                {
                    try
                    {
                        location = new FileEntry2(cache.GetCacheFileName()).GetDirectoryPath();
                    }
                    catch (Exception)
                    {
                    }
                }
                return location;
            }

            // Each mode name returns the single mode chosen for that part, for example
            // "READASNULL" for the null read mode.
            if (TextHelper.EqualsIgnoreCase(name, EmptyValueReadMode))
                return cache.EmptyValueModeSetting.GetReadMode();
            if (TextHelper.EqualsIgnoreCase(name, EmptyValueUpdateMode))
                return cache.EmptyValueModeSetting.GetUpdateMode();
            if (TextHelper.EqualsIgnoreCase(name, EmptyValueInsertMode))
                return cache.EmptyValueModeSetting.GetInsertMode();
            if (TextHelper.EqualsIgnoreCase(name, NullValueReadMode))
                return cache.NullValueMode.GetReadMode();
            if (TextHelper.EqualsIgnoreCase(name, NullValueUpdateMode))
                return cache.NullValueMode.GetUpdateMode();
            if (TextHelper.EqualsIgnoreCase(name, NullValueInsertMode))
                return cache.NullValueMode.GetInsertMode();

            return cache.GetSetting(name);
        }

        /// <summary>
        /// Only settings starting with an underscore can be set.
        /// </summary>
        public string SetAttr(string name, string value)
        {
            // Returns the value when it is stored and null when it is refused. Example: "_foo" is
            // stored, while "Location" and "_hashcode" give null.
            if (name.StartsWith("_") && !name.Equals("_hashcode"))
            {
                cache.PutSetting(name, value);
                return value;
            }
            return null;
        }

        /// <summary>
        /// The names of all settings.
        /// </summary>
        public string[] ListAttrs()
        {
            ListWrapper<string> names = cache.GetSettingKeys();
            // Only the connection object name is added to the setting keys. The other reserved
            // names answered by GetAttr are not listed.
            names.Add(CacheConnection.ConnectionObjectSetting);
            return names.ToArray(typeof(string));
        }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public string GetName()
        {
            return FeedContext.ConnectionPrefix;
        }
    }
}
