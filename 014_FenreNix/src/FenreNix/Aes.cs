/*
 * Provides a block cipher that accepts 128- or 192-bit keys and builds encryptor and decryptor
 * transforms from the current key, IV, mode and padding. Its SetKey adjusts the stored key in
 * 8-byte blocks. XteaCipher adds static helpers that transform one 8-byte block in place. Each
 * helper reads the block as two little-endian 32-bit words, runs three DesEngine passes with three
 * key arrays, and writes the words back.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace FenreNix
{
  internal class AesCipher2 : SymmetricCipherBase
  {
    internal static char[] charTable;

    public AesCipher2()
    {
      // The range runs from 128 to 192 bits in steps of 64, so only 16-byte and 24-byte keys are
      // legal.
      LegalKeySizesValue = new KeySizes[]{new KeySizes(128, 192, 64)};

      KeySizeValue  = 128;
    }

    public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {
      return new BlockDecryptor(key, iv, ModeValue, PaddingValue);
    }

    public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {
      return new BlockEncryptor(key, iv, ModeValue, PaddingValue);
    }

    public override void SetKey(byte[] key)
    {
      base.SetKey(key);

      // AdjustKeyBlock runs after base.SetKey has stored the key, once for each 8-byte block. A
      // 16-byte key gets the calls at offsets 0 and 8, and a 24-byte key also gets one at 16.
      SymmetricCipherBase.AdjustKeyBlock(KeyValue, 0);
      SymmetricCipherBase.AdjustKeyBlock(KeyValue, 8);
      if (KeyValue.Length == 24)
        SymmetricCipherBase.AdjustKeyBlock(KeyValue, 16);
    }
  }

  internal sealed class XteaCipher : AesCipher2
  {
    internal static void EncryptBlock(byte[] block, uint[] firstKeys, uint[] secondKeys, uint[] thirdKeys)
    {
      uint[] words = new uint[2];
      int pos = 0;
      for (int i = 0; i < 2; i++)
      {
        // Bytes are packed little-endian, so bytes 01 02 03 04 become 0x04030201. The top byte is
        // cast to uint before its shift.
        words[i] = (uint)(block[pos] | block[pos + 1] << 8 | block[pos + 2] << 16) | (uint)block[pos + 3] << 24;
        pos += 4;
      }

      // The three passes run in place on the same two words: Encrypt with firstKeys, Decrypt with
      // secondKeys, then Encrypt with thirdKeys.
      DesEngine.Encrypt(words, firstKeys);
      DesEngine.Decrypt(words, secondKeys);
      DesEngine.Encrypt(words, thirdKeys);

      // The result overwrites the caller's block in the same little-endian order it was read in.
      pos = 0;
      for (int i = 0; i < 2; i++)
      {
        block[pos++] = (byte)words[i];
        block[pos++] = (byte)(words[i] >> 8);
        block[pos++] = (byte)(words[i] >> 16);
        block[pos++] = (byte)(words[i] >> 24);
      }
    }

    internal static void DecryptBlock(byte[] block, uint[] firstKeys, uint[] secondKeys, uint[] thirdKeys)
    {
      uint[] words = new uint[2];
      int pos = 0;
      for (int i = 0; i < 2; i++)
      {
        words[i] = (uint)(block[pos] | block[pos + 1] << 8 | block[pos + 2] << 16) | (uint)block[pos + 3] << 24;
        pos += 4;
      }

      // This mirrors EncryptBlock in reverse order, starting with thirdKeys, and each step uses
      // the opposite direction.
      DesEngine.Decrypt(words, thirdKeys);
      DesEngine.Encrypt(words, secondKeys);
      DesEngine.Decrypt(words, firstKeys);

      pos = 0;
      for (int i = 0; i < 2; i++)
      {
        block[pos++] = (byte)words[i];
        block[pos++] = (byte)(words[i] >> 8);
        block[pos++] = (byte)(words[i] >> 16);
        block[pos++] = (byte)(words[i] >> 24);
      }
    }

    public XteaCipher()
    {
    }

    /// <summary>
    /// The value is cast to string through object before it is added, so a T1 that is not a string
    /// throws InvalidCastException.
    /// </summary>
    internal static void AppendEntry<T0, T1>(T0 prefixes, T1 value, char seed1, char seed2) where T0 : HttpListenerPrefixCollection where T1 : class
    {
      prefixes.Add((string)(object)value);
    }

    internal static double NextRandomScaled<T0>(T0 random, int seed1, short seed2) where T0 : Random
    {
      return random.NextDouble();
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct BlockHolder
    {
      internal OidNameMap Payload;
    }
  }
} /* FenreNix */
