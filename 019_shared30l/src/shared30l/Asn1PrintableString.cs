/*
 * Represents an ASN.1 PrintableString (tag 19) kept as a .NET string in Text, which starts empty.
 * Encode writes the result of ArraySlicer.rU for Text as content. DecodeFrom stores the result of
 * ArraySlicer.ry for the read content, then checks the tag.
 */
using System;

namespace shared30l {
  /// <summary>
  /// This class implements a Printable String
  /// </summary>
  internal sealed class Asn1PrintableString : Asn1Object {
    internal string Text = "";
    public Asn1PrintableString() {
      this.Tag = 19;
    }
    public Asn1PrintableString(string text) {
      this.Tag = 19;
      this.Text = text;
    }

    public override void Encode(AsnStream stream) {
      stream.WriteRawBytes(ArraySlicer.rU(Text), Tag);
    }
    public override void DecodeFrom(AsnStream stream) {
      Text = ArraySlicer.ry(stream.ReadContentBytes());
      CheckTagIgnoringClass(stream);
    }
    #region Misc Utilities
    internal static System.Web.UI.Page GetPage(System.Web.UI.Control control, int key1, int key2) {
      System.Web.UI.Page page = control.Page;
      return page;
    }
    #endregion
  }
}
