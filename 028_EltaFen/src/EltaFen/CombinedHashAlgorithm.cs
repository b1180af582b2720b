/*
 * Combines two inner hash objects into one HashAlgorithm, created by Initialize from the names MD5
 * and SHA1. Every block passed to HashCore goes to both of them. HashFinal then builds one
 * HashValue from the MD5 result followed by the SHA1 result. Initialize is the only code that sets
 * the inner objects, so it must run before any data is hashed.
 */
using System;
using System.Security.Cryptography;
namespace EltaFen {

internal sealed class CombinedHashAlgorithm : HashAlgorithm {

  /* private members */
  private HashAlgorithm md5Hash;
  /// <summary>
  /// Only its hashAlgorithm field is read here, and it stays null until Initialize assigns it.
  /// </summary>
  private EnumKeyword.HashHolder sha1Holder = new EnumKeyword.HashHolder();

  /* constructors */

  public CombinedHashAlgorithm() {
    this.HashSizeValue = 36;
    try
    {
      // Any exception thrown by this ResetHash call is caught and dropped, so construction never
      // fails because of it.
      DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(this, 395, 433);
    } catch (Exception)
    {
    }
  }

  /* public methods */

  protected override void HashCore(byte[] b, int s, int l) {
    if (b == null)
    {
      throw new ArgumentNullException("data");
    }
    DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(this.md5Hash, b, s, l, b, s, '\u0259', 538);
    this.sha1Holder.hashAlgorithm.TransformBlock(b, s, l, b, s);
  }

  protected override byte[] HashFinal() {
    byte[] b = new byte[0];
    // Both inner hashes are given the zero-length array b, with range 0 to b.Length, before their
    // results are read.
    MatchElement.HashBytes<HashAlgorithm>(this.md5Hash, b, 0, b.Length, 15, '{');
    MatchElement.HashBytes<HashAlgorithm>(this.sha1Holder.hashAlgorithm, b, 0, b.Length, 978, '\u03A6');
    byte[] a = KeyUtility.E(this.md5Hash);
    byte[] C = KeyUtility.E(this.sha1Holder.hashAlgorithm);
    // HashValue takes its length from HashSizeValue, set to 36 in the constructor, which matches
    // MD5's 16 bytes plus SHA1's 20.
    HashValue = new byte[HashSizeValue];
    ArrayCopier.w(a, 0, HashValue, 0, a.Length);
    ArrayCopier.w(C, 0, HashValue, a.Length, C.Length);
    return HashValue;
  }

  public override void Initialize() {
    this.md5Hash = ByteBuffer2.CreateHashAlgorithm<string>("MD5", 866, 892);
    this.sha1Holder.hashAlgorithm = ByteBuffer2.CreateHashAlgorithm<string>("SHA1", 360, 374);
  }

  /// <summary>
  /// Returns F.Hash only when h1 XOR l equals 75; every other pair of values gives null.
  /// </summary>
  internal static byte[] ReadHashBytes<T0>(T0 F, int l, int h1) where T0 : HashAlgorithm {
    if ((h1 ^ l) - 75 == 0)
    {
      return F.Hash;
    }
    return null;
  }

}
}
