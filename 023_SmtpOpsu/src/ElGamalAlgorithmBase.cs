/*
 * Abstract ElGamal base that declares encrypt, decrypt, key import and key export, and holds the
 * modulus and key-size check flag; XML import does nothing and XML export returns an empty string.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
  internal abstract class ElGamalAlgorithmBase : AsymmetricAlgorithm
  {
    internal BigNum Modulus;
    internal bool ValidateKeySize;

    public abstract byte[] Decrypt(byte[][] rgb);

    public abstract byte[][] Encrypt(byte[] rgb);

    public abstract ElGamalParameters ExportKey(bool includePrivateParameters);

    public abstract void ImportKey(ElGamalParameters ec);

    public override void FromXmlString(string xmlString)
    {
    }

    public override string ToXmlString(bool includePrivateParameters)
    {
      object obj = "";
      return obj as string;
    }
  }
}
