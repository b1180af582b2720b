/*
 * Wraps a data buffer and its metadata with a creation stamp; an entry stays valid while a fresh
 * stamp is below creation plus ExpiryTicks. Its key string comes from the data bytes through
 * ToKey, separate from the name that SetKey stores for KeyEquals.
 */
namespace SyleNia {
  internal sealed partial class CacheEntry {
    // Lifetime of cached entry, 10 hours
    public static long ExpiryTicks = 36000000L;

    private long _created;
    private string _name;

    internal CacheEntry(byte[] data, byte[] meta) {
      _buffers = new ChainedCipherBase.Marker();
      _buffers.t = data;
      _buffers.p = meta;
      _created = ArrayUtil.m();
    }

    public byte[] GetData() {
      return _buffers.t;
    }

    public byte[] GetMeta() {
      return _buffers.p;
    }

    public void SetKey(string key) {
      _name = key;
    }

    public bool KeyEquals(string key) {
      if (key == null) return false;
      return OidMatcher.E<string, string>(key, _name, 871, 774);
    }

    public string GetKeyString() {
      return ToKey(_buffers.t);
    }

    // Returns false if entry has no data or is expired
    public bool IsValid() {
      // Missing or empty data counts as invalid even when the entry is fresh.
      if (_buffers.t == null || _buffers.t.Length == 0) return false;
      return ArrayUtil.m() < _created + ExpiryTicks;
    }

    public bool IsOlderThan(CacheEntry other) {
      // A null comparand counts as older, so a scan starting from null adopts the first entry it
      // meets.
      if (other == null) return true;
      return _created < other._created;
    }

    public static string ToKey(byte[] data) {
      return ByteArrayHelper.xL(DigestComputer.T(data, true));
    }

    // Check if entry data corresponds to the specified data
    public bool DataEquals(byte[] data) {
      if (data.Length != _buffers.t.Length) return false;
      for (int i = 0; i < data.Length; i++) {
        if (data[i] != _buffers.t[i]) return false;
      }
      return true;
    }
  }
}
