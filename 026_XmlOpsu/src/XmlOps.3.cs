/*
 * Encodes and decodes a set of ASN.1 structures built on AsnElement: an explicit tag wrapper, a
 * buffered octet string, a content-info dispatcher, certificate parts and a certificate choice.
 * Each Encode writes its children into a fresh Asn1Writer, calls f with x and passes we() to the
 * outer writer's I. Each DecodeBody decodes its children in declared order, passing the returned
 * offset on, returns as soon as a child's io is false, and calls k only at the end. Flags such as
 * versionChecked and choiceResolved live in fields, so a repeated call on the same instance skips
 * tag tests already made. The static helpers on several classes each forward one library or
 * platform call or property read.
 */
#region Imports

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

#endregion

namespace XmlOpsu
{
	/// <summary>
	/// Wraps one inner element under the tag held in x; elsewhere in this file it is built with
	/// 160, the constructed context tag [0] (0xA0).
	/// </summary>
	internal sealed class ExplicitTaggedValue : AsnElement
	{
		internal AsnElement Content = null;

		public ExplicitTaggedValue()
		{
			x = 0;
		}

		public ExplicitTaggedValue(int tag)
		{
			x = tag;
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Content.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		public override int Decode(byte[] data, int offset)
		{
			// An instance whose io is already true returns the offset unchanged, so decoding it
			// again consumes no bytes.
			if (io)
			{
				return offset;
			}

			offset = base.Decode(data, offset);
			// With no preset Content, a plain AsnElement is created and the inner value is decoded
			// generically; to get a typed inner value, assign Content first or call
			// DecodeWithContent.
			if (Content == null)
			{
				Content = new AsnElement();
			}
			offset = Content.Decode(data, offset);

			// k runs only after Content reports io true; otherwise the offset reached so far is
			// returned without calling k.
			if (!Content.io)
			{
				return offset;
			}

			offset = k(data, offset);
			return offset;
		}

		/// <summary>
		/// Same steps as Decode, but installs the given element as Content when none is set yet; a
		/// second call keeps the first element and ignores its argument. ContentInfo uses this to
		/// choose the inner type from its OID.
		/// </summary>
		public int DecodeWithContent(byte[] data, int offset, AsnElement content)
		{
			offset = base.Decode(data, offset);

			if (Content == null)
			{
				Content = content;
			}
			offset = Content.Decode(data, offset);

			if (!Content.io)
			{
				return offset;
			}

			offset = k(data, offset);
			return offset;
		}

		/// <summary>
		/// Returns the offset untouched because both decode paths read Content themselves right
		/// after base.Decode.
		/// </summary>
		protected internal override int DecodeBody(byte[] data, int offset)
		{
			return offset;
		}

		internal static void AllocateBlob(CAPIBlob blob, int size, int key1, int key2)
		{
			blob.Allocate(size);
		}
	}


	/// <summary>
	/// Octet string whose content bytes are either collected into ig or, when a Processor is given,
	/// passed to Processor.x instead of being kept; PartialLength counts bytes passed on across
	/// calls in the split-input case.
	/// </summary>
	internal sealed class BufferedOctetString : EncodableCrypto
	{
		internal IByteSink Processor = null;
		internal int PartialLength = 0;

		public BufferedOctetString()
		{
			((AsnElement)this).x = 4; // TC_OCTET_STRING
		}

		public BufferedOctetString(IByteSink processor)
		{
			((AsnElement)this).x = 4; // TC_OCTET_STRING
			Processor = processor;
			PartialLength = 0;
		}

		/// <summary>
		/// When ig is empty, writes R(false) and the tag 4 | 32 = 36 (0x24), the constructed
		/// octet-string form; when bytes are buffered, the base encoder writes them.
		/// </summary>
		public override void Encode(Asn1Writer output)
		{
			if (ig.Length == 0)
			{
				Asn1Writer writer = new Asn1Writer();
				writer.R(false);
				writer.f(((AsnElement)this).x | 32);
				output.I(writer.we());
			}
			else
			{
				base.Encode(output);
			}
		}

