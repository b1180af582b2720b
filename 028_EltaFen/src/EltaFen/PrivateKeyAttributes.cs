/*
 * Holds a BER SEQUENCE (tag 0x30) of attribute items in an untyped list. AddItem appends an
 * AttributeEncoder. Encode writes each item that is a NullableRowEncoder into a child stream, then
 * tags that stream and appends it. Decode refills the list with NullableRowEncoder items until the
 * sub-reader is exhausted. Two static helpers turn a string into bytes with a given encoding and
 * forward a chain-count request to CertMgrLib.
 */
using System;
using System.Collections;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace EltaFen {
internal  sealed class PrivateKeyAttributes : AsnElement
  { // class PrivateKeyAttributes

    internal ObjectList Items = new ObjectList();
    public PrivateKeyAttributes()
    {
      this.tag = 48; // 0x30
    }

    public  void AddItem(AttributeEncoder d) => ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Items, ( object ) d, 816, 822);

    public override void Encode(BerStream en)
    {
      object obj = ( object ) new BerStream();
      int num = 0;
      while (num < this.Items.t())
      {
        // Only NullableRowEncoder instances pass this check; any item added through AddItem that
        // is not one makes Encode throw ArchiveException 222.
        if (!(this.Items.G(num) is NullableRowEncoder))
          throw new ArchiveException(222, "Type validation error in PrivateKeyAttributes.");
        (( object ) this.Items.G(num) as NullableRowEncoder).Encode(obj as BerStream);
        ++num;
      }
      (obj as BerStream).SetTagNumber(this.tag);
      en.AppendEncoded((( BerStream ) obj).FinalizeEncoding(), (( BerStream ) obj).GetIsFinal(), (obj as BerStream).GetWrittenCount(), (obj as BerStream).GetNeedsPadding());
    }

    public override void Decode(BerStream en)
    {
      object obj1 = en.CreateSubReader();
      ValidateTag(obj1 as BerStream);
      // Existing items are discarded, and each new item has SetConstructed(false) called on it
      // before it decodes.
      this.Items = new ObjectList();
      while (!(obj1 as BerStream).IsAtEnd())
      {
        object obj2 = ( object ) new NullableRowEncoder();
        (( NullableRowEncoder ) obj2).SetConstructed(false);
        (( object ) obj2 as NullableRowEncoder).Decode(obj1 as BerStream);
        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Items, ( object ) (( object ) obj2 as NullableRowEncoder), 882, 884);
      }
      (( BerStream ) obj1).CloseSubSequence();
    }

    internal static byte[] EncodeToBytes<T0, T1>(
      T1 A_0,
      T0 A_1,
      int A_2,
      char A_3)
      where T0 : class
      where T1 : Encoding
    {
      // A_1 is cast to string, so a non-string argument throws InvalidCastException.
      return A_0.GetBytes((string) (object) A_1);
    }

    internal static int GetChainCount(nint A_0, short A_1, char A_2)
    {
      return CertMgrLib.GetChainCount(A_0);
    }
} // class PrivateKeyAttributes
}
