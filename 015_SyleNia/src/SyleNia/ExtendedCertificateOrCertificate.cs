/*
 * Holds a choice between a plain certificate and an extended certificate. Decode compares
 * TryReadInt against 160 and then 48 to pick an ExtendedCertificate or a ContainerCodec, and
 * throws on any other value. Encode writes whichever one is set and throws error 226 when neither
 * is.
 */
namespace SyleNia
{
  internal sealed class ExtendedCertificateOrCertificate : SyleNia.AsnExtendedElement
  {
    public const int ErrorCode2 = 226;
    static ExtendedCertificateOrCertificate()
    {
      AsnResolverElement.RegisterResolver();
    }
    public ExtendedCertificateOrCertificate()
    {
    }
    internal ContainerCodec Certificate = null;
    internal ExtendedCertificate ExtendedCertificate = null;
    public override void Encode(BerStream a)
    {
      bool b = this.Certificate != null || this.ExtendedCertificate != null;
      if (!b)
      {
        throw new SslChainException(ErrorCode2, "None of the choices were specified in ExtendedCertificateOrCertificate.");
      }

      // When both fields are set, only Certificate is written and ExtendedCertificate is silently
      // dropped.
      b = this.Certificate == null;
      if (!b)
      {
        this.Certificate.Encode(a);
      }
      else
      {
        b = this.ExtendedCertificate == null;
        if (!b)
        {
          this.ExtendedCertificate.Encode(a);
        }
      }
    }
    public override void Decode(BerStream a)
    {
      // Both alternatives are cleared first, so a reused instance never keeps a stale choice from
      // an earlier decode.
      this.Certificate = null;
      this.ExtendedCertificate = null;
      bool b = !(a.TryReadInt() == 160);
      if (!b)
      {
        this.ExtendedCertificate = new ExtendedCertificate();
        // The extended form uses the context-specific [0] tag (160), so its default tag of 48 is
        // replaced before its Decode checks the tag.
        this.ExtendedCertificate.Tag = 160;
        this.ExtendedCertificate.Decode(a);
      }
      else
      {
        b = !(a.TryReadInt() == 48);
        if (!b)
        {
          this.Certificate = new ContainerCodec();
          this.Certificate.Decode(a);
        }
        else
        {
          throw new SslChainException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
        }
      }
    }
  }
}
