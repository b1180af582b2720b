/*
 * Derives bytes from a password and a salt using the hash named by hashName (MD5 by default), in
 * the manner of the PKCS #12 key derivation. A 64-byte block of one repeated ID byte (1, 2 or 3,
 * chosen by which DeriveKeyType method is called) is hashed with the salt and password blocks.
 * That result is rehashed c - 1 more times, and the digests are concatenated until t bytes exist.
 * The password is encoded as big-endian UTF-16 with a zero terminator. Small static helpers call
 * through to Encoding, DateTime, Capture and a certificate function only when their two guard
 * arguments match.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
namespace EltaFen {

internal sealed class PasswordKeyDeriver {
  private const int BlockSize = 64;

  /* private members */
  private string hashName;
  private string password;
  private DecryptingStream.BufferHolder saltHolder;

  /* public properties */

  public string GetHashName() {
    return this.hashName;
  }

  public void SetHashName(string value) {
    this.hashName = value;
  }

  public string GetPassword() {
    return this.password;
  }

  public void SetPassword(string value) {
    this.password = value;
  }

  public byte[] GetSalt() {
    return this.saltHolder.r;
  }

  public void SetSalt(byte[] value) {
    this.saltHolder.r = value;
  }

  /* public methods */

  public byte[] DeriveKeyType1(int c, int t) {
    byte[] p = new byte[BlockSize];
    for (int ds = 0; ds < BlockSize; ds++) {
      p[ds] = 1;
    }
    return this.Derive(c, p, t);
  }

  public byte[] DeriveKeyType2(int c, int t) {
    byte[] p = new byte[BlockSize];
    for (int ds = 0; ds < BlockSize; ds++) {
      p[ds] = 2;
    }
    return this.Derive(c, p, t);
  }

  public byte[] DeriveKeyType3(int c, int t) {
    byte[] p = new byte[BlockSize];
    for (int ds = 0; ds < BlockSize; ds++) {
      p[ds] = 3;
    }
    return this.Derive(c, p, t);
  }

  /// <summary>
  /// Returns BigEndianUnicode only when lf XOR pc is 23, otherwise null.
  /// </summary>
  internal static Encoding GetUnicodeEncoding(short lf, int pc) {
    if ((lf ^ pc) - 23 == 0)
    {
      return Encoding.BigEndianUnicode;
    }
    return null;
  }

  /// <summary>
  /// Calls Hb.GetBytes and returns its count only when check XOR key is 19; otherwise nothing is
  /// written and 11 is returned.
  /// </summary>
  internal static int EncodeChars<T0>(T0 Hb, char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, int key, short check) where T0 : Encoding {
    if ((check ^ key) - 19 == 0)
    {
      return Hb.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
    }
    return 11;
  }

  /// <summary>
  /// (pk XOR bh) - 23 picks Year for 0, Month for 1 and DayOfYear for 2; any other value returns bh
  /// itself.
  /// </summary>
  internal static int GetDateComponent(ref DateTime GG, short pk, int bh) {
    switch ((pk ^ bh) - 23)
    {
      case 0:
        return GG.Year;
      case 1:
        return GG.Month;
      case 2:
        return GG.DayOfYear;
      default:
        return bh;
    }
  }

  /// <summary>
  /// Gives Hb.Length only when sf XOR l is 7, otherwise 15.
  /// </summary>
  internal static int GetCaptureLength<T0>(T0 Hb, char sf, int l) where T0 : Capture {
    if ((sf ^ l) - 7 == 0)
    {
      return Hb.Length;
    }
    return 15;
  }

  /// <summary>
  /// CryptExportPublicKeyInfo is called only when c0 XOR g0 is 42; otherwise A is left as passed.
  /// </summary>
  internal static void ExportPublicKeyInfo(int a, nint f0, int lR, ref nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO A, short g0, char c0) {
    if ((c0 ^ g0) - 42 == 0)
    {
      nsoftware.Sys.Internal.Public.CertMgrLib.CryptExportPublicKeyInfo(a, f0, lR, ref A);
    }
  }

  /* private methods */

  private byte[] Derive(int c, byte[] p, int t) {
    HashAlgorithm hash = ByteBuffer2.CreateHashAlgorithm<string>(this.hashName, 779, 789);
    // GetHashSize's result is divided by 8, so hashLength counts bytes.
    int hashLength = DebugReporter.GetHashSize<HashAlgorithm>(hash, '\u00B0', '\u00AF') / 8;
    int s;
    byte[] saltBlock;
    if ( (this.saltHolder.r == null) || (this.saltHolder.r.Length == 0) )
    {
      saltBlock = TextProcessorBase.EmptyBytes;
    }
    else
    {
      // The salt is repeated cyclically to a multiple of 64 bytes. For example, when RoundUp gives
      // 1 for a 20-byte salt, the 64 bytes hold the salt three times and then its first 4 bytes.
      saltBlock = new byte[BlockSize * (int)PostBackEventArgs.RoundUp(this.saltHolder.r.Length / 64d, 531, '\u027F')];
      for (s = 0; s < saltBlock.Length; s++) {
        saltBlock[s] = this.saltHolder.r[s % this.saltHolder.r.Length];
      }
    }
    byte[] passwordBlock;
    byte[] m = this.GetPasswordBytes();
    if ( (m != null) && (m.Length != 0) )
    {
      passwordBlock = new byte[BlockSize * (int)PostBackEventArgs.RoundUp(m.Length / 64d, 747, '\u0287')];
      for (s = 0; s < passwordBlock.Length; s++) {
        passwordBlock[s] = m[s % m.Length];
      }
    }
    else
    {
      passwordBlock = TextProcessorBase.EmptyBytes;
    }
    ByteBuffer3 buffer = new ByteBuffer3();
    buffer.Append(saltBlock);
    buffer.Append(passwordBlock);
    byte[] input = buffer.ToArray();
    // This is the number of digests needed to cover t; for t = 24 and a 20-byte hash, RoundUp of
    // 1.2 should give 2.
    int blockCount = (int)PostBackEventArgs.RoundUp((double)t / (double)hashLength, 952, '\u03D4');
    byte[] q = TextProcessorBase.EmptyBytes;
    for (int A = 0; A < blockCount; A++)
    {
      DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(hash, 1007, 981);
      DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(hash, p, 0, p.Length, p, 0, '\u031A', 857);
      MatchElement.HashBytes<HashAlgorithm>(hash, input, 0, input.Length, 346, '\u012E');
      byte[] digest = KeyUtility.E(hash);
      // Rehashes the block's digest c - 1 more times; with c of 1 or less there are none.
      for (int round = 1; round < c; round++)
      {
        DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(hash, 65, 123);
        digest = HashComputer.ComputeDigest<HashAlgorithm>(hash, digest, '\u0285', 684);
      }
      byte[] expanded = new byte[BlockSize];
      for (s = 0; s < expanded.Length; s++) {
        expanded[s] = digest[s % digest.Length];
      }
      // Each 64-byte chunk of input has expanded plus 1 added to it as a big-endian number,
      // carrying from byte 63 down to byte 0. Any final carry is dropped. For example, last byte
      // 0xFF plus 0x00 plus 1 gives 256, which stores 0 and carries 1. When the salt and password
      // are both empty, input is empty and this loop does nothing.
      for (int j = 0; j < input.Length / BlockSize; j++)
      {
        int k = 1;
        for (int M = 63; M >= 0; M--)
        {
          k += (input[j * BlockSize + M] & 0xFF) + (expanded[M] & 0xFF);
          input[j * BlockSize + M] = (byte) k;
          k >>= 8;
        }
      }
      // m is reused as scratch here: q grows by one digest per block, for example to 40 bytes
      // after two 20-byte digests.
      m = CertificateCodec.CopyBytes(q);
      q = new byte[m.Length + digest.Length];
      ArrayCopier.w(m, 0, q, 0, m.Length);
      ArrayCopier.w(digest, 0, q, m.Length, digest.Length);
    }
    buffer = new ByteBuffer3();
    buffer.Append(q);
    // Only the first t bytes of the concatenated digests are returned.
    return buffer.Slice(0, t);
  }

  private byte[] GetPasswordBytes() {
    byte[] l;
    if (ConnectionBase.MeasureLength<string>(this.password, 94, 'J') == 0)
    {
      l = TextProcessorBase.EmptyBytes;
    }
    else
    {
      // 140 XOR 155 is 23, so the encoding is BigEndianUnicode. The buffer is sized for one
      // character more than the password. For a length of 2, b holds 6 bytes, and the last two are
      // never written and stay zero.
      byte[] b = new byte[(ConnectionBase.MeasureLength<string>(this.password, 626, '\u0266') + 1) * 2];
      GetUnicodeEncoding(140, 155).GetBytes(this.password, 0, ConnectionBase.MeasureLength<string>(this.password, 357, '\u0171'), b, 0);
      l = b;
    }
    return l;
  }

  /* constructors */

  public PasswordKeyDeriver() {
    this.saltHolder = new DecryptingStream.BufferHolder();
    this.hashName = "MD5";
    this.password = "";
    this.saltHolder.r = new byte[0];
  }
}
}
