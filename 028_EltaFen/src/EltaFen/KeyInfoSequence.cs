/*
 * Holds a BER SEQUENCE (tag 0x30) of three binary values: Header, Data and Footer. Encode writes
 * them in that order into a child stream, which is then tagged and appended to the parent. Decode
 * reads them back in the same order from a sub-reader, so the two orders must stay matched.
 */
namespace EltaFen {
internal  sealed class KeyInfoSequence : AsnElement
  {

    internal AsnBinary Header = new AsnBinary();
    internal AsnBinary Data = new AsnBinary();
    internal AsnBinary Footer = new AsnBinary();
    public KeyInfoSequence()
    {
      this.tag = 48; // 0x30
    }

    public override void Encode(BerStream d)
    {
      object element = ( object ) new BerStream();
      this.Header.Encode(element as BerStream);
      this.Data.Encode(element as BerStream);
      this.Footer.Encode(element as BerStream);
      (( BerStream ) element).SetTagNumber(this.tag);
      d.AppendEncoded((element as BerStream).FinalizeEncoding(), (( BerStream ) element).GetIsFinal(), (element as BerStream).GetWrittenCount(), (( BerStream ) element).GetNeedsPadding());
    }

    public override void Decode(BerStream d)
    {
      object cur_rec = d.CreateSubReader();
      ValidateTag(cur_rec as BerStream);
      this.Header.Decode(cur_rec as BerStream);
      this.Data.Decode(cur_rec as BerStream);
      this.Footer.Decode(cur_rec as BerStream);
      (cur_rec as BerStream).CloseSubSequence();
    }
}
}
