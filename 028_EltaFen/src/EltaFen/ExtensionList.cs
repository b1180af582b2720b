/*
 * Represents a BER SEQUENCE (tag 0x30) of four parts: Preamble, Payload, Trailer and Footer. They
 * are encoded and decoded in that fixed order through a child stream or a sub-reader. The
 * constructor retags Footer to 0xA0, the context-specific constructed [0] tag.
 */
using System;

namespace EltaFen {
internal  sealed class ExtensionList : AsnElement
  {

    internal CertificateKeyHelper Preamble = new CertificateKeyHelper();
    internal RdnSequenceAdapter Payload = new RdnSequenceAdapter();
    internal PublicKeyDecoder Trailer = new PublicKeyDecoder();
    internal AttributeValueRowSet Footer = new AttributeValueRowSet();
    public ExtensionList()
    {
      this.tag = 48; // 0x30
      // This is set once here, so both Encode and Decode handle Footer with the [0] tag rather
      // than its type's default tag.
      this.Footer.tag = 160; // 0xA0
    }

    public override void Encode(BerStream d)
    {
      object element = ( object ) new BerStream();
      this.Preamble.Encode(element as BerStream);
      this.Payload.Encode(element as BerStream);
      this.Trailer.Encode(element as BerStream);
      this.Footer.Encode(element as BerStream);
      (( BerStream ) element).SetTagNumber(this.tag);
      d.AppendEncoded((( BerStream ) element).FinalizeEncoding(), (element as BerStream).GetIsFinal(), (( BerStream ) element).GetWrittenCount(), (element as BerStream).GetNeedsPadding());
    }

    public override void Decode(BerStream d)
    {
      // Each part takes its bytes from the same sub-reader in turn, so changing the call order
      // would misalign every field that follows.
      object cur_rec = d.CreateSubReader();
      ValidateTag(cur_rec as BerStream);
      this.Preamble.Decode(cur_rec as BerStream);
      this.Payload.Decode(cur_rec as BerStream);
      this.Trailer.Decode(cur_rec as BerStream);
      this.Footer.Decode(cur_rec as BerStream);
      (( BerStream ) cur_rec).CloseSubSequence();
    }

    internal static bool IsStandardUri<T0>(T0 A_0, short A_1, char A_2) where T0 : Uri
    {
      // Returns Uri.IsDefaultPort, which is true when the URI uses its scheme's default port.
      return A_0.IsDefaultPort;
    }
}
}
