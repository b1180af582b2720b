/*
 * Describes a BER SEQUENCE (tag 0x30) of an ExtensionList, a ContentEnvelope and a bit string.
 * These are encoded and decoded in that order through a child stream or a sub-reader. It also
 * nests two plain data holders: SecurityContextInfo, with two strings and a SecHandle, and
 * HandshakeState, which groups five related objects.
 */
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace EltaFen {
internal  sealed class TlsConnectionInfo : AsnElement
  {

    internal ExtensionList Extensions = new ExtensionList();
    internal ContentEnvelope Attributes = new ContentEnvelope();
    internal BitStringValue Identifiers = new BitStringValue();
    public TlsConnectionInfo()
    {
      this.tag = 48; // 0x30
    }

    public override void Encode(BerStream d)
    {
      object element = ( object ) new BerStream();
      this.Extensions.Encode(element as BerStream);
      this.Attributes.Encode(element as BerStream);
      this.Identifiers.Encode(element as BerStream);
      (( BerStream ) element).SetTagNumber(this.tag);
      d.AppendEncoded((element as BerStream).FinalizeEncoding(), (( BerStream ) element).GetIsFinal(), (element as BerStream).GetWrittenCount(), (element as BerStream).GetNeedsPadding());
    }

    public override void Decode(BerStream d)
    {
      // Extensions must be decoded first because each part reads from the current position of the
      // shared sub-reader.
      object cur_rec = d.CreateSubReader();
      ValidateTag(cur_rec as BerStream);
      this.Extensions.Decode(cur_rec as BerStream);
      this.Attributes.Decode(cur_rec as BerStream);
      this.Identifiers.Decode(cur_rec as BerStream);
      (cur_rec as BerStream).CloseSubSequence();
    }

    internal sealed class SecurityContextInfo
    {
      internal string Target;
      internal string Token;
      internal SecHandle Handle;

      internal SecurityContextInfo()
      {
      }
    }

    /// <summary>
    /// LayoutKind.Auto lets the runtime arrange the fields, so this struct has no fixed memory
    /// layout and cannot be marshaled to native code.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct HandshakeState
    {
      internal Formatter Credential;
      internal Formatter ContextSession;
      internal FeedData Certificate;
      internal ConfigNode Cipher;
      internal Handler Policy;
    }
}
}
