/*
 * Declares element types that add no behaviour to SignatureCodec or OctetString2, several of which
 * are typed fields of the structures in the other files, plus a static byte-conversion helper.
 */
namespace QuadeRix
{
  internal sealed class DigestAlgorithm : SignatureCodec
  {
    public DigestAlgorithm()
    {
    }

    /// <summary>Encoding.Convert of a byte range; the last two arguments are not used.</summary>
    internal static byte[] ConvertBytes<T0, T1>(T0 source, T1 destination, byte[] data, int offset, int count, int check1, char check2)
    {
      // Casting through object accepts any T0 and T1. Arguments that are not Encoding instances
      // fail here with InvalidCastException.
      return System.Text.Encoding.Convert((System.Text.Encoding)(object)source, (System.Text.Encoding)(object)destination, data, offset, count);
    }
  }

  internal sealed class SignatureAlgorithm : SignatureCodec
  {
    public SignatureAlgorithm()
    {
    }
  }

  internal sealed class SignatureValue : OctetString2
  {
    public SignatureValue()
    {
    }
  }

  internal sealed class StatementTypeKind : SignatureCodec
  {
    public StatementTypeKind()
    {
    }
  }

  internal sealed class NullAsn1Type : SignatureCodec
  {
    public NullAsn1Type()
    {
    }
  }
}
