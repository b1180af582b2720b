/*
 * Encodes and decodes a SEQUENCE of Version, Certificate and Extensions, following the same
 * pattern as ExtendedCertificate. The children are written into a scratch BerStream, which is then
 * tagged and copied into the outer stream. Decoding checks the tag before reading the three
 * fields.
 */
using System;

namespace SyleNia
{
  internal sealed class ExtendedCertificateInfo : SyleNia.AsnElementBase
  {
    static ExtendedCertificateInfo()
    {
      AsnResolverElement.RegisterResolver();
    }
    public ExtendedCertificateInfo()
    {
      this.Tag = 48;
    }
    internal IdentityReader Version = new IdentityReader();
    internal ContainerCodec Certificate = new ContainerCodec();
    internal AsnPrimitiveElement Extensions = new AsnPrimitiveElement();
    /// <summary>
    /// Field order here must match Decode, because BER sequence members are read by position rather
    /// than by name.
    /// </summary>
    public override void Encode(BerStream a)
    {
      object b = new BerStream();
      this.Version.Encode(b as BerStream);
      this.Certificate.Encode(b as BerStream);
      this.Extensions.Encode(b as BerStream);
      (b as BerStream).SetTagValue(this.Tag);
      a.WriteRaw((b as BerStream).FinishEncoding(), (b as BerStream).IsDefiniteLength(), (b as BerStream).GetBytesWritten(), ((BerStream)b).IsNoPadding());
    }
    public override void Decode(BerStream a)
    {
      object b = a.CreateChildReader();
      this.CheckTagStrict(b as BerStream);
      this.Version.Decode(b as BerStream);
      this.Certificate.Decode(b as BerStream);
      this.Extensions.Decode(b as BerStream);
      ((BerStream)b).SkipEndOfContents();
    }
  }
}
