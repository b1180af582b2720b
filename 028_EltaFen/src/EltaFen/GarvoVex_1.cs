/*
 * Encodes and decodes nested ASN.1 SEQUENCE elements (tag 48, 0x30) whose field order matches an
 * X.509 certificate: a body holding version, serial number, algorithm, issuer, validity, subject,
 * public key and optional tagged fields, wrapped with an algorithm identifier and a bit string.
 * Each class holds its child codecs as fields. Encode writes those children into a fresh
 * BerStream, stamps the outer tag and appends the finished bytes to the caller's stream. Decode
 * opens a sub-reader, checks the tag and reads the same children in the same order. Both methods
 * share this fixed order, so reordering a child in only one of them breaks round-tripping.
 */
namespace EltaFen {
	using System;
	
	
	/// <summary>
	/// Two-element SEQUENCE that PublicKeyDecoder creates when the algorithm OID is rsaEncryption;
	/// the two AsnBinary fields are read in order from the unwrapped key bytes.
	/// </summary>
	internal sealed class RsaKeyCodec : AsnElement {
		
		internal AsnBinary PrimaryEncoder = new AsnBinary();
		
		internal AsnBinary SecondaryEncoder = new AsnBinary();
		
		public RsaKeyCodec() {
			base.tag = 48;
		}
		
		/// <summary>
		/// Children are encoded into a separate stream first, so the content length is known before
		/// AppendEncoded writes tag, length and content into output; every Encode below follows
		/// this pattern.
		/// </summary>
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			this.PrimaryEncoder.Encode(inner as BerStream);
			this.SecondaryEncoder.Encode(((BerStream)(inner)));
			(inner as BerStream).SetTagNumber(this.tag);
			output.AppendEncoded((inner as BerStream).FinalizeEncoding(), (inner as BerStream).GetIsFinal(), ((BerStream)(inner)).GetWrittenCount(), (inner as BerStream).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			// The sub-reader limits reading to this element's content; CloseSubSequence must run
			// after the last child so the parent reader resumes after this element.
			object inner = input.CreateSubReader();
			this.ValidateTag(((BerStream)(inner)));
			this.PrimaryEncoder.Decode(((BerStream)(inner)));
			this.SecondaryEncoder.Decode(inner as BerStream);
			(inner as BerStream).CloseSubSequence();
		}
	}
	
	
	/// <summary>
	/// SEQUENCE of two time values, decoded in field order; SettingsStore places it where the X.509
	/// body keeps its validity period.
	/// </summary>
	internal sealed class ProtocolCodec : AsnElement {
		
		internal UtcTimeValue EndPointEncoder = new UtcTimeValue();
		
		internal UtcTimeValue ValueEncoder = new UtcTimeValue();
		
		public ProtocolCodec() {
			base.tag = 48;
		}
		
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			this.EndPointEncoder.Encode(inner as BerStream);
			this.ValueEncoder.Encode(((BerStream)(inner)));
			(inner as BerStream).SetTagNumber(this.tag);
			output.AppendEncoded((inner as BerStream).FinalizeEncoding(), ((BerStream)(inner)).GetIsFinal(), ((BerStream)(inner)).GetWrittenCount(), ((BerStream)(inner)).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			object inner = input.CreateSubReader();
			this.ValidateTag(((BerStream)(inner)));
			this.EndPointEncoder.Decode(((BerStream)(inner)));
			this.ValueEncoder.Decode(((BerStream)(inner)));
			((BerStream)(inner)).CloseSubSequence();
		}
	}
	
	
	internal sealed class PublicKeyDecoder : AsnElement {
		
		/// <summary>
		/// Error code given to ArchiveException on both rejection paths in Decode.
		/// </summary>
		public const int KeyFormatErrorCode = 225;
		
		internal ContentEnvelope AlgorithmReader = new ContentEnvelope();
		
		internal BitStringValue PublicKeyInfoReader = new BitStringValue();
		
		/// <summary>
		/// Set only by Decode, to the codec picked from the algorithm OID, and null until then;
		/// Encode ignores it and writes the stored bit string as it is.
		/// </summary>
		internal AsnElement ResolvedKeyCodec = null;
		
