/*
 * Loads certificates and at most one asymmetric key from PEM text, DER bytes, SSH key text or a
 * file named by the input, then answers lookups against what it loaded. Emit records the password
 * and format and calls LoadStore, which fills the certificates list and the key, publicKeyData and
 * password fields that every later query reads. FetchPayload, Create, Encode and FindRoutes pick a
 * certificate by name or raw bytes, and some fall back to the loaded key. Their results are
 * descriptive records, public key objects, key text or issuer chains. The bus and transport
 * operations of the gateway interface throw a not-available error.
 */
using System;
using System.Collections;

namespace FenreNix {

internal class CertificateStore : SocketConnection, IBusGateway {

	/// <summary>
	/// Declared here but not read by any method in this class; GetHandle throws instead of
	/// returning it.
	/// </summary>
	internal IntPtr handle;
	/// <summary>
	/// The key from the most recently decoded key block; each block overwrites it, so the last key
	/// block in the input wins.
	/// </summary>
	protected internal AsymmetricKeyBase key = null;
	/// <summary>
	/// Passed to every key constructor in DecodeKey; SetPassphrase turns a lone "*" into "".
	/// </summary>
	protected internal string Passphrase = "";
	/// <summary>
	/// Set by Emit before LoadStore runs. LoadStore uses it to choose PRIVATE versus PUBLIC for
	/// unlabelled blocks, and DecodeKey uses it to decrypt private keys.
	/// </summary>
	protected internal string Password = "";
	/// <summary>
	/// Holds CertificateEntry2 items in input order. FindRoutes falls back to index 0, and the
	/// selection loops let later entries replace earlier ones.
	/// </summary>
	protected internal TrackedArrayList certificates = new TrackedArrayList();
	/// <summary>
	/// Set by FetchPayload to the string GetIssuerName builds for the selected certificate.
	/// </summary>
	protected internal string subjectName = "";
	protected internal int formatId = 0;
	/// <summary>
	/// FetchPayload sets this to the payload of the record it returns.
	/// </summary>
	protected internal byte[] digest = ConnectionBase.emptyBytes;
	protected internal byte[] data = ConnectionBase.emptyBytes;
	/// <summary>
	/// When non-empty, FetchPayload describes the key rather than any certificate, so a PUBLIC key
	/// block overrides certificate selection there.
	/// </summary>
	protected internal byte[] publicKeyData = ConnectionBase.emptyBytes;

	protected internal CertificateStore() : base(new object()) {
	}

	/// <summary>
	/// A null passphrase becomes "" via NullToEmptyString, and the literal "*" also means no
	/// passphrase.
	/// </summary>
	public void SetPassphrase(string passphrase) {
		Passphrase = PemConverter.NullToEmptyString(passphrase);
		if (StringMatcher.StringEquals<string, string>(Passphrase, "*", 'T', '@')) {
			Passphrase = "";
		}
	}

	/// <summary>
	/// The only entry point that fills the store. Password must be set before LoadStore, because
	/// LoadStore reads it while classifying unlabelled blocks.
	/// </summary>
	public virtual void Emit(int format, byte[] storeData, string password) {
		Password = password;
		formatId = format;
		this.LoadStore(format, storeData);
	}

	public virtual void Reset() {
	}

