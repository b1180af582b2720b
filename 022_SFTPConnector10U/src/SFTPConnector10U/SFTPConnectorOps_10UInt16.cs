using System;

using MelmeTro;
using SFTPConnector10U;
namespace SFTPConnector10U
{
	/// <summary>
	/// <para><c>[ASN.1] SEQUENCE of an INTEGER, a SET and two further elements.</c></para>
	/// </summary>
	internal sealed class ContentSequence : AsnElement
	  {
	    // internal members
	    internal PreAuthenticationHelper Version = new PreAuthenticationHelper(); // INTEGER
	    internal CompositeEncoder Certificates = new CompositeEncoder(); // SET
	    internal ProxyAwareEncoder Digests = new ProxyAwareEncoder(); // AlgorithmIdentifier
	    internal ReservedTypes ContentInfo = new ReservedTypes(); // AlgorithmIdentifier
	 
	   /// <summary>
	   /// <para>Default constructor.</para>
	   /// </summary>
	    public ContentSequence() 
	        : base()
	    {
	      
    
	        // assign the identifier of this type
	        this.Tag = 0x30;
    
	    }
    
    
	    public override void WriteTo(Asn1Reader a)
	    {
	        Asn1Reader d = new Asn1Reader();
	        Version.WriteTo(d);		// INTEGER
	        Certificates.WriteTo(d);		// SET
	        Digests.WriteTo(d);		// AlgorithmIdentifier
	        ContentInfo.WriteTo(d);		// AlgorithmIdentifier
    

	        // encode Constructed header
	        d.SetOffset(Tag);
    
	        // return encoded data
	        a.WriteEncoded(d.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	        d = Version.Decode(a, d);
	        // Decoding stops at the first incomplete member and returns its offset. The caller
	        // repeats the call with more data, and members that are already complete return at
	        // once.
	        if (!Version.IsComplete) return d;
	        d = Certificates.Decode(a, d);
	        if (!Certificates.IsComplete) return d;
	        d = Digests.Decode(a, d);
	        if (!Digests.IsComplete) return d;
	        d = ContentInfo.Decode(a, d);
	        if (!ContentInfo.IsComplete) return d;
	        d = this.DecodeEndOfContent(a, d);
	        return d;
	    }

	    internal sealed class ContentHolder
	    {
	        internal Rc4RandomGenerator Context;

	        internal ContentHolder()
	        {
	        }
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] OBJECT IDENTIFIER element.</c></para>
	/// </summary>
	internal sealed class EmptyPrimitive : AsnObjectIdentifierElement
	  {
	    // constructor
	    public EmptyPrimitive() : base()
	    {
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] SET OF <see cref="ContentSequence"/> elements.</c></para>
	/// </summary>
	internal sealed class RdnSequence : AsnConstructedElement
	  {
	    public RdnSequence() 
	        : base()
	    {
	      // assign the identifier of this type
	      this.Tag = 0x31;
    
	    }
    
	    /// <summary>
	    /// <para>Encodes this ASN.1 Type into DER format.</para>
	    /// </summary>
	    /// <param name="a"><para>Output buffer to write encoded data.</para></param>
	    public override void WriteTo(Asn1Reader a)
	    {
	      // encode Constructed header
	      Asn1Reader d = new Asn1Reader();
    
	      // encode each element of the collection
	      for (int h = 0; h < this.Children.M(); h++ )
	      {
	        // Each child must be a ContentSequence. Any other type stops encoding with error 222
	        // and writes nothing for this set.
	        if (!( this.Children.K(h) is ContentSequence)){
	            throw new SftpException2(222, "Type validation error in RDNSequence.");
	            }
	        ((ContentSequence)this.Children.K(h)).WriteTo(d);
	      }
    
	      d.SetOffset(Tag);
    
	      // return encoded data
	      a.WriteEncoded(d.BuildEncoded());
	    }
    

	    /// <summary>
	    /// <para>Obtains a new branch element.</para>
	    /// <para>This function should only be used internally.</para>
	    /// </summary>
	    /// <returns>Instance of a new branch element.</returns>
	    protected internal override AsnElement CreateChildElement()
	    {
	      // Decoded children of this set are always created as ContentSequence.
	      ContentSequence nue = new ContentSequence();
	      return nue;
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] SEQUENCE of an OBJECT IDENTIFIER, an OCTET STRING and tagged content.</c></para>
	/// </summary>
	internal sealed class SignedDataSequence : AsnElement
	  {
	    internal static System.Collections.IList ValueListOf<T0>(T0 list, int key1, int key2) where T0 : System.Collections.SortedList { return list.GetValueList(); }
	    // internal members
	    internal ContentStream Payload; // ANY
	    internal EmptyPrimitive DigestAlgorithms = new EmptyPrimitive(); // OBJECT_IDENTIFIER
	    internal ContextEncoder SignerCertificates = new ContextEncoder(); // OCTET STRING
	 
	    public SignedDataSequence() 
	        : base()
	    {
	        // assign the identifier of this type
	        this.Tag = 0x30;
    
	        Payload = new ContentStream();
	        // The plain constructor tags the payload 128 (context [0], primitive). The streaming
	        // constructor tags it 160 (context [0], constructed).
	        Payload.SetTag(128);
	    }
    
	    public SignedDataSequence(IBufferWriter a)
	    {
	        // assign the identifier of this type
	        this.Tag = 0x30;
    
	        Payload = new ContentStream(a);
	        Payload.SetTag(160);
	    }
    
	    public override void WriteTo(Asn1Reader a)
	    {
	        Asn1Reader d = new Asn1Reader();
	        DigestAlgorithms.WriteTo(d);		// OBJECT_IDENTIFIER
	        SignerCertificates.WriteTo(d);		// OCTET STRING
	        Payload.WriteTo(d);		// [0] ANY
    
	        // encode Constructed header
	        d.SetOffset(Tag);
    
	        // return encoded data
	        a.WriteEncoded(d.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	        d = DigestAlgorithms.Decode(a, d);
	        if (!DigestAlgorithms.IsComplete) return d;
	        d = SignerCertificates.Decode(a, d);
	        if (!SignerCertificates.IsComplete) return d;
	        d = Payload.Decode(a, d);
	        if (!Payload.IsComplete) return d;
	        d = this.DecodeEndOfContent(a, d);
	        return d;
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] SEQUENCE of an INTEGER, a SET OF and a <see cref="SignedDataSequence"/>.</c></para>
	/// </summary>
	internal sealed class SignedDataBlock : AsnElement
	  {
    
	    // internal members
	    internal SignedDataSequence Content5;              // OBJECT_IDENTIFIER OCTET STRING [0] ANY
	    internal PreAuthenticationHelper Version = new PreAuthenticationHelper(); // INTEGER
	    internal RdnSequence Issuer = new RdnSequence(); // SET OF
	 
	    public SignedDataBlock() : base()
	    {
	        // assign the identifier of this type
	        this.Tag = 0x30;
    
	        Content5 = new SignedDataSequence();
	    }
    
	    public SignedDataBlock(IBufferWriter i)
	    {
	        this.Tag = 0x30;
	        Content5 = new SignedDataSequence(i);
	    }
    
	    public override void WriteTo(Asn1Reader a)
	    {
	        Asn1Reader d = new Asn1Reader();
	        this.Version.WriteTo(d);		// INTEGER
	        Issuer.WriteTo(d);		// SET OF
	        Content5.WriteTo(d);		// SEQUENCE
    
	        // encode Constructed header
	        d.SetOffset(Tag);
    
	        // return encoded data
	        a.WriteEncoded(d.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	        d = this.Version.Decode(a, d);
	        if (!this.Version.IsComplete) return d;
	        d = Issuer.Decode(a, d);
	        if (!Issuer.IsComplete) return d;
	        d = Content5.Decode(a, d);
	        if (!Content5.IsComplete) return d;
	        d = this.DecodeEndOfContent(a, d);
	        return d;
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] Explicitly tagged element wrapping one inner element.</c></para>
	/// </summary>
	internal sealed class TaggedValue2 : AsnElement
	  {
	    internal AsnElement Inner = null;

	    public TaggedValue2()
	    {
	      // assign the identifier of this type
	      this.Tag = 0xa0;
	    }
	    
	    public TaggedValue2(int a)
	    {
	      // assign the identifier of this type
	      this.Tag = a;
	    }

	    public override void WriteTo(Asn1Reader a)
	    { 
	      Asn1Reader d = new Asn1Reader();
	      Inner.WriteTo(d);
	      d.SetOffset(this.Tag);
	      a.WriteEncoded(d.BuildEncoded());
	    }
    
	    public override int Decode(byte[] a, int d)
	    {
	      // Decode can be called again on the same buffer as more data arrives. An element that is
	      // already complete returns the offset unchanged.
	      if (this.IsComplete) return d;
	      d = base.Decode(a, d);
    
	      // (validate and) load data
	      if (Inner == null) Inner = new AsnElement();
	      d = Inner.Decode(a, d);
	      if (!Inner.IsComplete) return d;
	      d = this.DecodeEndOfContent(a, d);
	      return d;
	    }
        	    
        public int DecodeTagged(byte[] a,int d,AsnElement z)
	    {
	      d = base.Decode(a, d);
	    
	      // (validate and) load data
	      if (Inner == null) Inner = z;
	      d = Inner.Decode(a, d);
	      if (!Inner.IsComplete) return d;
	      d = this.DecodeEndOfContent(a, d);
	      return d;
	    }

	    /// <summary>
	    /// The content is read inside Decode and DecodeTagged, so this override consumes nothing.
	    /// </summary>
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	      return d;
	    }
	  }
	/// <summary>
	/// <para><c>[ASN.1] OCTET STRING whose content may be streamed to a writer.</c></para>
	/// </summary>
	internal sealed class ContentStream : AsnOctetStringElement
	  {
	    internal IBufferWriter Sink = null;
	    internal int WrittenCount = 0;

	    public ContentStream()
	        : this(null)
	    {

	      // assign the identifier of this type
	      this.Tag = 0x4;
	    }
	    
	    public ContentStream(IBufferWriter a)
	    {
	      // assign the identifier of this type
	      this.Tag = 0x4;
          Sink = a;
	      WrittenCount = 0;
	    }
    
    
	    public override void WriteTo(Asn1Reader a)
	    {
		  Asn1Reader d;
		  if (this.Content.Length == 0)
		  {
		    
		    d = new Asn1Reader();
		    // An empty value is written as a constructed string with no chunks (tag | 32), not as
		    // a primitive of length zero.
		    d.Ol(false);
		    d.SetOffset(Tag | 32);
		    a.WriteEncoded(d.BuildEncoded());
		  }
		  else
		  {
		    base.WriteTo(a);
		  }
		}
    
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
		  int h;
		  byte[] k;
		  int m, p;
		  if (IsIndefinite)
		  {
		    // decode the chunks of an indefinite-length encoding
		    while (!IsComplete)
		    {
		      // The header flag is cleared before each chunk so that each inner chunk header is
		      // read fresh, not treated as already decoded.
		      HeaderDecoded = false;
		      h = DecodeHeader(a, d);
		      // DecodeHeader on a chunk header can clear the indefinite flag, so it is set again
		      // here. Otherwise the next call would leave this loop.
		      IsIndefinite = true;
		      if (IsComplete) break;
		      // A chunk header that could not be read whole leaves the flag set and returns the
		      // old offset. The next call can then start again from the same chunk.
		      if (!HeaderDecoded)
		      {
		        HeaderDecoded = true;
		        return d;
		      }
		      // Stops before copying a chunk whose content would reach or pass the end of the
		      // buffer. The caller receives the offset of the last whole chunk and can call again
		      // once more bytes are in the buffer.
		      if (DecodedTag <= 0 || h + ContentLength >= a.Length) return d;
		      if (Sink != null) Sink.Write(a, h, ContentLength);
		      else
		      {
		        // With no writer, the content grows by one copy per chunk. For example, chunks of
		        // 3 and 5 bytes first give an array of 3 and then an array of 8, with the second
		        // chunk placed at index 3.
		        k = PemCodec.CopyBytes(Content);
		        Content = new byte[k.Length + ContentLength];
		        NetworkHelpers.CopyArray(k, 0, Content, 0, k.Length);
		        NetworkHelpers.CopyArray(a, h, Content, k.Length, ContentLength);
		      }
		      d = h + ContentLength;
		    }
		  }
		  else if (HeaderDecoded && WrittenCount == 0 && d + ContentLength <= a.Length)
		  {
		    // constructed encoding: decode the enclosed chunks
		    if ((DecodedTag & 32) == 32)
		    {
		      // The end of a constructed definite-length string is fixed from its outer length
		      // before the inner headers overwrite ContentLength. Returning this end skips any
		      // bytes left over inside it.
		      m = d + ContentLength;
		      while (!IsComplete && d < m)
		      {
		        HeaderDecoded = false;
		        h = DecodeHeader(a, d);
		        // A chunk header that runs past the outer end stops the loop. The element is still
		        // marked complete at the outer end.
		        if (IsComplete || h > m) break;
		        if (!HeaderDecoded)
		        {
		          HeaderDecoded = true;
		          break;
		        }
		        // This test uses '>' where the indefinite branch uses '>='. A chunk may end
		        // exactly at the end of the buffer here.
		        if (DecodedTag <= 0 || h + ContentLength > a.Length) break;
		        if (Sink != null) Sink.Write(a, h, ContentLength);
		        else
		        {
		          k = PemCodec.CopyBytes(Content);
		          Content = new byte[k.Length + ContentLength];
		          NetworkHelpers.CopyArray(k, 0, Content, 0, k.Length);
		          NetworkHelpers.CopyArray(a, h, Content, k.Length, ContentLength);
		        }
		        d = h + ContentLength;
		      }
		      IsComplete = true;
		      return m;
		    }
		    if (Sink != null) Sink.Write(a, d, ContentLength);
		    else Content = PemCodec.Slice(a, d, ContentLength);
		    d += ContentLength;
		  }
		  else
		  {
		    // pass the available part of the content on to the writer
		    if (!HeaderDecoded || Sink == null) return d;
		    // The count passed on is bounded by both the bytes still owed and the bytes left in
		    // this buffer. For example, with 1000 owed, 300 written and 400 available, 400 is
		    // written and 300 remain.
		    p = MelmeTro.SftpconnectorOps.Util.GetMinimum(ContentLength - WrittenCount, a.Length - d, 212, '\u0094');
		    Sink.Write(a, d, p);
		    d += p;
		    WrittenCount += p;
		    // A partly streamed definite-length string stays incomplete until WrittenCount reaches
		    // ContentLength. Its end-of-content is read only after that.
		    if (WrittenCount < ContentLength) return d;
		  }
		  d = DecodeEndOfContent(a, d);
		  return d;
	    }
	  }
	/// <summary>
	/// <para><c>[ASN.1] SEQUENCE of a content type identifier and optional [0] content.</c></para>
	/// </summary>
	internal sealed class ContentTypeSelector : AsnElement
	  {
    
	    private IBufferWriter i;
    
	    // internal members
	    internal EmptyPrimitive ContentType = new EmptyPrimitive();            	// OBJECT IDENTIFIER
	    internal TaggedValue2 Attributes = new TaggedValue2(0xa0);	// [0] content

    
	    public ContentTypeSelector()
	        : this(null)
	    {
	      // assign the identifier of this type
	      this.Tag = 0x30;
	    }
	    
	    public ContentTypeSelector(IBufferWriter w)
	    {
	      this.i = w;
	      // assign the identifier of this type
	      this.Tag = 0x30;
	    }
    
	    /// <summary>
	    /// <para>Encodes this ASN.1 Type into DER format.</para>
	    /// </summary>
	    /// <param name="a"><para>Output buffer to write encoded data.</para></param>
	    public override void WriteTo(Asn1Reader a)
	    {
	      Asn1Reader d = new Asn1Reader();
	      ContentType.WriteTo(d);
	      // The [0] content is written only when it is marked present, as in decoding.
	      if (Attributes.GetAcceptsInput()) Attributes.WriteTo(d);
	      d.SetOffset(Tag);
	      a.WriteEncoded(d.BuildEncoded());
	    }
	    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	      d = ContentType.Decode(a, d);
	      if (!ContentType.IsComplete) return d;
          
		  // This is the byte count of the whole content-type identifier. For example, a 2-byte
		  // header and a 9-byte identifier give 11. The [0] content is present only when the outer
		  // definite length is larger than this.
		  int y = ContentType.HeaderLength + ContentType.ContentLength;
          
		  if (IsIndefinite)
	      // if this is an indefinite-length object
	      {
	        // if not enough room for end-of-content
	        if (d + 1 >= a.Length)
	        {
	          return d;
	        }
	        // if end-of-content follows, there is no content
	        if (ReadByteAt(a, d) == 0 && ReadByteAt(a, d + 1) == 0)
	        {

	          Attributes.SetAcceptsInput(false);
	        }
	      }
	      else
	      // if the identifier fills the whole definite-length object
	      {
	        if (y >= ContentLength)
	        {
	          Attributes.SetAcceptsInput(false);
	        }
	      }
    
	      // if content is present, load it by its content type
	      if (Attributes.GetAcceptsInput())
	      {
	        // Each known content type builds its own inner decoder and passes the writer on where
	        // the type takes one, so large content can be streamed. Any other identifier is
	        // rejected, and nothing is skipped.
	        if (CodeLengthEncoder.AreStringsEqual<string, string>(ContentType.ObjectIdentifier, "1.2.840.113549.1.7.3", '®', 154) == true)
	        {
	          d = Attributes.DecodeTagged(a, d, 
	                           new SignedDataBlock(i));
	        }
	        else if (CodeLengthEncoder.AreStringsEqual<string, string>(ContentType.ObjectIdentifier, "1.2.840.113549.1.7.2", 'ə', 621) == true)
	        {
	          d = Attributes.DecodeTagged(a, d, 
	                           new SignedDataContent2(i));
	        }
	        else if (CodeLengthEncoder.AreStringsEqual<string, string>(ContentType.ObjectIdentifier, "1.2.840.113549.1.7.1", 'ʃ', 695) == true)
	        {
	          d = Attributes.DecodeTagged(a, d, 
	                           new ContentStream(i));
	        }
	        else if (CodeLengthEncoder.AreStringsEqual<string, string>(ContentType.ObjectIdentifier, "1.2.840.113549.1.9.16.1.9", 'Ť', 336) == true)
	        {
	          d = Attributes.DecodeTagged(a, d, 
	                           new ContentInfo(i));
	        }
	        else if (CodeLengthEncoder.AreStringsEqual<string, string>(ContentType.ObjectIdentifier, "1.2.840.113549.1.7.6", 'ʋ', 703) == true)
	        {
	          d = Attributes.DecodeTagged(a, d, 
	                           new AlgorithmIdentifier2());
	        }
			// unrecognized content type
	        else 
	        { 
	          throw new SftpException2(224, StringJoiner.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", ContentType.ObjectIdentifier, 723, 'ʡ'));
	        }
		  }
          
		  // end processing the inner content
		  if (Attributes.GetAcceptsInput() && !Attributes.IsComplete) return d;
		  d = this.DecodeEndOfContent(a, d);
	      return d;
	      
	      }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] SEQUENCE of two raw elements.</c></para>
	/// </summary>
	internal sealed class AlgorithmPair : AsnElement
	  {
	    // internal members
	    internal AsnRawElement Algorithm = new AsnRawElement();
	    internal AsnRawElement Parameters = new AsnRawElement();
	    
	    /// <summary>
	    /// <para>Default constructor.</para>
	    /// </summary>
	    public AlgorithmPair() : base()
	    {
	      // assign the identifier of this type
	      base.Tag = 0x30;
	    }
    
	    /// <summary>
	    /// <para>Encodes this ASN.1 Type into DER format.</para>
	    /// </summary>
	    /// <param name="a"><para>Output buffer to write encoded data.</para></param>
	    public override void WriteTo(Asn1Reader a)
	    {
	      Asn1Reader d = new Asn1Reader();
	      this.Algorithm.WriteTo(d);
	      Parameters.WriteTo(d);
    
	      // encode Constructed header
	      d.SetOffset(base.Tag);
    
	      // return encoded data
	      a.WriteEncoded(d.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	      d = this.Algorithm.Decode(a, d);
	      if (!this.Algorithm.IsComplete) return d;
	      d = this.Parameters.Decode(a, d);
	      if (!this.Parameters.IsComplete) return d;
	      d = this.DecodeEndOfContent(a, d);
	      return d;
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] SEQUENCE of two time values.</c></para>
	/// </summary>
	internal sealed class ValidityRange : AsnElement
	  {
	    // internal members
	    internal AsnUtcTimeElement NotBefore = new AsnUtcTimeElement();		// Time
	    internal AsnUtcTimeElement NotAfter = new AsnUtcTimeElement();		// Time
	 
	    /// <summary>
	    /// <para>Default constructor.</para>
	    /// </summary>
	    public ValidityRange() 
	        : base()
	    {
	      // assign the identifier of this type
	      this.Tag = 0x30;
	    }
    
	    /// <summary>
	    /// <para>Encodes this ASN.1 Type into DER format.</para>
	    /// </summary>
	    /// <param name="a"><para>Output buffer to write encoded data.</para></param>
	    public override void WriteTo(Asn1Reader a)
	    {
	      Asn1Reader d = new Asn1Reader();
	      NotBefore.WriteTo(d);
	      NotAfter.WriteTo(d);
    
	      // encode Constructed header
	      d.SetOffset(Tag);
    
	      // return encoded data
	      a.WriteEncoded(d.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	      d = NotBefore.Decode(a, d);
	      if (!NotBefore.IsComplete) return d;
	      d = NotAfter.Decode(a, d);
	      if (!NotAfter.IsComplete) return d;
	      d = this.DecodeEndOfContent(a, d);
	      return d;
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1] SubjectPublicKeyInfo: algorithm identifier and public key bits.</c></para>
	/// </summary>
	internal sealed class SubjectPublicKeyInfo : AsnElement
	  {
	    internal static int[] Table;
	 
	    // internal members
	    internal SequenceEncoder AlgorithmId = new SequenceEncoder(); // AlgorithmIdentifier
	    internal AsnBitStringElement KeyBits = new AsnBitStringElement(); // SubjectPublicKey
	    internal AsnElement KeyParser = null;     // parsed public key
	    public SubjectPublicKeyInfo()
	    {
	      // assign the identifier of this type
	      this.Tag = 0x30; // BER constructed sequence
	    }
    
	    /// <summary>
	    /// <para>Encodes this ASN.1 Type into DER format.</para>
	    /// </summary>
	    /// <param name="d"><para>Output buffer to write encoded data.</para></param>
	    public override void WriteTo(Asn1Reader d)
	    {
	      Asn1Reader h = new Asn1Reader();
	      AlgorithmId.WriteTo(h);
	      KeyBits.WriteTo(h);
    
	      // encode Constructed header
	      h.SetOffset(Tag);
    
	      // return encoded data
	      d.WriteEncoded(h.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] d, int h)
	    {
	      h = AlgorithmId.Decode(d, h);
	      if (!AlgorithmId.IsComplete) return h;
	      h = KeyBits.Decode(d, h);
	      if (!KeyBits.IsComplete) return h;
         
		  byte[] j  =  KeyBits.Content;
	       // The first byte of the key bit string is its count of unused bits. Only whole-byte
	       // keys, with a count of zero, are accepted. The remaining bytes are parsed as the key.
	       if (j[0] != 0)
	                          throw new SftpException2(225, "Unrecognized public key format."); 
		   byte[] k  =  new byte[j.Length - 1];
	      NetworkHelpers.CopyArray(j, 1, k, 0, k.Length);
    
	      // if an RSA public key
	      if (CodeLengthEncoder.AreStringsEqual<string, string>(AlgorithmId.Prefix.ObjectIdentifier, "1.2.840.113549.1.1.1", 'ʇ', 691) == true)
	      {
	        // The decode results of the inner key structures are not checked, and they do not move
	        // the outer offset h.
	        KeyParser = new AlgorithmPair();
	        KeyParser.Decode(k, 0);
	      }
            
		  // if an DSA public key
	      else if (CodeLengthEncoder.AreStringsEqual<string, string>(AlgorithmId.Prefix.ObjectIdentifier, "1.2.840.10040.4.1", 'Ĺ', 269) == true)
	      {
	        KeyParser = new AsnRawElement();
	        KeyParser.Decode(k, 0);
	      }
	      // if an EC public key
	      else if (CodeLengthEncoder.AreStringsEqual<string, string>(AlgorithmId.Prefix.ObjectIdentifier, "1.2.840.10045.2.1", '˚', 750) == true)
	      {
	        // For this algorithm the bit string itself is kept as the key, so the leading
	        // unused-bits byte stays in its content.
	        KeyParser = KeyBits;
	      }
	      else throw new SftpException2(225, "Unrecognized public key format."); 
            
	      h = this.DecodeEndOfContent(d, h);
	      return h;
	    }
	    
	  }
	/// <summary>
	/// <para><c>[ASN.1/Cryptography] X.509 TBSCertificate Type</c></para>
	/// </summary>
	internal sealed class TbsCertificate : AsnElement
	  {
        
		// internal members
	    internal TaggedValue2 Version;           // [0] version
	    internal NullElement SerialNumber; 		// serial number
	    internal SequenceEncoder Signature; // AlgorithmIdentifier
	    internal TextEncodingWrapper IssuerName;// Name
	    internal ValidityRange Validity;		// Validity
	    internal TextEncodingWrapper SubjectName;	// Name
	    internal SubjectPublicKeyInfo PublicKey; // SubjectPublicKeyInfo
	    internal AsnUncheckedElement IssuerUniqueId;
	    internal AsnUncheckedElement SubjectUniqueId;
	    internal AsnUncheckedElement Extensions;
    
	    private bool extensionsChecked; // set once the [3] tag has been looked for
	    private bool versionChecked; // set once the [0] tag has been looked for
	    private FormatBase.FlagBox subjectIdState;
    

	    public TbsCertificate()
	    {
	        subjectIdState = new FormatBase.FlagBox();
	      // initialize all members to default
	      this.Version = new TaggedValue2(0xa0);
	      SerialNumber = new NullElement();
	      Signature = new SequenceEncoder();
	      IssuerName = new TextEncodingWrapper();
	      Validity = new ValidityRange();
	      SubjectName = new TextEncodingWrapper();
	      PublicKey = new SubjectPublicKeyInfo();
    
	      IssuerUniqueId = new AsnUncheckedElement(); // for issuerUniqueId
	      SubjectUniqueId = new AsnUncheckedElement(); // for subjectUniqueId
	      Extensions = new AsnUncheckedElement(); // for extensions
	      this.IsValidated = false;
	      subjectIdState.L = false;
	      extensionsChecked = false;

	      // assign the identifier of this type
	      this.Tag = 0x30;
    
	      // assign the context-specific tags
	      IssuerUniqueId.SetTag(0xa1);
	      SubjectUniqueId.SetTag(0xa2);
	      Extensions.SetTag(0xa3);
    
	      // UIDs are not present by default
	      IssuerUniqueId.SetAcceptsInput(false);
	      SubjectUniqueId.SetAcceptsInput(false);
	      Extensions.SetAcceptsInput(false);
    
	      this.Version.Inner = new PreAuthenticationHelper();
	    }
    
	    /// <summary>
	    /// <para>Encodes this ASN.1 Type into DER format.</para>
	    /// </summary>
	    /// <param name="a"><para>Output buffer to write encoded data.</para></param>
	    public override void WriteTo(Asn1Reader a)
	    {
	      Asn1Reader d = new Asn1Reader(); // enclosed output stream
    
	      // encode the optionally-present version
	      if (this.Version.AcceptsInput)
	      {
	      this.Version.WriteTo(d);
	      }
    
	      // encode all members in the order of their declaration
	      SerialNumber.WriteTo(d);
	      Signature.WriteTo(d);
	      IssuerName.WriteTo(d);
	      Validity.WriteTo(d);
	      SubjectName.WriteTo(d);
	      PublicKey.WriteTo(d);
    
	      // encode Constructed header
	      d.SetOffset(Tag);
    
	      // if UIDs are present
	      if (IssuerUniqueId.GetAcceptsInput())
	      {
	        // The context tags are set again before writing, so a tag changed by decoding cannot
	        // alter the output.
	        IssuerUniqueId.SetTag(0xa1); // identifierTag
	        IssuerUniqueId.WriteTo(d);
	      }
	      if (SubjectUniqueId.GetAcceptsInput())
	      {
	        SubjectUniqueId.SetTag(0xa2); // identifierTag
	        SubjectUniqueId.WriteTo(d);
	      }
	      if (Extensions.GetAcceptsInput())
	      {
	        Extensions.SetTag(0xa3); // identifierTag
	        Extensions.WriteTo(d);
	      }
    
	      // return encoded data
	      a.WriteEncoded(d.BuildEncoded());
	    }
    
	    // internal functions
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	      // if there are no more bytes
	      if (d >= a.Length) return d;
    
	      // if next member bytes are the optional version
	      if (versionChecked == false)
	      {
	        if (ReadByteAt(a, d) != 0xa0) this.Version.SetAcceptsInput(false);
	        versionChecked = true;
	      }
	      if (this.Version.GetAcceptsInput()) d = this.Version.Decode(a, d);
	      if (this.Version.GetAcceptsInput() && !this.Version.IsComplete) return d;
    
	      // decode all members in the order of their declaration
	      d = SerialNumber.Decode(a, d);
	      if (!SerialNumber.IsComplete) return d;
	      d = Signature.Decode(a, d);
	      if (!Signature.IsComplete) return d;
	      d = IssuerName.Decode(a, d);
	      if (!IssuerName.IsComplete) return d;
	      d = Validity.Decode(a, d);
	      if (!Validity.IsComplete) return d;
	      d = SubjectName.Decode(a, d);
	      if (!SubjectName.IsComplete) return d;
	      d = PublicKey.Decode(a, d);
	      if (!PublicKey.IsComplete) return d;
    
	      // look for the optional issuer UID
	      if (IsValidated == false) 
	      {
	        // Without a byte to peek at, detection is put off and the same offset is returned.
	        if (d >= a.Length) return d;

	        DetectIssuerUniqueId(a, d);
	      }
            
		  // if UIDs are present
	      if (IssuerUniqueId.GetAcceptsInput()) d = IssuerUniqueId.Decode(a, d);
	      if (subjectIdState.L == false)
	      { 
    
	        if (d >= a.Length) return d;
    
	        DetectSubjectUniqueId(a, d);
	      }
	      if (SubjectUniqueId.GetAcceptsInput()) d = SubjectUniqueId.Decode(a, d);
	      if (extensionsChecked == false)
	      {
    
	        if (d >= a.Length) return d;
    
	        DetectExtensions(a, d);
	      }
	      if (Extensions.GetAcceptsInput()) d = Extensions.Decode(a, d);
    
	      // return loaded DER values
	      d = this.DecodeEndOfContent(a, d);
	      return d;
	    }
    
	    private void DetectIssuerUniqueId(byte[] a, int d)
	    {
	      if (this.ReadByteAt(a, d) == 0xa1) IssuerUniqueId.SetAcceptsInput(true);
	      
	      IsValidated = true;
	    }
	    
	    private void DetectSubjectUniqueId(byte[] a, int d)
	    {
	      if (this.ReadByteAt(a, d) == 0xa2) SubjectUniqueId.SetAcceptsInput(true);
	      subjectIdState.L = true;
	    }
	    
	    private void DetectExtensions(byte[] a, int d)
	    {
	      // The flag is set whether or not the tag matched. Absence is then final.
	      if (this.ReadByteAt(a, d) == 0xa3) Extensions.SetAcceptsInput(true);
	      {
	        extensionsChecked = true;
	      }
	    }
	  }
	/// <summary>
	/// <para><c>[ASN.1/Cryptography] X.509 Signed Certificate Type</c></para>
	/// </summary>
	internal sealed class CertificateList : AsnElement
	  {
	    // internal members
	    internal TbsCertificate Certificates = new TbsCertificate(); // TBSCertificate
	    internal SequenceEncoder Crls = new SequenceEncoder(); // SignatureAlgorithm
	    internal AsnBitStringElement SignerInfos = new AsnBitStringElement(); // SignatureValue
	    public CertificateList() 
	        : base()
	    {
	      // assign the identifier of this type
	      this.Tag = 0x30;
	    }
    
	    public override void WriteTo(Asn1Reader a)
	    {
	      Asn1Reader d = new Asn1Reader();
	      Certificates.WriteTo(d);
	      Crls.WriteTo(d);
	      SignerInfos.WriteTo(d);
    
	      // encode Constructed header
	      d.SetOffset(this.Tag);
    
	      // return encoded data
	      a.WriteEncoded(d.BuildEncoded());
	    }
    
	    protected internal override int DecodeContent(byte[] a, int d)
	    {
	      d = Certificates.Decode(a, d);
	      if (!Certificates.IsComplete) return d;
	      d = Crls.Decode(a, d);
	      if (!Crls.IsComplete) return d;
	      d = SignerInfos.Decode(a, d);
	      if (!SignerInfos.IsComplete) return d;
	      d = this.DecodeEndOfContent(a, d);
	      return d;
	    }
	  }
}
