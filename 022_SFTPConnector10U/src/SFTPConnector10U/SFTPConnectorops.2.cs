/*
 * Encodes and decodes nested tagged binary records as a tree of element objects, with a few static
 * wrappers over file, network, runtime and RSA calls. Each WriteTo writes its children in field
 * order into a scratch Asn1Reader, frames that buffer with the element's own tag, and appends the
 * result to the caller's writer. Each DecodeContent decodes children in the same order from a
 * shared byte index and returns early as soon as one child is incomplete. Optional children are
 * found by peeking at the next tag byte once per instance and storing the decision in a flag,
 * which both decoding and writing then read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using MelmeTro;

namespace SFTPConnector10U
{
	#region SignerInfo
	/// <summary>
	/// Sequence (tag 48) of four required items, an optional item tagged 160, two more required
	/// items and an optional item tagged 161. Both optional items start disabled, so a new instance
	/// writes neither until their acceptance flags are set.
	/// </summary>
	internal sealed class SignerInfo : AsnElement
	{
		internal PreAuthenticationHelper VersionItem;
		internal CompositeEncoder SidItem;
		internal DigestAlgorithmIdentifier IssuerItem;
		internal SetOfAttributeEntries SerialItem;
		internal ProxyLocator DigestItem;
		internal EmptyChoice SignatureItem;
		internal AsnUncheckedElement ExtraItem;
		private bool serialTagChecked;
		public SignerInfo()
		{
			VersionItem = new PreAuthenticationHelper();
			SidItem = new CompositeEncoder();
			IssuerItem = new DigestAlgorithmIdentifier();
			SerialItem = new SetOfAttributeEntries();
			DigestItem = new ProxyLocator();
			SignatureItem = new EmptyChoice();
			ExtraItem = new AsnUncheckedElement();
			serialTagChecked = false;
			HasLeadingZero = false;
			this.Tag = 48;
			SerialItem.SetAcceptsInput(false);
			ExtraItem.SetAcceptsInput(false);
			SerialItem.Tag = 160;
			ExtraItem.Tag = 161;
		}
		/// <summary>
		/// Optional items are written only when their acceptance flag is set, and their tags are
		/// reset first so they are framed as 160 and 161.
		/// </summary>
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			VersionItem.WriteTo(tmp);
			SidItem.WriteTo(tmp);
			IssuerItem.WriteTo(tmp);
			if (SerialItem.GetAcceptsInput())
			{
				SerialItem.SetTag(160);
				SerialItem.WriteTo(tmp);
			}
			DigestItem.WriteTo(tmp);
			SignatureItem.WriteTo(tmp);
			if (ExtraItem.GetAcceptsInput())
			{
				ExtraItem.SetTag(161);
				ExtraItem.WriteTo(tmp);
			}
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		/// <summary>
		/// The serial peek runs once, only when bytes remain, and serialTagChecked remembers it.
		/// After SignatureItem, the extra item is considered only if input remains. HasLeadingZero
		/// is used here as the "second tag already peeked" flag.
		/// </summary>
		protected internal override int DecodeContent(byte[] b, int idx)
		{
			idx = VersionItem.Decode(b, idx);
			if (!VersionItem.IsComplete)
				return idx;
			idx = SidItem.Decode(b, idx);
			if (!SidItem.IsComplete)
				return idx;
			idx = IssuerItem.Decode(b, idx);
			if (!IssuerItem.IsComplete)
				return idx;
			if (!serialTagChecked)
			{
				if (idx >= b.Length)
					return idx;
				// Calls the hiding ReadByteAt below, not the base one, so the peek also switches
				// SerialItem on or off.
				ReadByteAt(b, idx);
			}
			if (SerialItem.GetAcceptsInput())
			{
				idx = SerialItem.Decode(b, idx);
			}
			idx = DigestItem.Decode(b, idx);
			if (!DigestItem.IsComplete)
				return idx;
			idx = SignatureItem.Decode(b, idx);
			if (!SignatureItem.IsComplete)
				return idx;
			if (idx < b.Length)
			{
				if (!HasLeadingZero)
				{
					ApplySecondTag(b, idx);
				}
				if (ExtraItem.GetAcceptsInput())
				{
					idx = ExtraItem.Decode(b, idx);
				}
			}
			// Reached only when every required child is complete; the index after the closing
			// content is returned.
			idx = this.DecodeEndOfContent(b, idx);
			return idx;
		}
		/// <summary>
		/// Declared with new, so it replaces the base byte read only for calls made through
		/// SignerInfo. A byte of 160 enables SerialItem and any other byte disables it. The checked
		/// flag is set in both cases, so the decision is never repeated.
		/// </summary>
		protected internal new void ReadByteAt(byte[] b, int idx)
		{
			if (base.ReadByteAt(b, idx) == 160)
			{
				this.SerialItem.SetAcceptsInput(true);
			}
			else
				this.SerialItem.SetAcceptsInput(false);
			serialTagChecked = true;
		}
		/// <summary>
		/// Same peek for the trailing item: byte 161 enables ExtraItem and any other value disables
		/// it. HasLeadingZero then marks the peek as done.
		/// </summary>
		protected internal void ApplySecondTag(byte[] b, int idx)
		{
			if (base.ReadByteAt(b, idx) == 161)
			{
				this.ExtraItem.SetAcceptsInput(true);
			}
			else
				this.ExtraItem.SetAcceptsInput(false);
			HasLeadingZero = true;
		}
		/// <summary>
		/// Thin wrapper over Marshal.ReadByte; key1 and key2 are not used.
		/// </summary>
		internal static byte ReadMarshalByte(IntPtr address, int offset, char key1, char key2)
		{
			return Marshal.ReadByte(address, offset);
		}
	}
	#endregion
	#region SignerInfosSequence
	/// <summary>
	/// Set (tag 49) whose children must all be SignerInfo.
	/// </summary>
	internal sealed class SignerInfosSequence : AsnConstructedElement
	{
		public SignerInfosSequence()
		{
			this.Tag = 49;
		}
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			int i = 0;
			// Children are written in list order. A child of any other type aborts the write with
			// error code 222, and nothing is appended to db.
			while (i < this.Children.M())
			{
				if (!(this.Children.K(i) is SignerInfo))
				{
					throw new SftpException2(222, "Type validation error in SignerInfos.");
				}
				((SignerInfo)this.Children.K(i)).WriteTo(tmp);
				i++;
			}
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		/// <summary>
		/// Gives the base constructed element the type to create for each decoded child.
		/// </summary>
		protected internal override AsnElement CreateChildElement()
		{
			return new SignerInfo();
		}
	}
	#endregion
	#region SignedDataContent2
	/// <summary>
	/// Sequence of version, digest algorithms and content, an optional certificate item tagged 160,
	/// an optional item tagged 161, and signer infos. IsCorrupted and IsEncodedLength are used as
	/// "certificate tag peeked" and "second tag peeked" flags.
	/// </summary>
	internal sealed class SignedDataContent2 : AsnElement
	{
		internal PreAuthenticationHelper VersionField;
		internal DigestAlgorithmIdentifierSet DigestAlgorithms;
		internal ContentTypeSelector ContentInfo;
		internal ExtendedCertificateSet CertificateItems;
		internal AsnUncheckedElement CrlItems;
		internal SignerInfosSequence SignerInfosField;
		public SignedDataContent2()
		{
			VersionField = new PreAuthenticationHelper();
			DigestAlgorithms = new DigestAlgorithmIdentifierSet();
			ContentInfo = new ContentTypeSelector();
			CertificateItems = new ExtendedCertificateSet();
			CrlItems = new AsnUncheckedElement();
			SignerInfosField = new SignerInfosSequence();
			IsCorrupted = false;
			IsEncodedLength = false;
			this.Tag = 48;
			CertificateItems.Tag = 160;
			CrlItems.SetAcceptsInput(false);
		}
		/// <summary>
		/// Builds the same defaults, then replaces ContentInfo with a selector built from writer.
		/// </summary>
		public SignedDataContent2(IBufferWriter writer)
		{
			VersionField = new PreAuthenticationHelper();
			DigestAlgorithms = new DigestAlgorithmIdentifierSet();
			ContentInfo = new ContentTypeSelector();
			CertificateItems = new ExtendedCertificateSet();
			CrlItems = new AsnUncheckedElement();
			SignerInfosField = new SignerInfosSequence();
			IsCorrupted = false;
			IsEncodedLength = false;
			ContentInfo = new ContentTypeSelector(writer);
			this.Tag = 48;
			CertificateItems.Tag = 160;
			CrlItems.SetAcceptsInput(false);
		}
		/// <summary>
		/// The version is forced to 1 on every write, overwriting any decoded value.
		/// </summary>
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			this.VersionField.IntegerValue = 1;
			this.VersionField.WriteTo(tmp);
			DigestAlgorithms.WriteTo(tmp);
			ContentInfo.WriteTo(tmp);
			if (CertificateItems.GetAcceptsInput())
			{
				CertificateItems.SetTag(160);
				CertificateItems.WriteTo(tmp);
			}
			if (CrlItems.GetAcceptsInput())
			{
				CrlItems.SetTag(161);
				CrlItems.WriteTo(tmp);
			}
			SignerInfosField.WriteTo(tmp);
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] b, int idx)
		{
			idx = this.VersionField.Decode(b, idx);
			if (!this.VersionField.IsComplete)
				return idx;
			idx = DigestAlgorithms.Decode(b, idx);
			if (!DigestAlgorithms.IsComplete)
				return idx;
			idx = ContentInfo.Decode(b, idx);
			if (!ContentInfo.IsComplete)
				return idx;
			// Each optional peek happens once and only while bytes remain. If input ends right
			// after ContentInfo, the method returns before signer infos are read.
			if (!IsCorrupted)
			{
				if (idx >= b.Length)
					return idx;
				CheckCertificatesTag(b, idx);
			}
			if (CertificateItems.GetAcceptsInput())
			{
				idx = CertificateItems.Decode(b, idx);
			}
			if (!IsEncodedLength)
			{
				if (idx >= b.Length)
					return idx;
				CheckCrlsTag(b, idx);
			}
			if (CrlItems.GetAcceptsInput())
			{
				idx = CrlItems.Decode(b, idx);
			}
			idx = SignerInfosField.Decode(b, idx);
			if (!SignerInfosField.IsComplete)
				return idx;
			idx = DecodeEndOfContent(b, idx);
			return idx;
		}
		/// <summary>
		/// A byte of 160 enables the certificate item and any other byte disables it. The flag is
		/// then set.
		/// </summary>
		private void CheckCertificatesTag(byte[] b, int idx)
		{
			if (this.ReadByteAt(b, idx) == 160)
			{
				CertificateItems.SetAcceptsInput(true);
			}
			else
				CertificateItems.SetAcceptsInput(false);
			IsCorrupted = true;
		}
		/// <summary>
		/// A byte of 161 enables the item tagged 161 and any other byte disables it. The flag is
		/// then set.
		/// </summary>
		private void CheckCrlsTag(byte[] b, int idx)
		{
			if (this.ReadByteAt(b, idx) == 161)
			{
				CrlItems.SetAcceptsInput(true);
			}
			else
				CrlItems.SetAcceptsInput(false);
			IsEncodedLength = true;
		}
		/// <summary>
		/// Returns the running CLR version; both arguments are ignored.
		/// </summary>
		internal static System.Version GetRuntimeVersion(char key1, short key2)
		{
			return Environment.Version;
		}
	}
	#endregion
	#region DirectoryHelper
	internal sealed class DirectoryHelper : AsnOctetStringElement
	{
		public DirectoryHelper()
		{
		}
		/// <summary>
		/// The path is cast with as string, so a non-string argument reaches
		/// Directory.CreateDirectory as null, which throws ArgumentNullException.
		/// </summary>
		internal static DirectoryInfo CreateDirectory<T0>(T0 path, short key1, int key2) where T0 : class
		{
			return Directory.CreateDirectory(path as string);
		}
		internal sealed class FileNotFoundHolder
		{
			internal FileNotFoundException Error;
			internal FileNotFoundHolder()
			{
			}
		}
	}
	#endregion
	#region RsaKeyEncoder
	/// <summary>
	/// Sequence of an algorithm identifier followed by an octet string, with both required.
	/// </summary>
	internal sealed class RsaKeyEncoder : AsnElement
	{
		internal DigestAlgorithmIdentifier Header = new DigestAlgorithmIdentifier();
		internal DirectoryHelper DirectoryField = new DirectoryHelper();
		public RsaKeyEncoder()
		{
			this.Tag = 48;
		}
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			Header.WriteTo(tmp);
			DirectoryField.WriteTo(tmp);
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] b, int idx)
		{
			idx = Header.Decode(b, idx);
			if (!Header.IsComplete)
				return idx;
			idx = DirectoryField.Decode(b, idx);
			if (!DirectoryField.IsComplete)
				return idx;
			idx = this.DecodeEndOfContent(b, idx);
			return idx;
		}
		/// <summary>
		/// With includePrivateParameters true, ExportParameters also returns the private key fields
		/// and throws CryptographicException when the key has none.
		/// </summary>
		internal static RSAParameters ExportRsaParameters<T0>(T0 rsa, bool includePrivateParameters, short key1, int key2) where T0 : RSA
		{
			return rsa.ExportParameters(includePrivateParameters);
		}
	}
	#endregion
	#region LookupTables2
	internal sealed class LookupTables2 : SequenceEncoder
	{
		internal static int[] Entries;
		public LookupTables2()
		{
		}
	}
	#endregion
	#region ContentInfo
	/// <summary>
	/// Sequence of three required children decoded in field order; the writer-taking constructor
	/// only swaps in a selector built with that writer.
	/// </summary>
	internal sealed class ContentInfo : AsnElement
	{
		internal PreAuthenticationHelper ContentType = new PreAuthenticationHelper();
		internal LookupTables2 LookupField = new LookupTables2();
		internal ContentTypeSelector Content3 = new ContentTypeSelector();
		public ContentInfo()
		{
			this.Tag = 48;
		}
		public ContentInfo(IBufferWriter writer)
		{
			this.Tag = 48;
			this.Content3 = new ContentTypeSelector(writer);
		}
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			ContentType.WriteTo(tmp);
			LookupField.WriteTo(tmp);
			Content3.WriteTo(tmp);
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] b, int idx)
		{
			idx = ContentType.Decode(b, idx);
			if (!ContentType.IsComplete)
				return idx;
			idx = LookupField.Decode(b, idx);
			if (!LookupField.IsComplete)
				return idx;
			idx = Content3.Decode(b, idx);
			if (!Content3.IsComplete)
				return idx;
			idx = this.DecodeEndOfContent(b, idx);
			return idx;
		}
		internal sealed class RawBuffer
		{
			internal byte[] Bytes;
			internal int Length;
			internal RawBuffer()
			{
			}
		}
	}
	#endregion
	#region AlgorithmIdentifier2
	/// <summary>
	/// Sequence of an algorithm item followed by a required parameters item.
	/// </summary>
	internal sealed class AlgorithmIdentifier2 : AsnElement
	{
		internal PreAuthenticationHelper Algorithm = new PreAuthenticationHelper();
		internal SignedDataSequence Parameters = new SignedDataSequence();
		public AlgorithmIdentifier2()
		{
			this.Tag = 48;
		}
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			Algorithm.WriteTo(tmp);
			Parameters.WriteTo(tmp);
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] b, int idx)
		{
			idx = Algorithm.Decode(b, idx);
			if (!Algorithm.IsComplete)
				return idx;
			idx = Parameters.Decode(b, idx);
			if (!Parameters.IsComplete)
				return idx;
			idx = this.DecodeEndOfContent(b, idx);
			return idx;
		}
		/// <summary>
		/// Both values are cast with as string. Two non-string objects therefore both become null
		/// and compare equal.
		/// </summary>
		internal static bool AreEqual<T0, T1>(T1 first, T0 second, int key1, int key2) where T0 : class where T1 : class
		{
			return (first as string) == (second as string);
		}
		/// <summary>
		/// Delegates to IPAddress.TryParse; a non-string argument becomes null, which makes the
		/// parse return false.
		/// </summary>
		internal static bool TryParseIPAddress<T0>(T0 text, ref IPAddress address, short key1, short key2) where T0 : class
		{
			return IPAddress.TryParse(text as string, out address);
		}
	}
	#endregion
	#region DefaultLookup
	internal sealed class DefaultLookup : SequenceEncoder
	{
		public DefaultLookup()
		{
		}
	}
	#endregion
	#region Extension
	/// <summary>
	/// Sequence of an identifier, an optional element tagged 1, and an octet string value. The
	/// optional element is recognised only by its tag byte.
	/// </summary>
	internal sealed class Extension : AsnElement
	{
		internal AsnObjectIdentifierElement SubjectField = new AsnObjectIdentifierElement();
		internal AsnElement CriticalField = new AsnElement();
		internal AsnOctetStringElement ValueField = new AsnOctetStringElement();
		private bool criticalTagChecked = false;
		public Extension()
		{
			this.Tag = 48;
			this.CriticalField.SetTag(1);
		}
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			SubjectField.WriteTo(tmp);
			if (this.CriticalField.GetAcceptsInput())
			{
				this.CriticalField.WriteTo(tmp);
			}
			ValueField.WriteTo(tmp);
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		/// <summary>
		/// When the byte after the identifier is not 1, CriticalField is skipped and ValueField is
		/// decoded at the same index.
		/// </summary>
		protected internal override int DecodeContent(byte[] b, int idx)
		{
			idx = SubjectField.Decode(b, idx);
			if (!SubjectField.IsComplete)
				return idx;
			if (!criticalTagChecked)
			{
				if (idx >= b.Length)
					return idx;
				CheckCriticalTag(b, idx);
			}
			if (this.CriticalField.GetAcceptsInput())
			{
				idx = this.CriticalField.Decode(b, idx);
				if (!this.CriticalField.IsComplete)
					return idx;
			}
			idx = ValueField.Decode(b, idx);
			if (!ValueField.IsComplete)
				return idx;
			idx = this.DecodeEndOfContent(b, idx);
			return idx;
		}
		/// <summary>
		/// A byte of 1 enables CriticalField and anything else disables it. criticalTagChecked
		/// prevents a second peek on later calls.
		/// </summary>
		private void CheckCriticalTag(byte[] b, int idx)
		{
			if (this.ReadByteAt(b, idx) == 1)
			{
				this.CriticalField.SetAcceptsInput(true);
			}
			else
				this.CriticalField.SetAcceptsInput(false);
			criticalTagChecked = true;
		}
	}
	#endregion
	#region ExtensionList
	internal sealed class ExtensionList : AsnConstructedElement
	{
		public ExtensionList()
		{
			this.Tag = 48;
		}
		/// <summary>
		/// Writes each child in list order and throws error 222 if any child is not an Extension.
		/// </summary>
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			int i = 0;
			while (i < this.Children.M())
			{
				if (!(this.Children.K(i) is Extension))
				{
					throw new SftpException2(222, "Type validation error in Extensions.");
				}
				((Extension)this.Children.K(i)).WriteTo(tmp);
				i++;
			}
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		protected internal override AsnElement CreateChildElement()
		{
			return new Extension();
		}
	}
	#endregion
	#region SubjectAltNameList
	internal sealed class SubjectAltNameList : AsnConstructedElement
	{
		public SubjectAltNameList()
		{
			this.Tag = 48;
		}
		/// <summary>
		/// Same check-and-write loop as the extension list, but every child must be a
		/// SubjectAltName.
		/// </summary>
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			int i = 0;
			while (i < this.Children.M())
			{
				if (!(this.Children.K(i) is SubjectAltName))
				{
					throw new SftpException2(222, "Type validation error in Extensions.");
				}
				((SubjectAltName)this.Children.K(i)).WriteTo(tmp);
				i++;
			}
			tmp.SetOffset(this.Tag);
			db.WriteEncoded(tmp.BuildEncoded());
		}
		protected internal override AsnElement CreateChildElement()
		{
			return new SubjectAltName();
		}
		internal static string[] ListEntries<T0>(T0 path, short key1, int key2) where T0 : class
		{
			return Directory.GetFileSystemEntries(path as string);
		}
		/// <summary>
		/// IPAddress.Parse throws FormatException on malformed text and ArgumentNullException when
		/// the argument is not a string.
		/// </summary>
		internal static IPAddress ParseAddress<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return IPAddress.Parse(text as string);
		}
	}
	#endregion
	#region SubjectAltName
	/// <summary>
	/// Single tagged name whose form is the low four bits of its tag, with the text kept in
	/// SubjectName. Writing supports forms 1, 2, 6 and 7 only, so form 0 can be decoded but not
	/// written back.
	/// </summary>
	internal sealed class SubjectAltName : AsnElement
	{
		internal string SubjectName = "";
		internal int NameType = 0;
		public SubjectAltName()
		{
			this.Tag = 160;
		}
		/// <summary>
		/// The frame uses the full tag while the form comes from Tag &amp; 15; for example, tag 135
		/// gives form 7.
		/// </summary>
		public override void WriteTo(Asn1Reader db)
		{
			Asn1Reader tmp = new Asn1Reader();
			tmp.SetOffset(this.Tag);
			this.NameType = this.Tag & 15;
			switch (this.Tag & 15)
			{
				case 1:
				case 2:
				case 6:
					tmp.M(PemCodec.EncodeUtf8(this.SubjectName));
					break;
				case 7:
					// Form 7 requires exactly four dot-separated parts. Each part is masked to one
					// byte, so "300" is stored as 44.
					string[] parts = PemCodec.SplitLines(this.SubjectName, ".");
					if (parts.Length != 4)
					{
						throw new SftpException2(StringJoiner.JoinStrings<string, string>(this.SubjectName, " not supported", 102, '\u0014'));
					}
					byte[] address = new byte[4];
					address[0] = (byte)(ValueHolder.ParseInt<string>(parts[0], 327, 272) & 255);
					address[1] = (byte)(ValueHolder.ParseInt<string>(parts[1], 383, 296) & 255);
					address[2] = (byte)(ValueHolder.ParseInt<string>(parts[2], 856, 783) & 255);
					address[3] = (byte)(ValueHolder.ParseInt<string>(parts[3], 219, 140) & 255);
					tmp.M(address);
					break;
				default:
					throw new SftpException2("SubjectAltName:" + this.Tag + " not supported.");
			}
			db.WriteEncoded(tmp.BuildEncoded());
		}
		/// <summary>
		/// Unlike its siblings, this element overrides Decode itself. The first byte picks the
		/// inner element type from its low four bits, and Tag is rebuilt as that number with bit
		/// 128 set. For example, byte 166 gives form 6 and Tag 134.
		/// </summary>
		public override int Decode(byte[] b, int idx)
		{
			if (idx >= b.Length)
				return idx;
			int start = idx;
			AsnElement element = null;
			int nameType = this.ReadByteAt(b, idx) & 15;
			this.NameType = nameType;
			// Forms other than 0, 1, 2 and 6 are read as raw bytes.
			switch (nameType)
			{
				case 0:
					element = new ContentTypeAttribute();
					break;
				case 1:
					element = new AsnIa5StringElement();
					break;
				case 2:
					element = new AsnIa5StringElement();
					break;
				case 6:
					element = new AsnIa5StringElement();
					break;
				case 7:
				default:
					element = new AsnOctetStringElement();
					break;
			}
			this.Tag = nameType | 128;
			// The inner element takes the tag actually present, so it accepts the byte it was
			// chosen from.
			element.SetTag(this.ReadByteAt(b, idx));
			idx = element.Decode(b, idx);
			// An incomplete inner element returns the starting index, so no partial name is
			// consumed.
			if (!element.IsComplete)
				return start;
			if (nameType == 0 && CodeLengthEncoder.AreStringsEqual<string, string>(((ContentTypeAttribute)element).ContentId.ObjectIdentifier, "1.3.6.1.4.1.311.20.2.3", '\u0210', 548))
			{
				// This text is cut at the first zero byte. For example, content 65, 66, 0, 67
				// gives length 2 and only the first two bytes are decoded.
				byte[] content = ((ContentTypeAttribute)element).Contents.j.Content;
				int length = 0;
				while (length < content.Length && content[length] != 0)
				{
					length++;
				}
				this.SubjectName = PemCodec.DecodeWithDefaultEncoding(content, 0, length);
			}
			else if (nameType == 7)
			{
				// A form-7 value must be exactly four bytes; each byte is printed as 0 to 255 and
				// joined with dots.
				if (element.Content.Length != 4)
				{
					throw new SftpException2(446, "Error decoding.");
				}
				object[] parts = new object[7];
				parts[0] = element.Content[0] & 255;
				parts[1] = ".";
				parts[2] = element.Content[1] & 255;
				parts[3] = ".";
				parts[4] = element.Content[2] & 255;
				parts[5] = ".";
				parts[6] = element.Content[3] & 255;
				this.SubjectName = SftpConnectorException.JoinToString(parts, 508, 436);
			}
			else
			{
				this.SubjectName = PemCodec.BytesToUtf8Text(element.Content);
			}
			// The lengths are copied from the inner element so this wrapper reports the same sizes
			// as what it read.
			HeaderLength = element.HeaderLength;
			ContentLength = element.ContentLength;
			idx = this.DecodeEndOfContent(b, idx);
			return idx;
		}
		/// <summary>
		/// Returns date.Year; the ref parameter is only read, and the other arguments are ignored.
		/// </summary>
		internal static int GetYearOf(ref DateTime date, short key1, char key2)
		{
			return date.Year;
		}
		/// <summary>
		/// The text is cast with as string before WriteLine; a non-string value becomes null.
		/// </summary>
		internal static void WriteLine<T0, T1>(T0 writer, T1 text, char key1, short key2) where T0 : TextWriter where T1 : class
		{
			writer.WriteLine(text as string);
		}
	}
	#endregion
}
