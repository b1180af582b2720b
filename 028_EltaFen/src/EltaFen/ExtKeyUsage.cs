/*
 * Models a BER SEQUENCE (tag 0x30) that holds a list of object identifiers. AddEntry appends to
 * Entries. Encode writes each entry into a child stream, then tags that stream and appends it to
 * the parent. Decode rebuilds the list from a sub-reader until the sub-reader is at its end. Two
 * static helpers forward to SSLSockFilter.SaveExtra and set a DbParameter's SourceVersion.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using nsoftware.Sys.Internal.Public;

namespace EltaFen {
internal  sealed class ExtKeyUsage : AsnElement
  { // class ExtKeyUsage

    internal ObjectList Entries = new ObjectList();
    public ExtKeyUsage()
    {
      this.tag = 48; // 0x30
    }

    public  void AddEntry(AsnObjectId d) => ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Entries, ( object )d, 393, 399);

    public override void Encode(BerStream en)
    {
      object obj = ( object )new BerStream();
      int num = 0;
      while (num < this.Entries.t())
      {
        // Entries is an untyped list, so each item is checked before encoding; a non-AsnObjectId
        // aborts the whole encode with ArchiveException 222, before anything is appended to the
        // parent.
        if (!(this.Entries.G(num) is AsnObjectId))
          throw new ArchiveException(222, "Type validation error in ExtKeyUsage.");
        (( object )this.Entries.G(num) as AsnObjectId).Encode(obj as BerStream);
        ++num;
      }
      (obj as BerStream).SetTagNumber(this.tag);
      en.AppendEncoded((( BerStream ) obj).FinalizeEncoding(), (obj as BerStream).GetIsFinal(), (obj as BerStream).GetWrittenCount(), (( BerStream ) obj).GetNeedsPadding());
    }

    public override void Decode(BerStream en)
    {
      object obj1 = en.CreateSubReader();
      ValidateTag(obj1 as BerStream);
      // Decoding replaces the list rather than extending it, so earlier entries are dropped; an
      // empty sequence leaves Entries empty.
      this.Entries = new ObjectList();
      while (!(obj1 as BerStream).IsAtEnd())
      {
        object obj2 = ( object )new AsnObjectId();
        (obj2 as AsnObjectId).Decode(obj1 as BerStream);
        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Entries, ( object )(obj2 as AsnObjectId), 842, 844);
      }
      (obj1 as BerStream).CloseSubSequence();
    }

    internal static void ProcessSecBuffers(
      byte[] A_0,
      SecBuffer[] A_1,
      ref int A_2,
      char A_3,
      int A_4)
    {
      // A_2 is passed by reference, so any change SaveExtra makes to it is seen by the caller.
      SSLSockFilter.SaveExtra(A_0, A_1, ref A_2);
    }

    internal static void SetSourceVersion<T0>(
      T0 A_0,
      DataRowVersion A_1,
      char A_2,
      short A_3)
      where T0 : DbParameter
    {
      A_0.SourceVersion = A_1;
    }
} // class ExtKeyUsage
}
