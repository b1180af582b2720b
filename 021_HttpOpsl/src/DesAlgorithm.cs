/*
 * Sets up a 64-bit block cipher in CBC mode with no padding and passes the current mode and
 * padding to DesEncryptor2 or DesDecryptor2 when a transform is requested. Every key set through
 * SetKeyBytes, including one made by GenerateKey, is first compared against two static tables, and
 * a match throws CryptographicException. The public Is and Matches methods run the same table
 * lookups without throwing.
 */
namespace HttpOpsl
{
  using nsoftware.Sys.Internal.Public;

  internal class DesAlgorithm : CipherBase
  {
    /// <summary>
    /// Holds four eight-byte entries, and SemiWeakKeys holds twelve. The static constructor fills
    /// both once, before any instance or static method runs.
    /// </summary>
    private static byte[][] WeakKeys;
    private static byte[][] SemiWeakKeys;

    public DesAlgorithm()
    {
      // Each KeySizes here has minimum and maximum 64 and skip 0, so 64 bits is the only legal key
      // size and the only legal block size.
      KeySizes[] keySizesArray = new KeySizes[1];
      keySizesArray[0] = new KeySizes(64, 64, 0);
      this.LegalKeySizesValue = keySizesArray;
      KeySizes[] blockSizesArray = new KeySizes[1];
      blockSizesArray[0] = new KeySizes(64, 64, 0);
      this.LegalBlockSizesValue = blockSizesArray;
      this.BlockSizeValue = 64;
      this.FeedbackSizeValue = 64;
      this.KeySizeValue = 64;
      this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
      this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
    }

    public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
    {
      // ModeValue and PaddingValue are read at call time, so a Mode or Padding change made before
      // this call applies to the new transform.
      object transform = new DesDecryptor2(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
      return transform as System.Security.Cryptography.ICryptoTransform;
    }

    public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
    {
      object transform = new DesEncryptor2(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
      return transform as System.Security.Cryptography.ICryptoTransform;
    }

    public override void GenerateKey()
    {
      // 64 / 8 = 8 is passed to CryptoHelpers.Q. Its result goes through the overridden
      // SetKeyBytes, so it gets the same weak-key check as a key a caller supplies.
      this.SetKeyBytes(CryptoHelpers.Q(this.KeySizeValue / 8));
    }

    public override void GenerateIV()
    {
      // The IV length follows the block size, 64 / 8 = 8 bytes, the same as one DES block.
      this.SetIvBytes(CryptoHelpers.Q(this.BlockSizeValue / 8));
    }

    public override void SetKeyBytes(byte[] value)
    {
      // The check runs before the base setter, so a rejected key is never stored.
      DesAlgorithm.ThrowIfWeakKey(value, 0);
      base.SetKeyBytes(value);
    }

    protected static void ThrowIfWeakKey(byte[] key, int start)
    {
      // A match in either table throws, so an accepted key must differ from all sixteen entries.
      if (DesAlgorithm.MatchesWeakKey(key, 0) || DesAlgorithm.MatchesSemiWeakKey(key, 0))
      {
        throw new System.Security.Cryptography.CryptographicException("Invalid key: too weak.");
      }
    }

    public static bool IsSemiWeakKey(byte[] key)
    {
      return DesAlgorithm.MatchesSemiWeakKey(key, 0);
    }

    /// <summary>
    /// For each entry, j counts how many leading bytes of key[start..start+7] match, and only j
    /// reaching 8 returns true. For example, with start 0, key {1,254,1,254,1,254,1,254} matches
    /// SemiWeakKeys[0]. The key must hold start + 8 bytes, or indexing past its end throws
    /// IndexOutOfRangeException once the comparison gets that far.
    /// </summary>
    public static bool MatchesSemiWeakKey(byte[] key, int start)
    {
      for (int i = 0; i < DesAlgorithm.SemiWeakKeys.Length; ++i)
      {
        int j = 0;
        while (j < 8)
        {
          if (DesAlgorithm.SemiWeakKeys[i][j] != key[j + start])
          {
            break;
          }
          ++j;
        }
        if (j == 8)
        {
          return true;
        }
      }
      return false;
    }

    public static bool IsWeakKey(byte[] key)
    {
      return DesAlgorithm.MatchesWeakKey(key, 0);
    }

    /// <summary>
    /// Runs the same byte-by-byte scan as MatchesSemiWeakKey over the four WeakKeys entries.
    /// </summary>
    public static bool MatchesWeakKey(byte[] key, int start)
    {
      for (int i = 0; i < DesAlgorithm.WeakKeys.Length; ++i)
      {
        int j = 0;
        while (j < 8)
        {
          if (DesAlgorithm.WeakKeys[i][j] != key[j + start])
          {
            break;
          }
          ++j;
        }
        if (j == 8)
        {
          return true;
        }
      }
      return false;
    }

    static DesAlgorithm()
    {
      byte[][] weakKeys = new byte[4][];
      weakKeys[0] = new byte[]{1, 1, 1, 1, 1, 1, 1, 1};
      weakKeys[1] = new byte[]{254, 254, 254, 254, 254, 254, 254, 254};
      weakKeys[2] = new byte[]{31, 31, 31, 31, 14, 14, 14, 14};
      weakKeys[3] = new byte[]{224, 224, 224, 224, 241, 241, 241, 241};
      DesAlgorithm.WeakKeys = weakKeys;
      byte[][] semiWeakKeys = new byte[12][];
      semiWeakKeys[0] = new byte[]{1, 254, 1, 254, 1, 254, 1, 254};
      semiWeakKeys[1] = new byte[]{254, 1, 254, 1, 254, 1, 254, 1};
      semiWeakKeys[2] = new byte[]{31, 224, 31, 224, 14, 241, 14, 241};
      semiWeakKeys[3] = new byte[]{224, 31, 224, 31, 241, 14, 241, 14};
      semiWeakKeys[4] = new byte[]{1, 224, 1, 224, 1, 241, 1, 241};
      semiWeakKeys[5] = new byte[]{224, 1, 224, 1, 241, 1, 241, 1};
      semiWeakKeys[6] = new byte[]{31, 254, 31, 254, 14, 254, 14, 254};
      semiWeakKeys[7] = new byte[]{254, 31, 254, 31, 254, 14, 254, 14};
      semiWeakKeys[8] = new byte[]{1, 31, 1, 31, 1, 14, 1, 14};
      semiWeakKeys[9] = new byte[]{31, 1, 31, 1, 14, 1, 14, 1};
      semiWeakKeys[10] = new byte[]{224, 254, 224, 254, 241, 254, 241, 254};
      semiWeakKeys[11] = new byte[]{254, 224, 254, 224, 254, 241, 254, 241};
      DesAlgorithm.SemiWeakKeys = semiWeakKeys;
    }
  }
}