		/// <summary>
		/// Two paths chosen by il. In the il path each loop pass calls M for the next segment and
		/// adds its ik bytes to ig or hands them to Processor, until io turns true. The other path
		/// handles one run of ik content bytes, either whole or across several calls.
		/// </summary>
		protected internal override int DecodeBody(byte[] data, int offset)
		{
			if (il)
			{
				while (!io)
				{
					// im is cleared before M; if M leaves it false, the method sets im back to
					// true and returns the offset from before this segment.
					im = false;
					int contentStart = M(data, offset);
					il = true;

					if (io)
					{
						break;
					}

					if (!im)
					{
						im = true;
						return offset;
					}

					// A segment is taken only when ij > 0 and its bytes start and end before
					// data's end; e.g. contentStart 10, ik 5 with data.Length 20 passes, while
					// data.Length 15 returns the old offset.
					if (ij > 0 && contentStart + ik < data.Length)
					{
						if (Processor != null)
						{
							Processor.x(data, contentStart, ik);
						}
						else
						{
							// A new ig array of previous.Length + ik receives the old bytes and
							// then the segment; e.g. 3 buffered bytes and a 4-byte segment give 7.
							byte[] previous = ArrayHelper.hk(ig);
							ig = new byte[previous.Length + ik];
							SystemHelpers2.CopyArray(previous, 0, ig, 0, previous.Length);
							SystemHelpers2.CopyArray(data, contentStart, ig, previous.Length, ik);
						}
						offset = contentStart + ik;
					}
					else
					{
						return offset;
					}
				}
			}
			else
			{
				// When nothing was passed on yet and all ik bytes are present, the content is
				// handed over or copied in one step.
				if (im && PartialLength == 0 && offset + ik <= data.Length)
				{
					if (Processor != null)
					{
						Processor.x(data, offset, ik);
					}
					else
					{
						ig = ArrayHelper.l(data, offset, ik);
					}
					offset += ik;
				}
				else if (im && Processor != null)
				{
					// Otherwise, with a Processor, each call passes on what MinOf yields from the
					// bytes still owed (ik - PartialLength) and the bytes left in data, and adds
					// that to PartialLength.
					int chunk = HmacSha224.MinOf(ik - PartialLength, data.Length - offset, 794, 828);
					Processor.x(data, offset, chunk);
					offset += chunk;
					PartialLength += chunk;

					// Until PartialLength reaches ik the method returns before k; e.g. ik 100
					// arriving as 60 and then 40 bytes calls k only on the second call.
					if (PartialLength < ik)
					{
						return offset;
					}
				}
				else
				{
					// Without im, or with partial data and no Processor, no bytes are consumed.
					return offset;
				}
			}

			offset = k(data, offset);
			return offset;
		}
	}


	/// <summary>
	/// Sequence of a content-type OID and an optional [0]-tagged content whose inner element type
	/// is chosen from that OID; the sink given to the constructor is handed to most of those inner
	/// elements.
	/// </summary>
	internal sealed class ContentInfo : AsnElement
	{
		private IByteSink sink;
		internal CertificateNameHolder ContentType = new CertificateNameHolder();
		internal ExplicitTaggedValue TaggedContent = new ExplicitTaggedValue(160);

