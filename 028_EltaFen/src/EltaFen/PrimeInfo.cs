/*
 * Encodes and decodes one BER SEQUENCE (tag 0x30) of three integers, PrimeValue, ExponentValue and
 * CoefficientValue, always in that order; instances appear as the items of OtherPrimeInfos.
 */
namespace EltaFen {
internal  sealed class PrimeInfo : AsnElement
  {

    internal AsnInteger PrimeValue = new AsnInteger();
    internal AsnInteger ExponentValue = new AsnInteger();
    internal AsnInteger CoefficientValue = new AsnInteger();
    public PrimeInfo()
    {
      this.tag = 48; // 0x30
    }

    public override void Encode(BerStream en)
    {
      object obj = ( object ) new BerStream();
      this.PrimeValue.Encode(obj as BerStream);
      this.ExponentValue.Encode(obj as BerStream);
      this.CoefficientValue.Encode(obj as BerStream);
      (( BerStream ) obj).SetTagNumber(this.tag);
      en.AppendEncoded((( BerStream ) obj).FinalizeEncoding(), (( BerStream ) obj).GetIsFinal(), (( BerStream ) obj).GetWrittenCount(), (( BerStream ) obj).GetNeedsPadding());
    }

    public override void Decode(BerStream en)
    {
      // The three integers share one sub-reader, so each Decode starts where the previous one
      // stopped; reordering the calls would put values into the wrong fields.
      object obj = en.CreateSubReader();
      ValidateTag(obj as BerStream);
      this.PrimeValue.Decode(obj as BerStream);
      this.ExponentValue.Decode(obj as BerStream);
      this.CoefficientValue.Decode(obj as BerStream);
      (( BerStream ) obj).CloseSubSequence();
    }
}
}
