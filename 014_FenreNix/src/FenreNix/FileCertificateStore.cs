/*
 * Loads a PKCS#12 (PFX) store from bytes or from a file, then serves its certificates, public keys
 * and password-protected private keys. Emit keeps the password and raw input, then walks the PFX:
 * authenticated safe, then safe contents, decrypting encrypted parts with DecryptContent.
 * Certificate bags go into the inherited certificates list, and key bags go into keyEntries keyed
 * by their localKeyId. BuildKey, GetCount2 and Open decrypt a key entry on demand and record its
 * algorithm in keyAlgorithmOid before branching on it. Emit must run first, because decryption
 * reads the Password it stores.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace FenreNix
{
internal sealed class FileCertificateStore : CertificateStore {
	/// <summary>
	/// Passes token and context by reference to SSLSockFilter.ApplyControlToken and returns that
	/// call's result unchanged.
	/// </summary>
	internal static int ApplySecurityControl(ref nsoftware.Sys.Internal.Public.SecBuffer token, ref nsoftware.Sys.Internal.Public.SecHandle context, int key1, char key2) {
		return nsoftware.Sys.Internal.Public.SSLSockFilter.ApplyControlToken(ref token, ref context);
	}

	/// <summary>
	/// Holds the algorithm OID of the most recently decrypted private key; GetPrivateKeyBytes,
	/// GetCount2 and Open overwrite it before they test it.
	/// </summary>
	private string keyAlgorithmOid = "";
	/// <summary>
	/// Holds CertificateEntry items, one per key bag, in the order the bags were parsed.
	/// </summary>
	private TrackedArrayList keyEntries = new TrackedArrayList();

	protected internal FileCertificateStore() : base() {
	}

	/// <summary>
	/// Format 2 treats source as the encoded name of a file to read; any other format treats source
	/// as the PFX bytes themselves. A missing file or empty input leaves both lists empty.
	/// </summary>
	public override void Emit(int format, byte[] source, string password) {
		Password = password;
		// Keeps the original input so DeliverPacket can later write back to the same file name
		// when formatId is 2.
		base.data = PemConverter.CopyBytes(source);
		formatId = format;
		if (format == 2) {
			FileHandle file = new FileHandle(PemConverter.DecodeDefault(source));
			if (file.Exists()) {
				ByteBuffer buffer = new ByteBuffer();
				// Reads in 64 KiB chunks and appends each one until ReadBuffer returns zero.
				byte[] array = new byte[65536];
				int num = 0;
				try {
					DeflateReader reader = new DeflateReader(file);
					while ((num = reader.ReadBuffer(array)) > 0) {
						buffer.AppendRange(array, 0, num);
					}
					reader.Close();
				}
				catch (Exception) {
					// Any read failure is reported as error 305 with the file name.
					throw new CodecException(305, "Could not read file (" + file.GetName() + ").");
				}
				source = buffer.ToArray();
			} else {
				return;
			}
		} else if (source.Length == 0) {
			return;
		}
		ParseAuthenticatedSafe(source);
	}

	/// <summary>
	/// Decodes the outer PFX and, when its content is plain data, the AuthenticatedSafe inside it.
	/// Each ContentInfo is either plain data, parsed as is, or encrypted data, decrypted first with
	/// its own algorithm OID and parameters.
	/// </summary>
	private void ParseAuthenticatedSafe(byte[] encoded) {
		PfxData pfx = new PfxData();
		pfx.Decode(encoded);
		AuthenticatedSafe authSafe = new AuthenticatedSafe();
		if (pfx.AuthSafe.Wrapper.Value is DataContentHandler) {
			authSafe.Decode(((DataContentHandler)pfx.AuthSafe.Wrapper.Value).Data);
		}
		for (int j = 0; j < authSafe.ContentInfos.CountItems(); j++) {
			ContentInfoHandler info = (ContentInfoHandler)authSafe.ContentInfos.ValueAt(j);
			if (info.Wrapper.Value is DataContentHandler) {
				ParseSafeContents(((DataContentHandler)info.Wrapper.Value).Data);
			}
			else if (info.Wrapper.Value is EqualitySettings) {
				EqualitySettings encrypted = (EqualitySettings)info.Wrapper.Value;
				string algorithmOid = encrypted.Payload.Secondary.Algorithm.Id;
				AsnElement parameters = encrypted.Payload.Secondary.Parameters;
				byte[] decrypted = DecryptContent(encrypted.Payload.ByteCodec.Data, algorithmOid, parameters);
				ParseSafeContents(decrypted);
			}
		}
	}

	/// <summary>
	/// Collects bags from one SafeContents block. Certificate bags of type x509Certificate
	/// (1.2.840.113549.1.9.22.1) are added to certificates with their localKeyId as Label.
	/// DefaultMessageCodec bags become key entries. Any other bag kind is skipped.
	/// </summary>
	private void ParseSafeContents(byte[] encoded) {
		SafeContents safeContents = new SafeContents();
		safeContents.Decode(encoded);
		for (int j = 0; j < safeContents.Items.CountItems(); j++) {
			ContentInfo bag = (ContentInfo)safeContents.Items.ValueAt(j);
			if (bag.Content.Value is ContentCodec) {
				ContentCodec certBag = (ContentCodec)bag.Content.Value;
				if (string.Equals(certBag.ContentEncoder.Id, "1.2.840.113549.1.9.22.1")) {
					ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
					certificate.Decode(((CertificateReader)certBag.ContentHandler.Value).Data);
					CertificateEntry2 entry = new CertificateEntry2();
					entry.Label = GetAttribute(bag.Attributes.Attributes, "1.2.840.113549.1.9.21");
					entry.Signer = certificate;
					certificates.Add(entry);
				}
			}
			else {
				if (!(bag.Content.Value is DefaultMessageCodec)) {
					continue;
				}
				CertificateEntry keyEntry = new CertificateEntry();
				// The alias is the localKeyId, the same value stored as a certificate's Label, so
				// a key and its certificate share one identifier.
				keyEntry.alias = GetAttribute(bag.Attributes.Attributes, "1.2.840.113549.1.9.21");
				keyEntry.friendlyName = GetAttribute(bag.Attributes.Attributes, "1.2.840.113549.1.9.20");
				keyEntry.keyInfo = (DefaultMessageCodec)bag.Content.Value;
				keyEntries.Add(keyEntry);
			}
		}
	}

	/// <summary>
	/// Only the first value of a matching attribute is read. A localKeyId stored as an OCTET STRING
	/// (tag 4) is returned as a decimal number string. A friendlyName stored as a BMPString (tag
	/// 30) is decoded as UTF-16BE. A missing attribute, or one with another tag, gives "".
	/// </summary>
	private string GetAttribute(TrackedArrayList attributes, string oid) {
		for (int j = 0; j < attributes.CountItems(); j++) {
			OrdinalComparer attribute = (OrdinalComparer)attributes.ValueAt(j);
			if (string.Equals(attribute.Type.Id, oid)) {
				AsnElement value = (AsnElement)attribute.Values.Items.ValueAt(0);
				byte[] array = value.Contents;
				if (string.Equals(oid, "1.2.840.113549.1.9.21") && value.Tag == 4) {
					return "" + PemConverter.ReadInt(array, 0, array.Length);
				}
				if (string.Equals(oid, "1.2.840.113549.1.9.20") && value.Tag == 30) {
					return PemConverter.DecodeWithEncoding(value.Contents, "UTF-16BE");
				}
			}
		}
		return "";
	}

	/// <summary>
	/// Later entries override earlier ones: with subject "*" and three certificates, match ends as
	/// the third. A byte-for-byte certificate match is tested after the name test, so it wins for
	/// that entry.
	/// </summary>
	public override string Encode(string subject, byte[] certificate) {
		CertificateEntry2 match = null;
		for (int j = 0; j < certificates.CountItems(); j++) {
			CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(j);
			if (string.Equals(subject, "*")) {
				match = entry;
			}
			else if (GetIssuerName(entry.Signer).IndexOf(subject) > -1) {
				match = entry;
			}
			if (PemConverter.BytesEqual(certificate, GetRawData(entry.Signer))) {
				match = entry;
			}
		}
		if (match == null) {
			return "";
		}
		// Returns the PEM of the matched certificate's public key, or "" when nothing matched.
		object obj = CertificateStore.GetPublicKeyPem(match.Signer);
		return obj as string;
	}

	/// <summary>
	/// The PKCS#12 PBE OIDs select the key size in bits: .1 is 128-bit RC4, .2 is 40-bit RC4, .3
	/// and .4 are 3DES, .5 is 128-bit RC2, and .6 is 40-bit RC2. An unknown OID leaves num at 0 and
	/// ends with an empty array.
	/// </summary>
	private byte[] DecryptContent(byte[] encrypted, string algorithmOid, AsnElement parameters) {
		int num = 0;
		if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.1")) {
			num = 128;
		}
		else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.2")) {
			num = 40;
		}
		else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.3")) {
			num = 192;
		}
		else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.4")) {
			num = 128;
		}
		else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.5")) {
			num = 128;
		}
		else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.6")) {
			num = 40;
		}
		byte[] encodedParameters = parameters.Encode();
		BodyCodec pbeParameters = new BodyCodec();
		pbeParameters.Decode(encodedParameters);
		Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
		// The salt is the first field of the PBE parameters; Trailer, the iteration count, is
		// passed to key and IV derivation.
		generator.SetSalt(pbeParameters.Body.Data);
		generator.SetHashAlgorithm("SHA1");
		generator.SetPassword(Password);
		try {
			// The key length in bytes is num / 8; for example 192 bits gives 24 bytes and 40 bits
			// gives 5 bytes.
			byte[] key = generator.DeriveKey(pbeParameters.Trailer.Value, num / 8) as byte[];
			// An 8-byte IV matches the 64-bit block size of both 3DES and RC2.
			byte[] iv = generator.DeriveIV(pbeParameters.Trailer.Value, 8) as byte[];
			ICryptoTransform cryptoTransform = null;
			if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.1") || string.Equals(algorithmOid, "1.2.840.113549.1.12.1.2")) {
				return Rc4Unsupported.Rc4Process(encrypted, key);
			}
			if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.3") || string.Equals(algorithmOid, "1.2.840.113549.1.12.1.4")) {
				SymmetricAlgorithm symmetricAlgorithm = CryptoHelper.CreateAlgorithm("3des") as SymmetricAlgorithm;
				CryptoHelper.SetPadding(symmetricAlgorithm, PaddingMode.PKCS7);
				CryptoHelper.SetMode(symmetricAlgorithm, CipherMode.CBC);
				cryptoTransform = symmetricAlgorithm.CreateDecryptor(key, iv);
				return cryptoTransform.TransformFinalBlock(encrypted, 0, encrypted.Length);
			}
			if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.5") || string.Equals(algorithmOid, "1.2.840.113549.1.12.1.6")) {
				SymmetricAlgorithm symmetricAlgorithm2 = CryptoHelper.CreateAlgorithm("rc2") as SymmetricAlgorithm;
				CryptoHelper.SetPadding(symmetricAlgorithm2, PaddingMode.PKCS7);
				CryptoHelper.SetMode(symmetricAlgorithm2, CipherMode.CBC);
				// RC2 needs its effective key size set to the OID's bit count, such as 40, or
				// decryption would use the wrong strength.
				CryptoHelper.SetEffectiveKeySize(symmetricAlgorithm2, num);
				cryptoTransform = symmetricAlgorithm2.CreateDecryptor(key, iv);
				return cryptoTransform.TransformFinalBlock(encrypted, 0, encrypted.Length);
			}
		}
		catch (Exception) {
			// A wrong password usually shows up as a PKCS7 padding failure, so every exception
			// here is reported as an incorrect password.
			throw new CodecException(271, "Cannot open certificate store: The specified password is not correct.");
		}
		return ConnectionBase.emptyBytes;
	}

	public override void Detach(string alias) {
		throw new CodecException(ConnectionBase.ErrorCode702, "Not implemented.");
	}

	/// <summary>
	/// Returns the first key entry whose alias equals the given one, or null.
	/// </summary>
	private CertificateEntry FindKeyEntry(string alias) {
		for (int j = 0; j < keyEntries.CountItems(); j++) {
			CertificateEntry entry = (CertificateEntry)keyEntries.ValueAt(j);
			if (string.Equals(entry.alias, alias)) {
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Decryption uses the Password stored by Emit. The result is PEM text, "PRIVATE KEY" for RSA
	/// or "DSA PRIVATE KEY" for DSA, and "" for other algorithms.
	/// </summary>
	public override string BuildKey(string alias, string password) {
		CertificateEntry entry = FindKeyEntry(alias);
		if (entry == null) {
			throw new CodecException(289, "Unable to parse private key");
		}
		try {
			// This call must come before the OID checks, because it sets keyAlgorithmOid.
			byte[] keyBytes = GetPrivateKeyBytes(entry.keyInfo);
			if (string.Equals(keyAlgorithmOid, "1.2.840.113549.1.1.1")) {
				return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(keyBytes, "PRIVATE KEY"));
			}
			if (string.Equals(keyAlgorithmOid, "1.2.840.10040.4.1")) {
				return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(keyBytes, "DSA PRIVATE KEY"));
			}
		}
		catch (Exception) {
			throw new CodecException(289, "Unable to parse private key");
		}
		return "";
	}

	/// <summary>
	/// Decrypts the key bag and decodes the PrivateKeyInfo it holds.
	/// </summary>
	private byte[] GetPrivateKeyBytes(DefaultMessageCodec keyInfo) {
		byte[] array = null;
		if (keyInfo != null) {
			string algorithmOid = keyInfo.Header.Algorithm.Id;
			AsnElement parameters = keyInfo.Header.Parameters;
			array = DecryptContent(keyInfo.Body.Data, algorithmOid, parameters);
		}
		ComposedContent privateKeyInfo = new ComposedContent();
		privateKeyInfo.Decode(array);
		keyAlgorithmOid = privateKeyInfo.Validity.Algorithm.Id;
		// For RSA, the structure is rebuilt with version 0 and the algorithm OID only, so any
		// parameters and attributes in the original are dropped before re-encoding.
		if (string.Equals(keyAlgorithmOid, "1.2.840.113549.1.1.1")) {
			byte[] privateKey = PemConverter.CopyBytes(privateKeyInfo.Algorithm.Data);
			privateKeyInfo = new ComposedContent();
			privateKeyInfo.Version.Value = 0;
			privateKeyInfo.Validity.Algorithm.Id = keyAlgorithmOid;
			privateKeyInfo.Algorithm.Data = privateKey;
			return PemConverter.CopyBytes(privateKeyInfo.Encode());
		}
		if (string.Equals(keyAlgorithmOid, "1.2.840.10040.4.1")) {
			// DSA keys are returned exactly as decrypted.
			return PemConverter.CopyBytes(array);
		}
		return null;
	}

	public override bool HasRoute(string alias) {
		return FindKeyEntry(alias) != null;
	}

	public override string ResolveName(string alias) {
		CertificateEntry entry = FindKeyEntry(alias);
		return entry == null ? "" : entry.friendlyName;
	}

	/// <summary>
	/// Reports the algorithm of the first key entry only: 1 for RSA, 2 for DSA, and -1 when there
	/// are no entries or the algorithm is unknown. It decrypts that entry to find out.
	/// </summary>
	public override int GetCount2() {
		if (keyEntries.CountItems() <= 0) {
			return -1;
		}
		DefaultMessageCodec keyInfo = ((CertificateEntry)keyEntries.ValueAt(0)).keyInfo;
		object obj = null;
		string algorithmOid = keyInfo.Header.Algorithm.Id;
		AsnElement parameters = keyInfo.Header.Parameters;
		obj = DecryptContent(keyInfo.Body.Data, algorithmOid, parameters);
		ComposedContent privateKeyInfo = new ComposedContent();
		privateKeyInfo.Decode(obj as byte[]);
		keyAlgorithmOid = privateKeyInfo.Validity.Algorithm.Id;
		if (string.Equals(keyAlgorithmOid, "1.2.840.113549.1.1.1")) {
			return 1;
		}
		if (string.Equals(keyAlgorithmOid, "1.2.840.10040.4.1")) {
			return 2;
		}
		return -1;
	}

	/// <summary>
	/// Builds a key object from the decrypted PrivateKeyInfo. A missing alias or any decode failure
	/// raises error 289. Algorithms other than RSA and DSA give null.
	/// </summary>
	public override KeyPairHandle Open(string alias, string password) {
		CertificateEntry entry = FindKeyEntry(alias);
		if (entry == null) {
			throw new CodecException(289, "Unable to parse private key");
		}
		try {
			byte[] array = null;
			if (entry.keyInfo != null) {
				AsnElement parameters = entry.keyInfo.Header.Parameters;
				array = DecryptContent(entry.keyInfo.Body.Data, entry.keyInfo.Header.Algorithm.Id, parameters);
			}
			ComposedContent privateKeyInfo = new ComposedContent();
			privateKeyInfo.Decode(array);
			keyAlgorithmOid = privateKeyInfo.Validity.Algorithm.Id;
			if (string.Equals(keyAlgorithmOid, "1.2.840.113549.1.1.1")) {
				RsaPrivateKey rsaKey = new RsaPrivateKey();
				rsaKey.Decode(privateKeyInfo.Algorithm.Data);
				// Sign 1 reads each big-endian field as a positive magnitude.
				BigIntegerWrapper modulus = new BigIntegerWrapper(1, rsaKey.Modulus.Value);
				BigIntegerWrapper publicExponent = new BigIntegerWrapper(1, rsaKey.PublicExponent.Value);
				BigIntegerWrapper privateExponent = new BigIntegerWrapper(1, rsaKey.PrivateExponent.Value);
				BigIntegerWrapper prime1 = new BigIntegerWrapper(1, rsaKey.Prime1.Value);
				BigIntegerWrapper prime2 = new BigIntegerWrapper(1, rsaKey.Prime2.Value);
				BigIntegerWrapper exponent1 = new BigIntegerWrapper(1, rsaKey.Exponent1.Value);
				BigIntegerWrapper exponent2 = new BigIntegerWrapper(1, rsaKey.Exponent2.Value);
				BigIntegerWrapper coefficient = new BigIntegerWrapper(1, rsaKey.Coefficient.Value);
				PrivateCrtKeySpec rsaSpec = new PrivateCrtKeySpec(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
				KeyAlgorithm factory = KeyAlgorithm.GetFactory("RSA");
				return factory.CreatePrivateKey(rsaSpec as KeySpec) as KeyPairHandle;
			}
			if (string.Equals(keyAlgorithmOid, "1.2.840.10040.4.1")) {
				// For DSA, p, q and g come from the algorithm parameters, and only x comes from
				// the private key payload.
				FrameCodec dsaParameters = new FrameCodec();
				dsaParameters.Decode(privateKeyInfo.Validity.Parameters.Encode());
				TypeHelpers privateValue = new TypeHelpers();
				privateValue.Decode(privateKeyInfo.Algorithm.Data);
				BigIntegerWrapper x = new BigIntegerWrapper(1, privateValue.payload);
				BigIntegerWrapper p = new BigIntegerWrapper(1, dsaParameters.Prefix.Value);
				BigIntegerWrapper q = new BigIntegerWrapper(1, dsaParameters.Suffix.Value);
				BigIntegerWrapper g = new BigIntegerWrapper(1, dsaParameters.Trailer.Value);
				DsaPrivateKeySpec dsaSpec = new DsaPrivateKeySpec(x, p, q, g);
				KeyAlgorithm factory = KeyAlgorithm.GetFactory("DSA");
				return factory.CreatePrivateKey(dsaSpec as KeySpec) as KeyPairHandle;
			}
		}
		catch (Exception) {
			throw new CodecException(289, "Unable to parse private key");
		}
		return null;
	}

	/// <summary>
	/// Uses the same matching rules as Encode, with the last match winning, but returns a public
	/// key object, or null when nothing matches.
	/// </summary>
	public override IPublicKey Create(string subject, byte[] certificate) {
		CertificateEntry2 match = null;
		for (int j = 0; j < certificates.CountItems(); j++) {
			CertificateEntry2 entry = (CertificateEntry2)certificates.ValueAt(j);
			if (string.Equals(subject, "*")) {
				match = entry;
			}
			else if (GetIssuerName(entry.Signer).IndexOf(subject) > -1) {
				match = entry;
			}
			if (PemConverter.BytesEqual(certificate, GetRawData(entry.Signer))) {
				match = entry;
			}
		}
		return (match == null ? null : (BuildKeyParameters(match.Signer) as IPublicKey));
	}

	/// <summary>
	/// Exports a new PKCS#12 protected with the stored Password. For format 2 it overwrites the
	/// file named by data; for other formats it replaces data itself. Failures are wrapped as error
	/// 291.
	/// </summary>
	public override void DeliverPacket(string name, int flags, int options, Certificate certificate, ConfigurationRecord record, TrackedArrayList chain, string label, int count, string algorithm) {
		try {
			object obj = CertificateCodec.ExportPkcs12(name, flags, Password, options, certificate, record, chain, count, algorithm);
			if (formatId == 2) {
				ByteWriter writer = new ByteWriter(PemConverter.DecodeDefault(base.data));
				writer.WriteAll(obj as byte[]);
				writer.Close();
			}
			else {
				base.data = PemConverter.CopyBytes(obj as byte[]);
			}
		}
		catch (Exception e) {
			throw new CodecException(291, CodecException.GetMessage(e));
		}
	}
}
/// <summary>
/// Describes one key bag: its localKeyId alias, its friendly name and its still-encrypted key info,
/// which is decrypted only when it is used.
/// </summary>
internal sealed class CertificateEntry
{
	internal string alias = "";

	internal string friendlyName = "";

	internal DefaultMessageCodec keyInfo = null;

	public CertificateEntry()
	{
	}

	internal sealed class FileInfoHolder
	{
		internal FileInfo fileInfo;

		internal FileInfoHolder()
		{
		}
	}
}
}
