/*
 * Maps an RSA private key as a BER SEQUENCE (tag 0x30). It holds the version, modulus, public and
 * private exponents, two primes, two CRT exponents and the coefficient, followed by an optional
 * OtherPrimeInfos sequence. Encode and Decode walk these fields in a fixed order through a child
 * stream and a sub-reader. The definite-length flag on OtherPrimes records whether the optional
 * part is present.
 */
using System;

namespace EltaFen {
internal  sealed class RsaPrivateKeySequence : AsnElement
  {

    internal CertificateKeyHelper Version = new CertificateKeyHelper();
    internal AsnBinary Modulus = new AsnBinary();
    internal AsnBinary PublicExponent = new AsnBinary();
    internal AsnBinary PrivateExponent = new AsnBinary();
    internal AsnBinary Prime1 = new AsnBinary();
    internal AsnBinary Prime2 = new AsnBinary();
    internal AsnBinary Exponent1 = new AsnBinary();
    internal AsnBinary Exponent2 = new AsnBinary();
    internal AsnBinary Coefficient = new AsnBinary();
    internal OtherPrimeInfos OtherPrimes = new OtherPrimeInfos();
    public RsaPrivateKeySequence()
    {
      this.tag = 48; // 0x30
    }

    public override void Encode(BerStream en)
    {
      object obj = ( object ) new BerStream();
      // Decode reads the same nine fields in this same order, so the two lists must stay aligned
      // when a field is added or moved.
      this.Version.Encode(obj as BerStream);
      this.Modulus.Encode(obj as BerStream);
      this.PublicExponent.Encode(obj as BerStream);
      this.PrivateExponent.Encode(obj as BerStream);
      this.Prime1.Encode(obj as BerStream);
      this.Prime2.Encode(obj as BerStream);
      this.Exponent1.Encode(obj as BerStream);
      this.Exponent2.Encode(obj as BerStream);
      this.Coefficient.Encode(obj as BerStream);
      // Other primes are written only when flagged present, as a plain SEQUENCE (tag 48).
      if (this.OtherPrimes.IsDefiniteLength())
      {
        this.OtherPrimes.SetTag(48);
        this.OtherPrimes.Encode(obj as BerStream);
      }
      (obj as BerStream).SetTagNumber(this.tag);
      en.AppendEncoded((( BerStream ) obj).FinalizeEncoding(), (obj as BerStream).GetIsFinal(), (( BerStream ) obj).GetWrittenCount(), (( BerStream ) obj).GetNeedsPadding());
    }

    public override void Decode(BerStream en)
    {
      object obj = en.CreateSubReader();
      ValidateTag(obj as BerStream);
      this.Version.Decode(obj as BerStream);
      this.Modulus.Decode(obj as BerStream);
      this.PublicExponent.Decode(obj as BerStream);
      this.PrivateExponent.Decode(obj as BerStream);
      this.Prime1.Decode(obj as BerStream);
      this.Prime2.Decode(obj as BerStream);
      this.Exponent1.Decode(obj as BerStream);
      this.Exponent2.Decode(obj as BerStream);
      this.Coefficient.Decode(obj as BerStream);
      // Only a 48 (0x30, the SEQUENCE tag) from TryReadByte counts as the optional part; any other
      // value leaves OtherPrimes marked absent and not decoded.
      if ((obj as BerStream).TryReadByte() == 48)
      {
        // The flag is set before decoding, so a later Encode of this key writes OtherPrimes again;
        // a key decoded without them re-encodes with only the nine fixed fields.
        this.OtherPrimes.SetDefiniteLength(true);
        this.OtherPrimes.Decode(obj as BerStream);
      }
      else
        this.OtherPrimes.SetDefiniteLength(false);
      (( BerStream ) obj).CloseSubSequence();
    }
}
}