		public ContentInfo()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public ContentInfo(IByteSink contentSink)
		{
			sink = contentSink;
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			ContentType.Encode(writer);

			// TaggedContent is written only when its wN() is true; DecodeBody calls f(false) on it
			// when the input shows no content after the OID.
			if (TaggedContent.wN())
				TaggedContent.Encode(writer);

			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = ContentType.Decode(data, offset);

			if (!ContentType.io)
			{
				return offset;
			}

			// consumed is ContentType's ii plus ik; e.g. ii 2 and ik 9 give 11, so in the non-il
			// path a sequence whose own ik is 11 holds no tagged content.
			int consumed = ContentType.ii + ContentType.ik;

			if (il)
			{
				// In the il path fewer than two bytes after the OID return the offset unchanged,
				// because the two-byte test below needs both.
				if (offset + 1 >= data.Length)
					return offset;

				// Two zero bytes right after the OID are the BER end-of-contents marker, so the
				// sequence ends there and no tagged content is read.
				if (N(data, offset) == 0 && N(data, offset + 1) == 0)
				{
					TaggedContent.f(false);
				}
			}
			else
			{
				if (consumed >= ik)
				{
					TaggedContent.f(false);
				}
			}

			// The inner type comes from comparing ContentType.x with five Asn1Oids values; four of
			// them receive sink, SequenceBlock gets none, and any other OID throws
			// AsnDecodeException 224.
			if (TaggedContent.wN())
			{
				if (HmacSha1.StringsEqual(ContentType.x, Asn1Oids.y, 794, 848))
				{
					offset = TaggedContent.DecodeWithContent(data, offset, new TbsCertificate2(sink));
				}
				else if (HmacSha1.StringsEqual(ContentType.x, Asn1Oids.Q, 164, 238))
				{
					offset = TaggedContent.DecodeWithContent(data, offset, new SignedData(sink));
				}
				else if (HmacSha1.StringsEqual(ContentType.x, Asn1Oids.b, 45, 103))
				{
					offset = TaggedContent.DecodeWithContent(data, offset, new BufferedOctetString(sink));
				}
				else if (HmacSha1.StringsEqual(ContentType.x, Asn1Oids.T, 726, 668))
				{
					offset = TaggedContent.DecodeWithContent(data, offset, new LocalizedInfo(sink));
				}
				else if (HmacSha1.StringsEqual(ContentType.x, Asn1Oids.V, 561, 635))
				{
					offset = TaggedContent.DecodeWithContent(data, offset, new SequenceBlock());
				}
				else
				{
					throw new AsnDecodeException(224, "Unrecognized Content-Type object identifier " + ContentType.x);
				}
			}

			// k runs when there was no tagged content or once that content reports io true; tagged
			// content with io false returns without k.
			if (!TaggedContent.wN() || TaggedContent.io)
			{
				offset = k(data, offset);
			}

			return offset;
		}

		/// <summary>
		/// Math.Abs throws OverflowException for int.MinValue.
		/// </summary>
		internal static int Magnitude(int value, int key1, int key2)
		{
			return Math.Abs(value);
		}

		internal static void CloseStore(X509Store store, int key1, int key2)
		{
			store.Close();
		}

		internal static string GetFriendlyName(X509Certificate2 certificate, int key1, int key2)
		{
			return certificate.FriendlyName;
		}
	}


	/// <summary>
	/// Sequence of two HttpSettingsBase elements decoded back to back; SubjectPublicKeyInfo uses it
	/// to parse key bytes for one of its algorithm OIDs.
	/// </summary>
	internal sealed class SequencePair : AsnElement
	{
		internal HttpSettingsBase FirstPart = new HttpSettingsBase();
		internal HttpSettingsBase SecondPart = new HttpSettingsBase();

		public SequencePair()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			FirstPart.Encode(writer);
			SecondPart.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = FirstPart.Decode(data, offset);

			if (!FirstPart.io)
			{
				return offset;
			}

			offset = SecondPart.Decode(data, offset);

			if (!SecondPart.io)
			{
				return offset;
			}

			offset = k(data, offset);

			return offset;
		}

		internal static void FreeSecurityHandles(ref SecHandle credential, ref SecHandle context, int key1, int key2)
		{
			SystemNTLM.FreeHandles(ref credential, ref context);
		}

		/// <summary>
		/// Convert.FromBase64String throws FormatException for text that is not valid Base64.
		/// </summary>
		internal static byte[] DecodeBase64(string text, int key1, int key2)
		{
			return Convert.FromBase64String(text);
		}

		internal static void SetCredentials(WebRequest request, ICredentials credentials, int key1, int key2)
		{
			request.Credentials = credentials;
		}
	}


	/// <summary>
	/// Same two-part sequence shape with Asn1Bytes parts; TbsCertificate uses it as its Validity
	/// field.
	/// </summary>
	internal sealed class DigestPair : AsnElement
	{
		internal Asn1Bytes FirstPart = new Asn1Bytes();
		internal Asn1Bytes SecondPart = new Asn1Bytes();

		public DigestPair()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			FirstPart.Encode(writer);
			SecondPart.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = FirstPart.Decode(data, offset);

			if (!FirstPart.io)
			{
				return offset;
			}

