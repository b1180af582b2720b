using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
namespace shared30l
{
  internal sealed class OidConstants
{
internal const string RsaEncryptionOid = "1.2.840.113549.1.1.1";
internal const string DsaSignatureOid = "1.2.840.10040.4.1";
public OidConstants()
{
    }
/// <summary>
/// The loop exits only when check XOR key equals 41. Any other pair makes it spin forever.
/// </summary>
internal static int ResolvePort(System.Uri uri, int key, int check)
{
while ((check ^ key) != 41)
{
}
return uri.Port;
}
}
  internal abstract class PrivateKeyProvider
{
protected string keyAlgorithmName = null;
protected PrivateKeyProvider(string name)
{
keyAlgorithmName = name;
}
    public abstract KeyExchange CreateKeyExchange(KeyEntry entry);
    public abstract PrivateKey CreateSigner(KeyEntry entry);
    /// <summary>
    /// Picks the provider by key algorithm name. Only "RSA" and "DSA" are accepted, and any other
    /// value throws.
    /// </summary>
    public static PrivateKeyProvider Create(string algorithm)
    {
      PrivateKeyProvider provider = CreateForAlgorithm(algorithm, null);
      return provider;
    }
    public static PrivateKeyProvider CreateForAlgorithm(string algorithm, string name)
    {
      PrivateKeyProvider provider;
      if (StringChecks.p(algorithm, "RSA", 373, 278))
      {
        provider = new RsaKeyFactory(name);
      }
      else
      {
        if (StringChecks.p(algorithm, "DSA", 710, 677))
        {
          provider = new LockReleaser(name);
        }
        else
        {
          throw new Exception("Unknown private key algorithm: " + algorithm);
        }
      }
      return provider;
    }
/// <summary>
/// Same gate as above: only check XOR key equal to 82 returns. Otherwise it never returns.
/// </summary>
internal static System.Reflection.MethodInfo FindMethod(System.Type type, string name, System.Type[] parameterTypes, int key, int check)
{
while ((check ^ key) != 82)
{
}
return type.GetMethod(name, parameterTypes);
}
}
  internal sealed class CertificatePair : KeyEntry
{
private BigNumber first = null;
private BigNumber second = null;
    public CertificatePair(BigNumber first, BigNumber second)
    {
      this.first = first;
      this.second = second;
    }
    public BigNumber GetFirst()
    {
      BigNumber value = first;
      return value;
    }
    public BigNumber GetSecond()
    {
      BigNumber value = second;
      return value;
    }
/// <summary>
/// Only check XOR key equal to 117 lets this return.
/// </summary>
internal static int EnsureBuilderCapacity(StringBuilder builder, int capacity, int key, int check)
{
while ((check ^ key) != 117)
{
}
return builder.EnsureCapacity(capacity);
}
}
  internal class CertificateLink : KeyEntry
{
private BigNumber issuer = null;
private BigNumber subject = null;
    public CertificateLink(BigNumber issuer, BigNumber subject)
    {
      this.issuer = issuer;
      this.subject = subject;
    }
    public BigNumber GetIssuer()
    {
      BigNumber value = issuer;
      return value;
    }
    public BigNumber GetSubject()
    {
      BigNumber value = subject;
      return value;
    }
/// <summary>
/// Only check XOR key equal to 35 lets this return.
/// </summary>
internal static string FormatLong(long value, int toBase, int key, int check)
{
while ((check ^ key) != 35)
{
}
return System.Convert.ToString(value, toBase);
}
}
}