	/// <summary>
	/// Formats 6 and 8 always treat the decoded input as a file path. Format 10 does so only when
	/// NetUtil.IsValidHostname accepts the text. All other formats use the bytes directly.
	/// </summary>
	private void LoadStore(int format, byte[] storeData) {
		string text = PemConverter.DecodeDefault(storeData);
		bool isFile;
		switch (format) {
			case 6:
			case 8:
				isFile = true;
				break;
			default:
				isFile = format == 10 && NetUtil.IsValidHostname(text);
				break;
		}
		if (isFile) {
			// The file bytes replace the input, so the DER fallback for format 8 below parses the
			// file content rather than the path.
			storeData = CertificateCodec.ReadAllFileBytes(text);
			text = PemConverter.DecodeDefault(storeData);
		}
		// Each match is one armoured block: group 0 is the whole block, 3 the label, 5 and 7 the
		// key type and kind, 8 the headers and 9 the body.
		MatchIterator match = CertificateCodec.PemBlockRegex.p(text);
		if (match.HasMatch()) {
			do {
				string block = match.GetGroupValue(0);
				string label = match.GetGroupValue(3);
				string keyType = match.GetGroupValue(5);
				string keyKind = match.GetGroupValue(7);
				string headers = match.GetGroupValue(8);
				string body = match.GetGroupValue(9);
				// A block with no usable label can only be interpreted in format 10. For example,
				// a keyKind of "ENCRYPTED PRIVATE" becomes the type "SSH2 ENCRYPTED PRIVATE".
				// Formats 6 to 9 reject such blocks.
				if (label == null || ConfigurationRecord.GetHeaderIndex<string>(label, 417, 427) == 0) {
					switch (format) {
						case 6:
						case 7:
						case 8:
						case 9:
							throw new CodecException(271, "Cannot open certificate store: public key encoding method is unknown.");
						case 10:
							keyType = MessageFormat.x<string, string>("SSH2 ", keyKind, 'ϓ', 'χ');
							break;
					}
					// The kind then depends only on the store password: when Password passes the
					// GetHeaderIndex check the block is read as private, and a null password means
					// PUBLIC.
					if (Password != null && ConfigurationRecord.GetHeaderIndex<string>(Password, 127, 117) > 0) {
						keyKind = "PRIVATE";
					}
					else {
						keyKind = "PUBLIC";
					}
				}
				if (label is string && TextConverter.EqualsIgnoreCase(label, "CERTIFICATE")) {
					CertificateEntry2 entry = new CertificateEntry2();
					// The base64 body is converted to bytes and normalised with EnsureLeadingZero
					// before decoding. Decode failures propagate unwrapped here, unlike the DER
					// path below.
					entry.Signer = ParseCertificate(CertificateCodec.EnsureLeadingZero(PemConverter.EncodeDefault(body)));
					CollectionHelper.K<ArrayList, object>(certificates, entry, 251, 136);
				}
				else {
					if (PemConverter.EqualsIgnoreCase(keyKind, "PUBLIC")) {
						// The whole armoured block is kept, not just the body, so FetchPayload can
						// later find a block in it again.
						publicKeyData = PemConverter.EncodeDefault(block);
					}
					key = DecodeKey(body, Password, headers, keyKind, keyType, Passphrase);
				}
			} while (match.MoveNext());
		}
		else if (format == 8 || format == 9) {
			try {
				CertificateEntry2 entry = new CertificateEntry2();
				entry.Signer = ParseCertificate(CertificateCodec.EnsureLeadingZero(storeData));
				CollectionHelper.K<ArrayList, object>(certificates, entry, 57, 74);
			}
			catch (CodecException ex) {
				throw new CodecException(ex, 271, "Invalid certificate.");
			}
		}
		else if (format == 10) {
			// For SSH text, group 2 of the SSH key match replaces the data. Without a match the
			// input is used as is and still decoded as an SSH2 public key.
			match = CertificateCodec.SshKeyRegex.p(text);
			if (match.HasMatch()) {
				text = match.GetGroupValue(2);
				storeData = PemConverter.EncodeDefault(text);
			}
			publicKeyData = storeData;
			key = DecodeKey(storeData, "", "", "PUBLIC", "SSH2 PUBLIC", Passphrase);
		}
		else {
			throw new CodecException(271, "Cannot open certificate store: could not read store data.");
		}
	}

	private ExtendedCertificateOrCertificate ParseCertificate(byte[] encoded) {
		ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
		certificate.Decode(encoded);
		return certificate;
	}

	/// <summary>
	/// Converts text to bytes and delegates, so both overloads apply the same type dispatch.
	/// </summary>
	private static AsymmetricKeyBase DecodeKey(string keyText, string password, string headers, string keyKind, string keyType, string passphrase) {
		return DecodeKey(PemConverter.EncodeDefault(keyText), password, headers, keyKind, keyType, passphrase);
	}

