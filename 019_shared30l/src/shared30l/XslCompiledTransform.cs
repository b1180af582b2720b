using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;
using System.Xml;

namespace shared30l {
	internal sealed class EncodedSettingsSequence : Asn1Object {
		internal ManifestResource Config = new ManifestResource();
		internal DelegateRemover KeyInfo = new DelegateRemover();
		public EncodedSettingsSequence() {
			// 48 is the ASN.1 SEQUENCE tag, and CheckTagExact requires it when decoding.
			base.Tag = 48;
		}

		public override void Encode(AsnStream stream) {
			// The children are encoded into a separate stream first. The outer tag and length can
			// only be written once the size of the content is known.
			AsnStream content = new AsnStream();
			Config.Encode(content);
			KeyInfo.Encode(content);
			content.SetTag(base.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			// Decoding works on a duplicate of the stream. ReadEndOfContents then checks that the
			// content is fully consumed, so any trailing bytes inside this element are noticed.
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Config.DecodeFrom(content);
			KeyInfo.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		internal static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode, int key1, int key2) {
			// The loop exits only when key1 XOR key2 is 116, so callers must pass a matching pair
			// or the call spins forever. The other helpers here follow the same rule, each with
			// its own value.
			while ((key2 ^ key1) != 116) {
			}
			algorithm.Mode = mode;
		}

		internal static object CreateInstance(Type type, int key1, int key2) {
			while ((key2 ^ key1) != 116) {
			}
			return Activator.CreateInstance(type);
		}

		internal static string TransformText(string text, int key1, int key2) {
			// The XOR of the two keys picks the operation: 116 lower-cases, 117 unescapes URI
			// data, 118 URL-encodes, 119 URL-decodes. Any other value loops forever.
			while (true) {
				switch (key2 ^ key1) {
					case 116:
						return text.ToLower();
					case 117:
						return Uri.UnescapeDataString(text);
					case 118:
						return HttpUtility.UrlEncode(text);
					case 119:
						return HttpUtility.UrlDecode(text);
				}
			}
		}

		internal static DateTime AddMinutesTo(ref DateTime value, double minutes, int key1, int key2) {
			while ((key2 ^ key1) != 110) {
			}
			return value.AddMinutes(minutes);
		}

		internal static Type GetObjectType(object value, int key1, int key2) {
			while ((key2 ^ key1) != 77) {
			}
			return value.GetType();
		}
	}

	internal sealed class OidInteropHelper : ConfigurationSection2 {
		internal static string FindOidInfoString(uint keyType, byte[] key, int groupId, int key1, int key2) {
			while ((key2 ^ key1) != 57) {
			}
			return nsoftware.Sys.Internal.Public.WinSSL.CryptFindOIDInfoReturnString(keyType, key, groupId);
		}

		internal static int ReadInt32Value(IntPtr pointer, int offset, int key1, int key2) {
			while ((key2 ^ key1) != 83) {
			}
			return Marshal.ReadInt32(pointer, offset);
		}
	}

