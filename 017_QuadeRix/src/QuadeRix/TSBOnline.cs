/*
 * Defines three BER SEQUENCE structures, each written part by part into a scratch codec and
 * decoded resumably in the same order. They are an algorithm with an octet-string parameter, a
 * content wrapper of version, content type and content, and a version with a private-key body.
 * Each DecodeContent feeds the offset returned by one part into the next, stops when a part
 * reports it is unfinished, and calls SkipEndOfContents once all parts are done. ContentInfo can
 * also be built around a block writer, which its content parser receives.
 */
namespace QuadeRix
{
  internal sealed class AlgorithmWithParameters : BerElement
  {
    internal DigestAlgorithm Algorithm = new DigestAlgorithm();
    internal AlgorithmParameters Parameters = new AlgorithmParameters();

    public AlgorithmWithParameters()
    {
      this.tag = 48;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      this.Algorithm.WriteTo(berCodec);
      this.Parameters.WriteTo(berCodec);
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override int DecodeContent(byte[] b, int ofs)
    {
      // Returns after an unfinished algorithm, so the parameters are not read from a partial
      // position.
      ofs = this.Algorithm.Decode(b, ofs);
      if (!this.Algorithm.finished)
      {
        return ofs;
      }
      ofs = this.Parameters.Decode(b, ofs);
      if (!this.Parameters.finished)
      {
        return ofs;
      }
      ofs = this.SkipEndOfContents(b, ofs);
      return ofs;
    }

    /// <summary>The octet string after the algorithm (the digest of a DigestInfo), as some callers name it.</summary>
    internal AlgorithmParameters fit
    {
      // Returns the same instance as Parameters, so changes made through either name show in both.
      get { return this.Parameters; }
    }
  }

  internal sealed class ContentInfo : BerElement
  {
    internal IntegerDecoder Version = new IntegerDecoder();
    internal StatementTypeKind ContentType = new StatementTypeKind();
    internal ContentInfoParser Content = new ContentInfoParser();

    public ContentInfo()
    {
      this.tag = 48;
    }

    /// <summary>
    /// Content first gets a default parser from its field initializer, and this constructor
    /// replaces it with one bound to the writer.
    /// </summary>
    public ContentInfo(IBlockWriter2 writer)
    {
      this.tag = 48;
      this.Content = new ContentInfoParser(writer);
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      this.Version.WriteTo(berCodec);
      this.ContentType.WriteTo(berCodec);
      // Unlike in SignedData, the version is written as stored, without being set first.
      this.Content.WriteTo(berCodec);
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
      ofs = this.ContentType.Decode(b, ofs);
      if (!this.ContentType.finished)
      {
        return ofs;
      }
      ofs = this.Content.Decode(b, ofs);
      if (!this.Content.finished)
      {
        return ofs;
      }
      ofs = this.SkipEndOfContents(b, ofs);
      return ofs;
    }
  }

  internal sealed class VersionedSet : BerElement
  {
    internal IntegerDecoder Version = new IntegerDecoder();
    internal PrivateKeyCodec Body = new PrivateKeyCodec();

    public VersionedSet()
    {
      this.tag = 48;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      this.Version.WriteTo(berCodec);
      this.Body.WriteTo(berCodec);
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
      // Body is decoded only after the version finishes. An unfinished body returns the offset, so
      // a later call resumes here.
      ofs = this.Body.Decode(b, ofs);
      if (!this.Body.finished)
      {
        return ofs;
      }
      ofs = this.SkipEndOfContents(b, ofs);
      return ofs;
    }
  }
}
