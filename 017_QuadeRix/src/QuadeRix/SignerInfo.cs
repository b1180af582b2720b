/*
 * Encodes and decodes a signer-info SEQUENCE of version, signer identifier, digest algorithm,
 * optional [0] signed attributes, signature algorithm, signature value and optional [1] unsigned
 * attributes. A SET (tag 49) container holds such entries. Decoding can resume and keeps this
 * order: each part continues from the offset the previous one left, and the method returns when a
 * required part is unfinished. Each optional part is detected once by peeking at one identifier
 * byte, and the result is stored as that part's length-known state, which WriteTo reuses to decide
 * whether to emit it. A static helper calls a certificate library to step through extensions.
 */
namespace QuadeRix
{
  internal sealed class SignerInfo : BerElement
  {
    internal IntegerDecoder Version;
    internal TbsCodec SignerIdentifier;
    internal DigestAlgorithm DigestAlgorithm;
    internal PrivateKeyAttributes SignedAttributes;
    internal SignatureAlgorithm SignatureAlgorithm;
    internal SignatureValue SignatureValue;
    internal NoValidationDecoder UnsignedAttributes;
    /// <summary>
    /// Its enabled field records that the unsigned-attribute peek has happened.
    /// </summary>
    private PdfDocument.PdfFlags unsignedChecked;

    public SignerInfo()
    {
      this.unsignedChecked = new PdfDocument.PdfFlags();
      this.Version = new IntegerDecoder();
      this.SignerIdentifier = new TbsCodec();
      this.DigestAlgorithm = new DigestAlgorithm();
      this.SignedAttributes = new PrivateKeyAttributes();
      this.SignatureAlgorithm = new SignatureAlgorithm();
      this.SignatureValue = new SignatureValue();
      this.UnsignedAttributes = new NoValidationDecoder();
      // IsLast serves here as the flag that CheckSignedAttributes has already peeked.
      this.IsLast = false;
      this.unsignedChecked.enabled = false;
      this.tag = 48;
      // Both optional attribute sets start absent until a matching tag byte is seen while
      // decoding.
      this.SignedAttributes.SetLengthKnown(false);
      this.UnsignedAttributes.SetLengthKnown(false);
      // 160 and 161 are the context-specific constructed [0] and [1] identifiers.
      this.SignedAttributes.tag = 160;
      this.UnsignedAttributes.tag = 161;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      this.Version.WriteTo(berCodec);
      this.SignerIdentifier.WriteTo(berCodec);
      this.DigestAlgorithm.WriteTo(berCodec);
      if (this.SignedAttributes.IsLengthKnown())
      {
        this.SignedAttributes.SetTag(160);
        this.SignedAttributes.WriteTo(berCodec);
      }
      this.SignatureAlgorithm.WriteTo(berCodec);
      this.SignatureValue.WriteTo(berCodec);
      if (this.UnsignedAttributes.IsLengthKnown())
      {
        this.UnsignedAttributes.SetTag(161);
        this.UnsignedAttributes.WriteTo(berCodec);
      }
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
      ofs = this.SignerIdentifier.Decode(b, ofs);
      if (!this.SignerIdentifier.finished)
      {
        return ofs;
      }
      ofs = this.DigestAlgorithm.Decode(b, ofs);
      if (!this.DigestAlgorithm.finished)
      {
        return ofs;
      }
      if (!this.IsLast)
      {
        // Out of bytes after the digest algorithm, so return and let the peek happen on a later
        // call.
        if (ofs >= b.Length)
        {
          return ofs;
        }
        this.CheckSignedAttributes(b, ofs);
      }
      if (this.SignedAttributes.IsLengthKnown())
      {
        ofs = this.SignedAttributes.Decode(b, ofs);
      }
      ofs = this.SignatureAlgorithm.Decode(b, ofs);
      if (!this.SignatureAlgorithm.finished)
      {
        return ofs;
      }
      ofs = this.SignatureValue.Decode(b, ofs);
      if (!this.SignatureValue.finished)
      {
        return ofs;
      }
      // Unsigned attributes are considered only if at least one byte follows the signature value.
      // At the end of the buffer, decoding goes straight to SkipEndOfContents.
      if (ofs < b.Length)
      {
        if (!this.unsignedChecked.enabled)
        {
          this.CheckUnsignedAttributes(b, ofs);
        }
        if (this.UnsignedAttributes.IsLengthKnown())
        {
          ofs = this.UnsignedAttributes.Decode(b, ofs);
        }
      }
      ofs = this.SkipEndOfContents(b, ofs);
      return ofs;
    }

    protected internal void CheckSignedAttributes(byte[] b, int ofs)
    {
      // Example: a next byte of 48 (0x30, the SEQUENCE of the signature algorithm) marks signed
      // attributes absent, and SignatureAlgorithm decodes from this offset.
      if ((int) this.ReadByte(b, ofs) == 160)
      {
        this.SignedAttributes.SetLengthKnown(true);
      }
      else
      {
        this.SignedAttributes.SetLengthKnown(false);
      }
      // Setting IsLast stops the check from running again on resumed calls.
      this.IsLast = true;
    }

    protected internal void CheckUnsignedAttributes(byte[] b, int ofs)
    {
      // Any other byte, such as the 0x30 that opens the next SignerInfo in the set, leaves
      // unsigned attributes absent.
      if ((int) this.ReadByte(b, ofs) == 161)
      {
        this.UnsignedAttributes.SetLengthKnown(true);
      }
      else
      {
        this.UnsignedAttributes.SetLengthKnown(false);
      }
      this.unsignedChecked.enabled = true;
    }
    /// <summary>
    /// Passes both handles to the certificate library's GetNextExtension and returns its result.
    /// </summary>
    internal static nint NextExtension(nint context, nint extension, int key, int check) { return nsoftware.Sys.Internal.Public.CertLib.GetNextExtension(context, extension); }
  }

  internal sealed class SignerInfos : ConstructedValue
  {
    public SignerInfos()
    {
      // Tag 49 (0x31) is the universal SET identifier.
      this.tag = 49;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      int index = 0;
      while (index < this.GetChildCount())
      {
        // The type check runs before each write, so a mismatched child raises error 222 and
        // nothing reaches encB.
        if (!(this.GetChild(index) is SignerInfo))
        {
          throw new ConnectionException(222, "Type validation error in SignerInfos.");
        }
        ((SignerInfo) this.GetChild(index)).WriteTo(berCodec);
        ++index;
      }
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override BerElement CreateChild()
    {
      // Each decoded member starts as an empty SignerInfo.
      return (BerElement) new SignerInfo();
    }
  }
}
