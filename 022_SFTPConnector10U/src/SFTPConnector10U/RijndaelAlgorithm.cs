/*
 * Configures a SymmetricCipherBase with a fixed 64-bit block, keys from 1 to 448 bits in 1-bit
 * steps, and CBC with no padding by default. It creates transforms that take the current mode and
 * padding, and sizes key and IV generation from the key and block sizes. Two static generic
 * helpers wrap reflection invocation and float parsing.
 */
using System;
using Microsoft.VisualBasic;

namespace SFTPConnector10U
{
  internal class RijndaelAlgorithm : SFTPConnector10U.SymmetricCipherBase
  {
    public RijndaelAlgorithm()
    {
      this.LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1];
      this.LegalKeySizesValue[0] = new System.Security.Cryptography.KeySizes(1, 448, 1);
      this.LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[1];
      this.LegalBlockSizesValue[0] = new System.Security.Cryptography.KeySizes(64, 64, 0);
      this.BlockSizeValue = 64;
      this.FeedbackSizeValue = 64;
      this.KeySizeValue = 128;
      this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
      this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
    }

    public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {
      // ModeValue and PaddingValue are read at this call, so later changes do not reach transforms
      // already created. The as cast yields null if the object is not an ICryptoTransform.
      System.IDisposable transform = new BlowfishModeTransform(key, iv, this.ModeValue, this.PaddingValue);

      return transform as System.Security.Cryptography.ICryptoTransform;
    }
    public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {
      object transform = new SFTPConnector10U.BlowfishDecryptor(key, iv, this.ModeValue, this.PaddingValue);

      return transform as System.Security.Cryptography.ICryptoTransform;
    }
    public override void GenerateKey()
    {
      // Requests KeySizeValue / 8 bytes, which is 16 for the default 128-bit size, and installs
      // them through SetKey.
      this.SetKey(CryptoHelper.F(this.KeySizeValue / 8));
    }
    public override void GenerateIV()
    {
      // The IV is sized from the block size, 64 bits, which gives 8 bytes.
      this.SetIv(CryptoHelper.F(this.BlockSizeValue / 8));
    }

    public override void SetKey(byte[] rgbKey)
    {
      base.SetKey(rgbKey);
    }

    internal static object InvokeMethod<T0,T1>(T0 method, T1 target, object[] arguments, int key1, char key2) where T0 : System.Reflection.MethodBase
    {
      // MethodBase.Invoke ignores target for static methods, and any exception from the invoked
      // method arrives wrapped in TargetInvocationException.
      return method.Invoke((object) target, arguments);
    }

    internal static bool TryParseFloat<T0>(T0 text, ref float result, char key1, char key2) where T0 : class
    {
      // The cast throws InvalidCastException when T0 is not string, and a null string returns
      // false. Parsing uses the current culture, and on failure result is set to 0.
      return float.TryParse((string) (object) text, out result);
    }
  }
}