	/// <summary>
	/// The branch is chosen by keyType first. An encrypted SSH2 key is handled before isPrivate is
	/// consulted. An unknown type, or an SSH2 key format other than the two accepted prefixes,
	/// leaves result null and ends in the final exception.
	/// </summary>
	private static AsymmetricKeyBase DecodeKey(byte[] keyData, string password, string headers, string keyKind, string keyType, string passphrase) {
		byte[] iv = null;
		string cipherName = null;
		bool isPrivate = keyKind != null && TextConverter.EqualsIgnoreCase(keyKind, "PRIVATE");
		AsymmetricKeyBase result = null;
		// Headers are scanned only when present. The DEK-Info header supplies the cipher name and
		// the IV, and a later DEK-Info replaces an earlier one.
		if (headers != null && ConfigurationRecord.GetHeaderIndex<string>(headers, 927, 917) > 0) {
			MatchIterator match = CertificateCodec.PemHeaderRegex.p(headers);
			if (match.HasMatch()) {
				do {
					string name = match.GetGroupValue(1);
					string value = match.GetGroupValue(2);
					if (value != null && ConfigurationRecord.GetHeaderIndex<string>(value, 56, 50) > 0) {
						value = SignerInfoHandler.NormalizeText<string>(value, 885, 814);
						if (TextConverter.EqualsIgnoreCase(name, "DEK-Info")) {
							// The header value is split at commas with empty parts kept. The first
							// part names the cipher and the second is converted into the IV bytes,
							// so a value without a comma would fail at parts[1].
							string[] parts = PemConverter.SplitStringKeepEmpty(value, ",", true);
							cipherName = parts[0];
							iv = PemConverter.EncodeBytes(8, PemConverter.EncodeDefault(parts[1]));
						}
					}
				} while (match.MoveNext());
			}
		}
		keyData = CertificateCodec.EnsureLeadingZero(keyData);
		if (TextConverter.EqualsIgnoreCase(keyType, "SSH2 ENCRYPTED PRIVATE")) {
			PacketBuffer buffer = new PacketBuffer(keyData);
			// The first 32-bit value must equal this fixed constant. The next value is read only
			// to advance past it.
			if (buffer.ReadInt32() != 1064303083) {
				throw new CodecException(271, RsaRawKey.ConcatStrings<string, string, string>("Cannot open certificate store: invalid header in \"", keyType, "\" data.", 'Ŗ', 333));
			}
			buffer.ReadInt32();
			string keyFormat = buffer.ReadLengthPrefixedString();
			cipherName = buffer.ReadLengthPrefixedString();
			keyData = buffer.ReadLengthPrefixedBytes();
			// An SSH2 encrypted key carries its own cipher name and is decrypted with a null IV
			// and the true flag, unlike PEM private keys.
			keyData = CertificateCodec.DecryptPrivateKey(keyData, password, cipherName, null, true);
			keyFormat = SignerInfoHandler.NormalizeText<string>(keyFormat, 29, 71);
			// The normalised key format text decides the key class by prefix: RSA or DSA.
			if (AsyncResultBase.MatchPrefix<string, string>(keyFormat, "if-modn{sign{rsa", 'ŀ', 325)) {
				result = new RsaRawKey(keyData, passphrase);
			}
			else if (AsyncResultBase.MatchPrefix<string, string>(keyFormat, "dl-modp{sign{dsa", '´', 177)) {
				result = new KeyParameterReader(keyData, passphrase);
			}
		}
		else if (TextConverter.EqualsIgnoreCase(keyType, "SSH2 PUBLIC")) {
			PacketBuffer buffer = new PacketBuffer(keyData);
			string algorithm = "";
			try {
				// A structure too short to hold the algorithm name is reported as an encoding
				// problem rather than a raw read error.
				algorithm = buffer.ReadLengthPrefixedString();
			}
			catch (CodecException ex) {
				throw new CodecException(ex, 271, "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.");
			}
			if (TextConverter.EqualsIgnoreCase(algorithm, "ssh-rsa")) {
				// The buffer is handed over already positioned after the algorithm name, so the
				// key reader continues from there.
				result = new RsaModulusKey(buffer, passphrase);
			}
			else if (TextConverter.EqualsIgnoreCase(algorithm, "ssh-dss")) {
				result = new CompactKeyReader(buffer, passphrase);
			}
			else {
				throw new CodecException(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
			}
		}
		else if (isPrivate) {
			// cipherName and iv stay null when no DEK-Info header was present. The false flag
			// distinguishes this PEM path from the SSH2 call above.
			keyData = CertificateCodec.DecryptPrivateKey(keyData, password, cipherName, iv, false);
			if (TextConverter.EqualsIgnoreCase(keyType, "RSA PRIVATE")) {
				result = new EncryptedRsaKey(keyData, passphrase);
			}
			else if (TextConverter.EqualsIgnoreCase(keyType, "DSA PRIVATE")) {
				result = new DsaKey(keyData, passphrase);
			}
		}
		else {
			if (TextConverter.EqualsIgnoreCase(keyType, "RSA PUBLIC")) {
				result = new RsaPublicKey(keyData, passphrase);
			}
			else if (TextConverter.EqualsIgnoreCase(keyType, "DSA PUBLIC")) {
				result = new DsaKeyDecoder(keyData, passphrase);
			}
		}
		if (result == null) {
			throw new CodecException(271, "Cannot open certificate store: the private key format is unknown.");
		}
		return result;
	}

	/// <summary>
	/// The selection loop walks every entry: "*" selects each in turn, so the last one wins; a
	/// case-insensitive full name match overrides the current choice; a normalised substring match
	/// counts only while nothing is selected; an entry whose encoding equals rawData is chosen and
	/// ends the loop.
	/// </summary>
	public virtual ConfigurationRecord FetchPayload(string name, byte[] rawData) {
		CertificateEntry2 selected = null;
		for (int index = 0; index < certificates.CountItems(); index++) {
			CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(index);
			string entryName = GetIssuerName(entry.Signer);
			if (StringMatcher.StringEquals<string, string>(name, "*", 'Ñ', 'Å')) {
				selected = entry;
			}
			else if (PemConverter.EqualsIgnoreCase(entryName, name)) {
				selected = entry;
			}
			else if (selected == null && TextUtilities.IndexOfText<string, string>(SignerInfoHandler.NormalizeText<string>(entryName, 748, 694), SignerInfoHandler.NormalizeText<string>(name, 627, 553), 603, 560) > -1) {
				selected = entry;
			}
			if (PemConverter.BytesEqual(rawData, GetRawData(entry.Signer))) {
				selected = entry;
				break;
			}
		}
		ConfigurationRecord record = new ConfigurationRecord();
		// A loaded public key takes priority over any selected certificate, and only the payload,
		// summary and two fingerprints are filled. This branch calls key.GetKeyType, so it expects
		// key to be non-null.
		if (publicKeyData != null && publicKeyData.Length > 0) {
			record.SetPayload(publicKeyData);
			if (key.GetKeyType() == 1) {
				record.SetSummary("RSA_RSA");
			}
			else if (key.GetKeyType() == 2) {
				record.SetSummary("X957_DSA");
			}
			byte[] keyBytes;
			// If the stored key bytes, read as text, contain an armoured block, the key blob is
			// extracted from it with ParseSshKeyBlob; otherwise the bytes are hashed as they are.
			MatchIterator match = CertificateCodec.PemBlockRegex.p(PemConverter.DecodeAll(publicKeyData));
			if (!match.HasMatch()) {
				keyBytes = CertificateCodec.EnsureLeadingZero(publicKeyData);
			}
			else {
				keyBytes = CertificateCodec.ParseSshKeyBlob(publicKeyData);
			}
			record.SetOwner(CertificateCodec.ComputeHashBase64("MD5", keyBytes));
			record.SetAuthor(CertificateCodec.ComputeHashBase64("SHA1", keyBytes));
		}
		else if (selected != null) {
			subjectName = GetIssuerName(selected.Signer);
			byte[] raw = GetRawData(selected.Signer);
			record.SetPayload(raw);
			record.SetTitle(GetValidFrom(selected.Signer));
			record.SetContentType(GetValidTo(selected.Signer));
			record.SetItems(GetExtensions(selected.Signer));
			record.SetLabel(GetSubjectName(selected.Signer));
			record.SetSubject(selected.Label);
			record.SetSummary(GetSignatureAlgorithm(selected.Signer));
			record.SetCount(GetKeySize(selected.Signer));
			record.SetKeywords(GetSerialNumber(selected.Signer));
			record.SetComment(GetSignatureAlgorithmName(selected.Signer));
			record.SetCategory(subjectName);
			record.SetOwner(CertificateCodec.ComputeHashBase64("MD5", raw));
			record.SetAuthor(CertificateCodec.ComputeHashBase64("SHA1", raw));
			record.SetVersion(GetVersion(selected.Signer));
		}
		else if (key == null) {
			throw new CodecException(272, "Cannot find specified certificate.");
		}
		digest = record.GetPayload();
		return record;
	}

	/// <summary>
	/// Always throws, so removal is not supported by this store.
	/// </summary>
	public virtual void Detach(string name) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Not implemented.");
	}

