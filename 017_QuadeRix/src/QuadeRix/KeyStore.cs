/*
 * Reads a key store and keeps the parsed key in keyObject and the parsed certificates as
 * CertificateInfo items in entries. The store can be PEM text, DER certificate bytes, an SSH
 * public key line, PPK text or XML key markup, given inline or as a file path. OpenStore drives
 * LoadStoreData, which branches on the store type and on which text matchers succeed, and hands
 * each key format to a reader class chosen by label or algorithm name. SetPassphrase must run
 * before OpenStore, because the passphrase is read only while loading and is passed into every key
 * reader. Lookup, the key getters, the PEM exporters and FindCertificates then read the same
 * entries, keyObject and publicKeyBlob, and BuildCertificateInfo also writes subject and
 * encodedKey. Operations that remove, install, import or export certificates to files throw a
 * ConnectionException with CodeAborted.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Implements IFileSession over in-memory state: one optional key object plus a list of
	/// certificate entries. The accessors further down take a parsed CertificateChoice and format
	/// one of its fields as text.
	/// </summary>
	internal class KeyStore : SessionBase, IFileSession
	{
		/// <summary>
		/// Key from the most recent key block loaded. With several PEM key blocks, each one
		/// replaces the previous. While it is set, lookups give key-based answers.
		/// </summary>
		protected internal CryptoKeyBase keyObject = null;
		/// <summary>
		/// Passed as the password argument to every key reader built during loading. SetPassphrase
		/// stores an empty string for null or "*".
		/// </summary>
		protected internal string passphrase = "";
		/// <summary>
		/// Store comment from OpenStore. LoadStoreData also passes it as the key decryption
		/// password. For a PEM block without a certificate label, a non-empty comment makes the
		/// block count as private.
		/// </summary>
		protected internal string comment = "";
		/// <summary>
		/// CertificateInfo items gathered while loading. Lookups scan them in order, so entry
		/// position decides which of several matches wins.
		/// </summary>
		protected internal ElementList entries = new ElementList ();
		/// <summary>
		/// Set by BuildCertificateInfo to the issuer name of the matched entry.
		/// </summary>
		protected internal string subject = "";
		/// <summary>
		/// Store type last passed to OpenStore.
		/// </summary>
		protected internal int keyFormat = 0;
		/// <summary>
		/// Data of the ConnectionSettings14 that BuildCertificateInfo most recently returned.
		/// </summary>
		protected internal byte[] encodedKey = SessionBase.emptyBytes;
		protected internal byte[] cachedData = SessionBase.emptyBytes;
		/// <summary>
		/// Raw public key bytes: the whole PEM block text, or the SSH key field. When this is
		/// non-empty, BuildCertificateInfo describes this key instead of any matched certificate.
		/// </summary>
		protected internal byte[] publicKeyBlob = SessionBase.emptyBytes;
		/// <summary>
		/// File path read for the file-based store types. CloseStore clears it.
		/// </summary>
		protected internal string sourceText = null;

		/// <summary>
		/// Passes a fresh object to SessionBase. All fields start empty, so lookups find nothing
		/// until OpenStore has loaded data.
		/// </summary>
		protected internal KeyStore () : base (new object())
		{
		}

		/// <summary>
		/// Normalizes the passphrase used by later OpenStore calls: NullToEmptyString turns null
		/// into empty, and "*" is turned into empty as well.
		/// </summary>
		public void SetPassphrase (string value)
		{
			value = EncodingHelper.NullToEmptyString (value);
			if (TextHelper2.Matches<string, string> (value, "*", 985, 1006)) {
				value = "";
			}
			passphrase = value;
		}

		/// <summary>
		/// Records the comment and the type before parsing, because LoadStoreData reads comment.
		/// Nothing clears entries, keyObject or publicKeyBlob first, so a second call on the same
		/// instance adds to the earlier entries.
		/// </summary>
		public virtual void OpenStore (int storeType, byte[] storeData, string storeComment)
		{
			comment = storeComment;
			keyFormat = storeType;
			LoadStoreData (storeType, storeData);
		}

		/// <summary>
		/// Only forgets the source path; entries, keyObject and publicKeyBlob stay loaded.
		/// </summary>
		public virtual void CloseStore ()
		{
			sourceText = null;
		}

		/// <summary>
		/// Parses store data by type. Types 6, 8, 13, 14 and 16 treat the bytes as a file path; 7,
		/// 9, 10, 15 and 17 carry the content itself. PEM blocks are tried first for every type,
		/// and only when none match does the type pick the DER certificate, SSH line, PPK or XML
		/// parser. Types 6 and 7 have no such fallback, so non-PEM data for them ends in the "could
		/// not read store data" exception.
		/// </summary>
		private void LoadStoreData (int storeType, byte[] data)
		{
			string text = EncodingHelper.DecodeBytesToText (data);
			bool isFile = storeType == 6 || storeType == 8 || storeType == 13 || storeType == 14 || storeType == 16;
			// For file types, the decoded text is taken as a path and remembered in sourceText.
			// The text is then replaced by the file contents read through ReadFileBytes.
			if (isFile) {
				sourceText = text;
				data = CryptoKeyCodec.ReadFileBytes (text);
				text = EncodingHelper.DecodeBytesToText (data);
			}
			// Empty content returns quietly, leaving keyObject and entries untouched, so no
			// fallback certificate is generated either.
			if (EncodingHelper.IsNullOrEmpty (text)) {
				return;
			}
			// Entry count before parsing. It is compared at the end to tell whether this load
			// produced any certificate.
			int countBefore = entries.GetCount ();
			MatchEnumerator match = CryptoKeyCodec.PemBlockMatcher.b (text);
			// When IsFinished reports a first PEM match, each block is processed in turn via
			// MoveNext. Certificate blocks accumulate in entries; key blocks overwrite keyObject.
			if (match.IsFinished ()) {
				do {
					// Group 0 is the whole block, 3 a certificate label, 5 a key label, 7 the
					// visibility word, 8 the headers and 9 the body.
					string block = match.GetGroupValue (0);
					string certificateLabel = match.GetGroupValue (3);
					string keyLabel = match.GetGroupValue (5);
					string keyVisibility = match.GetGroupValue (7);
					string headers = match.GetGroupValue (8);
					string body = match.GetGroupValue (9);
					// A block without a certificate label is treated as a bare key. Store types 6
					// to 9 reject it. SSH types 10 and 13 get a key label of "SSH2 " plus the
					// visibility word, which steers ReadKeyBytes into an SSH2 branch.
					if (certificateLabel == null || EncodeStream.GetStringLength<string> (certificateLabel, 597, 610) == 0) {
						switch (storeType) {
						case 6:
						case 7:
						case 8:
						case 9:
							throw new ConnectionException (271, "Cannot open certificate store: public key encoding method is unknown.");
						case 10:
						case 13:
							keyLabel = PathAndCryptoSupport.JoinPaths<string, string> ("SSH2 ", keyVisibility, 685, 650);
							break;
						}
						// The visibility word is then replaced: a non-empty comment (the key
						// password) makes the block PRIVATE, and an empty one makes it PUBLIC.
						if (comment != null && EncodeStream.GetStringLength<string> (comment, 62, 9) > 0) {
							keyVisibility = "PRIVATE";
						} else {
							keyVisibility = "PUBLIC";
						}
					}
					// CERTIFICATE blocks are decoded from the body and named by their issuer.
					// Every other block goes to ReadPemKey.
					if (certificateLabel != null && EncodingHelper.EqualsIgnoreCaseText (certificateLabel, "CERTIFICATE")) {
						CertificateInfo info = new CertificateInfo ();
						// The body goes through EncodeDefault and EnsureLeadingZero before the DER
						// decode.
						info.Certificate = ParseCertificate (CryptoKeyCodec.EnsureLeadingZero (EncodingHelper.EncodeDefault (body)));
						info.Name = GetIssuerName (info.Certificate);
						SessionHandler.CollectState<ArrayList, object> (entries, info, 18, 119);
					} else {
						// For public blocks, the whole PEM block text, not just the body, is kept
						// in publicKeyBlob. BuildCertificateInfo later fingerprints it.
						if (EncodingHelper.EqualsIgnoreCaseText (keyVisibility, "PUBLIC")) {
							publicKeyBlob = EncodingHelper.EncodeDefault (block);
						}
						// The comment goes in as the keyPassword argument, and the passphrase as
						// the reader password.
						keyObject = ReadPemKey (body, comment, headers, keyVisibility, keyLabel, passphrase);
					}
				} while (match.MoveNext ());
			} else if (storeType == 8 || storeType == 9) {
				// Non-PEM data for types 8 and 9 is decoded as one DER certificate. A
				// ConnectionException from decoding is rethrown wrapped, with code 271.
				try {
					CertificateInfo info = new CertificateInfo ();
					info.Certificate = ParseCertificate (CryptoKeyCodec.EnsureLeadingZero (data));
					info.Name = GetIssuerName (info.Certificate);
					SessionHandler.CollectState<ArrayList, object> (entries, info, 364, 265);
				} catch (ConnectionException ex) {
					throw new ConnectionException (ex, 271, "Invalid certificate.");
				}
			} else if (storeType == 13 || storeType == 10) {
				// For SSH types, a line matching SshKeyMatcher contributes group 2 as the key
				// bytes; otherwise the raw data is used as is. Either way those bytes become
				// publicKeyBlob and are parsed with the SSH2 PUBLIC label, with empty key password
				// and headers.
				match = CryptoKeyCodec.SshKeyMatcher.b (text);
				if (match.IsFinished ()) {
					text = match.GetGroupValue (2);
					data = EncodingHelper.EncodeDefault (text);
				}
				publicKeyBlob = data;
				keyObject = ReadKeyBytes (data, "", "", "PUBLIC", "SSH2 PUBLIC", passphrase);
			} else if (storeType == 14 || storeType == 15) {
				// PPK text must match PuttyKeyMatcher. Any other text for types 14 and 15 throws.
				match = CryptoKeyCodec.PuttyKeyMatcher.b (text);
				if (match.IsFinished ()) {
					keyObject = ReadPuttyKey (match, comment, passphrase);
				} else {
					throw new ConnectionException (271, "Cannot open certificate store: PPK encoding method is unknown.");
				}
			} else if (storeType == 16 || storeType == 17) {
				// XML is parsed only if it contains one of the three element names that
				// ReadXmlKeys acts on. Certificates go straight into entries; keys go into a local
				// list, and the first of them becomes keyObject.
				if (ConnectionHandlerBase2.FindTextIndex<string, string> (text, "DSAKeyValue", 1009, 921) >= 0 || ConnectionHandlerBase2.FindTextIndex<string, string> (text, "RSAKeyValue", 537, 625) >= 0 || ConnectionHandlerBase2.FindTextIndex<string, string> (text, "X509Data", 31, 119) >= 0) {
					XmlParser parser = new XmlParser (null, new object ());
					parser.SetBuildDom (true);
					parser.AppendXPath (text);
					ElementList keys = new ElementList ();
					ReadXmlKeys (parser.rootNode, passphrase, entries, keys);
					// Throws when the walk found neither a certificate nor a key.
					if (entries.GetCount () <= 0 && keys.GetCount () <= 0) {
						throw new ConnectionException (271, "Cannot open certificate store: XML encoding method is unknown.");
					}
					if (keys.GetCount () > 0) {
						keyObject = (CryptoKeyBase)keys.GetItem (0);
					}
				} else {
					throw new ConnectionException (271, "Cannot open certificate store: XML encoding method is unknown.");
				}
			} else {
				throw new ConnectionException (271, "Cannot open certificate store: could not read store data.");
			}
			// This load added no certificate but produced a key whose native part is set. A
			// certificate is generated from that key and added as enabled, so certificate-based
			// lookups still find an entry. A key without a native part gets no generated entry.
			if (entries.GetCount () == countBefore && keyObject != null && keyObject.GetNativeKey () != null) {
				CertificateInfo info = new CertificateInfo ();
				info.Certificate = CreateCertificateFromKey (keyObject);
				info.Name = GetIssuerName (info.Certificate);
				info.IsEnabled = true;
				entries.Add (info);
			}
		}

		/// <summary>
		/// Builds a certificate for a key that came without one. Key type 2 takes the DSA path and
		/// any other value the RSA path. Each path combines the native key, cast to private-key
		/// parts, with the provider key, cast to public-key parts.
		/// </summary>
		private static CertificateChoice CreateCertificateFromKey (CryptoKeyBase key)
		{
			CertificateChoice choice = new CertificateChoice ();
			object parameters;
			if (key.GetKeyTypeValue () == 2) {
				parameters = CryptoKeyCodec.BuildDsaParameters ((IDsaPrivateKeyParts)key.GetNativeKey (), (IDsaPublicKeyParts)key.GetProviderKey ());
			} else {
				parameters = CryptoKeyCodec.BuildRsaParameters ((IRsaPrivateKeyParts)key.GetNativeKey (), (IRsaPublicKeyParts)key.GetProviderKey ());
			}
			try {
				// The subject is "CN=pem_key_" joined with GetDefaultText, and SHA1 is named as
				// the hash. A CryptographicException is rethrown as a ConnectionException.
				choice.Certificate = CryptoKeyCodec.BuildPkcs8Info (parameters, PathAndCryptoSupport.JoinPaths<string, string> ("CN=pem_key_", EncodingHelper.GetDefaultText (), 595, 628), 1, 365, null, null, "SHA1");
			} catch (CryptographicException ex) {
				throw new ConnectionException (ex);
			}
			return choice;
		}

		/// <summary>
		/// Decodes DER bytes into a CertificateChoice through DecodeExact. Decoding errors
		/// propagate to the caller; the binary certificate branch of LoadStoreData turns a
		/// ConnectionException into "Invalid certificate".
		/// </summary>
		private static CertificateChoice ParseCertificate (byte[] data)
		{
			CertificateChoice choice = new CertificateChoice ();
			choice.DecodeExact (data);
			return choice;
		}

		/// <summary>
		/// Walks the XML tree depth first. An X509Data node yields a certificate from the base64
		/// text of its X509Certificate child, if there is one. RSAKeyValue and DSAKeyValue nodes
		/// each yield one key reader. Recursion continues only through nodes that are none of these
		/// three, so nested matches inside them are never visited.
		/// </summary>
		private static void ReadXmlKeys (XmlNode node, string password, ElementList certificates, ElementList keys)
		{
			if (node == null) {
				return;
			}
			if (node.MatchesName ("X509Data")) {
				XmlNode certificateNode = node.FindChild ("X509Certificate");
				if (certificateNode != null) {
					CertificateInfo info = new CertificateInfo ();
					// The certificate text is base64-decoded, and the entry is named by its
					// issuer, as PEM entries are.
					info.Certificate = ParseCertificate (EncodingHelper.DecodeBase64ToBytes (certificateNode.GetTextContent ()));
					info.Name = GetIssuerName (info.Certificate);
					SessionHandler.CollectState<ArrayList, object> (certificates, info, 479, 442);
				}
			} else if (node.MatchesName ("RSAKeyValue")) {
				RSAParameters rsaParameters = default (RSAParameters);
				// Each known child name fills the matching RSAParameters field from base64 text.
				// Unknown children are ignored and absent ones stay null, so a public-only
				// RSAKeyValue fills just Modulus and Exponent.
				for (int i = 0; i < node.GetChildTotal (); i++) {
					XmlNode child = node.GetChildAt (i);
					if (child.MatchesName ("Modulus")) {
						rsaParameters.Modulus = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("Exponent")) {
						rsaParameters.Exponent = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("D")) {
						rsaParameters.D = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("P")) {
						rsaParameters.P = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("Q")) {
						rsaParameters.Q = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("DP")) {
						rsaParameters.DP = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("DQ")) {
						rsaParameters.DQ = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("InverseQ")) {
						rsaParameters.InverseQ = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					}
				}
				SessionHandler.CollectState<ArrayList, object> (keys, new RsaParametersKeyReader (rsaParameters, password), 660, 753);
			} else if (node.MatchesName ("DSAKeyValue")) {
				DSAParameters dsaParameters = default (DSAParameters);
				// Same pattern for DSA with P, Q, G, Y and X. Other DSAParameters fields, such as
				// Seed and Counter, stay at their defaults.
				for (int i = 0; i < node.GetChildTotal (); i++) {
					XmlNode child = node.GetChildAt (i);
					if (child.MatchesName ("P")) {
						dsaParameters.P = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("Q")) {
						dsaParameters.Q = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("G")) {
						dsaParameters.G = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("Y")) {
						dsaParameters.Y = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					} else if (child.MatchesName ("X")) {
						dsaParameters.X = EncodingHelper.DecodeBase64ToBytes (child.GetTextContent ());
					}
				}
				SessionHandler.CollectState<ArrayList, object> (keys, new DsaParametersKeyReader (dsaParameters, password), 964, 929);
			} else {
				for (int i = 0; i < node.GetChildTotal (); i++) {
					ReadXmlKeys (node.GetChildAt (i), password, certificates, keys);
				}
			}
		}

		/// <summary>
		/// Builds a key from the PPK match groups: group 3 names the encryption, 6 holds the public
		/// blob and 8 the private blob. The private blob is decrypted with keyPassword through
		/// DecryptAesPayload before the public blob is read at all.
		/// </summary>
		private static CryptoKeyBase ReadPuttyKey (MatchEnumerator match, string keyPassword, string password)
		{
			string encryption = match.GetGroupValue (3);
			string publicPart = match.GetGroupValue (6);
			string privatePart = match.GetGroupValue (8);
			PacketBuffer2 privateBuffer = new PacketBuffer2 (CryptoKeyCodec.DecryptAesPayload (CryptoKeyCodec.EnsureLeadingZero (EncodingHelper.EncodeDefault (privatePart)), keyPassword, encryption));
			PacketBuffer2 publicBuffer = new PacketBuffer2 (CryptoKeyCodec.EnsureLeadingZero (EncodingHelper.EncodeDefault (publicPart)));
			string algorithm = "";
			try {
				// The public blob starts with an SSH-style algorithm string. A blob that is too
				// short or malformed fails here and is rethrown with code 271 and an encoding
				// hint. Only ssh-rsa and ssh-dss are accepted after that.
				algorithm = publicBuffer.ReadStringValue ();
			} catch (ConnectionException ex) {
				throw new ConnectionException (ex, 271, "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.");
			}
			if (EncodingHelper.EqualsIgnoreCaseText (algorithm, "ssh-rsa")) {
				return new RsaPrimeKeyReader (publicBuffer, privateBuffer, password);
			}
			if (EncodingHelper.EqualsIgnoreCaseText (algorithm, "ssh-dss")) {
				return new DsaPrivateKeyReader (publicBuffer, privateBuffer, password);
			}
			throw new ConnectionException (271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
		}

		/// <summary>
		/// Converts the PEM body text to bytes with EncodeDefault and defers to ReadKeyBytes.
		/// </summary>
		private static CryptoKeyBase ReadPemKey (string body, string keyPassword, string headers, string visibility, string label, string password)
		{
			return ReadKeyBytes (EncodingHelper.EncodeDefault (body), keyPassword, headers, visibility, label, password);
		}

		/// <summary>
		/// Chooses a key reader from the label and visibility after scanning any PEM headers for
		/// DEK-Info. Every path that finds no reader ends in the "private key format is unknown"
		/// exception, including public labels this method does not know.
		/// </summary>
		private static CryptoKeyBase ReadKeyBytes (byte[] data, string keyPassword, string headers, string visibility, string label, string password)
		{
			byte[] iv = null;
			string cipherName = null;
			bool isPrivate = visibility != null && EncodingHelper.EqualsIgnoreCaseText (visibility, "PRIVATE");
			CryptoKeyBase key = null;
			// Headers are scanned only when present. DEK-Info is the only header used; other names
			// and empty values are skipped.
			if (headers != null && EncodeStream.GetStringLength<string> (headers, 930, 917) > 0) {
				MatchEnumerator header = CryptoKeyCodec.PemHeaderMatcher.b (headers);
				if (header.IsFinished ()) {
					do {
						string name = header.GetGroupValue (1);
						string value = header.GetGroupValue (2);
						if (value != null && EncodeStream.GetStringLength<string> (value, 398, 441) > 0) {
							value = EnumParser.TrimText<string> (value, 798, 788);
							if (EncodingHelper.EqualsIgnoreCaseText (name, "DEK-Info")) {
								// DEK-Info has the form cipher,IV. For a value like
								// "DES-EDE3-CBC,0011223344556677", cipherName becomes
								// "DES-EDE3-CBC", and the second part goes to TransformWithKey to
								// produce iv.
								string[] parts = EncodingHelper.SplitTextSimple (value, ",", true);
								cipherName = parts[0];
								iv = EncodingHelper.TransformWithKey (8, EncodingHelper.EncodeDefault (parts[1]));
							}
						}
					} while (header.MoveNext ());
				}
			}
			// Every branch below works on the result of EnsureLeadingZero, not on the raw body
			// bytes.
			data = CryptoKeyCodec.EnsureLeadingZero (data);
			// For SSH2 encrypted private keys, the first int must equal a fixed constant, or the
			// label is reported as having an invalid header. The next int is skipped, then the key
			// type string, the cipher name and a framed payload are read, in that order.
			if (EncodingHelper.EqualsIgnoreCaseText (label, "SSH2 ENCRYPTED PRIVATE")) {
				PacketBuffer2 buffer = new PacketBuffer2 (data);
				if (buffer.ReadInt32 () != 1064303083) {
					throw new ConnectionException (271, QuadeRix.TransferPump.ReplaceText<string, string, string> ("Cannot open certificate store: invalid header in \"", label, "\" data.", '\u0201', '\u020A'));
				}
				buffer.ReadInt32 ();
				string keyType = buffer.ReadStringValue ();
				cipherName = buffer.ReadStringValue ();
				data = buffer.ReadFrame ();
				// The payload goes through EncryptPkcs8Bytes with the key password and the cipher
				// name from the blob, with no IV and the final flag true. The key type, after
				// EncodeValue, is compared with the two type strings; any other type leaves key
				// null, so the method throws below.
				data = CryptoKeyCodec.EncryptPkcs8Bytes (data, keyPassword, cipherName, null, true);
				keyType = TransferEventsBase.EncodeValue<string> (keyType, 'l', 119);
				if (TextHelper2.Matches<string, string> (keyType, "if-modn{sign{rsa", 658, 682)) {
					key = new RsaTokenKeyReader (data, password);
				} else if (TextHelper2.Matches<string, string> (keyType, "dl-modp{sign{dsa", 15, 55)) {
					key = new DsaTokenKeyReader (data, password);
				}
			} else if (EncodingHelper.EqualsIgnoreCaseText (label, "SSH2 PUBLIC")) {
				// SSH2 PUBLIC data begins with the algorithm string. The same buffer, now past
				// that string, is handed to the RSA or DSA reader.
				PacketBuffer2 buffer = new PacketBuffer2 (data);
				string algorithm = "";
				try {
					algorithm = buffer.ReadStringValue ();
				} catch (ConnectionException ex) {
					throw new ConnectionException (ex, 271, "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.");
				}
				if (EncodingHelper.EqualsIgnoreCaseText (algorithm, "ssh-rsa")) {
					key = new RsaPublicKeyReader (buffer, password);
				} else if (EncodingHelper.EqualsIgnoreCaseText (algorithm, "ssh-dss")) {
					key = new DsaPublicKeyReader (buffer, password);
				} else {
					throw new ConnectionException (271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
				}
			} else if (isPrivate) {
				// Private keys that have no DEK-Info and are labelled PRIVATE or ENCRYPTED PRIVATE
				// are read as PKCS#8, decrypted only for the ENCRYPTED label. Any other private
				// label, or any key with DEK-Info, first goes through EncryptPkcs8Bytes with the
				// header cipher and IV. An RSA or DSA reader is then chosen by label.
				if (cipherName == null && iv == null && (EncodingHelper.EqualsIgnoreCaseText (label, "ENCRYPTED PRIVATE") || EncodingHelper.EqualsIgnoreCaseText (label, "PRIVATE"))) {
					key = ReadPkcs8Key (data, false, EncodingHelper.EqualsIgnoreCaseText (label, "ENCRYPTED PRIVATE"), keyPassword, password);
				} else {
					data = CryptoKeyCodec.EncryptPkcs8Bytes (data, keyPassword, cipherName, iv, false);
					if (EncodingHelper.EqualsIgnoreCaseText (label, "RSA PRIVATE")) {
						key = new EncryptedRsaKeyReader (data, password);
					} else if (EncodingHelper.EqualsIgnoreCaseText (label, "DSA PRIVATE")) {
						key = new DsaDerKeyReader (data, password);
					}
				}
			} else {
				// RSA PUBLIC and DSA PUBLIC labels go straight to their readers. A bare PUBLIC
				// label is handed to ReadPublicKeyInfo, which reads the algorithm from the data.
				if (EncodingHelper.EqualsIgnoreCaseText (label, "RSA PUBLIC")) {
					key = new RsaPkcs8KeyReader (data, password);
				} else if (EncodingHelper.EqualsIgnoreCaseText (label, "DSA PUBLIC")) {
					key = new DsaDerAltKeyReader (data, password);
				} else if (EncodingHelper.EqualsIgnoreCaseText (label, "PUBLIC")) {
					key = ReadPublicKeyInfo (data, password);
				}
			}
			if (key == null) {
				throw new ConnectionException (271, "Cannot open certificate store: the private key format is unknown.");
			}
			return key;
		}

		/// <summary>
		/// Reads a PKCS#8 private key, decrypting it first when isEncrypted is set. A
		/// ConnectionException passes through unchanged. Any other exception, such as a BER read on
		/// a short or malformed structure, becomes a code 271 error prefixed "Failed to decode
		/// PKCS8 private key".
		/// </summary>
		private static CryptoKeyBase ReadPkcs8Key (byte[] data, bool isBase64, bool isEncrypted, string keyPassword, string password)
		{
			CryptoKeyBase key = null;
			try {
				if (isBase64) {
					data = CryptoKeyCodec.EnsureLeadingZero (data);
				}
				if (isEncrypted) {
					// The indices follow the encrypted PKCS#8 layout. Under element 0, item 1 is
					// the encrypted data, and item 0 is the algorithm identifier whose OID names
					// the scheme. In its parameters, item 0 holds the key derivation OID followed
					// by salt and iteration count, and item 1 holds the cipher OID followed by its
					// IV.
					BerCodec envelope = new BerCodec (data);
					data = envelope.ReadNestedAt (0).ReadBytesAt (1);
					string scheme = envelope.ReadNestedAt (0).ReadNestedAt (0).ReadObjectIdString ();
					string keyDerivation = envelope.ReadNestedAt (0).ReadNestedAt (0).ReadNestedAt (1).ReadNestedAt (0).ReadObjectIdString ();
					BerCodec derivationParameters = envelope.ReadNestedAt (0).ReadNestedAt (0).ReadNestedAt (1).ReadNestedAt (0).ReadNestedAt (1);
					byte[] salt = derivationParameters.ReadBytes ();
					int iterations = derivationParameters.ReadInteger ();
					BerCodec cipherParameters = envelope.ReadNestedAt (0).ReadNestedAt (0).ReadNestedAt (1).ReadNestedAt (1);
					string cipher = cipherParameters.ReadObjectIdString ();
					byte[] cipherIv = cipherParameters.ReadBytes ();
					// Only PBES2 (1.2.840.113549.1.5.13) with PBKDF2 (1.2.840.113549.1.5.12) is
					// accepted, and then only the DES-EDE3-CBC cipher OID 1.2.840.113549.3.7. The
					// OID is then replaced by the cipher name, which EncryptOrDecryptPkcs8 takes.
					if (!(TextHelper2.Matches<string, string> (keyDerivation, "1.2.840.113549.1.5.12", 365, 346) && TextHelper2.Matches<string, string> (scheme, "1.2.840.113549.1.5.13", 489, 478))) {
						throw new ConnectionException (271, "Failed to decode PKCS8 private key: we only support pkcs5PBKDF2 & pkcs5PBES2.");
					}
					if (!TextHelper2.Matches<string, string> (cipher, "1.2.840.113549.3.7", 77, 122)) {
						throw new ConnectionException (271, "Failed to decode PKCS8 private key: we only support DES-EDE3-CBC encryption schema.");
					}
					cipher = "DES-EDE3-CBC";
					// Passes keyPassword, salt, "hmacsha1", the iteration count and the IV from
					// the parameters to EncryptOrDecryptPkcs8, and the decoded private key data
					// replaces data.
					data = CryptoKeyCodec.EncryptOrDecryptPkcs8 (data, keyPassword, cipher, salt, false, "hmacsha1", iterations, cipherIv);
				}
				// The resulting private key info carries the algorithm OID in element 1, after the
				// version. 1.2.840.113549.1.1.1 (rsaEncryption) selects the RSA reader, and
				// 1.2.840.10040.4.1 (id-dsa) selects the DSA reader. The whole structure is handed
				// to the reader.
				BerCodec reader = new BerCodec (data);
				reader.TruncateToValue ();
				string algorithm = reader.ReadNestedAt (1).ReadObjectIdString ();
				if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.113549.1.1.1", 402, 421)) {
					key = new EncryptedRsaKeyReader (data, password);
				} else if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.10040.4.1", 672, 663)) {
					key = new DsaDerKeyReader (data, password);
				} else {
					throw new ConnectionException (271, PathAndCryptoSupport.JoinPaths<string, string> ("Cannot open certificate store: unknown algorithm OID: ", algorithm, 436, 403));
				}
			} catch (ConnectionException) {
				throw;
			} catch (Exception ex) {
				throw new ConnectionException (271, "Failed to decode PKCS8 private key: " + ConnectionException.GetExceptionText (ex));
			}
			return key;
		}

		/// <summary>
		/// Same dispatch for a subject public key info, but the OID is read from element 0, because
		/// there is no leading version. Unknown OIDs and any non-ConnectionException failure become
		/// code 271 errors.
		/// </summary>
		private static CryptoKeyBase ReadPublicKeyInfo (byte[] data, string password)
		{
			CryptoKeyBase key = null;
			try {
				BerCodec reader = new BerCodec (data);
				reader.TruncateToValue ();
				string algorithm = reader.ReadNestedAt (0).ReadObjectIdString ();
				if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.113549.1.1.1", 446, 393)) {
					key = new RsaPkcs8KeyReader (data, password);
				} else if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.10040.4.1", 393, 446)) {
					key = new DsaDerAltKeyReader (data, password);
				} else {
					throw new ConnectionException (271, PathAndCryptoSupport.JoinPaths<string, string> ("Cannot open certificate store: unknown algorithm OID: ", algorithm, 220, 251));
				}
			} catch (ConnectionException) {
				throw;
			} catch (Exception ex) {
				throw new ConnectionException (271, "Failed to decode public key: " + ConnectionException.GetExceptionText (ex));
			}
			return key;
		}

		/// <summary>
		/// Finds a certificate by subject and serial. If either one is empty, BuildCertificateInfo
		/// falls back to its issuer search with an empty issuer name and no bytes.
		/// </summary>
		public virtual ConnectionSettings14 Lookup (string subjectName, string serialNumber)
		{
			return BuildCertificateInfo (subjectName, serialNumber, "", null);
		}

		/// <summary>
		/// Finds a certificate by issuer name or by its encoded bytes. Subject and serial are left
		/// empty so that the issuer search is used.
		/// </summary>
		public virtual ConnectionSettings14 Lookup (string issuerName, byte[] certificateBytes)
		{
			return BuildCertificateInfo ("", "", issuerName, certificateBytes);
		}

		/// <summary>
		/// Picks an entry and fills a ConnectionSettings14 describing either the loaded public key
		/// or the matched certificate. With both subject and serial given, the last entry whose
		/// subject and trimmed serial both match wins. Otherwise, an issuer of "*", a
		/// case-insensitive issuer match or equal certificate bytes stop the scan at once. A
		/// substring match on the EncodeValue forms is kept only when nothing matched earlier, and
		/// a later stopping match can still replace it.
		/// </summary>
		protected internal virtual ConnectionSettings14 BuildCertificateInfo (string subjectName, string serialNumber, string issuerName, byte[] certificateBytes)
		{
			CertificateInfo match = null;
			for (int i = 0; i < entries.GetCount (); i++) {
				CertificateInfo entry = (CertificateInfo)entries.GetItem (i);
				if (EncodeStream.GetStringLength<string> (subjectName, 646, 689) > 0 && EncodeStream.GetStringLength<string> (serialNumber, 998, 977) > 0) {
					string entrySubject = GetSubjectName (entry.Certificate);
					string entrySerial = GetSerialNumber (entry.Certificate);
					if (TextHelper2.Matches<string, string> (entrySubject, subjectName, 436, 387) && TextHelper2.Matches<string, string> (EnumParser.TrimText<string> (entrySerial, 1010, 1019), EnumParser.TrimText<string> (serialNumber, 969, 960), 527, 568)) {
						match = entry;
					}
				} else {
					string entryIssuer = GetIssuerName (entry.Certificate);
					if (TextHelper2.Matches<string, string> (issuerName, "*", 210, 229)) {
						match = entry;
						break;
					}
					if (EncodingHelper.EqualsIgnoreCaseText (entryIssuer, issuerName)) {
						match = entry;
						break;
					}
					if (match == null && ConnectionHandlerBase2.FindTextIndex<string, string> (TransferEventsBase.EncodeValue<string> (entryIssuer, '\u01DE', 453), TransferEventsBase.EncodeValue<string> (issuerName, '\u02F3', 744), 598, 574) > -1) {
						match = entry;
					}
					if (EncodingHelper.BytesEqual (certificateBytes, GetPublicKeyBytes (entry.Certificate))) {
						match = entry;
						break;
					}
				}
			}
			ConnectionSettings14 info = new ConnectionSettings14 ();
			// A non-empty publicKeyBlob wins over any matched certificate. The result then
			// describes the key, with the note set from the key type: 1 gives RSA_RSA and 2 gives
			// X957_DSA.
			if (publicKeyBlob != null && publicKeyBlob.Length > 0) {
				info.SetData (publicKeyBlob);
				if (keyObject.GetKeyTypeValue () == 1) {
					info.SetNote ("RSA_RSA");
				} else if (keyObject.GetKeyTypeValue () == 2) {
					info.SetNote ("X957_DSA");
				}
				byte[] keyBytes;
				// The fingerprints cover different bytes depending on the blob. If it still parses
				// as PEM, DecryptPrivateKeyBlob extracts the key bytes; otherwise
				// EnsureLeadingZero converts it. The MD5, SHA1 and SHA256 hex digests go into
				// Password, Domain and Hint.
				MatchEnumerator pem = CryptoKeyCodec.PemBlockMatcher.b (EncodingHelper.DecodePlatformText (publicKeyBlob));
				if (pem.IsFinished ()) {
					keyBytes = CryptoKeyCodec.DecryptPrivateKeyBlob (publicKeyBlob);
				} else {
					keyBytes = CryptoKeyCodec.EnsureLeadingZero (publicKeyBlob);
				}
				info.SetPassword (CryptoKeyCodec.ComputeHashHex ("MD5", keyBytes));
				info.SetDomain (CryptoKeyCodec.ComputeHashHex ("SHA1", keyBytes));
				info.SetHint (CryptoKeyCodec.ComputeHashHex ("SHA256", keyBytes));
				if (keyObject != null) {
					info.SetSequence (keyObject.GetKeySize ());
				}
			} else if (match != null) {
				// For a matched certificate, the fields come from the accessors below. The three
				// hex digests here are computed over the full certificate encoding returned by
				// GetPublicKeyBytes.
				subject = GetIssuerName (match.Certificate);
				byte[] certificateData = GetPublicKeyBytes (match.Certificate);
				info.SetData (certificateData);
				info.SetLabel (GetNotBefore (match.Certificate));
				info.SetUserName (GetNotAfter (match.Certificate));
				info.SetItems (GetAttributes (match.Certificate));
				info.SetTitle (GetSubjectName (match.Certificate));
				info.SetOwner (match.Name);
				info.SetNote (GetSignatureAlgorithmName (match.Certificate));
				info.SetSequence (GetKeySize (match.Certificate));
				info.SetHost (GetSerialNumber (match.Certificate));
				info.SetPath (GetHashAlgorithm (match.Certificate));
				info.SetUser (subject);
				info.SetPassword (CryptoKeyCodec.ComputeHashHex ("MD5", certificateData));
				info.SetDomain (CryptoKeyCodec.ComputeHashHex ("SHA1", certificateData));
				info.SetHint (CryptoKeyCodec.ComputeHashHex ("SHA256", certificateData));
				info.SetTag (GetVersion (match.Certificate));
				info.SetKey (match.Label);
				info.SetEnabled (match.IsEnabled);
			} else if (keyObject == null) {
				throw new ConnectionException (272, "Cannot find specified certificate.");
			}
			// encodedKey keeps the data of the result just built.
			encodedKey = info.GetData ();
			return info;
		}

		/// <summary>
		/// Removing certificates is not supported; the call throws with CodeAborted.
		/// </summary>
		public virtual void RemoveCertificate (string name)
		{
			throw new ConnectionException (CodeAborted, "Not implemented.");
		}

		/// <summary>
		/// Returns the encoding of the whole certificate through CopyBytes. Callers wrap it as
		/// CERTIFICATE PEM or compare caller bytes against it, so a lookup by bytes needs exactly
		/// this encoding.
		/// </summary>
		protected internal byte[] GetPublicKeyBytes (CertificateChoice choice)
		{
			return EncodingHelper.CopyBytes (choice.Encode ());
		}

		protected internal string GetNotBefore (CertificateChoice choice)
		{
			// Parses the stored time using its ASN.1 tag, which tells the UTC and generalized time
			// forms apart. The result is formatted as dd-MMM-yyyy HH:mm:ss through
			// FormatNumericOffset.
			DateTime notBefore = CryptoKeyCodec.ParseAsn1Time (((BerElement)choice.Certificate.SignedData.U.H).tag, choice.Certificate.SignedData.U.H.Value);
			return DateTimeHelper.FormatNumericOffset (notBefore, "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal string GetNotAfter (CertificateChoice choice)
		{
			// Same steps as GetNotBefore, applied to the other time field.
			DateTime notAfter = CryptoKeyCodec.ParseAsn1Time (((BerElement)choice.Certificate.SignedData.U.y).tag, choice.Certificate.SignedData.U.y.Value);
			return DateTimeHelper.FormatNumericOffset (notAfter, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Returns an empty list when the extensions flag is false. Otherwise each extension
		/// becomes a BinaryPayload of its OID, its value bytes and a critical flag. The flag is
		/// true only when a critical value is present and its first byte is non-zero.
		/// </summary>
		protected internal ElementList GetAttributes (CertificateChoice choice)
		{
			ElementList attributes = new ElementList ();
			if (choice.Certificate.SignedData.A.u) {
				Extensions extensions = new Extensions ();
				extensions.DecodeExact (choice.Certificate.SignedData.A.i);
				for (int i = 0; i < extensions.GetChildCount (); i++) {
					Extension extension = (Extension)extensions.GetChild (i);
					SessionHandler.CollectState<ArrayList, object> (attributes, new BinaryPayload (extension.Identifier.b, extension.Value.i, extension.Critical.o () && extension.Critical.i[0] != 0), 870, 771);
				}
			}
			return attributes;
		}

		/// <summary>
		/// Builds a distinguished name string in which each attribute of each RDN adds type=value,
		/// separated by ", " after the first. Tag 30 values (BMPString) are decoded as UTF-16BE,
		/// other tags with DecodeBytesToText. A value containing a comma is passed to ReplaceText
		/// with a double quote on each side, and an OID with a known short name is replaced by that
		/// name.
		/// </summary>
		protected internal string GetSubjectName (CertificateChoice choice)
		{
			ElementList names = (ElementList)choice.Certificate.SignedData.q.q.k;
			string result = "";
			for (int i = 0; i < names.GetCount (); i++) {
				RdnSequenceCodec rdn = (RdnSequenceCodec)names.GetItem (i);
				ElementList parts = (ElementList)rdn.k;
				for (int j = 0; j < parts.GetCount (); j++) {
					AlgorithmEnvelopeCodec part = (AlgorithmEnvelopeCodec)parts.GetItem (j);
					string type = part.IdentifierCodec.b;
					string value;
					if (part.ContentCodec.q == 30) {
						value = EncodingHelper.DecodeWithCharset (part.ContentCodec.i, "UTF-16BE");
					} else {
						value = EncodingHelper.DecodeBytesToText (part.ContentCodec.i);
					}
					if (ConnectionHandlerBase2.FindTextIndex<string, string> (value, ",", 771, 875) >= 0) {
						value = QuadeRix.TransferPump.ReplaceText<string, string, string> ("\"", value, "\"", '\u03F5', '\u03FE');
					}
					if (CryptoKeyCodec.LookupOidName (type) != null) {
						type = CryptoKeyCodec.LookupOidName (type);
					}
					result = MelmeTro.ScpportOps.DownloadFile.JoinStrings (new string[] { result, EncodeStream.GetStringLength<string> (result, 138, 189) > 0 ? ", " : "", type, "=", value }, 672, 671);
				}
			}
			return result;
		}

		protected internal static string GetPublicKeyPem (CertificateChoice choice)
		{
			// Wraps the key bytes with an RSA PUBLIC KEY or DSA PUBLIC KEY label, chosen by the
			// algorithm OID. For any other OID, the raw bytes are returned as text without a
			// label.
			byte[] keyBytes = choice.Certificate.SignedData.s.b ();
			string algorithm = choice.Certificate.SignedData.s.R.i.b;
			if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.113549.1.1.1", 312, 271)) {
				keyBytes = EncodingHelper.WrapWithLabel (keyBytes, "RSA PUBLIC KEY");
			} else if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.10040.4.1", 927, 936)) {
				keyBytes = EncodingHelper.WrapWithLabel (keyBytes, "DSA PUBLIC KEY");
			}
			return EncodingHelper.DecodeBytesToText (keyBytes);
		}

		protected internal string GetSignatureAlgorithmName (CertificateChoice choice)
		{
			// Maps the same OID field that GetPublicKeyPem reads to RSA_RSA or X957_DSA, and
			// returns empty otherwise. ExportPublicKeyPem relies on these two strings to pick its
			// label.
			string algorithm = choice.Certificate.SignedData.s.R.i.b;
			if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.113549.1.1.1", 130, 181)) {
				return "RSA_RSA";
			}
			if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.10040.4.1", 839, 880)) {
				return "X957_DSA";
			}
			return "";
		}

		protected internal int GetKeySize (CertificateChoice choice)
		{
			// Key size in bits: from the modulus for an RSA element, from the bit string content
			// for a BitStringDecoder element. Any other element type gives 0.
			object keyElement = choice.Certificate.SignedData.s.G;
			if (keyElement is RsaPublicKeyParser) {
				return RoundKeySize (((RsaPublicKeyParser)keyElement).Modulus.i);
			}
			if (keyElement is BitStringDecoder) {
				return RoundKeySize (((BitStringDecoder)keyElement).content);
			}
			return 0;
		}

		private int RoundKeySize (byte[] value)
		{
			// Rounds the bit length up to a multiple of 8. For example, 2047 bits gives (2047 + 7)
			// / 8 * 8 = 2048, and 1024 stays 1024.
			int bits = new BigNumber (value).BitLength ();
			int size = (bits + 7) / 8 * 8;
			return size;
		}

		protected internal string GetSerialNumber (CertificateChoice choice)
		{
			// Converts the serial to hex as an unsigned value, then left-pads it with zeros to two
			// characters per serial byte. For example, bytes 00 12 give "12", padded to "0012".
			byte[] serial = choice.Certificate.SignedData.i.i;
			string hex = EnumParser.TrimText<string> (new BigNumber (1, serial).ToString (16), 627, 634);
			for (int length = EncodeStream.GetStringLength<string> (hex, 994, 981); length < serial.Length * 2; length++) {
				hex = PathAndCryptoSupport.JoinPaths<string, string> ("0", hex, 852, 883);
			}
			return hex;
		}

		protected internal string GetHashAlgorithm (CertificateChoice choice)
		{
			// Names four signature OIDs directly (1.3.14.3.2.29, 1.2.840.113549.1.1.5,
			// 1.2.840.10040.4.3 and 1.2.840.113549.1.1.4) and leaves every other OID to
			// MapOidToAlgorithmName.
			string algorithm = choice.Certificate.DigestAlgorithm.i.b;
			if (TextHelper2.Matches<string, string> (algorithm, "1.3.14.3.2.29", 995, 980)) {
				return "sha1RSA";
			}
			if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.113549.1.1.5", 81, 102)) {
				return "RSA_SHA1RSA";
			}
			if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.10040.4.3", 38, 17)) {
				return "DATA_STRUCTURE";
			}
			if (TextHelper2.Matches<string, string> (algorithm, "1.2.840.113549.1.1.4", 519, 560)) {
				return "RSA_MD5";
			}
			return CryptoKeyCodec.MapOidToAlgorithmName (algorithm);
		}

		protected internal static string GetIssuerName (CertificateChoice choice)
		{
			// Formats the issuer field the same way GetSubjectName formats the subject. It is
			// static so that the static loaders can name entries. Entry names, lookups and chain
			// building all compare against this exact string, so changing the format changes which
			// entries match.
			ElementList names = (ElementList)choice.Certificate.SignedData.fik.q.k;
			string result = "";
			for (int i = 0; i < names.GetCount (); i++) {
				RdnSequenceCodec rdn = (RdnSequenceCodec)names.GetItem (i);
				ElementList parts = (ElementList)rdn.k;
				for (int j = 0; j < parts.GetCount (); j++) {
					AlgorithmEnvelopeCodec part = (AlgorithmEnvelopeCodec)parts.GetItem (j);
					string type = part.IdentifierCodec.b;
					string value;
					if (part.ContentCodec.q == 30) {
						value = EncodingHelper.DecodeWithCharset (part.ContentCodec.i, "UTF-16BE");
					} else {
						value = EncodingHelper.DecodeBytesToText (part.ContentCodec.i);
					}
					if (ConnectionHandlerBase2.FindTextIndex<string, string> (value, ",", 495, 391) >= 0) {
						value = QuadeRix.TransferPump.ReplaceText<string, string, string> ("\"", value, "\"", '\u0208', '\u0203');
					}
					if (CryptoKeyCodec.LookupOidName (type) != null) {
						type = CryptoKeyCodec.LookupOidName (type);
					}
					result = MelmeTro.ScpportOps.DownloadFile.JoinStrings (new string[] { result, EncodeStream.GetStringLength<string> (result, 283, 300) > 0 ? ", " : "", type, "=", value }, 417, 414);
				}
			}
			return result;
		}

		protected internal string GetVersion (CertificateChoice choice)
		{
			// X.509 stores the version zero-based, so 0, 1 and 2 become V1, V2 and V3. Any other
			// value gives an empty string.
			switch (((IntegerDecoder)choice.Certificate.SignedData.l.inner).y) {
			case 0:
				return "V1";
			case 1:
				return "V2";
			case 2:
				return "V3";
			default:
				return "";
			}
		}

		/// <summary>
		/// Returns the loaded key's native form as an AsymmetricKey. The result is null when no key
		/// was loaded or when the native key has another type.
		/// </summary>
		public virtual AsymmetricKey GetPrivateKey (string subjectOrIndex, string userName)
		{
			if (keyObject == null) {
				return null;
			}
			return keyObject.GetNativeKey () as AsymmetricKey;
		}

		/// <summary>
		/// With a key loaded, returns its provider key whatever the arguments are; otherwise it
		/// scans entries. In that scan, "*" selects each entry in turn, so the last one wins. An
		/// exact issuer match also overwrites earlier picks, a substring match counts only when
		/// nothing matched yet, and equal certificate bytes stop the scan.
		/// </summary>
		public virtual CertificateResult GetPublicKey2 (string subjectOrIndex, byte[] certificateBytes)
		{
			IPayloadSource key;
			if (keyObject != null) {
				key = keyObject.GetProviderKey ();
			} else {
				CertificateInfo match = null;
				for (int i = 0; i < entries.GetCount (); i++) {
					CertificateInfo entry = (CertificateInfo)entries.GetItem (i);
					if (TextHelper2.Matches<string, string> (subjectOrIndex, "*", 605, 618)) {
						match = entry;
					} else if (TextHelper2.Matches<string, string> (GetIssuerName (entry.Certificate), subjectOrIndex, 942, 921)) {
						match = entry;
					} else if (match == null && ConnectionHandlerBase2.FindTextIndex<string, string> (GetIssuerName (entry.Certificate), subjectOrIndex, 616, 512) > -1) {
						match = entry;
					}
					if (EncodingHelper.BytesEqual (certificateBytes, GetPublicKeyBytes (entry.Certificate))) {
						match = entry;
						break;
					}
				}
				key = match == null ? null : BuildCryptoKey (match.Certificate);
			}
			return (CertificateResult)key;
		}

		/// <summary>
		/// Rebuilds a public key from a certificate. An RSA key element gives modulus and exponent,
		/// read as positive numbers. A bit string element is taken as the DSA value y, with p, q
		/// and g decoded from the algorithm parameters. Any failure becomes code 280, and other
		/// element types are rejected.
		/// </summary>
		protected internal CertificateResult BuildCryptoKey (CertificateChoice choice)
		{
			if (choice == null) {
				return null;
			}
			IPayloadSource key = null;
			object keyElement = choice.Certificate.SignedData.s.G;
			if (keyElement is RsaPublicKeyParser) {
				try {
					KeyFactory factory = KeyFactory.GetInstance ("RSA");
					BigNumber modulus = new BigNumber (1, ((RsaPublicKeyParser)keyElement).Modulus.i);
					BigNumber exponent = new BigNumber (1, ((RsaPublicKeyParser)keyElement).Exponent.i);
					key = factory.GeneratePublic (new RsaPublicKeySpec (modulus, exponent));
				} catch (Exception) {
					throw new ConnectionException (280, "Could not validate key data.");
				}
			} else if (keyElement is BitStringDecoder) {
				try {
					AlgorithmSequence parameters = new AlgorithmSequence ();
					parameters.DecodeExact (choice.Certificate.SignedData.s.R.k.b ());
					BigNumber y = new BigNumber (1, ((BitStringDecoder)keyElement).content);
					BigNumber p = new BigNumber (1, parameters.First.i);
					BigNumber q = new BigNumber (1, parameters.Second.i);
					BigNumber g = new BigNumber (1, parameters.Third.i);
					DsaPublicKeySpec spec = new DsaPublicKeySpec (y, p, q, g);
					KeyFactory factory = KeyFactory.GetInstance ("DSA");
					key = factory.GeneratePublic (spec);
				} catch (Exception) {
					throw new ConnectionException (280, "Could not validate key data.");
				}
			} else {
				throw new ConnectionException (280, "Unrecognized public key format.");
			}
			// The as cast gives null when the factory result is not a CertificateResult.
			return key as CertificateResult;
		}

		/// <summary>
		/// Uses the same matching rules as GetPublicKey2, except that a matched certificate takes
		/// priority over the loaded key. The payload is wrapped with an RSA or DSA public key label
		/// chosen from the algorithm name. With neither a match nor a key, the result is the text
		/// of an empty byte array.
		/// </summary>
		public virtual string ExportPublicKeyPem (string subjectOrIndex, byte[] certificateBytes)
		{
			CertificateInfo match = null;
			for (int i = 0; i < entries.GetCount (); i++) {
				CertificateInfo entry = (CertificateInfo)entries.GetItem (i);
				if (TextHelper2.Matches<string, string> (subjectOrIndex, "*", 316, 267)) {
					match = entry;
				} else if (TextHelper2.Matches<string, string> (GetIssuerName (entry.Certificate), subjectOrIndex, 408, 431)) {
					match = entry;
				} else if (match == null && ConnectionHandlerBase2.FindTextIndex<string, string> (GetIssuerName (entry.Certificate), subjectOrIndex, 620, 516) > -1) {
					match = entry;
				}
				if (EncodingHelper.BytesEqual (certificateBytes, GetPublicKeyBytes (entry.Certificate))) {
					match = entry;
					break;
				}
			}
			byte[] keyBytes = SessionBase.emptyBytes;
			object publicKey = null;
			string algorithm = "";
			if (match != null && match.Certificate != null) {
				publicKey = BuildCryptoKey (match.Certificate);
				algorithm = GetSignatureAlgorithmName (match.Certificate);
			} else if (keyObject != null) {
				publicKey = keyObject.GetProviderKey ();
				if (keyObject.GetKeyTypeValue () == 1) {
					algorithm = "RSA_RSA";
				} else if (keyObject.GetKeyTypeValue () == 2) {
					algorithm = "X957_DSA";
				}
			}
			if (publicKey as CertificateResult != null) {
				keyBytes = ((CertificateResult)publicKey).GetPayload ();
			}
			if (TextHelper2.Matches<string, string> (algorithm, "RSA_RSA", 43, 28)) {
				keyBytes = EncodingHelper.WrapWithLabel (keyBytes, "RSA PUBLIC KEY");
			} else if (TextHelper2.Matches<string, string> (algorithm, "X957_DSA", 665, 686)) {
				keyBytes = EncodingHelper.WrapWithLabel (keyBytes, "DSA PUBLIC KEY");
			}
			return EncodingHelper.DecodeBytesToText (keyBytes);
		}

		/// <summary>
		/// Wraps the native key payload with a label picked by GetPosition, which is the key type
		/// while a key is loaded. Any exception, including one from the key itself, yields null
		/// instead of propagating.
		/// </summary>
		public virtual string ExportPrivateKeyPem (string subjectOrIndex, string userName)
		{
			try {
				if (keyObject == null) {
					return null;
				}
				object privateKey = keyObject.GetNativeKey ();
				byte[] keyBytes = SessionBase.emptyBytes;
				if (privateKey as AsymmetricKey != null) {
					keyBytes = ((AsymmetricKey)privateKey).GetPayload ();
				}
				switch (GetPosition ()) {
				case 1:
					keyBytes = EncodingHelper.WrapWithLabel (keyBytes, "RSA PRIVATE KEY");
					break;
				case 2:
					keyBytes = EncodingHelper.WrapWithLabel (keyBytes, "DSA PRIVATE KEY");
					break;
				}
				return EncodingHelper.DecodeBytesToText (keyBytes);
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// True only when a loaded key has a native part. Exceptions from the key count as false.
		/// </summary>
		public virtual bool HasPrivateKey (string subjectOrIndex)
		{
			try {
				if (keyObject == null) {
					return false;
				}
				return keyObject.GetNativeKey () != null;
			} catch (Exception) {
				return false;
			}
		}

		public virtual string GetKeyContainerName (string subjectOrIndex)
		{
			return "";
		}

		/// <summary>
		/// Gives the key type when a key is loaded, -1 when there are only certificates, and 0 for
		/// an empty store. ExportPrivateKeyPem reads 1 as RSA and 2 as DSA.
		/// </summary>
		public virtual int GetPosition ()
		{
			if (keyObject != null) {
				return keyObject.GetKeyTypeValue ();
			}
			return entries.GetCount () > 0 ? -1 : 0;
		}

		/// <summary>
		/// Returns a chain starting at a root. The root is the last entry whose Name matches
		/// rootName, or the first entry when none does. It is wrapped as a CERTIFICATE record, and
		/// CollectChain appends further records. An empty store gives an empty array.
		/// </summary>
		public virtual CertificateRecord[] FindCertificates (string rootName)
		{
			ElementList chain = new ElementList ();
			CertificateChoice root = null;
			for (int i = 0; i < entries.GetCount (); i++) {
				CertificateInfo entry = (CertificateInfo)entries.GetItem (i);
				if (TextHelper2.Matches<string, string> (entry.Name, rootName, 4, 51)) {
					root = entry.Certificate;
				}
			}
			if (root == null && entries.GetCount () > 0) {
				root = ((CertificateInfo)entries.GetItem (0)).Certificate;
			}
			if (root != null) {
				SessionHandler.CollectState<ArrayList, object> (chain, new CertificateRecord (EncodingHelper.WrapWithLabel (GetPublicKeyBytes (root), "CERTIFICATE")), 402, 503);
				CollectChain (root, chain);
			}
			return (CertificateRecord[])chain.ToArray (typeof (CertificateRecord));
		}

		/// <summary>
		/// Stops at a self-issued certificate, whose issuer and subject names match. Otherwise it
		/// looks for an entry whose issuer name equals this certificate's subject name and whose
		/// signature check passes. It appends the first such entry and recurses from it. A
		/// CryptographicException from the check just moves on to the next entry.
		/// </summary>
		private void CollectChain (CertificateChoice choice, ElementList chain)
		{
			string issuer = GetIssuerName (choice);
			string subjectName = GetSubjectName (choice);
			if (TextHelper2.Matches<string, string> (issuer, subjectName, 188, 139)) {
				return;
			}
			for (int i = 0; i < entries.GetCount (); i++) {
				CertificateInfo entry = (CertificateInfo)entries.GetItem (i);
				string entryIssuer = GetIssuerName (entry.Certificate);
				if (TextHelper2.Matches<string, string> (subjectName, entryIssuer, 335, 376)) {
					CertificateRecord record = new CertificateRecord (EncodingHelper.WrapWithLabel (GetPublicKeyBytes (entry.Certificate), "CERTIFICATE"));
					try {
						if (CryptoKeyCodec.VerifyCertificateSignature (choice.Certificate, record)) {
							SessionHandler.CollectState<ArrayList, object> (chain, record, 793, 892);
							CollectChain (entry.Certificate, chain);
							return;
						}
					} catch (CryptographicException) {
					}
				}
			}
		}

		public virtual void ExportCertificates (CertificateStore store)
		{
			// Writes each entry, in entry order, to the target store as CERTIFICATE PEM together
			// with its issuer, subject and serial.
			for (int i = 0; i < entries.GetCount (); i++) {
				CertificateChoice certificate = ((CertificateInfo)entries.GetItem (i)).Certificate;
				store.WriteKeyLine (EncodingHelper.WrapWithLabel (GetPublicKeyBytes (certificate), "CERTIFICATE"), GetIssuerName (certificate), GetSubjectName (certificate), GetSerialNumber (certificate), false);
			}
		}

		/// <summary>
		/// This operation and the ones below are not supported by this store; each throws with
		/// CodeAborted.
		/// </summary>
		public virtual void ImportGenerated (string alias, int storageType, int writeFormat, CertificateRecord certificate, ConnectionSettings14 settings, ElementList certificates, string storePassword, int certificateType, string certificateFormat)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual void ExportToFile (string name, string path)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual void ImportFromFile (string subjectOrIndex, string userName, string action, int count)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual void InstallCertificate (byte[] data, string name, string password, int storeType)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual void ImportCertificate (string alias, int storageType, int writeFormat, CertificateRecord certificate, ConnectionSettings14 settings, ElementList certificates, string storePassword, int certificateType, string certificateFormat)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual string CreateCertificateRequest (byte[] data, long serial, int keySize, string subjectName)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual nint GetHandle ()
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		public virtual void SetHandle (nint handle)
		{
			throw new ConnectionException (CodeAborted, "Functionality not available");
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime choose the field order, so this struct cannot be
		/// marshaled to native code as a fixed layout.
		/// </summary>
		[StructLayout (LayoutKind.Auto)]
		internal struct KeyRecord
		{
			internal byte[] Data;

			internal byte[] Hash;

			internal string Label;

			internal int Count;

			internal CertificateInfo2 Options;

			internal bool IsEnabled;
		}
	}
}
