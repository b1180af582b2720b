/*
 * Derives key bytes from a hash name, a password string and a salt by chained hashing. Each round
 * feeds the previous round's digest, the encoded password and the salt into the hash, then
 * rehashes the result wD - 1 more times. Each round's bytes are appended until l bytes are filled.
 * Instances keep the hash name (MD5 by default), the password and the salt. DeriveInto writes one
 * derived buffer across the two arrays the caller passes in.
 */
using System.Security.Cryptography;
namespace EltaFen {
internal sealed class KeyDerivationHelper {

  /* private members */
  private byte[] salt;
  private AesCipher.NameValuePair settings;
  /// <summary>
  /// Shared zero-length array, used in place of a missing password, a missing salt and the
  /// not-yet-computed first digest.
  /// </summary>
  private static byte[] emptyBytes = new byte[0];

  /* public properties */

  public string GetHashName() {
    return this.settings.Name;
  }

  public void SetHashName(string value) {
    this.settings.Name = value;
  }

  public string GetPassword() {
    return this.settings.Text;
  }

  public void SetPassword(string value) {
    this.settings.Text = value;
  }

  public byte[] GetSalt() {
    return this.salt;
  }

  public void SetSalt(byte[] value) {
    this.salt = value;
  }

  /* public methods */

  public void DeriveKeyOnce(byte[] pwd, byte[] s) {
    this.DeriveInto(1, pwd, s, false);
  }

  public void DeriveKeyIterations(int e, byte[] pwd, byte[] s) {
    this.DeriveInto(e, pwd, s, false);
  }

  /// <summary>
  /// pwd and s are outputs only, and their lengths set how much is derived; the inputs are the
  /// stored settings and salt. Iy walks through J, so pwd pairs with J from offset 0 and s from
  /// offset pwd.Length. A null array is skipped and takes no room. For example, a 32-byte pwd and a
  /// 16-byte s give l = 48, and s pairs with offset 32.
  /// </summary>
  public void DeriveInto(int e, byte[] pwd, byte[] s, bool v) {
    int l = 0;
    if (pwd != null)
    {
      l += pwd.Length;
    }
    if (s != null)
    {
      l += s.Length;
    }
    byte[] J = DeriveKeyCore(e, this.settings.Name, this.settings.Text, this.salt, l, v);
    int Iy = 0;
    if (pwd != null)
    {
      ArrayCopier.w(J, Iy, pwd, 0, pwd.Length);
      Iy += pwd.Length;
    }
    if (s != null)
    {
      ArrayCopier.w(J, Iy, s, 0, s.Length);
      Iy += s.Length;
    }
  }

  /* public static methods */

  public static byte[] DeriveKeyBytes(int wD, string gg, string fgd, byte[] zw, int l) {
    return DeriveKeyCore(wD, gg, fgd, zw, l, false);
  }

  public static byte[] DeriveKeyCore(int wD, string gg, string fgd, byte[] zw, int l, bool v)
  {
    HashAlgorithm e = ByteBuffer2.CreateHashAlgorithm<string>(gg, 747, 757);
    byte[] E = emptyBytes;
    // A null password, or one whose MeasureLength is not above zero, leaves E as the shared empty
    // array.
    if (fgd != null && ConnectionBase.MeasureLength<string>(fgd, 767, '\u02EB') > 0)
    {
      E = CertificateCodec.EncodeDefaultBytes(fgd);
    }
    if (zw == null)
    {
      zw = emptyBytes;
    }
    // With l of 0 the loop never runs and an empty array is returned.
    byte[] h = new byte[l];
    // j carries the previous round's digest and starts empty, so the first round covers only the
    // password and the salt.
    byte[] j = emptyBytes;
    int m = 0;
    int q = 0;
    while (q < l)
    {
      DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(e, 309, 271);
      // v sets the order: false puts the previous digest before the password, true puts it after;
      // the salt is always last.
      if (! v)
      {
        DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(e, j, 0, j.Length, j, 0, '\u0275', 566);
      }
      DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(e, E, 0, E.Length, E, 0, '\u009D', 222);
      if (v)
      {
        DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(e, j, 0, j.Length, j, 0, '\u028C', 719);
      }
      MatchElement.HashBytes<HashAlgorithm>(e, zw, 0, zw.Length, 888, '\u030C');
      j = KeyUtility.E(e);
      // Runs wD - 1 further ComputeDigest passes over j; with wD of 1 or less there are none.
      for (int n = 1; n < wD; n++)
      {
        DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(e, 704, 762);
        j = HashComputer.ComputeDigest<HashAlgorithm>(e, j, '\u03CD', 996);
      }
      // Fills h from j until l bytes are written, then m restarts at 0 for the next round. For
      // example, l = 24 with 16-byte digests uses all of round one and 8 bytes of round two; the
      // rest of round two is dropped.
      while (q < l && m < j.Length)
      {
        h[q++] = j[m++];
      }
      m = 0;
    }
    return h;
  }

  /* constructors */

  public KeyDerivationHelper() {
    this.settings = new AesCipher.NameValuePair();
    this.settings.Name = "MD5";
    this.settings.Text = "";
    this.salt = new byte[0];
  }
}
}