	/// <summary>
	/// Hands back CopyBytes of the encoding, so callers comparing or hashing the result are not
	/// working on the certificate's own array.
	/// </summary>
	protected internal byte[] GetRawData(ExtendedCertificateOrCertificate certificate) {
		return PemConverter.CopyBytes(certificate.Encode());
	}

	/// <summary>
	/// Both validity dates are reparsed and reformatted in the "dd-MMM-yyyy HH:mm:ss" pattern.
	/// </summary>
	protected internal string GetValidFrom(ExtendedCertificateOrCertificate certificate) {
		DateTime validFrom = DateHelper.ParseDate(certificate.SequenceChoice.E.ValidityPeriod.NotBefore.timeText);
		return DateHelper.FormatDateString(validFrom, "dd-MMM-yyyy HH:mm:ss");
	}

	protected internal string GetValidTo(ExtendedCertificateOrCertificate certificate) {
		DateTime validTo = DateHelper.ParseDate(certificate.SequenceChoice.E.ValidityPeriod.NotAfter.timeText);
		return DateHelper.FormatDateString(validTo, "dd-MMM-yyyy HH:mm:ss");
	}

	/// <summary>
	/// Returns an empty list when the Extensions member's qk is false. Otherwise each extension
	/// becomes a NamedBlob of its OID text and raw value bytes.
	/// </summary>
	protected internal TrackedArrayList GetExtensions(ExtendedCertificateOrCertificate certificate) {
		TrackedArrayList extensions = new TrackedArrayList();
		if (certificate.SequenceChoice.E.Extensions.qk) {
			ExtensionCollection collection = new ExtensionCollection();
			collection.Decode(certificate.SequenceChoice.E.Extensions.k);
			for (int index = 0; index < collection.Items.CountItems(); index++) {
				Extension extension = (Extension)collection.Items.ValueAt(index);
				CollectionHelper.K<ArrayList, object>(extensions, new NamedBlob(extension.ExtensionOid.Value, extension.ExtensionValue.Data), 496, 387);
			}
		}
		return extensions;
	}

