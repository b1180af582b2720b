/*
 * Represents a BER SET (tag 49, 0x31) of certificate choices. Writing encodes each child into a
 * scratch codec and emits the result as one value; decoding creates a CertificateChoice per
 * member.
 */
namespace QuadeRix
{
  internal sealed class CertificateSet : ConstructedValue
  {
    public CertificateSet()
    {
      this.tag = 49;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      int index = 0;
      // Children go into a local codec, so encB receives nothing if a child fails the type check.
      while (index < this.GetChildCount())
      {
        if (!(this.GetChild(index) is BerElement))
        {
          throw new ConnectionException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
        }
        ((CertificateChoice) this.GetChild(index)).WriteTo(berCodec);
        ++index;
      }
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    /// <summary>
    /// Each member decoded from the set starts as an empty CertificateChoice.
    /// </summary>
    protected internal override BerElement CreateChild()
    {
      return (BerElement) new CertificateChoice();
    }
  }
}