		public PublicKeyDecoder() {
			base.tag = 48;
		}
		
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			this.AlgorithmReader.Encode(((BerStream)(inner)));
			this.PublicKeyInfoReader.Encode(inner as BerStream);
			(inner as BerStream).SetTagNumber(this.tag);
			output.AppendEncoded((inner as BerStream).FinalizeEncoding(), (inner as BerStream).GetIsFinal(), (inner as BerStream).GetWrittenCount(), (inner as BerStream).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			object inner = input.CreateSubReader();
			this.ValidateTag(((BerStream)(inner)));
			this.AlgorithmReader.Decode(inner as BerStream);
			this.PublicKeyInfoReader.Decode(inner as BerStream);
			// The first content byte of a BIT STRING gives its count of unused bits; only 0 is
			// accepted, because the key must be whole bytes to be parsed again as DER. Example:
			// content 00 30 0D … yields key bytes 30 0D …, while a leading 03 throws.
			object keyBits = this.PublicKeyInfoReader.Bytes;
			System.Array keyBytes;
			object keyStream;
			bool flag = (((byte[])(keyBits))[0] 
						== 0);
			if ((flag == false)) {
				throw new ArchiveException(PublicKeyDecoder.KeyFormatErrorCode, "Unrecognized public key format.");
			}
			// Copies everything after the unused-bits byte into a new array, which becomes a
			// standalone BerStream for the inner key structure.
			keyBytes = new byte[(((byte[])(keyBits)).Length - 1)];
			ArrayCopier.w(((byte[])(keyBits)), 1, (((object)(keyBytes)) as byte[]), 0, ((byte[])(((object)(keyBytes)))).Length);
			keyStream = new BerStream((((object)(keyBytes)) as byte[]));
			// The rsaEncryption OID selects the two-element RsaKeyCodec, and the DSA OID
			// 1.2.840.10040.4.1 selects a single AsnBinary; any other algorithm throws with
			// KeyFormatErrorCode.
			flag = (S3FileService.S3Location.StringEquals<string, string>(this.AlgorithmReader.HeaderSection.D, "1.2.840.113549.1.1.1", 303, 341) == false);
			if ((flag == false)) {
				this.ResolvedKeyCodec = new RsaKeyCodec();
				this.ResolvedKeyCodec.Decode(((BerStream)(keyStream)));
			} else {
				flag = (S3FileService.S3Location.StringEquals<string, string>(this.AlgorithmReader.HeaderSection.D, "1.2.840.10040.4.1", 768, 890) == false);
				if ((flag == false)) {
					this.ResolvedKeyCodec = new AsnBinary();
					this.ResolvedKeyCodec.Decode(((BerStream)(keyStream)));
				} else {
					throw new ArchiveException(PublicKeyDecoder.KeyFormatErrorCode, "Unrecognized public key format.");
				}
			}
			((BerStream)(inner)).CloseSubSequence();
		}
	}
	
	
	/// <summary>
	/// Field order follows the X.509 TBSCertificate: optional [0] version, serial, signature
	/// algorithm, issuer name, validity, subject name and public key info, then optional [1], [2]
	/// and [3] fields. The presence of each optional part is tracked through its definite-length
	/// flag.
	/// </summary>
	internal sealed class SettingsStore : AsnElement {
		
		internal SelectorCodec Cache = new SelectorCodec(160);
		
		internal HostAddressResolver SequenceReader = new HostAddressResolver();
		
		internal ContentEnvelope AlgorithmWriter = new ContentEnvelope();
		
		internal RdnSequenceAdapter IntegerReader = new RdnSequenceAdapter();
		
		internal ProtocolCodec ValueReader = new ProtocolCodec();
		
		internal RdnSequenceAdapter IntegerWriter = new RdnSequenceAdapter();
		
		internal PublicKeyDecoder KeyDecoder = new PublicKeyDecoder();
		
		internal AsnPrimitive FirstTaggedValue = new AsnPrimitive();
		
		internal AsnPrimitive SecondTaggedValue = new AsnPrimitive();
		
		internal AsnPrimitive ThirdTaggedValue = new AsnPrimitive();
		