	/// <summary>
	/// Despite its name, this formats the certificate's Issuer name, while GetIssuerName formats
	/// the Subject. Attributes are joined in RDN order, for example "CN=Root, O=\"Unit, Two\"".
	/// </summary>
	protected internal string GetSubjectName(ExtendedCertificateOrCertificate certificate) {
		TrackedArrayList names = (TrackedArrayList)certificate.SequenceChoice.E.Issuer.Name.RelativeNames;
		string result = "";
		for (int nameIndex = 0; nameIndex < names.CountItems(); nameIndex++) {
			RelativeDistinguishedName rdn = (RelativeDistinguishedName)names.ValueAt(nameIndex);
			TrackedArrayList attributes = (TrackedArrayList)rdn.Items;
			for (int attributeIndex = 0; attributeIndex < attributes.CountItems(); attributeIndex++) {
				AttributeTypeAndValue attribute = (AttributeTypeAndValue)attributes.ValueAt(attributeIndex);
				string type = attribute.Encoder.Value;
				string value;
				// When ValueEncoder.I is 30, the value bytes are decoded as UTF-16BE; all other
				// values use the default text decoding.
				if (attribute.ValueEncoder.I == 30) {
					value = PemConverter.DecodeWithEncoding(attribute.ValueEncoder.k, "UTF-16BE");
				}
				else {
					value = PemConverter.DecodeDefault(attribute.ValueEncoder.k);
				}
				// Values containing a comma are wrapped in double quotes so the ", " separator
				// stays unambiguous.
				if (CertificateStore4.FindCharIndex<string>(value, ',', 'ˢ', '˪') >= 0) {
					value = RsaRawKey.ConcatStrings<string, string, string>("\"", value, "\"", 'Ɇ', 605);
				}
				// OIDs with a known short name are replaced by it; unknown OIDs stay in dotted
				// form.
				if (CertificateCodec.LookupOidName(type) != null) {
					type = CertificateCodec.LookupOidName(type);
				}
				result = CertificateStore2.JoinStrings(new string[] { result, ConfigurationRecord.GetHeaderIndex<string>(result, 39, 45) > 0 ? ", " : "", type, "=", value }, 'Þ', 170);
			}
		}
		return result;
	}

	/// <summary>
	/// The whole SubjectPublicKeyInfo encoding is used. For the RSA and DSA algorithm OIDs it goes
	/// through ExtractPemSection with the matching label, and other algorithms are returned as
	/// decoded raw bytes.
	/// </summary>
	protected internal static string GetPublicKeyPem(ExtendedCertificateOrCertificate certificate) {
		byte[] keyBytes = certificate.SequenceChoice.E.PublicKeyInfo.Encode();
		string algorithm = certificate.SequenceChoice.E.PublicKeyInfo.AlgorithmIdentifier.Algorithm.Value;
		if (StringMatcher.StringEquals<string, string>(algorithm, "1.2.840.113549.1.1.1", 'ė', 'ă')) {
			keyBytes = PemConverter.ExtractPemSection(keyBytes, "RSA PUBLIC KEY");
		}
		else if (StringMatcher.StringEquals<string, string>(algorithm, "1.2.840.10040.4.1", '̴', '̠')) {
			keyBytes = PemConverter.ExtractPemSection(keyBytes, "DSA PUBLIC KEY");
		}
		return PemConverter.DecodeDefault(keyBytes);
	}

	/// <summary>
	/// The result comes from the subject public key algorithm OID, not from the certificate's
	/// signature algorithm. Any other OID yields "".
	/// </summary>
	protected internal string GetSignatureAlgorithm(ExtendedCertificateOrCertificate certificate) {
		string algorithm = certificate.SequenceChoice.E.PublicKeyInfo.AlgorithmIdentifier.Algorithm.Value;
		string result;
		if (StringMatcher.StringEquals<string, string>(algorithm, "1.2.840.113549.1.1.1", 'Ʊ', 'ƥ')) {
			result = "RSA_RSA";
		}
		else if (StringMatcher.StringEquals<string, string>(algorithm, "1.2.840.10040.4.1", 'Ϛ', 'ώ')) {
			result = "X957_DSA";
		}
		else {
			result = "";
		}
		return result;
	}

	/// <summary>
	/// RSA keys are measured by modulus and ByteArrayPacket keys by their payload. Any other key
	/// kind reports 0.
	/// </summary>
	protected internal int GetKeySize(ExtendedCertificateOrCertificate certificate) {
		object publicKey = certificate.SequenceChoice.E.PublicKeyInfo.KeyParser;
		int size;
		if (publicKey is RsaPublicKeyHandler) {
			size = GetBitLength(((RsaPublicKeyHandler)publicKey).ModulusHandler.Value);
		}
		else if (publicKey is ByteArrayPacket) {
			size = GetBitLength(((ByteArrayPacket)publicKey).payload);
		}
		else {
			size = 0;
		}
		return size;
	}

	/// <summary>
	/// Rounds the bit length up to a whole byte: 1023 bits gives (1023 + 7) / 8 * 8 = 1024, and
	/// 2048 stays 2048.
	/// </summary>
	private int GetBitLength(byte[] value) {
		int bits = new BigIntegerWrapper(value).GetBitLength();
		return (bits + 7) / 8 * 8;
	}

	/// <summary>
	/// The serial bytes are read as a positive integer and printed in uppercase hex. Leading zero
	/// bytes are dropped by that conversion, so the loop prepends "0" until the count reaches twice
	/// the byte count, for example 00 1A becoming "001A".
	/// </summary>
	protected internal string GetSerialNumber(ExtendedCertificateOrCertificate certificate) {
		byte[] serial = ((ByteArrayPacket)certificate.SequenceChoice.E.SerialNumber).payload;
		string hex = AesCipher.ToUpperText<string>(new BigIntegerWrapper(1, serial).ToString(16), 97, 74);
		for (int length = ConfigurationRecord.GetHeaderIndex<string>(hex, 960, 970); length < serial.Length * 2; length++) {
			hex = MessageFormat.x<string, string>("0", hex, '̩', '̽');
		}
		return hex;
	}

