/*
 * Represents a BER SET (tag 49) of DigestAlgorithm elements. Writing checks each child's type and
 * emits the encoded children as one value; decoding creates a DigestAlgorithm per member.
 */
namespace QuadeRix
{
  internal sealed class DigestAlgorithmSet : ConstructedValue
  {
    public DigestAlgorithmSet()
    {
      this.tag = 49;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      int index = 0;
      while (index < this.GetChildCount())
      {
        // A child that is not a DigestAlgorithm aborts with error 222. Partial output stays in the
        // local codec and never reaches encB.
        if (!(this.GetChild(index) is DigestAlgorithm))
        {
          throw new ConnectionException(222, "Type validation error in DigestAlgorithmIdentifiers.");
        }
        ((DigestAlgorithm) this.GetChild(index)).WriteTo(berCodec);
        ++index;
      }
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override BerElement CreateChild()
    {
      return (BerElement) new DigestAlgorithm();
    }
  }
}
