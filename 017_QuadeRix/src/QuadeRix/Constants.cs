namespace QuadeRix
{
  /// <summary>
  /// Type aliases over shared codecs, so each role in a signed message has its own named type.
  /// </summary>
  internal sealed class DigestAlgorithm : SignatureCodec
  {
    public DigestAlgorithm()
    {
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
