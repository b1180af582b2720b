/*
 * Publishes a cache connection's settings as named attributes for the engine to read and write.
 * GetAttr first checks a few special names: "_hashcode" gives the provider key, the
 * connection-object key gives the built connection string, "_defaultlocation" gives the location,
 * and the six empty/null mode names give mode strings. Any other name is read as an ordinary
 * setting. SetAttr writes only underscore-prefixed names. ListAttrs returns the setting names plus
 * the connection-object key.
 */
using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Exposes the settings of a cache connection as attributes.
  /// </summary>
  class AttributeProvider : RSBBasicItem {
    /// <summary>
    /// A reference to the calling connection.
    /// </summary>
    internal CacheConnection cacheEntry;
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aTable"></param>
    public AttributeProvider(CacheConnection aTable) {
      this.cacheEntry = aTable;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string GetAttr(string name) {
      string _value = null;
      // "_hashcode" and "_defaultlocation" must match exactly, including case; the connection key
      // and the six mode names match ignoring case.
      if (name.Equals("_hashcode")) {
        _value = cacheEntry.CacheProviderKey;
      } else if (StringHelper.EqualsIgnoreCase(name, CacheConnection.ConnectionObjectKey)) {
        _value = cacheEntry.BuildConnectionString(true);
      } else if (name.Equals("_defaultlocation")) {
        _value = cacheEntry.GetSetting("Location");
        // The fallback runs only when no Location setting exists or it is empty.
        if (_value == null || _value.Length == 0) {
          try {
            // If resolving the cache database path throws, the exception is swallowed and the null
            // or empty setting value is returned as it is.
            _value = new FileEntry2(cacheEntry.GetCacheDbFilePath()).GetDirectoryName();
          } catch (Exception) {}
        }
      } else if (StringHelper.EqualsIgnoreCase(name, AttributeProvider.EmptyValueReadModeKey)) {
        // The mode branches return at once, with a string taken from the flags of the connection's
        // empty or null mode.
        return cacheEntry.EmptyValueMode.GetReadMode();
      } else if (StringHelper.EqualsIgnoreCase(name, AttributeProvider.EmptyValueUpdateModeKey)) {
        return cacheEntry.EmptyValueMode.GetUpdateMode();
      } else if (StringHelper.EqualsIgnoreCase(name, AttributeProvider.EmptyValueInsertModeKey)) {
        return cacheEntry.EmptyValueMode.GetInsertMode();
      } else if (StringHelper.EqualsIgnoreCase(name, AttributeProvider.NullValueReadModeKey)) {
        return cacheEntry.NullValueMode.GetReadMode();
      } else if (StringHelper.EqualsIgnoreCase(name, AttributeProvider.NullValueUpdateModeKey)) {
        return cacheEntry.NullValueMode.GetUpdateMode();
      } else if (StringHelper.EqualsIgnoreCase(name, AttributeProvider.NullValueInsertModeKey)) {
        return cacheEntry.NullValueMode.GetInsertMode();
      } else {
        _value = cacheEntry.GetSetting(name);
      }
      return _value;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public string SetAttr(string name, string value) {
      string _value = null;
      // Only names starting with "_" are stored, and "_hashcode" is refused, though only in that
      // exact case. The stored value is echoed back; null means nothing was written.
      if (name.StartsWith("_") && !name.Equals("_hashcode")) {
        cacheEntry.StoreSetting(name, value);
        _value = value;
      }
      return _value;
    }
    /// <summary>
    /// A collection of runtime attribute overrides.
    /// </summary>
    private static string EmptyValueReadModeKey = "emptyvaluereadmode";
    private static string EmptyValueUpdateModeKey = "emptyvalueupdatemode";
    private static string EmptyValueInsertModeKey = "emptyvalueinsertmode";
    /// <summary>
    /// A collection of runtime attribute overrides.
    /// </summary>
    private static string NullValueReadModeKey = "nullvaluereadmode";
    private static string NullValueUpdateModeKey = "nullvalueupdatemode";
    private static string NullValueInsertModeKey = "nullvalueinsertmode";
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string[] ListAttrs() {
      ItemList<string> _list = cacheEntry.GetSettingNames();
      // The connection-object key is not a stored setting, so it is appended here to make it
      // listable.
      _list.Add(CacheConnection.ConnectionObjectKey);
      return _list.ToArray(typeof(string));
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string GetName() {
      string _name = RequestContext.ConnectionKey;
      return _name;
    }
  }
}
