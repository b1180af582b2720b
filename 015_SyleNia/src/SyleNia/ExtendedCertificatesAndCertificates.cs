/*
 * Holds an ordered list of ExtendedCertificateOrCertificate choices, encoded as a SET (tag 49).
 * Both AddChoice and Decode append to Certificates through Md5HmacKey.AppendToList. Encode writes
 * each entry in list order into a scratch stream, then tags that stream and copies it into the
 * caller's stream.
 */
using System;

namespace SyleNia
{
  internal sealed class ExtendedCertificatesAndCertificates : SyleNia.AsnElementBase
  {
    static ExtendedCertificatesAndCertificates()
    {
      AsnResolverElement.RegisterResolver();
    }
    public ExtendedCertificatesAndCertificates()
    {
      this.Tag = 49;
    }
    internal ObjectList Certificates = new ObjectList();
    public void AddChoice(ExtendedCertificateOrCertificate a)
    {
      Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(this.Certificates, a as ExtendedCertificateOrCertificate, 928, 901);
    }
    public int Count()
    {
      int a = this.Certificates.GetCount();
      return a;
    }
    public override void Encode(BerStream a)
    {
      object b = new BerStream();
      int c = 0;
      while (c < this.Certificates.GetCount())
      {
        // Any entry that is not an AsnElementBase stops encoding with SslChainException 222 before
        // anything is written to the caller's stream.
        bool d = this.Certificates.GetValue(c) is SyleNia.AsnElementBase;
        if (!d)
        {
          throw new SslChainException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
        }

        (this.Certificates.GetValue(c) as SyleNia.ExtendedCertificateOrCertificate).Encode(b as BerStream);
        c++;
      }

      (b as BerStream).SetTagValue(this.Tag);
      a.WriteRaw((b as BerStream).FinishEncoding(), (b as BerStream).IsDefiniteLength(), (b as BerStream).GetBytesWritten(), (b as BerStream).IsNoPadding());
    }
    public override void Decode(BerStream a)
    {
      object b = a.CreateChildReader();
      this.CheckTagStrict(b as BerStream);
      // The list is replaced rather than appended to, so repeated decodes don't accumulate
      // entries. An empty SET leaves an empty list, and Count then returns 0.
      this.Certificates = new ObjectList();
      // Choices are read until the child reader is exhausted, and each one picks its own
      // alternative from the next tag.
      while (!(b as BerStream).AtEnd())
      {
        object c = new SyleNia.ExtendedCertificateOrCertificate();
        (c as SyleNia.ExtendedCertificateOrCertificate).Decode(b as BerStream);
        Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(this.Certificates, c as SyleNia.ExtendedCertificateOrCertificate, 293, 256);
      }

      (b as BerStream).SkipEndOfContents();
    }
  }
}