	/// <summary>
	/// Reads the OID under SequenceChoice.Payload. Three OIDs map to fixed names and any other OID
	/// is returned unchanged.
	/// </summary>
	protected internal string GetSignatureAlgorithmName(ExtendedCertificateOrCertificate certificate) {
		string oid = certificate.SequenceChoice.Payload.Oid.Value;
		string name;
		if (StringMatcher.StringEquals<string, string>(oid, "1.3.14.3.2.29", 'Ȧ', 'Ȳ')) {
			name = "sha1RSA";
		}
		else if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.113549.1.1.5", 'ψ', 'Ϝ')) {
			name = "RSA_SHA1RSA";
		}
		else if (StringMatcher.StringEquals<string, string>(oid, "1.2.840.10040.4.3", 'ć', 'ē')) {
			name = "DATA_STRUCTURE";
		}
		else {
			name = oid;
		}
		return name;
	}

	/// <summary>
	/// Formats the certificate's Subject name. FetchPayload, Create, Encode and the chain walk all
	/// match names against this string.
	/// </summary>
	protected internal string GetIssuerName(ExtendedCertificateOrCertificate certificate) {
		TrackedArrayList names = (TrackedArrayList)certificate.SequenceChoice.E.Subject.Name.RelativeNames;
		string result = "";
		for (int nameIndex = 0; nameIndex < names.CountItems(); nameIndex++) {
			RelativeDistinguishedName rdn = (RelativeDistinguishedName)names.ValueAt(nameIndex);
			TrackedArrayList attributes = (TrackedArrayList)rdn.Items;
			for (int attributeIndex = 0; attributeIndex < attributes.CountItems(); attributeIndex++) {
				AttributeTypeAndValue attribute = (AttributeTypeAndValue)attributes.ValueAt(attributeIndex);
				string type = attribute.Encoder.Value;
				string value;
				if (attribute.ValueEncoder.I == 30) {
					value = PemConverter.DecodeWithEncoding(attribute.ValueEncoder.k, "UTF-16BE");
				}
				else {
					value = PemConverter.DecodeDefault(attribute.ValueEncoder.k);
				}
				if (CertificateStore4.FindCharIndex<string>(value, ',', 'Ό', '΄') >= 0) {
					value = RsaRawKey.ConcatStrings<string, string, string>("\"", value, "\"", '͇', 860);
				}
				if (CertificateCodec.LookupOidName(type) != null) {
					type = CertificateCodec.LookupOidName(type);
				}
				result = CertificateStore2.JoinStrings(new string[] { result, ConfigurationRecord.GetHeaderIndex<string>(result, 901, 911) > 0 ? ", " : "", type, "=", value }, '\u0093', 231);
			}
		}
		return result;
	}

	/// <summary>
	/// The stored version number is zero-based, so 0, 1 and 2 become "V1", "V2" and "V3". Any other
	/// value gives "".
	/// </summary>
	protected internal string GetVersion(ExtendedCertificateOrCertificate certificate) {
		string version;
		switch (((ThreadSignaling)(object)certificate.SequenceChoice.E.VersionTag.Value).K) {
			case 0:
				version = "V1";
				break;
			case 1:
				version = "V2";
				break;
			case 2:
				version = "V3";
				break;
			default:
				version = "";
				break;
		}
		return version;
	}

	/// <summary>
	/// Ignores both arguments and returns only the handle of the loaded key, or null when there is
	/// no key.
	/// </summary>
	public virtual KeyPairHandle Open(string name, string password) {
		KeyPairHandle keyHandle;
		if (key != null) {
			keyHandle = key.GetHandle();
		}
		else {
			keyHandle = null;
		}
		return keyHandle as KeyPairHandle;
	}

	/// <summary>
	/// A loaded key always wins here, so name and rawData matter only when no key was decoded. The
	/// certificate selection mirrors FetchPayload but uses plain comparisons without normalisation.
	/// </summary>
	public virtual IPublicKey Create(string name, byte[] rawData) {
		object result;
		if (key != null) {
			result = key.GetContext();
		}
		else {
			CertificateEntry2 selected = null;
			for (int index = 0; index < certificates.CountItems(); index++) {
				CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(index);
				if (StringMatcher.StringEquals<string, string>(name, "*", 'Y', 'M')) {
					selected = entry;
				}
				else if (StringMatcher.StringEquals<string, string>(GetIssuerName(entry.Signer), name, 'ľ', 'Ī')) {
					selected = entry;
				}
				else if (!(selected is CertificateEntry2) && TextUtilities.IndexOfText<string, string>(GetIssuerName(entry.Signer), name, 212, 191) > -1) {
					selected = entry;
				}
				if (PemConverter.BytesEqual(rawData, GetRawData(entry.Signer))) {
					selected = entry;
					break;
				}
			}
			result = selected == null ? null : BuildKeyParameters(selected.Signer);
		}
		return result as IPublicKey;
	}

