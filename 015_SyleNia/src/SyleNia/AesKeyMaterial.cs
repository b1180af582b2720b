/*
 * Builds an encryption key, an authentication key and a 2-byte password verifier from a password
 * and salt using Pbkdf2 with a count of 1000. It remembers the last inputs, so repeating Derive
 * with the same password, salt and key length keeps the existing keys. DeriveWithSalt supplies the
 * salt itself, reusing the previous salt when KeepSalt is set.
 */
using System;
using System.Text.RegularExpressions;

namespace SyleNia
{
  internal sealed class AesKeyMaterial
  {
    internal byte[] EncryptionKey = (byte[]) null;
    internal byte[] AuthenticationKey = (byte[]) null;
    internal byte[] PasswordVerifier = (byte[]) null;
    internal int KeyLength = 0;
    internal byte[] PreviousSalt = new byte[0];
    internal byte[] PreviousInput = new byte[0];
    internal bool KeepSalt = false;

    public AesKeyMaterial()
    {
    }

    public void SetKeepSalt(bool keepSalt)
    {
      this.KeepSalt = keepSalt;
    }

    public byte[] GetEncryptionKey()
    {
      return this.EncryptionKey;
    }

    public byte[] GetAuthenticationKey()
    {
      return this.AuthenticationKey;
    }

    public byte[] GetPasswordVerifier()
    {
      return this.PasswordVerifier;
    }

    public byte[] GetPreviousSalt()
    {
      return this.PreviousSalt;
    }

    public void Derive(byte[] password, byte[] salt, AesKeySettings settings)
    {
      // Returns early, keeping the current keys, when both ByteArrayHelper.l checks hold and
      // KeyLength equals the settings' key length.
      if (ByteArrayHelper.l(password, this.PreviousInput) && ByteArrayHelper.l(salt, this.PreviousSalt) && this.KeyLength == settings.GetKeyLength())
        return;
      // For strength 3 (key length 32), the value passed to A is 66. ArrayUtil.p is then given
      // offsets 0, 32 and 64 of the result for EncryptionKey, AuthenticationKey and
      // PasswordVerifier.
      object derived = (object) new Pbkdf2(password, salt, 1000).A(2 + 2 * settings.GetKeyLength());
      int length = settings.GetKeyLength();
      this.EncryptionKey = new byte[length];
      this.AuthenticationKey = new byte[length];
      this.PasswordVerifier = new byte[2];
      ArrayUtil.p(derived as byte[], 0, this.EncryptionKey, 0, length);
      ArrayUtil.p(derived as byte[], length, this.AuthenticationKey, 0, length);
      ArrayUtil.p(derived as byte[], length * 2, this.PasswordVerifier, 0, 2);
      // These fields hold the caller's arrays themselves, so changing those arrays later alters
      // the next early-return check.
      this.PreviousInput = password;
      this.PreviousSalt = salt;
      this.KeyLength = settings.GetKeyLength();
    }

    public void DeriveWithSalt(byte[] password, AesKeySettings settings)
    {
      byte[] salt = (byte[]) null;
      // PreviousSalt starts empty, so the first call never reuses it, because valid settings need
      // 8, 12 or 16 bytes of salt.
      if (this.KeepSalt && this.PreviousSalt.Length == settings.GetSaltLength())
        salt = this.PreviousSalt;
      else
        salt = BitMath.IB(settings.GetSaltLength());
      this.Derive(password, salt, settings);
    }

    static AesKeyMaterial()
    {
      AsnResolverElement.RegisterResolver();
    }

    internal static void Dispose<T0>(T0 target, short check1, short check2)
    {
      GC.SuppressFinalize((object) target);
    }

    internal sealed class MatchCache
    {
      internal MatchCollection Matches;
      internal bool Success;

      internal MatchCache()
      {
      }
    }
  }
}
