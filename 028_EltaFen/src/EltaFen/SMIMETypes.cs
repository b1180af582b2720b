using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace EltaFen
{
	internal sealed class EnvelopeContentWriter : AsnElement
	{
		internal RdnSequenceAdapter ContentWriter = new RdnSequenceAdapter();
		internal HostAddressResolver BodyWriter = new HostAddressResolver();

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public EnvelopeContentWriter()
		{
			tag = 48;
		}

		#region BER Encoding
		/// <summary>
		/// Children are encoded into a separate stream and wrapped once with this element's tag.
		/// Their order must match Decode.
		/// </summary>
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			ContentWriter.Encode(child);
			BodyWriter.Encode(child);
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			ContentWriter.Decode(child);
			BodyWriter.Decode(child);
			child.CloseSubSequence();
		}
		#endregion

		internal static int ReadStreamByte<T0>(T0 stream, short guardA, int guardB) where T0 : Stream
		{
			return stream.ReadByte();
		}
	}

	internal sealed class Rc2Parameters : AsnElement
	{
		public const int ErrorCode = 223;

		internal AsnInteger KeyState = new AsnInteger();
		internal OctetStringValue CipherTransform = new OctetStringValue();

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public Rc2Parameters()
		{
			tag = 48;
		}

		/// <summary>
		/// Maps the RC2 effective key size to the parameter-version integer stored in the encoding.
		/// For example, 128 bits is stored as 58 and 40 bits as 160. Any other size throws
		/// ErrorCode 223.
		/// </summary>
		public void SetKeySize(int keySize)
		{
			switch (keySize)
			{
				case 40:
					KeyState.IntegerValue = 160;
					break;
				case 64:
					KeyState.IntegerValue = 120;
					break;
				case 128:
					KeyState.IntegerValue = 58;
					break;
				default:
					throw new ArchiveException(ErrorCode, "Unsupported key size for RC2.");
			}
		}

		/// <summary>
		/// This is the inverse of SetKeySize. A decoded version value outside 160, 120 or 58 throws
		/// rather than guessing a size.
		/// </summary>
		public int GetKeySize()
		{
			switch (KeyState.IntegerValue)
			{
				case 160:
					return 40;
				case 120:
					return 64;
				case 58:
					return 128;
				default:
					throw new ArchiveException(ErrorCode, "Unsupported key size for RC2.");
			}
		}

		#region BER Encoding
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			KeyState.Encode(child);
			CipherTransform.Encode(child);
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			KeyState.Decode(child);
			CipherTransform.Decode(child);
			child.CloseSubSequence();
		}
		#endregion

		internal static DateTime OffsetDate(ref DateTime date, int years, char guardA, char guardB)
		{
			return date.AddYears(years);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct KeyHeader
		{
			internal char Marker;
			internal int Length;
			internal int Value;
		}
	}

	internal class ContentEnvelope : AsnElement
	{
		internal AsnObjectId HeaderSection = new AsnObjectId();
		public AsnElement NestedSection = new AsnElement();

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public ContentEnvelope()
		{
			tag = 48;
			// The nested element starts as primitive and present, so a freshly built envelope
			// encodes it unless decoding later marks it absent.
			NestedSection.SetConstructed(false);
			NestedSection.SetDefiniteLength(true);
		}

		#region BER Encoding
		/// <summary>
		/// The header OID is always written. The nested section is written only while it is flagged
		/// definite-length.
		/// </summary>
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			HeaderSection.Encode(child);
			if (NestedSection.IsDefiniteLength())
			{
				NestedSection.Encode(child);
			}
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			HeaderSection.Decode(child);
			// The optional second element is treated as present only when bytes remain after the
			// OID. When it is absent, Encode skips it too.
			NestedSection.SetDefiniteLength(!child.IsAtEnd());
			if (!NestedSection.IsDefiniteLength())
			{
				child.CloseSubSequence();
			}
			else
			{
				NestedSection.Decode(child);
				// The tag is read again after the inner decode so the nested element keeps the tag
				// it arrived with.
				NestedSection.ReadTag(child);
				child.CloseSubSequence();
			}
		}
		#endregion

		internal sealed class TextBufferState
		{
			internal System.Text.StringBuilder TextBuffer;

			internal TextBufferState()
			{
			}
		}

		internal sealed class SignerState
		{
			internal ITypeSource Signer;
			internal IScriptLoader Recipient;

			internal SignerState()
			{
			}
		}
	}

	internal sealed class DetachedEnvelope : ContentEnvelope
	{
		public DetachedEnvelope()
		{
		}
	}

	internal sealed class HttpRequestWriter : ContentEnvelope
	{
		public HttpRequestWriter()
		{
		}

		internal static void SetRequestMethod<T0, T1>(T1 request, T0 method, char guardA, short guardB) where T0 : class where T1 : WebRequest
		{
			request.Method = (string)(object)method;
		}
	}

	internal sealed class HashComputer : OctetStringValue
	{
		public HashComputer()
		{
		}

		internal static byte[] ComputeDigest<T0>(T0 algorithm, byte[] data, char guardA, int guardB) where T0 : HashAlgorithm
		{
			return algorithm.ComputeHash(data);
		}

		internal static byte[] IntToBytes(int value, short guardA, short guardB)
		{
			return BitConverter.GetBytes(value);
		}
	}

	internal sealed class CertificateKeyHelper : AsnInteger
	{
		public CertificateKeyHelper()
		{
		}

		internal static bool PointerEquals(IntPtr left, nint right, int guardA, short guardB)
		{
			return left == right;
		}

		internal static byte[] ExtractPublicKeyBlob(CERT_PUBLIC_KEY_INFO publicKeyInfo, short guardA, char guardB)
		{
			return (object)CertLib.GetPublicKeyBlob(publicKeyInfo) as byte[];
		}

		internal sealed class CertificateContext
		{
			internal CacheTeeStream Provider;
			internal string SubjectName;
			internal Formatter Handle;
			internal ConfigNode Store;
			internal bool IsValid;
			internal int Flags;

			internal CertificateContext()
			{
			}
		}
	}

	internal sealed class EnvelopeCodec : AsnElement
	{
		internal CertificateKeyHelper HeaderCodec = new CertificateKeyHelper();
		internal EnvelopeContentWriter BodyCodec = new EnvelopeContentWriter();
		internal DetachedEnvelope TrailerCodec = new DetachedEnvelope();
		internal HashComputer HashCodec = new HashComputer();

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public EnvelopeCodec()
		{
			tag = 48;
		}

		#region BER Encoding
		/// <summary>
		/// The order of the four fields is part of the wire format, and Decode reads them in the
		/// same order.
		/// </summary>
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			HeaderCodec.Encode(child);
			BodyCodec.Encode(child);
			TrailerCodec.Encode(child);
			HashCodec.Encode(child);
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			HeaderCodec.Decode(child);
			BodyCodec.Decode(child);
			TrailerCodec.Decode(child);
			HashCodec.Decode(child);
			child.CloseSubSequence();
		}
		#endregion
	}

	internal sealed class VersionInfo : AsnObjectId
	{
		public VersionInfo()
		{
		}
	}

	internal sealed class ConditionalWriter : OctetStringValue
	{
		public override void Encode(BerStream stream)
		{
			// An empty or null value is not written. The stream is instead marked not final, so
			// the optional field is left out of the enclosing sequence.
			if (Bytes != null && Bytes.Length != 0)
			{
				base.Encode(stream);
			}
			else
			{
				stream.SetIsFinal(false);
			}
		}

		public override void Decode(BerStream stream)
		{
			// The value is decoded only when the stream reports no source. In every other case the
			// field stays as it was.
			if (!stream.HasSource())
			{
				base.Decode(stream);
			}
		}

		public ConditionalWriter()
		{
		}
	}

	internal sealed class RdnSequence : AsnElement
	{
		internal ObjectList Entries = new ObjectList();

		/// <summary>
		/// Class ASN.1 SET constructor
		/// </summary>
		public RdnSequence()
		{
			// Tag 49 (0x31) is a constructed SET, not a SEQUENCE.
			tag = 49;
		}

		public void AddEntry(EnvelopeCodec entry)
		{
			ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(Entries, entry, 447, 441);
		}

		public int GetCount()
		{
			return Entries.t();
		}

		public EnvelopeCodec GetEntry(int index)
		{
			return (EnvelopeCodec)Entries.G(index);
		}

		#region BER Encoding
		/// <summary>
		/// Every entry must be an EnvelopeCodec. Any other object stops encoding with error 222
		/// before the SET is finished.
		/// </summary>
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			for (int i = 0; i < Entries.t(); i++)
			{
				if (!(Entries.G(i) is EnvelopeCodec))
				{
					throw new ArchiveException(222, "Type validation error in RDNSequence.");
				}
				((EnvelopeCodec)Entries.G(i)).Encode(child);
			}
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			// The list is replaced on every decode so entries from an earlier decode are not kept.
			// Elements are then read until the SET's contents run out, so an empty SET yields zero
			// entries.
			Entries = new ObjectList();
			while (!child.IsAtEnd())
			{
				EnvelopeCodec entry = new EnvelopeCodec();
				entry.Decode(child);
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(Entries, entry, 3, 5);
			}
			child.CloseSubSequence();
		}
		#endregion
	}

	internal sealed class TlvWrapper : AsnElement
	{
		internal VersionInfo LeadingSection = new VersionInfo();
		internal HttpRequestWriter RequestSection = new HttpRequestWriter();
		internal ConditionalWriter OptionSection = new ConditionalWriter();

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public TlvWrapper()
		{
			tag = 48;
			// Tag 128 (0x80) is the context-specific, primitive [0] tag for the optional field.
			OptionSection.SetTag(128);
		}

		#region BER Encoding
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			LeadingSection.Encode(child);
			RequestSection.Encode(child);
			OptionSection.Encode(child);
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			LeadingSection.Decode(child);
			RequestSection.Decode(child);
			OptionSection.Decode(child);
			child.CloseSubSequence();
		}
		#endregion

		internal static object ReadColumnValue<T0>(T0 reader, int ordinal, short guardA, short guardB) where T0 : DbDataReader
		{
			return reader[ordinal];
		}
	}

	internal sealed class ValueCodec : AsnElement
	{
		internal CertificateKeyHelper KeySection = new CertificateKeyHelper();
		internal RdnSequence NameSection = new RdnSequence();
		internal TlvWrapper ValueSection = new TlvWrapper();

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public ValueCodec()
		{
			tag = 48;
		}

		#region BER Encoding
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			KeySection.Encode(child);
			NameSection.Encode(child);
			ValueSection.Encode(child);
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			KeySection.Decode(child);
			NameSection.Decode(child);
			ValueSection.Decode(child);
			child.CloseSubSequence();
		}
		#endregion

		internal static float ToSingle<T0>(T0 value, int guardA, int guardB)
		{
			return Convert.ToSingle((object)value);
		}
	}

	internal sealed class SelectorCodec : AsnElement
	{
		internal AsnElement InnerCodec = new AsnElement();

		/// <summary>
		/// Class constructor
		/// </summary>
		public SelectorCodec()
		{
			// Tag 0 is only a default. ContentInfoCodec passes 160 through the other constructor.
			tag = 0;
		}

		public SelectorCodec(int tagNumber)
		{
			tag = tagNumber;
		}

		#region BER Encoding
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			InnerCodec.Encode(child);
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			// Decode reads the explicit tag and then decodes into the current InnerCodec without
			// closing a sub-sequence. SetInner is the path that swaps in a typed decoder and
			// closes the wrapper.
			BerStream nested = stream.OpenNested();
			ValidateTag(nested);
			InnerCodec.Decode(nested);
		}

		public void SetInner(BerStream stream, AsnElement inner)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			InnerCodec = inner;
			InnerCodec.Decode(child);
			child.CloseSubSequence();
		}
		#endregion

		internal static string DoubleToText(double value, char guardA, char guardB)
		{
			return Convert.ToString(value);
		}
	}

	internal sealed class PathNormalizer : OctetStringValue
	{
		public PathNormalizer()
		{
		}

		/// <summary>
		/// The operation is chosen by (selector XOR key) minus 27: 0 reads an environment variable,
		/// 1 gives the full path, 2 the file name, 3 lower-cases invariantly. Any other result
		/// returns null.
		/// </summary>
		internal static string NormalizePath<T0>(T0 value, int selector, char key) where T0 : class
		{
			string path = (string)(object)value;
			switch ((selector ^ key) - 27)
			{
				case 0:
					return Environment.GetEnvironmentVariable(path);
				case 1:
					return Path.GetFullPath(path);
				case 2:
					return Path.GetFileName(path);
				case 3:
					return path.ToLowerInvariant();
				default:
					return null;
			}
		}
	}

	internal sealed class ContentInfoCodec : AsnElement
	{
		public const int ErrorCode = 224;

		internal VersionInfo ContentInfo = new VersionInfo();
		/// <summary>
		/// Tag 160 (0xA0) is the context-specific, constructed [0] wrapper that holds the content.
		/// </summary>
		internal SelectorCodec Selector = new SelectorCodec(160);
		internal bool IsDetached = false;

		/// <summary>
		/// Class ASN.1 SEQUENCE constructor
		/// </summary>
		public ContentInfoCodec()
		{
			tag = 48;
		}

		public ContentInfoCodec(bool isDetached)
		{
			tag = 48;
			IsDetached = isDetached;
		}

		#region BER Encoding
		public override void Encode(BerStream stream)
		{
			BerStream child = new BerStream();
			ContentInfo.Encode(child);
			// Only content marked present on decode (or left at its default) is written, so a
			// decoded OID-only ContentInfo encodes back without a [0] element.
			if (Selector.IsDefiniteLength())
			{
				Selector.Encode(child);
			}
			child.SetTagNumber(tag);
			stream.AppendEncoded(child.FinalizeEncoding(), child.GetIsFinal(), child.GetWrittenCount(), child.GetNeedsPadding());
		}
		#endregion

		#region BER Decoding
		public override void Decode(BerStream stream)
		{
			BerStream child = stream.CreateSubReader();
			ValidateTag(child);
			ContentInfo.Decode(child);
			// The explicit [0] content is optional. When nothing follows the OID it is marked
			// absent, and Encode then writes only the OID.
			Selector.SetDefiniteLength(!child.IsAtEnd());
			if (!Selector.IsDefiniteLength())
			{
				child.CloseSubSequence();
				return;
			}

			ArchiveException error = null;
			if (S3FileService.S3Location.StringEquals<string, string>(ContentInfo.Oid, "1.2.840.113549.1.7.3", ErrorCode, 154))
			{
				Selector.SetInner(child, new ValueCodec());
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(ContentInfo.Oid, "1.2.840.113549.1.7.2", 209, 171))
			{
				Selector.SetInner(child, new SignedData());
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(ContentInfo.Oid, "1.2.840.113549.1.7.1", 984, 930))
			{
				Selector.SetInner(child, new PathNormalizer());
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(ContentInfo.Oid, "1.2.840.113549.1.9.16.1.9", 560, 586))
			{
				Selector.SetInner(child, new CompositeHandler());
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(ContentInfo.Oid, "1.2.840.113549.1.7.6", 581, 575))
			{
				Selector.SetInner(child, new CertificateExpiryHandler());
			}
			else
			{
				error = new ArchiveException(ErrorCode, EventDispatcher.JoinPair<string, string>("Unrecognized Content-Type object identifier ", ContentInfo.Oid, 377, 317));
			}
			// The sub-sequence is closed before any error is thrown, so the parent stream's
			// position stays consistent even when the content type is rejected.
			child.CloseSubSequence();
			if (error != null)
			{
				throw error;
			}
		}
		#endregion

		internal static void ApplyProxy<T0, T1>(T0 request, T1 proxy, char guardA, char guardB) where T0 : WebRequest where T1 : IWebProxy
		{
			request.Proxy = proxy;
		}

		internal static int IndexOfAnyChar<T0>(T0 text, char[] anyOf, int startIndex, int guardA, short guardB) where T0 : class
		{
			return ((string)(object)text).IndexOfAny(anyOf, startIndex);
		}
	}
}
