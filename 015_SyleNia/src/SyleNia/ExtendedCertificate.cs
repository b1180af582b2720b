/*
 * Encodes and decodes a tagged sequence of three child elements: ExtendedCertificateInfo, Helper
 * and Attributes, always in that order. Encode writes the children into a new BerStream, sets the
 * tag on it and copies the finished bytes into the caller's stream. Decode reads the children back
 * in the same order from a child reader.
 */
namespace SyleNia
{
  internal sealed class ExtendedCertificate : SyleNia.AsnElementBase
  {
    public ExtendedCertificate()
    {
      // 48 is the BER tag for a constructed SEQUENCE. ExtendedCertificateOrCertificate replaces it
      // with 160 before decoding the context-tagged form.
      this.Tag = 48;
    }
    internal ExtendedCertificateInfo ExtendedCertificateInfo = new ExtendedCertificateInfo();
    internal ClientHelpers Helper = new ClientHelpers();
    internal ParsedDateValue Attributes = new ParsedDateValue();
    internal static byte[] TokenBytes;
    public override void Encode(BerStream a)
    {
      object b = new BerStream();
      this.ExtendedCertificateInfo.Encode(b as BerStream);
      this.Helper.Encode(b as BerStream);
      this.Attributes.Encode(b as BerStream);
      (b as BerStream).SetTagValue(this.Tag);
      a.WriteRaw((b as BerStream).FinishEncoding(), ((BerStream)b).IsDefiniteLength(), (b as BerStream).GetBytesWritten(), ((BerStream)b).IsNoPadding());
    }
    public override void Decode(BerStream a)
    {
      object b = a.CreateChildReader();
      this.CheckTagStrict(b as BerStream);
      this.ExtendedCertificateInfo.Decode(b as BerStream);
      this.Helper.Decode(b as BerStream);
      this.Attributes.Decode(b as BerStream);
      ((BerStream)b).SkipEndOfContents();
    }
  }
}
