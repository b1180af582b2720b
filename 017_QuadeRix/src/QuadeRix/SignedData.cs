/*
 * Encodes and decodes signed data as a SEQUENCE of a version, a SET of digest algorithms, content,
 * optional [0] certificates, optional [1] CRLs and a SET of signer infos. Decoding can resume:
 * sub-elements are decoded in order from the running offset, and the method returns early while a
 * required part is unfinished, so a later call with more bytes continues. Each optional part is
 * detected by peeking at one identifier byte, done once per instance and remembered in a flag.
 * Presence is stored in that part's length-known state, which WriteTo also uses to decide what to
 * emit.
 */
namespace QuadeRix
{
  internal sealed class SignedData : BerElement
  {
    internal IntegerDecoder Version;
    internal DigestAlgorithmSet DigestAlgorithms;
    internal ContentInfoParser ContentData;
    internal CertificateSet Certificates;
    internal NoValidationDecoder Crls;
    internal SignerInfos SignerInfos;
    /// <summary>
    /// Set once CheckCrls has peeked, so resumed decoding does not test a later byte as the CRL
    /// tag.
    /// </summary>
    private bool crlsChecked;

    public SignedData()
    {
      this.Version = new IntegerDecoder();
      this.DigestAlgorithms = new DigestAlgorithmSet();
      this.ContentData = new ContentInfoParser();
      this.Certificates = new CertificateSet();
      this.Crls = new NoValidationDecoder();
      this.SignerInfos = new SignerInfos();
      // IsOptional serves here as the flag that CheckCertificates has already peeked.
      this.IsOptional = false;
      this.crlsChecked = false;
      this.tag = 48;
      this.Certificates.tag = 160;
      // CRLs start absent; only a 161 tag byte seen while decoding turns them on.
      this.Crls.SetLengthKnown(false);
    }

    public SignedData(IBlockWriter2 writer)
    {
      this.Version = new IntegerDecoder();
      this.DigestAlgorithms = new DigestAlgorithmSet();
      this.ContentData = new ContentInfoParser();
      this.Certificates = new CertificateSet();
      this.Crls = new NoValidationDecoder();
      this.SignerInfos = new SignerInfos();
      this.IsOptional = false;
      this.crlsChecked = false;
      // Replaces the default content parser created above with one bound to the writer.
      this.ContentData = new ContentInfoParser(writer);
      this.tag = 48;
      this.Certificates.tag = 160;
      this.Crls.SetLengthKnown(false);
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      // Version is set to 1 on every write, overwriting any decoded value.
      this.Version.IntegerValue = 1;
      this.Version.WriteTo(berCodec);
      this.DigestAlgorithms.WriteTo(berCodec);
      this.ContentData.WriteTo(berCodec);
      if (this.Certificates.IsLengthKnown())
      {
        // The [0] tag 160 is set again before writing; the same is done with [1] 161 for CRLs.
        this.Certificates.SetTag(160);
        this.Certificates.WriteTo(berCodec);
      }
      if (this.Crls.IsLengthKnown())
      {
        this.Crls.SetTag(161);
        this.Crls.WriteTo(berCodec);
      }
      this.SignerInfos.WriteTo(berCodec);
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override int DecodeContent(byte[] b, int ofs)
    {
      ofs = this.Version.Decode(b, ofs);
      if (!this.Version.finished)
      {
        return ofs;
      }
      ofs = this.DigestAlgorithms.Decode(b, ofs);
      if (!this.DigestAlgorithms.finished)
      {
        return ofs;
      }
      ofs = this.ContentData.Decode(b, ofs);
      if (!this.ContentData.finished)
      {
        return ofs;
      }
      if (!this.IsOptional)
      {
        // Out of bytes before the optional certificates, so return and peek on the next call.
        if (ofs >= b.Length)
        {
          return ofs;
        }
        this.CheckCertificates(b, ofs);
      }
      if (this.Certificates.IsLengthKnown())
      {
        ofs = this.Certificates.Decode(b, ofs);
      }
      if (!this.crlsChecked)
      {
        if (ofs >= b.Length)
        {
          return ofs;
        }
        this.CheckCrls(b, ofs);
      }
      if (this.Crls.IsLengthKnown())
      {
        ofs = this.Crls.Decode(b, ofs);
      }
      ofs = this.SignerInfos.Decode(b, ofs);
      if (!this.SignerInfos.finished)
      {
        return ofs;
      }
      ofs = this.SkipEndOfContents(b, ofs);
      return ofs;
    }

    private void CheckCertificates(byte[] b, int ofs)
    {
      // 160 (0xA0) is the context-specific constructed [0] identifier. Any other byte, such as the
      // 0x31 that opens the signer SET, means no certificates.
      if ((int) this.ReadByte(b, ofs) == 160)
      {
        this.Certificates.SetLengthKnown(true);
      }
      else
      {
        this.Certificates.SetLengthKnown(false);
      }
      this.IsOptional = true;
    }

    private void CheckCrls(byte[] b, int ofs)
    {
      // 161 (0xA1) marks [1] CRLs; otherwise decoding moves straight to SignerInfos at the same
      // offset.
      if ((int) this.ReadByte(b, ofs) == 161)
      {
        this.Crls.SetLengthKnown(true);
      }
      else
      {
        this.Crls.SetLengthKnown(false);
      }
      this.crlsChecked = true;
    }
  }
}