	internal sealed class EndpointPortSequence : Asn1Object {
		internal ApplicationStateAccessor Version = new ApplicationStateAccessor();
		internal OidInteropHelper Oid = new OidInteropHelper();
		internal ContentChoice Parameters = new ContentChoice();
		public EndpointPortSequence() {
			base.Tag = 48;
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			Version.Encode(content);
			Oid.Encode(content);
			Parameters.Encode(content);
			content.SetTag(base.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Version.DecodeFrom(content);
			Oid.DecodeFrom(content);
			Parameters.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		internal static int GetPort(IPEndPoint endPoint, int key1, int key2) {
			while ((key2 ^ key1) != 111) {
			}
			return endPoint.Port;
		}
	}

	internal sealed class ArrayListSequence : Asn1Object {
		internal ApplicationStateAccessor Version = new ApplicationStateAccessor();
		internal ServerSection Identifier = new ServerSection();
		public ArrayListSequence() {
			this.Tag = 48;
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			Version.Encode(content);
			Identifier.Encode(content);
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Version.DecodeFrom(content);
			Identifier.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		internal static void InsertItem(ArrayList list, int index, object item, int key1, int key2) {
			while ((key2 ^ key1) != 58) {
			}
			list.Insert(index, item);
		}
	}

	internal sealed class CertChainInterop : ConfigurationSection2 {
		internal static IntPtr ResolveChainElement(IntPtr chain, int key1, int key2) {
			while (true) {
				// 108 returns the chain element and 109 returns the next chain. Any other key pair
				// loops forever.
				switch (key2 ^ key1) {
					case 108:
						return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainElem(chain);
					case 109:
						return nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChain(chain);
				}
			}
		}
	}

	internal sealed class HashAlgorithmEncoder : Asn1Object {
		internal Asn1ObjectIdentifier Header = new Asn1ObjectIdentifier();
		internal Asn1Object Flag = new Asn1Object();
		internal Asn1OctetString Trailer = new Asn1OctetString();
		public HashAlgorithmEncoder() {
			base.Tag = 48;
			Flag.SetTag(1);
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			Header.Encode(content);
			// The flag is written only when it is enabled, which matches how DecodeFrom treats the
			// optional element.
			if (Flag.IsEnabled()) {
				Flag.Encode(content);
			}
			Trailer.Encode(content);
			content.SetTag(base.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Header.DecodeFrom(content);
			// The optional middle field is present only when the next tag is 1, which is the ASN.1
			// BOOLEAN tag. Otherwise it is marked disabled, so Encode leaves it out again and the
			// round trip stays the same.
			if (content.TryReadRawInt() == 1) {
				Flag.SetEnabled(true);
				Flag.DecodeFrom(content);
			} else {
				Flag.SetEnabled(false);
			}
			Trailer.DecodeFrom(content);
			content.ReadEndOfContents();
		}

		internal static HashAlgorithm CreateHashAlgorithm(string name, int key1, int key2) {
			while ((key2 ^ key1) != 92) {
			}
			return HashAlgorithm.Create(name);
		}
	}

	internal sealed class ExtensionCollectionEncoder : Asn1Object {
		internal StringList Items = new StringList();
		public ExtensionCollectionEncoder() {
			this.Tag = 48;
		}

		public void AddItem(HashAlgorithmEncoder item) {
			// The codes 997 and 1001 passed here are the same in every Add method, while decoding
			// uses 514 and 526. These are the pairs AddOrIndexOf expects from each call site.
			Asn1Object.AddOrIndexOf(Items, item, 997, 1001);
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			for (int index = 0; index < Items.nU(); index++) {
				// Every item must be a HashAlgorithmEncoder, or encoding stops with error 222.
				if (!(Items.N(index) is HashAlgorithmEncoder)) {
					throw new ServiceException(222, "Type validation error in Extensions.");
				}
				((HashAlgorithmEncoder)Items.N(index)).Encode(content);
			}
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			// The list is replaced, not appended to, so decoding into a reused object drops any
			// earlier items.
			Items = new StringList();
			while (!content.IsAtEnd()) {
				HashAlgorithmEncoder item = new HashAlgorithmEncoder();
				item.DecodeFrom(content);
				Asn1Object.AddOrIndexOf(Items, item, 514, 526);
			}
			content.ReadEndOfContents();
		}

		internal static string GetPhysicalApplicationPath(HttpRequest request, int key1, int key2) {
			while ((key2 ^ key1) != 89) {
			}
			return request.PhysicalApplicationPath;
		}
	}

	internal sealed class CertificateExtensionCollection : Asn1Object {
		internal StringList Items = new StringList();
		public CertificateExtensionCollection() {
			this.Tag = 48;
		}

		public void AddEntry(HashAlgorithmEncoder item) {
			Asn1Object.AddOrIndexOf(Items, item, 997, 1001);
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			for (int index = 0; index < Items.nU(); index++) {
				// Items are added through AddEntry as HashAlgorithmEncoder, but here each one must
				// be a CertificateExtension. If any item is not, the whole encode fails with error
				// 222 before anything is written to the stream.
				if (!(Items.N(index) is CertificateExtension)) {
					throw new ServiceException(222, "Type validation error in Extensions.");
				}
				((CertificateExtension)Items.N(index)).Encode(content);
			}
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Items = new StringList();
			while (!content.IsAtEnd()) {
				CertificateExtension item = new CertificateExtension();
				item.DecodeFrom(content);
				Asn1Object.AddOrIndexOf(Items, item, 514, 526);
			}
			content.ReadEndOfContents();
		}
	}

	internal sealed class CertificateExtension : Asn1Object {
		internal string ValueText = "";
		public CertificateExtension() {
			// Tag 160 is context-specific constructed [0]. For choice 0, DecodeFrom requires this
			// tag exactly.
			this.Tag = 160;
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			// Only the low four bits of the tag are used to pick the choice, so the class and
			// constructed bits are ignored. Choices other than 0, 1, 2, 6 and 7 leave ValueText
			// unchanged and are skipped.
			int tag = stream.TryReadRawInt();
			switch (tag & 15) {
				case 0:
					AsnStream content = stream.Duplicate();
					CheckTagExact(content);
					string oid = content.ReadOidString();
					// Only this one OID has its value read. For any other OID, ValueText stays as
					// it was, and ReadEndOfContents still closes the element.
					if (StringChecks.p(oid, "1.3.6.1.4.1.311.20.2.3", 997, 902)) {
						// The duplicate returned here is not used, so reading continues from
						// content itself.
						content.Duplicate();
						byte[] bytes = content.ReadContentBytes();
						int length = 0;
						// The text stops at the first zero byte. With no zero byte, the whole
						// buffer is used; for example, bytes "ab\0c" give length 2.
						while (length < bytes.Length && bytes[length] != 0) {
							length++;
						}
						this.ValueText = ArraySlicer.G(bytes, 0, length);
					}
					content.ReadEndOfContents();
					break;
				case 1:
					this.ValueText = ArraySlicer.ry(stream.ReadContentBytes());
					break;
				case 2:
					this.ValueText = ArraySlicer.ry(stream.ReadContentBytes());
					break;
				case 6:
					this.ValueText = ArraySlicer.ry(stream.ReadContentBytes());
					break;
				case 7:
					this.ValueText = stream.ReadIpAddress();
					break;
				default:
					stream.ReadContentBytes();
					break;
			}
		}
	}

	internal sealed class ExtKeyUsageSequence : Asn1Object {
		internal StringList Items = new StringList();
		public ExtKeyUsageSequence() {
			this.Tag = 48;
		}

		public void AddPurpose(Asn1ObjectIdentifier purpose) {
			Asn1Object.AddOrIndexOf(Items, purpose, 997, 1001);
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			for (int index = 0; index < Items.nU(); index++) {
				if (!(Items.N(index) is Asn1ObjectIdentifier)) {
					throw new ServiceException(222, "Type validation error in ExtKeyUsage.");
				}
				((Asn1ObjectIdentifier)Items.N(index)).Encode(content);
			}
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Items = new StringList();
			while (!content.IsAtEnd()) {
				Asn1ObjectIdentifier purpose = new Asn1ObjectIdentifier();
				purpose.DecodeFrom(content);
				Asn1Object.AddOrIndexOf(Items, purpose, 514, 526);
			}
			content.ReadEndOfContents();
		}
	}

	internal sealed class MiscInteropHelpers : Asn1OctetString {
		internal static void SetSocketOptionValue(Socket socket, SocketOptionLevel level, SocketOptionName name, int value, int key1, int key2) {
			while ((key2 ^ key1) != 87) {
			}
			socket.SetSocketOption(level, name, value);
		}

		internal static int EncryptData(byte[] buffer, int offset, int count, int flags, nsoftware.Sys.Internal.Public.SecHandle handle, int key1, int key2) {
			while ((key2 ^ key1) != 20) {
			}
			return nsoftware.Sys.Internal.Public.SSLSockFilter.Encrypt(buffer, offset, count, flags, handle);
		}

		internal static void WriteLineText(TextWriter writer, string text, int key1, int key2) {
			while ((key2 ^ key1) != 93) {
			}
			writer.WriteLine(text);
		}

		internal static DateTime GetLastAccessTime(FileSystemInfo info, int key1, int key2) {
			while ((key2 ^ key1) != 2) {
			}
			return info.LastAccessTime;
		}

		internal static string GetLocalName(XmlReader reader, int key1, int key2) {
			while ((key2 ^ key1) != 104) {
			}
			return reader.LocalName;
		}
	}

	internal sealed class CryptoPlatformHelpers : ConfigurationSection2 {
		internal static void SetFeedbackSize(SymmetricAlgorithm algorithm, int size, int key1, int key2) {
			while ((key2 ^ key1) != 62) {
			}
			algorithm.FeedbackSize = size;
		}

		internal static string GetSubstring(string text, int startIndex, int key1, int key2) {
			while ((key2 ^ key1) != 62) {
			}
			return text.Substring(startIndex);
		}

		internal static PlatformID GetPlatformId(OperatingSystem system, int key1, int key2) {
			while ((key2 ^ key1) != 70) {
			}
			return system.Platform;
		}
	}

	internal sealed class PrivateKeyAttributeSequence : Asn1Object {
		internal StringList Items = new StringList();
		public PrivateKeyAttributeSequence() {
			this.Tag = 48;
		}

		public void AddAttribute(PfxAttributeList attribute) {
			Asn1Object.AddOrIndexOf(Items, attribute, 997, 1001);
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			for (int index = 0; index < Items.nU(); index++) {
				// Items are added through AddAttribute as PfxAttributeList, but here each one must
				// be a PfxAttribute. A mismatch throws error 222 before anything is written to the
				// stream.
				if (!(Items.N(index) is PfxAttribute)) {
					throw new ServiceException(222, "Type validation error in PrivateKeyAttributes.");
				}
				((PfxAttribute)Items.N(index)).Encode(content);
			}
			content.SetTag(this.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Items = new StringList();
			while (!content.IsAtEnd()) {
				PfxAttribute attribute = new PfxAttribute();
				// Tag checking is turned off for each element, so attributes with any tag are
				// accepted inside the sequence.
				attribute.SetValidateTag(false);
				attribute.DecodeFrom(content);
				Asn1Object.AddOrIndexOf(Items, attribute, 514, 526);
			}
			content.ReadEndOfContents();
		}
	}

	internal sealed class RsaPrivateKeySequence : Asn1Object {
		internal ApplicationStateAccessor Version = new ApplicationStateAccessor();
		internal Asn1BigInteger Modulus = new Asn1BigInteger();
		internal Asn1BigInteger PublicExponent = new Asn1BigInteger();
		internal Asn1BigInteger PrivateExponent = new Asn1BigInteger();
		internal Asn1BigInteger Prime1 = new Asn1BigInteger();
		internal Asn1BigInteger Prime2 = new Asn1BigInteger();
		internal Asn1BigInteger Exponent1 = new Asn1BigInteger();
		internal Asn1BigInteger Exponent2 = new Asn1BigInteger();
		internal Asn1BigInteger Coefficient = new Asn1BigInteger();
		internal OtherPrimeInfosSequence OtherPrimes = new OtherPrimeInfosSequence();
		public RsaPrivateKeySequence() {
			base.Tag = 48;
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			// The fields are written in a fixed order: version, modulus, public and private
			// exponents, both primes, both CRT exponents, then the coefficient. DecodeFrom reads
			// them back in the same order, so the two methods must change together.
			Version.Encode(content);
			Modulus.Encode(content);
			PublicExponent.Encode(content);
			PrivateExponent.Encode(content);
			Prime1.Encode(content);
			Prime2.Encode(content);
			Exponent1.Encode(content);
			Exponent2.Encode(content);
			Coefficient.Encode(content);
			if (OtherPrimes.IsEnabled()) {
				// The tag is set to the SEQUENCE tag 48 before each encode, the default of the
				// OtherPrimeInfosSequence constructor.
				OtherPrimes.SetTag(48);
				OtherPrimes.Encode(content);
			}
			content.SetTag(base.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Version.DecodeFrom(content);
			Modulus.DecodeFrom(content);
			PublicExponent.DecodeFrom(content);
			PrivateExponent.DecodeFrom(content);
			Prime1.DecodeFrom(content);
			Prime2.DecodeFrom(content);
			Exponent1.DecodeFrom(content);
			Exponent2.DecodeFrom(content);
			Coefficient.DecodeFrom(content);
			// The optional trailing list is recognised by the SEQUENCE tag 48, the tag Encode gives
			// it.
			if (content.TryReadRawInt() == 48) {
				OtherPrimes.SetEnabled(true);
				OtherPrimes.DecodeFrom(content);
			} else {
				OtherPrimes.SetEnabled(false);
			}
			content.ReadEndOfContents();
		}

		internal static int CompareStrings(string first, string second, StringComparison comparison, int key1, int key2) {
			while ((key2 ^ key1) != 68) {
			}
			return string.Compare(first, second, comparison);
		}

		internal static bool IsPublicType(Type type, int key1, int key2) {
			while ((key2 ^ key1) != 101) {
			}
			return type.IsPublic;
		}
	}

	internal sealed class OtherPrimeInfosSequence : Asn1Object {
		internal StringList Items = new StringList();
		public OtherPrimeInfosSequence() {
			base.Tag = 48;
		}

		public void AddPrimeInfo(OtherPrimeInfo info) {
			Asn1Object.AddOrIndexOf(Items, info, 997, 1001);
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			for (int index = 0; index < Items.nU(); index++) {
				if (!(Items.N(index) is OtherPrimeInfo)) {
					throw new ServiceException(222, "Type validation error in OtherPrimeInfos.");
				}
				((OtherPrimeInfo)Items.N(index)).Encode(content);
			}
			content.SetTag(base.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Items = new StringList();
			while (!content.IsAtEnd()) {
				OtherPrimeInfo info = new OtherPrimeInfo();
				// Tag checking is turned off for each prime info, matching how
				// PrivateKeyAttributeSequence decodes its elements.
				info.SetValidateTag(false);
				info.DecodeFrom(content);
				Asn1Object.AddOrIndexOf(Items, info, 514, 526);
			}
			content.ReadEndOfContents();
		}

		internal static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode padding, int key1, int key2) {
			while ((key2 ^ key1) != 118) {
			}
			algorithm.Padding = padding;
		}

		internal static bool ComparePointers(IntPtr first, IntPtr second, int key1, int key2) {
			while (true) {
				// 6 tests the two pointers for equality and 7 for inequality. Any other value
				// never returns.
				switch (key2 ^ key1) {
					case 6:
						return first == second;
					case 7:
						return first != second;
				}
			}
		}

		internal static long GetFileLength(FileInfo file, int key1, int key2) {
			while ((key2 ^ key1) != 63) {
			}
			return file.Length;
		}
	}

	internal sealed class OtherPrimeInfo : Asn1Object {
		internal Asn1Int Prime = new Asn1Int();
		internal Asn1Int Exponent = new Asn1Int();
		internal Asn1Int Coefficient = new Asn1Int();
		public OtherPrimeInfo() {
			base.Tag = 48;
		}

		public override void Encode(AsnStream stream) {
			AsnStream content = new AsnStream();
			Prime.Encode(content);
			Exponent.Encode(content);
			Coefficient.Encode(content);
			content.SetTag(base.Tag);
			stream.WriteRaw(content.BuildBytes(), content.GetDefiniteMode(), content.GetBytesWritten(), content.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream stream) {
			AsnStream content = stream.Duplicate();
			CheckTagExact(content);
			Prime.DecodeFrom(content);
			Exponent.DecodeFrom(content);
			Coefficient.DecodeFrom(content);
			content.ReadEndOfContents();
		}
	}
}
