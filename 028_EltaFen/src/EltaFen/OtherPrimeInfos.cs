/*
 * Keeps the list of PrimeInfo elements that form a BER SEQUENCE (tag 0x30), which
 * RsaPrivateKeySequence uses as its optional trailing field. AddOtherPrimeInfo appends to the
 * list. Encode checks each item and writes it into a child stream, then tags that stream and
 * appends it. Decode rebuilds the list item by item until the sub-reader reaches its end.
 */
using System;
using System.Collections;

namespace EltaFen {
internal  sealed class OtherPrimeInfos : AsnElement
  { // class OtherPrimeInfos

    internal ObjectList Items = new ObjectList();
    public OtherPrimeInfos()
    {
      this.tag = 48; // 0x30
    }

    public  void AddOtherPrimeInfo(PrimeInfo d) => ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Items, ( object ) d, 586, 588);

    public override void Encode(BerStream en)
    {
      object obj = ( object ) new BerStream();
      int num = 0;
      while (num < this.Items.t())
      {
        // A non-PrimeInfo item stops encoding with ArchiveException 222 before anything reaches
        // the parent stream.
        if (!(this.Items.G(num) is PrimeInfo))
          throw new ArchiveException(222, "Type validation error in OtherPrimeInfos.");
        (( object ) this.Items.G(num) as PrimeInfo).Encode(obj as BerStream);
        ++num;
      }
      (( BerStream ) obj).SetTagNumber(this.tag);
      en.AppendEncoded((( BerStream ) obj).FinalizeEncoding(), (obj as BerStream).GetIsFinal(), (obj as BerStream).GetWrittenCount(), (( BerStream ) obj).GetNeedsPadding());
    }

    public override void Decode(BerStream en)
    {
      object obj1 = en.CreateSubReader();
      ValidateTag(obj1 as BerStream);
      // The list is replaced, so decoded items never mix with items added earlier through
      // AddOtherPrimeInfo.
      this.Items = new ObjectList();
      while (!(obj1 as BerStream).IsAtEnd())
      {
        object obj2 = ( object ) new PrimeInfo();
        (( PrimeInfo ) obj2).SetConstructed(false);
        (( object ) obj2 as PrimeInfo).Decode(obj1 as BerStream);
        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Items, ( object ) (( object ) obj2 as PrimeInfo), 753, 759);
      }
      (( BerStream ) obj1).CloseSubSequence();
    }
} // class OtherPrimeInfos
}
