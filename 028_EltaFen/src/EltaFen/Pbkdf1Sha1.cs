/*
 * Produces d bytes from a seed by hashing the seed followed by a 4-byte big-endian counter that
 * starts at 0, once per output block, and joining the results. The hash is named by V, which is
 * SHA1 unless changed. Each block uses the counter's next value.
 */
using System;
using System.Security.Cryptography;
namespace EltaFen {

internal sealed class Pbkdf1Sha1 : oy {

  /* constructors */

  public Pbkdf1Sha1() {
    this.V = "SHA1";
  }

  /* public methods */

  public string GetAlgorithmName() {
    return this.V;
  }

  public void SetAlgorithmName(string c) {
    if (c == null)
    {
      throw new ArgumentNullException("value");
    }
    this.V = c;
  }

  /* public properties */

  public string HashAlgorithmName {
    get { return GetAlgorithmName(); }
    set { this.SetAlgorithmName(value); }
  }

  public override byte[] GetBytes(byte[] b, int d) {
    if (b == null)
    {
      throw new ArgumentNullException("rgbSeed");
    }
    // With d of 0 the loop never runs and an empty array is returned.
    if (d < 0)
    {
      throw new Exception("Argument cannot be neagtive (cbReturn).");
    }
    byte[] k = new byte[d];
    HashAlgorithm I = ByteBuffer2.CreateHashAlgorithm<string>(this.V, 768, 798);
    byte[] F = new byte[4];
    // A, taken from KeyUtility.q(I), is how far s advances per pass and how many bytes of zs are
    // used while at least A remain; the last pass uses only d - s. For example, d = 50 and A = 20
    // give passes at s = 0, 20 and 40, and the last one places 10 bytes.
    int A = KeyUtility.q(I);
    int n = 0;
    int s = 0;
    while (s < d)
    {
      // For n = 1 the counter bytes are 00 00 00 01.
      F[0] = (byte) (n >> 24);
      F[1] = (byte) (n >> 16);
      F[2] = (byte) (n >> 8);
      F[3] = (byte) n;
      byte[] w = new byte[b.Length];
      DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(I, b, 0, b.Length, w, 0, '\u0250', 531);
      MatchElement.HashBytes<HashAlgorithm>(I, F, 0, 4, 720, '\u02A4');
      byte[] zs = KeyUtility.E(I);
      if (A <= (d - s))
      {
        ArrayCopier.w(zs, 0, k, s, A);
      }
      else
      {
        ArrayCopier.w(zs, 0, k, s, (d - s));
      }
      // The hash is reset before the next counter value is used.
      DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(I, 822, 780);
      n++;
      s += A;
    }
    return k;
  }

  internal static nint GetChainElement(nint kn, char e, short lD) {
    // Returns GetNextChainElem's result only when lD XOR e is 105, otherwise a zero pointer.
    if ((lD ^ e) - 105 == 0)
    {
      return nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChainElem(kn);
    }
    return default(nint);
  }
}
}