		/// <summary>
		/// The three trailing tagged values start with their flags false, meaning absent, and are
		/// written only after Decode finds them or a caller sets the flag. Cache wraps a
		/// CertificateKeyHelper as its inner codec under tag 160.
		/// </summary>
		public SettingsStore() {
			base.tag = 48;
			this.FirstTaggedValue.SetTag(161);
			this.SecondTaggedValue.SetTag(162);
			this.ThirdTaggedValue.SetTag(163);
			this.FirstTaggedValue.SetDefiniteLength(false);
			this.SecondTaggedValue.SetDefiniteLength(false);
			this.ThirdTaggedValue.SetDefiniteLength(false);
			this.Cache.InnerCodec = new CertificateKeyHelper();
		}
		
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			// Cache's definiteLength flag doubles as a presence marker: false skips the [0]
			// element entirely, and Decode sets it false when tag 160 is not found.
			bool present = (this.Cache.definiteLength != false);
			if ((present != false)) {
				this.Cache.Encode(((BerStream)(inner)));
			}
			this.SequenceReader.Encode(inner as BerStream);
			this.AlgorithmWriter.Encode(inner as BerStream);
			this.IntegerReader.Encode(inner as BerStream);
			this.ValueReader.Encode(((BerStream)(inner)));
			this.IntegerWriter.Encode(inner as BerStream);
			this.KeyDecoder.Encode(((BerStream)(inner)));
			(inner as BerStream).SetTagNumber(this.tag);
			// Each optional field is given its context tag (161, 162, 163) again just before
			// writing. They follow the public key, matching the order Decode reads them in.
			present = (this.FirstTaggedValue.IsDefiniteLength() != false);
			if ((present != false)) {
				this.FirstTaggedValue.SetTag(161);
				this.FirstTaggedValue.Encode(((BerStream)(inner)));
			}
			present = (this.SecondTaggedValue.IsDefiniteLength() != false);
			if ((present != false)) {
				this.SecondTaggedValue.SetTag(162);
				this.SecondTaggedValue.Encode(((BerStream)(inner)));
			}
			present = (this.ThirdTaggedValue.IsDefiniteLength() != false);
			if ((present != false)) {
				this.ThirdTaggedValue.SetTag(163);
				this.ThirdTaggedValue.Encode(((BerStream)(inner)));
			}
			output.AppendEncoded(((BerStream)(inner)).FinalizeEncoding(), (inner as BerStream).GetIsFinal(), ((BerStream)(inner)).GetWrittenCount(), ((BerStream)(inner)).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			object inner = input.CreateSubReader();
			this.ValidateTag(inner as BerStream);
			// 160 is 0xA0, the context-specific constructed tag [0]. Any other next byte marks the
			// version element as absent.
			bool present = ((inner as BerStream).TryReadByte() 
						== 160);
			if ((present != false)) {
				this.Cache.Decode(((BerStream)(inner)));
			} else {
				this.Cache.SetDefiniteLength(false);
			}
			this.SequenceReader.Decode(((BerStream)(inner)));
			this.AlgorithmWriter.Decode(((BerStream)(inner)));
			this.IntegerReader.Decode(inner as BerStream);
			this.ValueReader.Decode(inner as BerStream);
			this.IntegerWriter.Decode(((BerStream)(inner)));
			this.KeyDecoder.Decode(((BerStream)(inner)));
			// The optional trailing fields are recognised only in ascending order 161, 162, 163;
			// each tag is checked once, so a field that appears out of order is not decoded before
			// CloseSubSequence.
			present = ((((BerStream)(inner)).TryReadByte() 
						== 161) 
						!= false);
			if ((present != false)) {
				this.FirstTaggedValue.SetDefiniteLength(true);
				this.FirstTaggedValue.Decode(((BerStream)(inner)));
			}
			present = ((((BerStream)(inner)).TryReadByte() 
						== 162) 
						!= false);
			if ((present != false)) {
				this.SecondTaggedValue.SetDefiniteLength(true);
				this.SecondTaggedValue.Decode(((BerStream)(inner)));
			}
			present = ((((BerStream)(inner)).TryReadByte() 
						== 163) 
						!= false);
			if ((present != false)) {
				this.ThirdTaggedValue.SetDefiniteLength(true);
				this.ThirdTaggedValue.Decode(((BerStream)(inner)));
			}
			(inner as BerStream).CloseSubSequence();
		}
		
		internal sealed class ConfigEntry {
			
			internal string Key;
			
			internal string Value;
			
			internal bool IsSet;
			
			internal ConfigEntry() {
			}
		}
	}
	
	
	/// <summary>
	/// Wraps the SettingsStore body with an algorithm identifier and a bit string, the three-part
	/// signed layout; Decode reads the parts in the same order Encode writes them.
	/// </summary>
	internal sealed class CertificateCodec2 : AsnElement {
		
