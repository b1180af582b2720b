/*
 * Keeps the state of one SFTP session and a bounded cache of entries keyed by a text form of their
 * payload. SftpSession holds a cipher suite, a port, a fault flag and a running sequence counter,
 * and passes MAC keys and cipher state on to its suite. CacheEntry stamps its creation time in
 * Unix milliseconds. CacheManager guards its table with one lock object and runs Evict after an
 * add once the table check exceeds a capacity of 200.
 */
using System.Collections;

namespace SFTPConnector10U
{
  internal sealed class SftpSession
  {
    public void SelectTransport(int suiteId)
    {
      Transport = CipherSuite.FindBySuiteId(suiteId);
    }
    public void SetTransport(CipherSuite y)
    {
      // Stores the result of Clone rather than the caller's instance.
      Transport = y.Clone();
    }
    public int GetPort()
    {
      int result = port;
      return result;
    }
    public void SetPort(int i)
    {
      port = i;
    }
    public void Reset()
    {
      faulted = true;
      sequence.counter = 0L;
    }
    public bool IsFaulted()
    {
      bool result = faulted;
      return result;
    }
    public long NextSequence()
    {
      // Returns the value from before the increment, so the first call after construction or Reset
      // yields 0 and the next yields 1.
      long result = sequence.counter;
      sequence.counter += 1L;
      return result;
    }
    public void Write(byte[] z)
    {
      Transport.SetMacKey(z);
    }
    public void Send(byte[] z, byte[] y)
    {
      Transport.SetCipherState(z, y);
    }
    public SftpSession()
    {
      faulted = false;
      sequence.counter = 0L;
    }
    public CipherSuite Transport;
    private int port;
    private bool faulted;
    private BlowfishDecryptor.CounterBlock sequence;
  }
  internal sealed class CacheEntry
  {
    public CacheEntry(byte[] payload, byte[] array)
    {
      this.payload = payload;
      state.t = array;
      created = NetworkHelpers.GetUnixTimeMilliseconds();
    }
    public byte[] GetPayload()
    {
      return payload;
    }
    public byte[] GetRecordPayload()
    {
      return state.t;
    }
    public void SetKey(string y)
    {
      state.aao = y;
    }
    public bool MatchesKey(string key)
    {
      return key != null && CodeLengthEncoder.AreStringsEqual(key, state.aao, 'ō', 377);
    }
    public string GetKey()
    {
      return CacheEntry.DecodeKey(payload);
    }
    public bool IsExpired()
    {
      // True only while the payload is non-empty and fewer than ExpiryTicks milliseconds
      // (36,000,000, i.e. ten hours) have passed since the entry was built.
      return payload != null && payload.Length != 0 && NetworkHelpers.GetUnixTimeMilliseconds() < created + ExpiryTicks;
    }
    public bool IsOlderThan(CacheEntry dn)
    {
      // A null argument counts as newer, so the first entry that Evict scans becomes its starting
      // candidate.
      return dn == null || created < dn.created;
    }
    public static string DecodeKey(byte[] array)
    {
      return PemCodec.BytesToAsciiText(Base64Codec.a(array, true));
    }
    public bool PayloadEquals(byte[] array)
    {
      // Lengths are compared first so the loop never indexes past either array; a null argument
      // throws on Length.
      if (array.Length != payload.Length)
      {
        return false;
      }
      for (int i = 0; i < array.Length; i++)
      {
        if (array[i] != payload[i])
        {
          return false;
        }
      }
      return true;
    }
    public static long ExpiryTicks = 36000000L;
    private byte[] payload;
    private long created;
    private ChainedStream.StreamState state = new ChainedStream.StreamState();
  }
  internal sealed class CacheManager
  {
    public void AddEntry(CacheEntry dn)
    {
      // The shared tag object serialises adds, lookups and eviction against one another.
      lock (settings.Tag)
      {
        DictionaryHelper.j(settings.Properties, dn.GetKey(), dn);
        if (DictionaryHelper.x(settings.Properties) > capacity)
        {
          Evict();
        }
      }
    }
    public CacheEntry GetEntry(byte[] array)
    {
      lock (settings.Tag)
      {
        string key = CacheEntry.DecodeKey(array);
        CacheEntry dn = (CacheEntry)DictionaryHelper.D(settings.Properties, key);
        if (dn != null && !dn.IsExpired())
        {
          DictionaryHelper.j(settings.Properties, key, null);
          dn = null;
        }
        return dn;
      }
    }
    /// <summary>
    /// Runs only from AddEntry, so the lock is already held. It tracks the entry with the smallest
    /// creation time and collects keys whose IsExpired is false. It then passes the oldest entry's
    /// key, and each collected key, to the table with null.
    /// </summary>
    private void Evict()
    {
      CacheEntry dn = null;
      IEnumerator keys = (IEnumerator)DictionaryHelper.D(settings.Properties);
      ObjectList expired = new ObjectList();
      while (keys.MoveNext())
      {
        string text = (string)keys.Current;
        CacheEntry dn2 = (CacheEntry)DictionaryHelper.D(settings.Properties, text);
        if (!dn2.IsExpired())
        {
          CipherDecryptor.AppendItem(expired, text, 'Ɓ', 'ƿ');
        }
        if (dn2.IsOlderThan(dn))
        {
          dn = dn2;
        }
      }
      if (dn != null)
      {
        DictionaryHelper.j(settings.Properties, dn.GetKey(), null);
      }
      // Collected keys are handled only after the enumeration has finished.
      for (int i = 0; i < expired.GetCount(); i++)
      {
        DictionaryHelper.j(settings.Properties, (string)expired.GetElementAt(i), null);
      }
    }
    public CacheManager()
    {
      settings = new MelmeTro.SftpconnectorOps.VerifyCert.SettingsBag();
      settings.Properties = new Hashtable();
      settings.Tag = new object();
      capacity = 200;
    }

    private int capacity;
    private MelmeTro.SftpconnectorOps.VerifyCert.SettingsBag settings;
  }
}