			offset = SecondPart.Decode(data, offset);

			if (!SecondPart.io)
			{
				return offset;
			}

			offset = k(data, offset);

			return offset;
		}
	}


	/// <summary>
	/// Algorithm identifier followed by key bits; once both decode, the key bytes after their
	/// leading byte are parsed again into KeyParser, with the element type chosen from the
	/// algorithm OID.
	/// </summary>
	internal sealed class SubjectPublicKeyInfo : AsnElement
	{
		internal CertificateSignatureBlock Algorithm = new CertificateSignatureBlock();
		internal Asn1OctetString PublicKey = new Asn1OctetString();
		internal AsnElement KeyParser = null;

		public SubjectPublicKeyInfo()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Algorithm.Encode(writer);
			PublicKey.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = Algorithm.Decode(data, offset);

			if (!Algorithm.io)
			{
				return offset;
			}

			offset = PublicKey.Decode(data, offset);

			if (!PublicKey.io)
			{
				return offset;
			}

			byte[] keyBits = PublicKey.ig;

			// The first key byte must be 0, which in a DER BIT STRING is the unused-bits count;
			// keyData holds the rest, e.g. 271 bytes give 270.
			if (keyBits[0] != 0)
			{
				throw new AsnDecodeException(225, "Unrecognized public key format.");
			}

			byte[] keyData = new byte[keyBits.Length - 1];
			SystemHelpers2.CopyArray(keyBits, 1, keyData, 0, keyData.Length);

			// The first OID parses keyData as a SequencePair, the second as one HttpSettingsBase,
			// and the third makes KeyParser the PublicKey element itself with no second parse;
			// other OIDs throw error 225. These inner parses start at 0 in their own array, so
			// they do not move offset in data.
			if (HmacSha1.StringsEqual(Algorithm.Body.x, Asn1Oids.h, 794, 848))
			{
				KeyParser = new SequencePair();
				KeyParser.Decode(keyData, 0);
			}
			else if (HmacSha1.StringsEqual(Algorithm.Body.x, Asn1Oids.x, 164, 238))
			{
				KeyParser = new HttpSettingsBase();
				KeyParser.Decode(keyData, 0);
			}
			else if (HmacSha1.StringsEqual(Algorithm.Body.x, Asn1Oids.P, 45, 103))
			{
				KeyParser = PublicKey;
			}
			else
			{
				throw new AsnDecodeException(225, "Unrecognized public key format.");
			}

			offset = k(data, offset);

			return offset;
		}

		internal static CRYPT_BLOB GetKeyBlob(CAPIBlob blob, int key1, int key2)
		{
			return blob.GetBlob();
		}

		internal static int QueryAttributes(SecHandle context, ref IntPtr attributes, int key1, int key2)
		{
			return SSLSockFilter.QueryContextAttributes(context, ref attributes);
		}
	}


	/// <summary>
	/// Certificate body: an optional version under [0] (0xA0), six fixed fields in order, then
	/// optional issuer ID, subject ID and extensions tagged 161, 162 and 163 ([1], [2], [3]).
	/// </summary>
	internal sealed class TbsCertificate : AsnElement
	{
		internal ExplicitTaggedValue VersionTag = new ExplicitTaggedValue(160);
		internal HttpRequestSettings SerialNumber = new HttpRequestSettings();
		internal CertificateSignatureBlock Signature = new CertificateSignatureBlock();
		internal ExplicitWrapper Issuer = new ExplicitWrapper();
		internal DigestPair Validity = new DigestPair();
		internal ExplicitWrapper Subject = new ExplicitWrapper();
		internal SubjectPublicKeyInfo SubjectPublicKey = new SubjectPublicKeyInfo();
		internal ImplicitTag IssuerUniqueId = new ImplicitTag();
		internal ImplicitTag SubjectUniqueId = new ImplicitTag();
		internal ImplicitTag Extensions = new ImplicitTag();
		/// <summary>
		/// Each checked flag records that its leading-byte test has run, so later DecodeBody calls
		/// on the same instance do not repeat it.
		/// </summary>
		private bool issuerUniqueIdChecked = false;
		private bool subjectUniqueIdChecked = false;
		private bool extensionsChecked = false;
		private bool versionChecked = false;

		/// <summary>
		/// The three optional parts get their tags via A and start switched off with f(false);
		/// VersionTag gets a DefaultTagHolder so its inner value decodes as that type.
		/// </summary>
		public TbsCertificate()
		{
			x = 48; // Constructed + TC_SEQUENCE
			IssuerUniqueId.A(161);
			SubjectUniqueId.A(162);
			Extensions.A(163);
			IssuerUniqueId.f(false);
			SubjectUniqueId.f(false);
			Extensions.f(false);

			VersionTag.Content = new DefaultTagHolder();
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();

			// VersionTag is written only while its w flag holds; DecodeBody clears that flag with
			// f(false) when the first byte is not 160.
			if (((AsnElement)VersionTag).w)
				VersionTag.Encode(writer);

			SerialNumber.Encode(writer);
			Signature.Encode(writer);
			Issuer.Encode(writer);
			Validity.Encode(writer);
			Subject.Encode(writer);
			SubjectPublicKey.Encode(writer);
			writer.f(x);

			// Each optional part gets its tag set again with A before it is encoded, so it is
			// written with 161, 162 or 163 even if its tag was changed after construction.
			if (IssuerUniqueId.wN())
			{
				IssuerUniqueId.A(161);
				IssuerUniqueId.Encode(writer);
			}

			if (SubjectUniqueId.wN())
			{
				SubjectUniqueId.A(162);
				SubjectUniqueId.Encode(writer);
			}

			if (Extensions.wN())
			{
				Extensions.A(163);
				Extensions.Encode(writer);
			}

			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			// With no input left the method returns before the version test, so versionChecked
			// stays false and the test runs on a later call.
			if (offset >= data.Length)
				return offset;

			if (!versionChecked)
			{
				// A version is present only if the first byte is 160; e.g. a body starting with
				// 0x02 switches VersionTag off and decoding starts at SerialNumber.
				if (N(data, offset) != 160)
				{
					VersionTag.f(false);
				}

				versionChecked = true;
			}

			if (((AsnElement)VersionTag).w)
			{
				offset = VersionTag.Decode(data, offset);

				if (!VersionTag.io)
				{
					return offset;
				}
			}

			offset = SerialNumber.Decode(data, offset);

			if (!SerialNumber.io)
			{
				return offset;
			}

			offset = Signature.Decode(data, offset);

			if (!Signature.io)
			{
				return offset;
			}

			offset = Issuer.Decode(data, offset);

			if (!Issuer.io)
			{
				return offset;
			}

			offset = Validity.Decode(data, offset);

			if (!Validity.io)
			{
				return offset;
			}

			offset = Subject.Decode(data, offset);

			if (!Subject.io)
			{
				return offset;
			}

			offset = SubjectPublicKey.Decode(data, offset);

			if (!SubjectPublicKey.io)
			{
				return offset;
			}

			// Each optional part is tested once from its leading byte; with no byte left here the
			// method returns early and the test runs on a later call.
			if (!issuerUniqueIdChecked)
			{
				if (offset >= data.Length)
					return offset;

				CheckIssuerUniqueId(data, offset);
			}

			if (IssuerUniqueId.wN())
			{
				offset = IssuerUniqueId.Decode(data, offset);
			}

			if (!subjectUniqueIdChecked)
			{
				if (offset >= data.Length)
					return offset;

				CheckSubjectUniqueId(data, offset);
			}

			if (SubjectUniqueId.wN())
			{
				offset = SubjectUniqueId.Decode(data, offset);
			}

			if (!extensionsChecked)
			{
				if (offset >= data.Length)
					return offset;

				CheckExtensions(data, offset);
			}

			if (Extensions.wN())
			{
				offset = Extensions.Decode(data, offset);
			}

			offset = k(data, offset);

			return offset;
		}

		/// <summary>
		/// IssuerUniqueId, switched off in the constructor, is switched on only by a leading 161
		/// (0xA1); any other byte leaves it off.
		/// </summary>
		private void CheckIssuerUniqueId(byte[] data, int offset)
		{
			if (N(data, offset) == 161)
			{
				IssuerUniqueId.f(true);
			}

			issuerUniqueIdChecked = true;
		}

		private void CheckSubjectUniqueId(byte[] data, int offset)
		{
			if (N(data, offset) == 162)
			{
				SubjectUniqueId.f(true);
			}

			subjectUniqueIdChecked = true;
		}

		private void CheckExtensions(byte[] data, int offset)
		{
			if (N(data, offset) == 163)
			{
				Extensions.f(true);
			}

			extensionsChecked = true;
		}
	}


	/// <summary>
	/// Signed certificate made of the TbsCertificate, the signature algorithm and the signature
	/// bytes, decoded in that order.
	/// </summary>
	internal sealed class SignedCertificate : AsnElement
	{
		internal TbsCertificate TbsCertificate = new TbsCertificate();
		internal CertificateSignatureBlock SignatureAlgorithm = new CertificateSignatureBlock();
		internal Asn1OctetString SignatureValue = new Asn1OctetString();

		public SignedCertificate()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			TbsCertificate.Encode(writer);
			SignatureAlgorithm.Encode(writer);
			SignatureValue.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = TbsCertificate.Decode(data, offset);

			if (!TbsCertificate.io)
			{
				return offset;
			}

			offset = SignatureAlgorithm.Decode(data, offset);

			if (!SignatureAlgorithm.io)
			{
				return offset;
			}

			offset = SignatureValue.Decode(data, offset);

			if (!SignatureValue.io)
			{
				return offset;
			}

			offset = k(data, offset);

			return offset;
		}

		internal static Type GetObjectType(object value, int key1, int key2)
		{
			return value.GetType();
		}

		internal static byte[] ComputeDigest(HashAlgorithm algorithm, byte[] buffer, int offset, int count, int key1, int key2)
		{
			return algorithm.ComputeHash(buffer, offset, count);
		}

		internal static IPAddress[] GetAddresses(IPHostEntry entry, int key1, int key2)
		{
			return entry.AddressList;
		}

		/// <summary>
		/// Passes every argument to SSLSockFilter.InitalizeSecurityContext unchanged and returns
		/// its status value.
		/// </summary>
		internal static int InitializeSecurityContext(SecHandle credential, string targetName, uint contextRequirements, ref uint contextAttributes, ref ulong expiry, ref SecHandle context, ref SecBuffer outputBuffer, int key1, int key2)
		{
			return SSLSockFilter.InitalizeSecurityContext(credential, targetName, contextRequirements, ref contextAttributes, ref expiry, ref context, ref outputBuffer);
		}
	}


	/// <summary>
	/// CertificateSignatureBlock subclass that adds no encoding of its own; ExtendedCertificate
	/// uses it as its digest algorithm field.
	/// </summary>
	internal sealed class DigestHelper : CertificateSignatureBlock
	{
		public DigestHelper()
		{
		}

		internal static void InitializeHash(HashAlgorithm algorithm, int key1, int key2)
		{
			algorithm.Initialize();
		}

		internal static string GetFileName(FileSystemInfo info, int key1, int key2)
		{
			return info.Name;
		}
	}


	/// <summary>
	/// Sequence of a DefaultTagHolder version, a SignedCertificate and an ImplicitTag, each needed
	/// in turn before k runs; ExtendedCertificate embeds it.
	/// </summary>
	internal sealed class CertificateSet : AsnElement
	{
		internal DefaultTagHolder Version = new DefaultTagHolder();
		internal SignedCertificate Certificate = new SignedCertificate();
		internal ImplicitTag Revocations = new ImplicitTag();

		public CertificateSet()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			Version.Encode(writer);
			Certificate.Encode(writer);
			Revocations.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = Version.Decode(data, offset);

			if (!Version.io)
			{
				return offset;
			}

			offset = Certificate.Decode(data, offset);

			if (!Certificate.io)
			{
				return offset;
			}

			offset = Revocations.Decode(data, offset);

			if (!Revocations.io)
			{
				return offset;
			}

			offset = k(data, offset);

			return offset;
		}

		internal static string GetOidValue(Oid oid, int key1, int key2)
		{
			return oid.Value;
		}

		internal static bool ContainsEntry(Hashtable table, object key, int key1, int key2)
		{
			// Hashtable.ContainsKey throws ArgumentNullException for a null key.
			return table.ContainsKey(key);
		}

		internal static bool ReadSystemTime(ref SYSTEMTIME time, int key1, int key2)
		{
			return RtlLib.GetSystemTime(ref time);
		}
	}


	/// <summary>
	/// Holds a CertificateSet with a digest algorithm and signature; CertificateChoice gives it tag
	/// 160 when the input starts with 0xA0.
	/// </summary>
	internal sealed class ExtendedCertificate : AsnElement
	{
		internal CertificateSet CertificateSet = new CertificateSet();
		internal DigestHelper DigestAlgorithm = new DigestHelper();
		internal Asn1OctetString Signature = new Asn1OctetString();

		public ExtendedCertificate()
		{
			x = 48; // Constructed + TC_SEQUENCE
		}

		public override void Encode(Asn1Writer output)
		{
			Asn1Writer writer = new Asn1Writer();
			CertificateSet.Encode(writer);
			DigestAlgorithm.Encode(writer);
			Signature.Encode(writer);
			writer.f(x);
			output.I(writer.we());
		}

		protected internal override int DecodeBody(byte[] data, int offset)
		{
			offset = CertificateSet.Decode(data, offset);

			if (!CertificateSet.io)
			{
				return offset;
			}

			offset = DigestAlgorithm.Decode(data, offset);

			if (!DigestAlgorithm.io)
			{
				return offset;
			}

			offset = Signature.Decode(data, offset);

			if (!Signature.io)
			{
				return offset;
			}

			offset = k(data, offset);

			return offset;
		}
	}


	/// <summary>
	/// Choice between SignedCertificate and ExtendedCertificate; after a decode picks one, only
	/// that field is non-null.
	/// </summary>
	internal sealed class CertificateChoice : Asn1Choice
	{
		internal SignedCertificate SignedCertificate = null;
		internal ExtendedCertificate ExtendedCertificateValue = null;
		private bool choiceResolved = false;

		public CertificateChoice()
		{
		}

		public override void Encode(Asn1Writer output)
		{
			// Encoding with neither alternative set throws error 226; when both are set, only
			// SignedCertificate is written.
			if (SignedCertificate == null && ExtendedCertificateValue == null)
			{
				throw new AsnDecodeException(226, "None of the choices were specified in ExtendedCertificateOrCertificate.");
			}

			if (SignedCertificate != null)
			{
				SignedCertificate.Encode(output);
			}
			else if (ExtendedCertificateValue != null)
			{
				ExtendedCertificateValue.Encode(output);
			}
		}

		public override int Decode(byte[] data, int offset)
		{
			if (io)
			{
				return offset;
			}

			// The alternative is picked once from the first byte and remembered in choiceResolved,
			// so later calls continue into the same object; with no input left the method returns
			// before choosing.
			if (!choiceResolved)
			{
				SignedCertificate = null;
				ExtendedCertificateValue = null;
				if (offset >= data.Length)
					return offset;

				// 0xA0 (160) selects ExtendedCertificate with its x set to 160, 0x30 (48) selects
				// SignedCertificate, and any other byte throws error 222.
				if (N(data, offset) == 160)
				{
					ExtendedCertificateValue = new ExtendedCertificate();
					ExtendedCertificateValue.x = 160;
					choiceResolved = true;
				}
				else if (N(data, offset) == 48)
				{
					SignedCertificate = new SignedCertificate();
					choiceResolved = true;
				}
				else
				{
					throw new AsnDecodeException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
				}
			}

			if (ExtendedCertificateValue != null)
			{
				offset = ExtendedCertificateValue.Decode(data, offset);

				// ii, ik and io are copied from the chosen element so they can be read from the
				// choice itself.
				ii = ExtendedCertificateValue.ii;
				ik = ExtendedCertificateValue.ik;
				io = ExtendedCertificateValue.io;
			}
			else if (SignedCertificate != null)
			{
				offset = SignedCertificate.Decode(data, offset);

				ii = SignedCertificate.ii;
				ik = SignedCertificate.ik;
				io = SignedCertificate.io;
			}

			return offset;
		}
	}
}
