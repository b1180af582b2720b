/*
 * Encodes and incrementally decodes a BER value that is one of two alternatives: a SEQUENCE
 * decoded by ContentSequenceParser or a [0]-tagged value decoded by SignerInfoParser. The chosen
 * alternative sits in its field and the other stays null. Decoding picks the alternative once from
 * the first identifier octet, hands later calls to it and mirrors its length and finished state. A
 * helper also sends a file through an HTTP response.
 */
namespace QuadeRix
{
  internal sealed class CertificateChoice : DirectoryCleaner
  {
    /// <summary>
    /// The same code that WriteTo raises when neither alternative is set.
    /// </summary>
    public const int ChoiceErrorCode = 226;
    internal ContentSequenceParser Certificate;
    internal SignerInfoParser ExtendedCertificate;

    public CertificateChoice()
    {
      this.Certificate = (ContentSequenceParser) null;
      this.ExtendedCertificate = (SignerInfoParser) null;
      // IsDirty records that Decode has already chosen an alternative, so clearing it lets the
      // first Decode call read the tag.
      this.IsDirty = false;
    }

    public override void WriteTo(BerCodec encB)
    {
      if (this.Certificate == null && this.ExtendedCertificate == null)
      {
        throw new ConnectionException(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");
      }
      // When both fields are set, only Certificate is written.
      if (this.Certificate != null)
      {
        this.Certificate.WriteTo(encB);
      }
      else if (this.ExtendedCertificate != null)
      {
        this.ExtendedCertificate.WriteTo(encB);
      }
    }

    public override int Decode(byte[] b, int ofs)
    {
      // A finished element returns the offset unchanged, so repeated calls consume nothing.
      if (((BerElement) this).finished)
      {
        return ofs;
      }
      // Until a choice is made, both alternatives are cleared so a stale one is not decoded.
      if (!this.IsDirty)
      {
        this.Certificate = (ContentSequenceParser) null;
        this.ExtendedCertificate = (SignerInfoParser) null;
        // With no byte available yet, IsDirty stays false and the next call, with more data, peeks
        // again.
        if (ofs >= b.Length)
        {
          return ofs;
        }
        // 160 (0xA0) is the context-specific constructed [0] identifier and 48 (0x30) the
        // universal SEQUENCE identifier.
        if ((int) this.ReadByte(b, ofs) == 160)
        {
          this.ExtendedCertificate = new SignerInfoParser();
          this.ExtendedCertificate.SetTag(160);
          this.IsDirty = true;
        }
        else if ((int) this.ReadByte(b, ofs) == 48)
        {
          this.Certificate = new ContentSequenceParser();
          this.IsDirty = true;
        }
        else
        {
          throw new ConnectionException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
        }
      }
      // Length, content length and finished are copied from the alternative so a containing set
      // treats this choice as one element.
      if (this.ExtendedCertificate != null)
      {
        ofs = this.ExtendedCertificate.Decode(b, ofs);
        this.length = this.ExtendedCertificate.length;
        this.contentLength = this.ExtendedCertificate.contentLength;
        ((BerElement) this).finished = this.ExtendedCertificate.finished;
      }
      else if (this.Certificate != null)
      {
        ofs = this.Certificate.Decode(b, ofs);
        this.length = this.Certificate.length;
        this.contentLength = this.Certificate.contentLength;
        ((BerElement) this).finished = this.Certificate.finished;
      }
      return ofs;
    }

      /// <summary>
      /// The generic arguments are cast with as before HttpResponse.WriteFile is called. A response
      /// that is not an HttpResponse becomes null and the call throws NullReferenceException.
      /// </summary>
      internal static void s<T0, T1>(T0 response, T1 fileName, bool readIntoMemory, int key1, int key2) where T0 : class where T1 : class
      {
          (response as System.Web.HttpResponse).WriteFile(fileName as string, readIntoMemory);
      }
  }
}