	/// <summary>
	/// Builds RSA keys from the modulus and exponent, and DSA keys from the public value plus the
	/// prime, subprime and generator decoded from the algorithm parameters. All values are read as
	/// positive integers. Other key kinds give null, and any failure becomes CodecException 280.
	/// </summary>
	protected internal IPublicKey BuildKeyParameters(ExtendedCertificateOrCertificate certificate) {
		if (certificate == null) {
			return null;
		}
		IPublicKey publicKey = null;
		object keyElement = certificate.SequenceChoice.E.PublicKeyInfo.KeyParser;
		try {
			if (keyElement is RsaPublicKeyHandler) {
				KeyAlgorithm algorithm = KeyAlgorithm.GetFactory("RSA");
				BigIntegerWrapper modulus = new BigIntegerWrapper(1, ((RsaPublicKeyHandler)keyElement).ModulusHandler.Value);
				BigIntegerWrapper exponent = new BigIntegerWrapper(1, ((RsaPublicKeyHandler)keyElement).ExponentHandler.Value);
				publicKey = algorithm.CreatePublicKey(new PublicKeySpec(modulus, exponent));
			}
			else if (keyElement is ByteArrayPacket) {
				FrameCodec parameters = new FrameCodec();
				parameters.Decode(certificate.SequenceChoice.E.PublicKeyInfo.AlgorithmIdentifier.Parameters.Encode());
				BigIntegerWrapper publicValue = new BigIntegerWrapper(1, ((ByteArrayPacket)keyElement).payload);
				BigIntegerWrapper prime = new BigIntegerWrapper(1, parameters.Prefix.Value);
				BigIntegerWrapper subprime = new BigIntegerWrapper(1, parameters.Suffix.Value);
				BigIntegerWrapper generator = new BigIntegerWrapper(1, parameters.Trailer.Value);
				DsaPublicKeySpec spec = new DsaPublicKeySpec(publicValue, prime, subprime, generator);
				KeyAlgorithm algorithm = KeyAlgorithm.GetFactory("DSA");
				publicKey = algorithm.CreatePublicKey((KeySpec)spec);
			}
		}
		catch (Exception) {
			throw new CodecException(280, "Could not validate key data.");
		}
		return publicKey as IPublicKey;
	}

	/// <summary>
	/// Uses the same selection rules as Create but prefers a matching certificate over the loaded
	/// key. With neither, keyBytes stays empty and "" is returned.
	/// </summary>
	public virtual string Encode(string name, byte[] rawData) {
		CertificateEntry2 selected = null;
		for (int index = 0; index < certificates.CountItems(); index++) {
			CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(index);
			if (StringMatcher.StringEquals<string, string>(name, "*", 'Ŏ', 'Ś')) {
				selected = entry;
			}
			else if (StringMatcher.StringEquals<string, string>(GetIssuerName(entry.Signer), name, 'Ï', 'Û')) {
				selected = entry;
			}
			else if (!(selected is CertificateEntry2) && TextUtilities.IndexOfText<string, string>(GetIssuerName(entry.Signer), name, 132, 239) > -1) {
				selected = entry;
			}
			if (PemConverter.BytesEqual(rawData, GetRawData(entry.Signer))) {
				selected = entry;
				break;
			}
		}
		byte[] keyBytes = ConnectionBase.emptyBytes;
		object publicKey = null;
		string algorithm = "";
		if (selected is CertificateEntry2 && selected.Signer != null) {
			publicKey = BuildKeyParameters(selected.Signer);
			algorithm = GetSignatureAlgorithm(selected.Signer);
		}
		else if (key != null) {
			publicKey = key.GetContext();
			if (key.GetKeyType() == 1) {
				algorithm = "RSA_RSA";
			}
			else if (key.GetKeyType() == 2) {
				algorithm = "X957_DSA";
			}
		}
		IPublicKey publicKeyValue = publicKey as IPublicKey;
		if (publicKeyValue != null) {
			keyBytes = publicKeyValue.GetBytes();
		}
		// The label for ExtractPemSection is chosen by algorithm; any other algorithm returns the
		// raw key bytes decoded as text.
		if (StringMatcher.StringEquals<string, string>(algorithm, "RSA_RSA", 'Ȏ', 'Ț')) {
			keyBytes = PemConverter.ExtractPemSection(keyBytes, "RSA PUBLIC KEY");
		}
		else if (StringMatcher.StringEquals<string, string>(algorithm, "X957_DSA", 'Ŭ', 'Ÿ')) {
			keyBytes = PemConverter.ExtractPemSection(keyBytes, "DSA PUBLIC KEY");
		}
		return PemConverter.DecodeDefault(keyBytes);
	}