		internal SettingsStore SettingsCodec = new SettingsStore();
		
		internal ContentEnvelope ValueCodec = new ContentEnvelope();
		
		internal BitStringValue KeyInfoCodec = new BitStringValue();
		
		public CertificateCodec2() {
			base.tag = 48;
		}
		
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			this.SettingsCodec.Encode(inner as BerStream);
			this.ValueCodec.Encode(((BerStream)(inner)));
			this.KeyInfoCodec.Encode(inner as BerStream);
			(inner as BerStream).SetTagNumber(this.tag);
			output.AppendEncoded((inner as BerStream).FinalizeEncoding(), (inner as BerStream).GetIsFinal(), ((BerStream)(inner)).GetWrittenCount(), ((BerStream)(inner)).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			object inner = input.CreateSubReader();
			this.ValidateTag(inner as BerStream);
			this.SettingsCodec.Decode(((BerStream)(inner)));
			this.ValueCodec.Decode(((BerStream)(inner)));
			this.KeyInfoCodec.Decode(((BerStream)(inner)));
			((BerStream)(inner)).CloseSubSequence();
		}
		
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct CertificateRecord {
			
			internal int Version;
			
			internal string Name;

			internal string Issuer;
			
			internal bool IsValid;
		}
	}
	
	
	internal sealed class PlainCertificateInfo : ContentEnvelope {
		
		public PlainCertificateInfo() {
		}
	}
	
	
	/// <summary>
	/// SEQUENCE of a CertificateKeyHelper, a full CertificateCodec2 and a trailing AsnPrimitive, in
	/// that fixed order in both directions.
	/// </summary>
	internal sealed class StoreCodec : AsnElement {
		
		internal CertificateKeyHelper StoreHeaderCodec = new CertificateKeyHelper();
		
		internal CertificateCodec2 CertificateCodecField = new CertificateCodec2();
		
		internal AsnPrimitive StoreFooterCodec = new AsnPrimitive();
		
		public StoreCodec() {
			base.tag = 48;
		}
		
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			this.StoreHeaderCodec.Encode(((BerStream)(inner)));
			this.CertificateCodecField.Encode(inner as BerStream);
			this.StoreFooterCodec.Encode(inner as BerStream);
			(inner as BerStream).SetTagNumber(this.tag);
			output.AppendEncoded((inner as BerStream).FinalizeEncoding(), ((BerStream)(inner)).GetIsFinal(), ((BerStream)(inner)).GetWrittenCount(), ((BerStream)(inner)).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			object inner = input.CreateSubReader();
			this.ValidateTag(((BerStream)(inner)));
			this.StoreHeaderCodec.Decode(inner as BerStream);
			this.CertificateCodecField.Decode(inner as BerStream);
			this.StoreFooterCodec.Decode(((BerStream)(inner)));
			((BerStream)(inner)).CloseSubSequence();
		}
	}
	
	
	/// <summary>
	/// Outermost element in this set: a StoreCodec followed by an algorithm envelope and a bit
	/// string, the same three-part pattern as CertificateCodec2, one level up.
	/// </summary>
	internal sealed class ConnectionCodec : AsnElement {
		
		internal StoreCodec SessionCodec = new StoreCodec();
		
		internal PlainCertificateInfo PlainInfoCodec = new PlainCertificateInfo();
		
		internal BitStringValue TrailerCodec = new BitStringValue();
		
		public ConnectionCodec() {
			base.tag = 48;
		}
		
		public override void Encode(BerStream output) {
			object inner = new BerStream();
			this.SessionCodec.Encode(inner as BerStream);
			this.PlainInfoCodec.Encode(((BerStream)(inner)));
			this.TrailerCodec.Encode(((BerStream)(inner)));
			((BerStream)(inner)).SetTagNumber(this.tag);
			output.AppendEncoded((inner as BerStream).FinalizeEncoding(), (inner as BerStream).GetIsFinal(), ((BerStream)(inner)).GetWrittenCount(), (inner as BerStream).GetNeedsPadding());
		}
		
		public override void Decode(BerStream input) {
			object inner = input.CreateSubReader();
			this.ValidateTag(((BerStream)(inner)));
			this.SessionCodec.Decode(((BerStream)(inner)));
			this.PlainInfoCodec.Decode(((BerStream)(inner)));
			this.TrailerCodec.Decode(inner as BerStream);
			(inner as BerStream).CloseSubSequence();
		}
	}
}
