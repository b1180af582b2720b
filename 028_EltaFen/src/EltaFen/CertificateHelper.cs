/*
 * Holds a BER SEQUENCE (tag 0x30) of two binary values, Header then Body. Encode writes them into
 * a child BerStream and appends that stream to the parent. Decode reads them back in the same
 * order from a sub-reader. Static pass-throughs cover subject-name lookup from a native pointer,
 * MD5 creation, ending an asynchronous stream read and culture-aware upper-casing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace EltaFen {
internal  sealed class CertificateHelper : AsnElement
  {

    internal AsnBinary Header = new AsnBinary();
    internal AsnBinary Body = new AsnBinary();
    public CertificateHelper()
    {
      this.tag = 48; // 0x30
    }

    public override void Encode(BerStream d)
    {
      // Children go into a separate stream first so that the finished contents can be tagged and
      // appended to the parent as one element; Header must precede Body because Decode reads them
      // in that order.
      object element = ( object ) new BerStream();
      this.Header.Encode(element as BerStream);
      this.Body.Encode(element as BerStream);
      (( BerStream ) element).SetTagNumber(this.tag);
      d.AppendEncoded((( BerStream ) element).FinalizeEncoding(), (( BerStream ) element).GetIsFinal(), (element as BerStream).GetWrittenCount(), (( BerStream ) element).GetNeedsPadding());
    }

    public override void Decode(BerStream d)
    {
      // Works inside a sub-reader created from the parent stream: the tag is checked, Header and
      // Body are filled in turn, and CloseSubSequence ends that scope.
      object cur_rec = d.CreateSubReader();
      ValidateTag(cur_rec as BerStream);
      this.Header.Decode(cur_rec as BerStream);
      this.Body.Decode(cur_rec as BerStream);
      (cur_rec as BerStream).CloseSubSequence();
    }

    internal static string GetSubjectName(nint A_0, char A_1, char A_2)
    {
      // The result depends on the XOR of the two chars minus 95. An XOR of 95 (for example 'a' 97
      // with '>' 62) reads the subject through CertLib, an XOR of 96 reads A_0 as a Unicode
      // string, and any other value returns null.
      switch (((int) A_2 ^ (int) A_1) - 95)
      {
        case 0:
          return CertLib.GetSubject(A_0);
        case 1:
          return Marshal.PtrToStringUni(A_0);
        default:
          return null;
      }
    }

    internal static MD5 CreateMd5(int A_0, short A_1)
    {
      return MD5.Create();
    }

    internal static int EndReadStream<T0, T1>(T0 A_0, T1 A_1, char A_2, int A_3)
      where T0 : Stream
      where T1 : IAsyncResult
    {
      return A_0.EndRead(A_1);
    }

    internal static string ToUpperCulture<T0, T1>(
      T0 A_0,
      T1 A_1,
      char A_2,
      int A_3)
      where T0 : class
      where T1 : CultureInfo
    {
      // A_0 is cast to string, so a non-string argument throws InvalidCastException and a null one
      // throws when ToUpper is called.
      return ((string) (object) A_0).ToUpper(A_1);
    }
}
}