	/// <summary>
	/// The label comes from GetCount2, so it matches the loaded key's type. Any exception,
	/// including a failure in GetHandle, yields null rather than propagating.
	/// </summary>
	public virtual string BuildKey(string name, string password) {
		try {
			if (key == null) {
				return null;
			}
			KeyPairHandle keyHandle = key.GetHandle();
			byte[] keyBytes = ConnectionBase.emptyBytes;
			if (keyHandle as KeyPairHandle != null) {
				keyBytes = ((KeyPairHandle)keyHandle).GetBytes();
			}
			switch (GetCount2()) {
				case 1:
					keyBytes = PemConverter.ExtractPemSection(keyBytes, "RSA PRIVATE KEY");
					break;
				case 2:
					keyBytes = PemConverter.ExtractPemSection(keyBytes, "DSA PRIVATE KEY");
					break;
			}
			return PemConverter.DecodeDefault(keyBytes);
		}
		catch (Exception) {
			return null;
		}
	}

	/// <summary>
	/// Reports only whether the loaded key yields a handle. The name is ignored, and exceptions
	/// count as false.
	/// </summary>
	public virtual bool HasRoute(string name) {
		try {
			if (key == null) {
				return false;
			}
			return key.GetHandle() != null;
		}
		catch (Exception) {
			return false;
		}
	}

	public virtual string ResolveName(string name) {
		return "";
	}

	/// <summary>
	/// 0 means nothing is loaded, -1 means certificates but no key, and otherwise the key's type
	/// code (1 RSA, 2 DSA) is returned.
	/// </summary>
	public virtual int GetCount2() {
		int keyType;
		if (key == null) {
			if (certificates.CountItems() > 0) {
				keyType = -1;
			}
			else {
				keyType = 0;
			}
		}
		else {
			keyType = key.GetKeyType();
		}
		return keyType;
	}

	/// <summary>
	/// The last entry whose Label equals label is the leaf, and the first entry is used when none
	/// matches. The result lists the leaf first and then each issuer found in the store.
	/// </summary>
	public virtual Certificate[] FindRoutes(string label) {
		TrackedArrayList chain = new TrackedArrayList();
		ExtendedCertificateOrCertificate found = null;
		for (int index = 0; index < certificates.CountItems(); index++) {
			CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(index);
			if (StringMatcher.StringEquals<string, string>(entry.Label, label, '̕', '́')) {
				found = entry.Signer;
			}
		}
		if (found == null && certificates.CountItems() > 0) {
			found = ((CertificateEntry2)certificates.ValueAt(0)).Signer;
		}
		if (found != null) {
			CollectionHelper.K<ArrayList, object>(chain, new Certificate(PemConverter.ExtractPemSection(GetRawData(found), "CERTIFICATE")), 957, 974);
			AddIssuerChain(GetIssuerName(found), GetSubjectName(found), chain);
		}
		return (Certificate[])chain.ToArray(typeof(Certificate));
	}

	/// <summary>
	/// Stops when the subject and issuer strings are equal, as for a self-signed certificate, or
	/// when no stored certificate has the wanted subject. Only the first match is followed.
	/// </summary>
	private void AddIssuerChain(string ownName, string parentName, TrackedArrayList chain) {
		if (StringMatcher.StringEquals<string, string>(ownName, parentName, '\u0090', '\u0084')) {
			return;
		}
		for (int index = 0; index < certificates.CountItems(); index++) {
			CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(index);
			string entryName = GetIssuerName(entry.Signer);
			if (StringMatcher.StringEquals<string, string>(parentName, entryName, 'T', '@')) {
				CollectionHelper.K<ArrayList, object>(chain, new Certificate(PemConverter.ExtractPemSection(GetRawData(entry.Signer), "CERTIFICATE")), 789, 870);
				AddIssuerChain(GetIssuerName(entry.Signer), GetSubjectName(entry.Signer), chain);
				return;
			}
		}
	}

	/// <summary>
	/// Hands every stored certificate to the target with its subject, issuer and serial strings,
	/// always passing false as the last argument.
	/// </summary>
	public virtual void Attach(CertificateStore2 target) {
		for (int index = 0; index < certificates.CountItems(); index++) {
			ExtendedCertificateOrCertificate certificate = ((CertificateEntry2)certificates.ValueAt(index)).Signer;
			target.LogCertificateFlags(PemConverter.ExtractPemSection(GetRawData(certificate), "CERTIFICATE"), GetIssuerName(certificate), GetSubjectName(certificate), GetSerialNumber(certificate), false);
		}
	}

	/// <summary>
	/// This and every remaining gateway operation throw ErrorCode702 unconditionally, so callers
	/// must not route transport or digest work through this store.
	/// </summary>
	public virtual void DeliverPacket(string name, int port, int timeout, Certificate certificate, ConfigurationRecord record, TrackedArrayList items, string target, int flags, string options) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual void Bind(string name, string value) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual void Schedule(string name, string value, string target, int flags) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual void Store(byte[] content, string name, string value, int flags) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual void RelayPacket(string name, int port, int timeout, Certificate certificate, ConfigurationRecord record, TrackedArrayList items, string target, int flags, string options) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual string ComputeDigest(byte[] content, long offset, int length) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual IntPtr GetHandle() {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}

	public virtual void Release(IntPtr value) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Functionality not available");
	}
}}
