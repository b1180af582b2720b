/*
 * Reads keys and certificates from PEM text, raw DER, SSH public keys, PuTTY key files or XML key
 * data, taken either from the bytes given or from a file named by them. It then answers lookups
 * and exports against what it read. Load records the passphrase and store type, then
 * ParseStoreData fills Entries with certificate entries and sets Key to the last key parsed; when
 * a key arrives without a certificate, a self-signed certificate is generated for it.
 * BuildCertificate, FindKey, ExportPublicKey and FindCertificates scan Entries by issuer and
 * serial, subject text or certificate bytes, and use Key when it is set or as a fallback. The
 * remaining getters turn certificate fields into display strings, and the create, import, rename
 * and handle operations always throw code 702.
 */
using System;
using System.Collections;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Security.Cryptography;
using System.Security;

using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	/// <summary>
	/// Keeps its state between Load and the lookups. Nothing here clears Entries, Key or KeyData,
	/// so a second Load adds to the entries already held and may replace the key.
	/// </summary>
	internal class CertificateStore : ComponentBase, ICertificateStore
	{
		internal SegmentArrayList Pending;

		internal IntPtr Handle;

		/// <summary>
		/// The single key the store keeps. Each key block parsed during Load overwrites the
		/// previous one, so when the data holds several keys only the last remains. FindKey,
		/// GetPrivateKey, ExportPrivateKey, HasPrivateKey and GetKeyType read it first.
		/// </summary>
		protected internal CryptoKeyBase Key = null;

		/// <summary>
		/// Passed as the keyPassword argument to every key constructor and to LoadXmlKeys.
		/// </summary>
		protected internal string Password = "";

		/// <summary>
		/// Holds the passphrase given to Load. ParseStoreData uses it to decrypt keys, and when it
		/// is non-empty a PEM block with no kind is treated as a private key.
		/// </summary>
		protected internal string Label3 = "";

		/// <summary>
		/// CertificateEntry items in the order they were parsed. The searches depend on this order,
		/// because their first-match and last-match rules differ.
		/// </summary>
		protected internal SegmentArrayList Entries = new SegmentArrayList();

		/// <summary>
		/// Set by BuildCertificate to the subject DN of the certificate it matched.
		/// </summary>
		protected internal string KeyName = "";

		/// <summary>
		/// The store type passed to Load.
		/// </summary>
		protected internal int Format = 0;

		/// <summary>
		/// Set by BuildCertificate to the key bytes of the settings it returns.
		/// </summary>
		protected internal byte[] Digest = ComponentBase.EmptyBytes;

		protected internal byte[] Der = ComponentBase.EmptyBytes;

		/// <summary>
		/// Raw bytes of a public key PEM block or of an SSH public key. When it is non-empty,
		/// BuildCertificate describes this key and ignores the certificate entries.
		/// </summary>
		protected internal byte[] KeyData = ComponentBase.EmptyBytes;

		/// <summary>
		/// For the file-based store types this holds the text given to Load, which is used as a
		/// path. It is null otherwise and after Reset.
		/// </summary>
		protected internal string Pem = null;

		protected internal CertificateStore() : base(new object())
		{
		}

		/// <summary>
		/// Label3 must be set before parsing, because ParseStoreData reads it both to decrypt and
		/// to choose between private and public for bare blocks. Unreadable data throws
		/// ConnectorException2 with code 271.
		/// </summary>
		public virtual void Load(int storeType, byte[] data, string passphrase)
		{
			Label3 = passphrase;
			Format = storeType;
			ParseStoreData(storeType, data);
		}

		/// <summary>
		/// Clears only the stored path. Entries, Key and KeyData stay as loaded.
		/// </summary>
		public virtual void Reset()
		{
			Pem = null;
		}

		/// <summary>
		/// Store types are plain ints. Types 6, 8, 13, 14 and 16 treat the data as a file path and
		/// the others as the content itself. When no PEM block is found, the pairs 8/9, 10/13,
		/// 14/15 and 16/17 select the DER certificate, SSH public key, PuTTY key and XML fallbacks.
		/// </summary>
		private void ParseStoreData(int storeType, byte[] data)
		{
			string text = CertificateCodec.BytesToString(data);
			bool isBlob;
			switch (storeType)
			{
				case 6:
				case 8:
				case 13:
				case 14:
				case 16:
					isBlob = false;
					break;
				default:
					isBlob = true;
					break;
			}
			// For path types the original text is kept in Pem, and the file's bytes replace the
			// data before anything is matched.
			if (!isBlob)
			{
				Pem = text;
				data = KeyConverter.ReadFileBytes(text);
				text = CertificateCodec.BytesToString(data);
			}
			// Empty content adds nothing and throws nothing.
			if (!CertificateCodec.IsNullOrEmpty(text))
			{
				// The count is taken before parsing so the last step can tell whether this call
				// added any certificate.
				int entryCount = this.Entries.CountItems();
				MatchReader matches;
				matches = (MatchReader)KeyConverter.PemRegex.s(text);
				// When AtEnd reports true, the PEM groups are read for each match, advancing with
				// MoveNext; otherwise the per-type fallbacks below run. Group 3 is the block kind,
				// 5 the label, 7 the key type, 8 the header lines and 9 the base64 body.
				if (matches.AtEnd())
				{
					do
					{
						string block;
						block = matches.GetGroupValue(0);
						string kind;
						kind = matches.GetGroupValue(3);
						string label;
						label = matches.GetGroupValue(5);
						string keyType;
						keyType = matches.GetGroupValue(7);
						string headers;
						headers = matches.GetGroupValue(8);
						string body;
						body = matches.GetGroupValue(9);
						// A block with no kind is rejected for types 6 to 9. Types 10 and 13
						// relabel it as SSH2 followed by group 7, so a group 7 of PUBLIC gives the
						// label SSH2 PUBLIC.
						if (!(kind != null && Strings.Len(kind) != 0))
						{
							switch (storeType)
							{
								case 6:
								case 7:
								case 8:
								case 9:
									throw new ConnectorException2(271, "Cannot open certificate store: public key encoding method is unknown.");
								case 10:
								case 13:
									label = "SSH2 " + keyType;
									break;
							}
							// For such blocks the key type then depends only on the passphrase: a
							// non-empty passphrase gives PRIVATE, and an empty or null one gives
							// PUBLIC.
							if (Label3 != null && Operators.CompareString(Label3, "", false) > 0)
							{
								keyType = "PRIVATE";
							}
							else
							{
								keyType = "PUBLIC";
							}
						}
						// Certificate blocks become entries whose KeyId is their subject DN. Any
						// other block sets Key, so a later key block replaces an earlier one.
						if (kind != null && CertificateCodec.EqualsIgnoreCase(kind, "CERTIFICATE"))
						{
							CertificateEntry entry;
							entry = new CertificateEntry();
							entry.Certificate = ParseCertificate(KeyConverter.EnsureSignBit(CertificateCodec.EncodeDefault(body)));
							entry.KeyId = GetSubjectDn(entry.Certificate);
							AdapterInfo.w<object, ArrayList>(this.Entries, entry, 939, 984);
						}
						else if (CertificateCodec.EqualsIgnoreCase(keyType, "PUBLIC"))
						{
							// Only public blocks keep their whole matched text, header and footer
							// included, in KeyData; BuildCertificate later fingerprints it.
							KeyData = CertificateCodec.EncodeDefault(block);
							Key = ParsePemKey(body, Label3, headers, keyType, label, Password);
						}
						else
						{
							Key = ParsePemKey(body, Label3, headers, keyType, label, Password);
						}
					} while (matches.MoveNext());
				}
				else
				{
					// No PEM block was found. Types 8 and 9 read the raw bytes as one DER
					// certificate, and a parse failure is rethrown as an invalid certificate with
					// the cause attached.
					if (storeType == 8 || storeType == 9)
					{
						try
						{
							CertificateEntry entry;
							entry = new CertificateEntry();
							entry.Certificate = ParseCertificate(KeyConverter.EnsureSignBit(data));
							entry.KeyId = GetSubjectDn(entry.Certificate);
							AdapterInfo.w<object, ArrayList>(this.Entries, entry, 3, 112);
						}
						catch (ConnectorException2 ex)
						{
							throw new ConnectorException2(ex, 271, "Invalid certificate.");
						}
					}
					else if (storeType == 13 || storeType == 10)
					{
						// If the one-line SSH form matches, group 2 replaces the data; otherwise
						// the data is used as it is. In both cases it is kept in KeyData and
						// parsed with the label SSH2 PUBLIC and no passphrase.
						matches = (MatchReader)KeyConverter.SshKeyRegex.s(text);
						if (matches.AtEnd())
						{
							text = matches.GetGroupValue(2);
							data = CertificateCodec.EncodeDefault(text);
						}
						KeyData = data;
						Key = ParseKeyBytes(data, "", "", "PUBLIC", "SSH2 PUBLIC", Password);
					}
					else if (storeType == 14 || storeType == 15)
					{
						// PuTTY data must match the PPK pattern; these types have no other
						// fallback.
						matches = (MatchReader)KeyConverter.PuttyKeyRegex.s(text);
						if (matches.AtEnd())
						{
							Key = ParsePuttyKey(matches, Label3, Password);
						}
						else
						{
							throw new ConnectorException2(271, "Cannot open certificate store: PPK encoding method is unknown.");
						}
					}
					else if (storeType == 16 || storeType == 17)
					{
						// XML is parsed only if it mentions DSAKeyValue, RSAKeyValue or X509Data.
						// Certificates go straight into Entries, and only the first key found
						// becomes Key. Finding neither throws the same error as text with none of
						// these markers.
						if (StringIndexer.b<string, string>(text, "DSAKeyValue", 293, 258) >= 0 || StringIndexer.b<string, string>(text, "RSAKeyValue", 628, 595) >= 0 || StringIndexer.b<string, string>(text, "X509Data", 61, 26) >= 0)
						{
							XmlParser parser;
							parser = new XmlParser(null, new object());
							parser.SetDomMode(true);
							parser.Write(text);
							SegmentArrayList keys;
							keys = new SegmentArrayList();
							LoadXmlKeys(parser.DomRoot, Password, this.Entries, keys);
							if (this.Entries.CountItems() <= 0 && keys.CountItems() <= 0)
							{
								throw new ConnectorException2(271, "Cannot open certificate store: XML encoding method is unknown.");
							}
							if (keys.CountItems() > 0)
							{
								Key = (CryptoKeyBase)keys.Get(0);
							}
						}
						else
						{
							throw new ConnectorException2(271, "Cannot open certificate store: XML encoding method is unknown.");
						}
					}
					else
					{
						// Any other store type without a PEM block fails here.
						string message;
						message = "Cannot open certificate store: could not read store data.";
						throw new ConnectorException2(271, message);
					}
				}
				// A key that arrives without any new certificate gets a generated self-signed
				// certificate marked HasPrivateKey, so certificate lookups still find an entry for
				// it. This is skipped when GetKeyObject returns null.
				if (this.Entries.CountItems() == entryCount && Key != null && Key.GetKeyObject() != null)
				{
					CertificateEntry entry;
					entry = new CertificateEntry();
					entry.Certificate = CreateSelfSignedCertificate(Key);
					entry.KeyId = GetSubjectDn(entry.Certificate);
					entry.HasPrivateKey = true;
					this.Entries.Add((object)entry);
				}
			}
		}

		/// <summary>
		/// A GetKeyBits value of 2 selects DSA parameters and any other value selects RSA, each
		/// built from the key object and the verifier object. The subject is CN=pem_key_ followed
		/// by a random string, and the certificate is built with SHA1. A CryptographicException is
		/// rewrapped as ConnectorException2.
		/// </summary>
		private static ExtendedCertificateOrCertificate CreateSelfSignedCertificate(CryptoKeyBase key)
		{
			ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
			object parameters = null;
			if (key.GetKeyBits() == 2)
			{
				parameters = KeyConverter.BuildDsaParameters((IDsaPrivateKey)(object)key.GetKeyObject(), (IDsaPublicKey)(object)key.GetVerifierObject());
			}
			else
			{
				parameters = KeyConverter.BuildRsaParameters((IRsaPrivateKey)(object)key.GetKeyObject(), (IRsaPublicKey)(object)key.GetVerifierObject());
			}
			try
			{
				certificate.CertificateField = KeyConverter.BuildX509Certificate(parameters, "CN=pem_key_" + CertificateCodec.GenerateRandomString(), 1, 365, (Certificate)null, (SegmentArrayList)null, "SHA1");
			}
			catch (CryptographicException ex)
			{
				throw new ConnectorException2((Exception)ex);
			}
			return certificate;
		}

		/// <summary>
		/// Decodes DER bytes into a certificate through Q. Nothing is caught here, so errors from Q
		/// reach the caller.
		/// </summary>
		private static ExtendedCertificateOrCertificate ParseCertificate(byte[] data)
		{
			ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
			certificate.Q(data);
			return certificate;
		}

		/// <summary>
		/// Walks the DOM depth first. X509Data, RSAKeyValue and DSAKeyValue nodes are consumed and
		/// their subtrees are not searched further. Any other node recurses into each child in
		/// order, and a null node ends the branch.
		/// </summary>
		private static void LoadXmlKeys(XmlNode2 node, string keyPassword, SegmentArrayList certificates, SegmentArrayList keys)
		{
			if (node == null)
			{
				return;
			}
			if (node.Matches("X509Data"))
			{
				// Only the first X509Certificate child of each X509Data is read; its text is
				// base64-decoded to DER.
				object child = node.FindChild("X509Certificate");
				if (child is XmlNode2)
				{
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(CertificateCodec.Base64ToBytes((child as XmlNode2).GetText()));
					entry.KeyId = GetSubjectDn(entry.Certificate);
					AdapterInfo.w<object, ArrayList>(certificates, entry, 1003, 920);
				}
			}
			else if (node.Matches("RSAKeyValue"))
			{
				// Each known child fills one RSAParameters field from base64. Unknown children are
				// skipped and missing ones stay null, so a value holding only Modulus and Exponent
				// leaves D, P, Q, DP, DQ and InverseQ null.
				RSAParameters rsaParameters = default(RSAParameters);
				int index = 0;
				while (index < node.GetChildCount())
				{
					XmlNode2 child;
					child = node.GetChildAt(index);
					if (child.Matches("Modulus"))
					{
						rsaParameters.Modulus = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("Exponent"))
					{
						rsaParameters.Exponent = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("D"))
					{
						rsaParameters.D = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("P"))
					{
						rsaParameters.P = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("Q"))
					{
						rsaParameters.Q = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("DP"))
					{
						rsaParameters.DP = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("DQ"))
					{
						rsaParameters.DQ = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("InverseQ"))
					{
						rsaParameters.InverseQ = CertificateCodec.Base64ToBytes(child.GetText());
					}
					index++;
				}
				AdapterInfo.w<object, ArrayList>(keys, new RsaParametersKey(rsaParameters, keyPassword), 925, 1006);
			}
			else if (node.Matches("DSAKeyValue"))
			{
				// DSA follows the same pattern: P, Q, G, Y and X are filled when present and other
				// children are ignored.
				DSAParameters dsaParameters = default(DSAParameters);
				int index = 0;
				while (index < node.GetChildCount())
				{
					XmlNode2 child;
					child = node.GetChildAt(index);
					if (child.Matches("P"))
					{
						dsaParameters.P = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("Q"))
					{
						dsaParameters.Q = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("G"))
					{
						dsaParameters.G = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("Y"))
					{
						dsaParameters.Y = CertificateCodec.Base64ToBytes(child.GetText());
					}
					else if (child.Matches("X"))
					{
						dsaParameters.X = CertificateCodec.Base64ToBytes(child.GetText());
					}
					index++;
				}
				AdapterInfo.w<object, ArrayList>(keys, new DsaParametersKey(dsaParameters, keyPassword), 708, 695);
			}
			else
			{
				int index = 0;
				while (index < node.GetChildCount())
				{
					LoadXmlKeys(node.GetChildAt(index), keyPassword, certificates, keys);
					index++;
				}
			}
		}

		/// <summary>
		/// Group 3 names the encryption, while group 6 and group 8 hold the public and private
		/// blobs in base64. The private blob is decrypted with the passphrase before the algorithm
		/// is known. The first length-prefixed string of the public blob then chooses between
		/// ssh-rsa and ssh-dss, and both readers go to the key constructor.
		/// </summary>
		private static CryptoKeyBase ParsePuttyKey(MatchReader match, string passphrase, string keyPassword)
		{
			string encryption = match.GetGroupValue(3);
			string publicBlob = match.GetGroupValue(6);
			string privateBlob = match.GetGroupValue(8);
			PacketBuffer privateReader = new PacketBuffer(KeyConverter.DecryptOpenSsl(KeyConverter.EnsureSignBit(CertificateCodec.EncodeDefault(privateBlob)), passphrase, encryption));
			PacketBuffer publicReader = new PacketBuffer(KeyConverter.EnsureSignBit(CertificateCodec.EncodeDefault(publicBlob)));
			string algorithm = "";
			try
			{
				algorithm = publicReader.ReadLengthPrefixedString();
			}
			catch (ConnectorException2 ex)
			{
				string message;
				message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
				throw new ConnectorException2((Exception)ex, 271, message);
			}
			object key;
			if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-rsa"))
			{
				key = new RsaPrivateKey(publicReader, privateReader, keyPassword);
			}
			else if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-dss"))
			{
				key = new DsaTwoReaderKey(publicReader, privateReader, keyPassword);
			}
			else
			{
				throw new ConnectorException2(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
			}
			return (CryptoKeyBase)key;
		}

		/// <summary>
		/// Converts the PEM body text to bytes and passes everything on to ParseKeyBytes.
		/// </summary>
		private static CryptoKeyBase ParsePemKey(string body, string passphrase, string headers, string keyType, string label, string keyPassword)
		{
			object key = ParseKeyBytes(CertificateCodec.EncodeDefault(body), passphrase, headers, keyType, label, keyPassword);
			return (CryptoKeyBase)key;
		}

		/// <summary>
		/// Chooses a key class by label, after taking a cipher and IV from any DEK-Info header.
		/// SSH2 ENCRYPTED PRIVATE and SSH2 PUBLIC apply whatever keyType is. PRIVATE, ENCRYPTED
		/// PRIVATE, RSA PRIVATE and DSA PRIVATE apply only when keyType is PRIVATE. RSA PUBLIC, DSA
		/// PUBLIC and PUBLIC cover the rest. A null result from any branch throws code 271.
		/// </summary>
		private static CryptoKeyBase ParseKeyBytes(byte[] data, string passphrase, string headers, string keyType, string label, string keyPassword)
		{
			byte[] iv = null;
			string cipher = null;
			bool isPrivate = keyType != null && CertificateCodec.EqualsIgnoreCase(keyType, "PRIVATE");
			object key = null;
			// Header lines are scanned only when present, and only DEK-Info is used. Its value is
			// split at commas: the first part becomes cipher, and the second goes through
			// ProcessWithMode to become iv.
			if (headers != null && Operators.CompareString(headers, "", false) > 0)
			{
				MatchReader headerMatches;
				headerMatches = (MatchReader)KeyConverter.HeaderRegex.s(headers);
				if (headerMatches.AtEnd())
				{
					do
					{
						string headerName;
						headerName = headerMatches.GetGroupValue(1);
						string headerValue;
						headerValue = headerMatches.GetGroupValue(2);
						if (headerValue != null && Operators.CompareString(headerValue, "", false) > 0)
						{
							headerValue = EdiElementNode2.NormalizeDirectory<string>(headerValue, 710, 723);
							if (CertificateCodec.EqualsIgnoreCase(headerName, "DEK-Info"))
							{
								string[] parts;
								parts = CertificateCodec.SplitValuesWithOptions(headerValue, ",", true);
								cipher = parts[0];
								iv = CertificateCodec.ProcessWithMode(8, CertificateCodec.EncodeDefault(parts[1]));
							}
						}
					} while (headerMatches.MoveNext());
				}
			}
			data = KeyConverter.EnsureSignBit(data);
			// SSH2 encrypted private keys start with a fixed 32-bit marker, and a mismatch throws.
			// The next int is read and discarded. The key type name, cipher name and encrypted
			// blob follow as length-prefixed fields, and the blob is decrypted with the passphrase
			// and no IV.
			if (CertificateCodec.EqualsIgnoreCase(label, "SSH2 ENCRYPTED PRIVATE"))
			{
				PacketBuffer reader;
				reader = new PacketBuffer(data);
				if (reader.ReadInt32() != 1064303083)
				{
					string message;
					message = "Cannot open certificate store: invalid header in \"" + label + "\" data.";
					throw new ConnectorException2(271, message);
				}
				reader.ReadInt32();
				string keyTypeName;
				keyTypeName = reader.ReadLengthPrefixedString();
				cipher = reader.ReadLengthPrefixedString();
				data = reader.ReadLengthPrefixedBytes();
				data = KeyConverter.DecryptPrivateKey(data, passphrase, cipher, null, true);
				keyTypeName = GetTaskCommand.TransformString<string>(keyTypeName, '\u0399', '\u03A0');
				// The key type name is matched by prefix for RSA or DSA. Any other name leaves key
				// null, which triggers the unknown-format error below.
				if (FlaggedEnvelope.StartsWithText<string, string>(keyTypeName, "if-modn{sign{rsa", 893, '\u0303'))
				{
					key = new BinaryRsaKey(data, keyPassword);
				}
				else if (FlaggedEnvelope.StartsWithText<string, string>(keyTypeName, "dl-modp{sign{dsa", 872, '\u0316'))
				{
					key = new DsaReaderKey(data, keyPassword);
				}
			}
			else if (CertificateCodec.EqualsIgnoreCase(label, "SSH2 PUBLIC"))
			{
				PacketBuffer reader;
				reader = new PacketBuffer(data);
				string algorithm;
				algorithm = "";
				// SSH public blobs begin with the algorithm name. Failing to read it becomes a 271
				// error asking the caller to check the encoding.
				try
				{
					algorithm = reader.ReadLengthPrefixedString();
				}
				catch (ConnectorException2 ex)
				{
					string message;
					message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
					throw new ConnectorException2((Exception)ex, 271, message);
				}
				if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-rsa"))
				{
					key = new RsaPublicKey2(reader, keyPassword);
				}
				else if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-dss"))
				{
					key = new DsaPartsKey(reader, keyPassword);
				}
				else
				{
					string message;
					message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
					throw new ConnectorException2(271, message);
				}
			}
			else if (isPrivate)
			{
				// The PKCS#8 path needs no DEK-Info cipher or IV and a PRIVATE or ENCRYPTED
				// PRIVATE label; with the ENCRYPTED label, ParsePkcs8PrivateKey decrypts first.
				// Every other private label is decrypted with the DEK-Info cipher and IV, which
				// DecryptPrivateKey receives as null when no header set them.
				if (cipher == null && iv == null && (CertificateCodec.EqualsIgnoreCase(label, "ENCRYPTED PRIVATE") || CertificateCodec.EqualsIgnoreCase(label, "PRIVATE")))
				{
					key = ParsePkcs8PrivateKey(data, false, CertificateCodec.EqualsIgnoreCase(label, "ENCRYPTED PRIVATE"), passphrase, keyPassword);
				}
				else
				{
					data = KeyConverter.DecryptPrivateKey(data, passphrase, cipher, iv, false);
					if (CertificateCodec.EqualsIgnoreCase(label, "RSA PRIVATE"))
					{
						key = new PasswordRsaKey(data, keyPassword);
					}
					else if (CertificateCodec.EqualsIgnoreCase(label, "DSA PRIVATE"))
					{
						key = new DsaAsn1Key(data, keyPassword);
					}
				}
			}
			else if (CertificateCodec.EqualsIgnoreCase(label, "RSA PUBLIC"))
			{
				key = new Pkcs1RsaKey(data, keyPassword);
			}
			else if (CertificateCodec.EqualsIgnoreCase(label, "DSA PUBLIC"))
			{
				key = new DsaRawKey(data, keyPassword);
			}
			else if (CertificateCodec.EqualsIgnoreCase(label, "PUBLIC"))
			{
				key = ParsePublicKeyInfo(data, keyPassword);
			}
			// Public labels also end here, so an unrecognized public label reports the private-key
			// message.
			if ((CryptoKeyBase)key == null)
			{
				string message;
				message = "Cannot open certificate store: the private key format is unknown.";
				throw new ConnectorException2(271, message);
			}
			return (CryptoKeyBase)key;
		}

		/// <summary>
		/// decode runs EnsureSignBit first; the one caller here passes false. When encrypted is
		/// true, the data is read as an encrypted structure: the encrypted bytes, the scheme and
		/// KDF OIDs, the salt, the iteration count, the cipher OID and the IV.
		/// </summary>
		private static CryptoKeyBase ParsePkcs8PrivateKey(byte[] data, bool decode, bool encrypted, string passphrase, string keyPassword)
		{
			object key = null;
			DerCodec reader = null;
			try
			{
				if (decode)
				{
					data = KeyConverter.EnsureSignBit(data);
				}
				if (encrypted)
				{
					reader = new DerCodec(data);
					data = reader.SubReader(0).ReadBytes(1);
					string schemeOid = reader.SubReader(0).SubReader(0).ReadOidString();
					string kdfOid = reader.SubReader(0).SubReader(0).SubReader(1).SubReader(0).ReadOidString();
					DerCodec kdfParameters = reader.SubReader(0).SubReader(0).SubReader(1).SubReader(0).SubReader(1);
					object salt = kdfParameters.ReadOctets();
					int iterations = kdfParameters.ReadInteger();
					DerCodec cipherParameters = reader.SubReader(0).SubReader(0).SubReader(1).SubReader(1);
					string cipherName = cipherParameters.ReadOidString();
					object iv = cipherParameters.ReadOctets();
					// Only PBES2 with PBKDF2 and DES-EDE3-CBC are accepted. Decryption uses
					// HMAC-SHA1 with the salt, iteration count and IV read above.
					if (!(Operators.CompareString(kdfOid, "1.2.840.113549.1.5.12", false) == 0 && Operators.CompareString(schemeOid, "1.2.840.113549.1.5.13", false) == 0))
					{
						throw new ConnectorException2(271, "Failed to decode PKCS8 private key: we only support pkcs5PBKDF2 & pkcs5PBES2.");
					}
					if (Operators.CompareString(cipherName, "1.2.840.113549.3.7", false) != 0)
					{
						throw new ConnectorException2(271, "Failed to decode PKCS8 private key: we only support DES-EDE3-CBC encryption schema.");
					}
					cipherName = "DES-EDE3-CBC";
					data = KeyConverter.DecryptWithCipher(data, passphrase, cipherName, salt as byte[], false, "hmacsha1", iterations, iv as byte[]);
				}
				// The plain bytes are read as PrivateKeyInfo, whose second element holds the
				// algorithm OID. rsaEncryption selects an RSA key and id-dsa a DSA key, each given
				// the whole structure; any other OID throws with the OID in the message.
				reader = new DerCodec(data);
				reader.TrimToContent();
				string algorithmOid;
				algorithmOid = reader.SubReader(1).ReadOidString();
				if (Operators.CompareString(algorithmOid, "1.2.840.113549.1.1.1", false) == 0)
				{
					key = new PasswordRsaKey(data, keyPassword);
				}
				else if (Operators.CompareString(algorithmOid, "1.2.840.10040.4.1", false) == 0)
				{
					key = new DsaAsn1Key(data, keyPassword);
				}
				else
				{
					string message;
					message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
					throw new ConnectorException2(271, message);
				}
			}
			catch (ConnectorException2 ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(271, "Failed to decode PKCS8 private key: " + ConnectorException2.GetMessage(ex));
			}
			return (CryptoKeyBase)key;
		}

		/// <summary>
		/// Reads a SubjectPublicKeyInfo, whose first element holds the algorithm OID, and passes
		/// the whole structure to the RSA or DSA key class. Exceptions are handled as in
		/// ParsePkcs8PrivateKey.
		/// </summary>
		private static CryptoKeyBase ParsePublicKeyInfo(byte[] data, string keyPassword)
		{
			object key = null;
			DerCodec reader = null;
			try
			{
				reader = new DerCodec(data);
				reader.TrimToContent();
				string algorithmOid = reader.SubReader(0).ReadOidString();
				if (Operators.CompareString(algorithmOid, "1.2.840.113549.1.1.1", false) == 0)
				{
					key = new Pkcs1RsaKey(data, keyPassword);
				}
				else if (Operators.CompareString(algorithmOid, "1.2.840.10040.4.1", false) == 0)
				{
					key = new DsaRawKey(data, keyPassword);
				}
				else
				{
					string message;
					message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
					throw new ConnectorException2(271, message);
				}
			}
			catch (ConnectorException2 ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(271, "Failed to decode public key: " + ConnectorException2.GetMessage(ex));
			}
			return (CryptoKeyBase)key;
		}

		/// <summary>
		/// Searches by issuer and serial number. If either one is empty, BuildCertificate falls
		/// into its subject branch with an empty subject.
		/// </summary>
		public virtual ConnectionSettings GetCertificate(string issuer, string serialNumber)
		{
			object result;
			result = BuildCertificate(issuer, serialNumber, "", (byte[])null);
			return (ConnectionSettings)result;
		}

		/// <summary>
		/// Searches by subject text or by exact certificate bytes.
		/// </summary>
		public virtual ConnectionSettings GetCertificateByData(string subject, byte[] certificateData)
		{
			object result;
			result = BuildCertificate("", "", subject, certificateData);
			return (ConnectionSettings)result;
		}

		/// <summary>
		/// When issuer and serial are both non-empty, each entry is compared by the name
		/// GetSubjectName returns and by its serial, with TransformString applied to both serials;
		/// the last match wins. Otherwise, subject * or a case-insensitive exact DN match stops at
		/// that entry. A substring match is kept only if nothing matched before.
		/// </summary>
		protected internal virtual ConnectionSettings BuildCertificate(string issuer, string serialNumber, string subject, byte[] certificateData)
		{
			CertificateEntry found = null;
			int index = 0;
			while (index < this.Entries.CountItems())
			{
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (Operators.CompareString(issuer, "", false) > 0 && Operators.CompareString(serialNumber, "", false) > 0)
				{
					string entryIssuer;
					entryIssuer = GetSubjectName(entry.Certificate);
					string entrySerial;
					entrySerial = this.GetSerialNumber(entry.Certificate);
					if (Operators.CompareString(entryIssuer, issuer, false) == 0 && Operators.CompareString(GetTaskCommand.TransformString<string>(entrySerial, '\u0143', '\u0179'), GetTaskCommand.TransformString<string>(serialNumber, '\u0370', '\u034A'), false) == 0)
					{
						found = entry;
					}
				}
				else
				{
					string entrySubject;
					entrySubject = GetSubjectDn(entry.Certificate);
					if (Operators.CompareString(subject, "*", false) == 0)
					{
						found = entry;
						break;
					}
					if (CertificateCodec.EqualsIgnoreCase(entrySubject, subject))
					{
						found = entry;
						break;
					}
					if (found == null && StringIndexer.b<string, string>(GetTaskCommand.TransformString<string>(entrySubject, '\u0203', '\u023A'), GetTaskCommand.TransformString<string>(subject, '\u0319', '\u0320'), 64, 103) > -1)
					{
						found = entry;
					}
					// A match on the certificate bytes overrides any subject match and ends the search.
					if (CertificateCodec.BytesEqual(certificateData, this.GetPublicKeyBytes(entry.Certificate)))
					{
						found = entry;
						break;
					}
				}
				index++;
			}
			ConnectionSettings settings;
			settings = new ConnectionSettings();
			// KeyData takes priority over any certificate found. The settings then describe the
			// loaded key, with the algorithm taken from GetKeyBits: 1 gives RSA_RSA and 2 gives
			// X957_DSA.
			if (KeyData != null && KeyData.Length > 0)
			{
				settings.SetKeyBytes(KeyData);
				if (Key.GetKeyBits() == 1)
				{
					settings.y("RSA_RSA");
				}
				else if (Key.GetKeyBits() == 2)
				{
					settings.y("X957_DSA");
				}
				byte[] keyBytes = ComponentBase.EmptyBytes;
				MatchReader matches;
				matches = (MatchReader)KeyConverter.PemRegex.s(CertificateCodec.DecodeLatin(KeyData));
				// If PemRegex on the Latin-decoded KeyData reports !AtEnd, the bytes only pass
				// through EnsureSignBit; otherwise DecodeKeyBlob converts them. The MD5, SHA1 and
				// SHA256 fingerprints and the key size are taken from that result and from Key.
				if (!matches.AtEnd())
				{
					keyBytes = KeyConverter.EnsureSignBit(KeyData);
				}
				else
				{
					keyBytes = KeyConverter.DecodeKeyBlob(KeyData);
				}
				settings.C(KeyConverter.ComputeFingerprint("MD5", keyBytes));
				settings.W(KeyConverter.ComputeFingerprint("SHA1", keyBytes));
				settings.e(KeyConverter.ComputeFingerprint("SHA256", keyBytes));
				if (Key != null)
				{
					settings.i(Key.GetKeySize());
				}
			}
			else if (found != null)
			{
				// Fills the settings from the matched certificate: validity dates, extensions, the
				// GetSubjectName name, key id, algorithms, size, serial, version, friendly name
				// and whether a private key goes with it. KeyName records the subject DN.
				KeyName = GetSubjectDn(found.Certificate);
				byte[] encoded = this.GetPublicKeyBytes(found.Certificate);
				settings.SetKeyBytes(encoded);
				settings.SetTitle(GetNotBefore(found.Certificate));
				settings.V(this.GetNotAfter(found.Certificate));
				settings.SetAttributes(GetExtensions(found.Certificate));
				settings.G(GetSubjectName(found.Certificate));
				settings.H(found.KeyId);
				settings.y(GetKeyAlgorithm(found.Certificate));
				settings.i(GetKeySize(found.Certificate));
				settings.j(this.GetSerialNumber(found.Certificate));
				settings.k(GetSignatureAlgorithm(found.Certificate));
				settings.P(KeyName);
				settings.C(KeyConverter.ComputeFingerprint("MD5", encoded));
				settings.W(KeyConverter.ComputeFingerprint("SHA1", encoded));
				settings.e(KeyConverter.ComputeFingerprint("SHA256", encoded));
				settings.Mb(this.GetVersion(found.Certificate));
				settings.Q(found.FriendlyName);
				settings.SetEnabled(found.HasPrivateKey);
			}
			else if (Key == null)
			{
				throw new ConnectorException2(272, "Cannot find specified certificate.");
			}
			// Digest records the key bytes of the settings just built, whichever branch ran.
			this.Digest = settings.GetKeyBytes();
			return settings;
		}

		/// <summary>
		/// A passphrase can only be supplied through Load; this method always throws code 702.
		/// </summary>
		public virtual void SetPassphrase(string passphrase)
		{
			throw new ConnectorException2(702, "Not implemented.");
		}

		/// <summary>
		/// Returns the bytes of W passed through CopyBytes. Callers wrap them as CERTIFICATE PEM,
		/// compare them with caller-supplied certificate bytes and fingerprint them, so they serve
		/// as the certificate's encoding.
		/// </summary>
		protected internal byte[] GetPublicKeyBytes(ExtendedCertificateOrCertificate certificate)
		{
			object encoded = CertificateCodec.CopyBytes(certificate.W());
			return encoded as byte[];
		}

		/// <summary>
		/// Converts the ASN.1 time from the tag and value of the m field and formats it as
		/// dd-MMM-yyyy HH:mm:ss through FormatNumericZone. GetNotAfter does the same with the W
		/// field.
		/// </summary>
		protected internal string GetNotBefore(ExtendedCertificateOrCertificate certificate)
		{
			DateTime date = KeyConverter.ParseAsn1Time(certificate.CertificateField.E.p.m.u, certificate.CertificateField.E.p.m.S);
			string text = HttpDate.FormatNumericZone(date, "dd-MMM-yyyy HH:mm:ss");
			return text;
		}

		protected internal string GetNotAfter(ExtendedCertificateOrCertificate certificate)
		{
			DateTime date = KeyConverter.ParseAsn1Time(certificate.CertificateField.E.p.W.u, certificate.CertificateField.E.p.W.S);
			string text = HttpDate.FormatNumericZone(date, "dd-MMM-yyyy HH:mm:ss");
			return text;
		}

		/// <summary>
		/// Extensions are read only when the ahi flag is set, decoding ahh into a sequence. Each
		/// item becomes a ContentPart built from Header.u, the Trailer bytes and a flag. The flag
		/// is true only when Flag.Q() returns true and the first Flag byte is nonzero. Without
		/// extensions the list is empty, never null.
		/// </summary>
		protected internal SegmentArrayList GetExtensions(ExtendedCertificateOrCertificate certificate)
		{
			SegmentArrayList extensions = new SegmentArrayList();
			if (certificate.CertificateField.E.ang.ahi)
			{
				ExtensionSequence sequence = new ExtensionSequence();
				sequence.Q(certificate.CertificateField.E.ang.ahh);
				int index = 0;
				while (index < sequence.ItemCount())
				{
					FlaggedEnvelope extension;
					extension = (FlaggedEnvelope)(object)sequence.GetItem(index);
					AdapterInfo.w<object, ArrayList>(extensions, new ContentPart(extension.Header.u, extension.Trailer.ahh, extension.Flag.Q() && extension.Flag.ahh[0] != 0), 689, 706);
					index++;
				}
			}
			return extensions;
		}

		/// <summary>
		/// Builds a comma-separated name from the RDN sequence under E.P. BuildCertificate compares
		/// it with the issuer argument, and AddIssuerChain compares it with another certificate's
		/// subject DN, so its format must match GetSubjectDn's exactly.
		/// </summary>
		protected internal string GetSubjectName(ExtendedCertificateOrCertificate certificate)
		{
			ArrayList names = certificate.CertificateField.E.P.F.items;
			string name = "";
			int nameIndex = 0;
			while (nameIndex < ((SegmentArrayList)(object)names).CountItems())
			{
				RelativeDistinguishedNameEncoder rdn = (RelativeDistinguishedNameEncoder)((SegmentArrayList)(object)names).Get(nameIndex);
				ArrayList attributes = rdn.items;
				int attributeIndex = 0;
				while (attributeIndex < ((SegmentArrayList)(object)attributes).CountItems())
				{
					TrailerCodec attribute = (TrailerCodec)((SegmentArrayList)(object)attributes).Get(attributeIndex);
					string attributeName = attribute.Header.u;
					string attributeValue = "";
					// ASN.1 tag 30 (BMPString) is decoded as UTF-16BE; every other string type
					// goes through BytesToString.
					if (attribute.Body.u == 30)
					{
						attributeValue = CertificateCodec.DecodeWithEncoding(attribute.Body.ahh, "UTF-16BE");
					}
					else
					{
						attributeValue = CertificateCodec.BytesToString(attribute.Body.ahh);
					}
					// Values containing a comma are quoted, and OIDs with a known name are
					// replaced by that name. A CN of Test followed by an O of A, B gives CN=Test,
					// O="A, B".
					if (StringIndexer.b<string, string>(attributeValue, ",", 728, 767) >= 0)
					{
						attributeValue = "\"" + attributeValue + "\"";
					}
					if (KeyConverter.GetOidName(attributeName) != null)
					{
						attributeName = KeyConverter.GetOidName(attributeName);
					}
					string previous;
					previous = name;
					string[] parts = new string[5];
					parts[0] = previous;
					parts[1] = (Strings.Len(name) > 0) ? ", " : "";
					parts[2] = attributeName;
					parts[3] = "=";
					parts[4] = attributeValue;
					name = string.Concat(parts);
					attributeIndex++;
				}
				nameIndex++;
			}
			return name;
		}

		/// <summary>
		/// Wraps the key bytes as RSA PUBLIC KEY or DSA PUBLIC KEY PEM according to the algorithm
		/// OID. For other algorithms the raw bytes are turned into a string as they are.
		/// </summary>
		protected internal static string GetPublicKeyPem(ExtendedCertificateOrCertificate certificate)
		{
			byte[] encoded = certificate.CertificateField.E.anf.W();
			string algorithmOid = certificate.CertificateField.E.anf.J.u.u;
			string text;
			if (Operators.CompareString(algorithmOid, "1.2.840.113549.1.1.1", false) == 0)
			{
				encoded = CertificateCodec.EncodePem(encoded, "RSA PUBLIC KEY");
			}
			else if (Operators.CompareString(algorithmOid, "1.2.840.10040.4.1", false) == 0)
			{
				encoded = CertificateCodec.EncodePem(encoded, "DSA PUBLIC KEY");
			}
			text = CertificateCodec.BytesToString(encoded);
			return text;
		}

		/// <summary>
		/// Maps the key algorithm OID to RSA_RSA or X957_DSA, the same names BuildCertificate and
		/// ExportPublicKey use for loaded keys; any other OID gives an empty string.
		/// </summary>
		protected internal string GetKeyAlgorithm(ExtendedCertificateOrCertificate certificate)
		{
			string algorithmOid = certificate.CertificateField.E.anf.J.u.u;
			string algorithm;
			if (Operators.CompareString(algorithmOid, "1.2.840.113549.1.1.1", false) == 0)
			{
				algorithm = "RSA_RSA";
			}
			else if (Operators.CompareString(algorithmOid, "1.2.840.10040.4.1", false) == 0)
			{
				algorithm = "X957_DSA";
			}
			else
			{
				algorithm = "";
			}
			return algorithm;
		}

		/// <summary>
		/// RSA keys are sized by their modulus and ExtensionBase keys by their raw bytes. Any other
		/// key type reports 0.
		/// </summary>
		protected internal int GetKeySize(ExtendedCertificateOrCertificate certificate)
		{
			object publicKey = certificate.CertificateField.E.anf.f;
			int size;
			if (publicKey is RsaPublicKey)
			{
				size = GetBitLength(((RsaPublicKey)publicKey).Modulus.ahh);
			}
			else if (publicKey is ExtensionBase)
			{
				size = GetBitLength(((ExtensionBase)publicKey).ahh);
			}
			else
			{
				size = 0;
			}
			return size;
		}

		/// <summary>
		/// Rounds the count from J up to a multiple of eight: 2047 becomes 2048, and 2048 stays
		/// 2048.
		/// </summary>
		private int GetBitLength(byte[] data)
		{
			int bits = new IntegerEncoder(data).J();
			int size = (bits + 7) / 8 * 8;
			return size;
		}

		/// <summary>
		/// The hex string is left-padded with zeros to twice the serial's byte length. A two-byte
		/// serial whose conversion yields two characters gets two leading zeros, giving four.
		/// </summary>
		protected internal string GetSerialNumber(ExtendedCertificateOrCertificate certificate)
		{
			byte[] serial = certificate.CertificateField.E.v.ahh;
			string hex = GetTaskCommand.TransformString<string>(new IntegerEncoder(1, serial).UU(16), '\u02FB', '\u02C1');
			int length = Strings.Len(hex);
			while (length < serial.Length * 2)
			{
				hex = "0" + hex;
				length++;
			}
			return hex;
		}

		/// <summary>
		/// Four OIDs map to fixed names, so 1.2.840.113549.1.1.5 gives RSA_SHA1RSA and
		/// 1.2.840.113549.1.1.4 gives RSA_MD5. Any other OID goes through OidToFriendlyName.
		/// </summary>
		protected internal string GetSignatureAlgorithm(ExtendedCertificateOrCertificate certificate)
		{
			string algorithmOid = certificate.CertificateField.f.u.u;
			string algorithm;
			if (Operators.CompareString(algorithmOid, "1.3.14.3.2.29", false) == 0)
			{
				algorithm = "sha1RSA";
			}
			else if (Operators.CompareString(algorithmOid, "1.2.840.113549.1.1.5", false) == 0)
			{
				algorithm = "RSA_SHA1RSA";
			}
			else if (Operators.CompareString(algorithmOid, "1.2.840.10040.4.3", false) == 0)
			{
				algorithm = "DATA_STRUCTURE";
			}
			else if (Operators.CompareString(algorithmOid, "1.2.840.113549.1.1.4", false) == 0)
			{
				algorithm = "RSA_MD5";
			}
			else
			{
				algorithm = KeyConverter.OidToFriendlyName(algorithmOid);
			}
			return algorithm;
		}

		/// <summary>
		/// Built the same way as GetSubjectName but over the E.ane name. The result is each entry's
		/// KeyId and the subject that every search compares against.
		/// </summary>
		protected internal static string GetSubjectDn(ExtendedCertificateOrCertificate certificate)
		{
			ArrayList names = certificate.CertificateField.E.ane.F.items;
			string name = "";
			int nameIndex = 0;
			while (nameIndex < ((SegmentArrayList)(object)names).CountItems())
			{
				RelativeDistinguishedNameEncoder rdn = (RelativeDistinguishedNameEncoder)((SegmentArrayList)(object)names).Get(nameIndex);
				ArrayList attributes = rdn.items;
				int attributeIndex = 0;
				while (attributeIndex < ((SegmentArrayList)(object)attributes).CountItems())
				{
					TrailerCodec attribute = (TrailerCodec)((SegmentArrayList)(object)attributes).Get(attributeIndex);
					string attributeName = attribute.Header.u;
					string attributeValue = "";
					if (attribute.Body.u == 30)
					{
						attributeValue = CertificateCodec.DecodeWithEncoding(attribute.Body.ahh, "UTF-16BE");
					}
					else
					{
						attributeValue = CertificateCodec.BytesToString(attribute.Body.ahh);
					}
					if (StringIndexer.b<string, string>(attributeValue, ",", 555, 524) >= 0)
					{
						attributeValue = "\"" + attributeValue + "\"";
					}
					if (KeyConverter.GetOidName(attributeName) != null)
					{
						attributeName = KeyConverter.GetOidName(attributeName);
					}
					string previous;
					previous = name;
					string[] parts = new string[5];
					parts[0] = previous;
					parts[1] = (Strings.Len(name) > 0) ? ", " : "";
					parts[2] = attributeName;
					parts[3] = "=";
					parts[4] = attributeValue;
					name = string.Concat(parts);
					attributeIndex++;
				}
				nameIndex++;
			}
			return name;
		}

		/// <summary>
		/// The stored integer is zero-based, as in X.509, so 2 means V3. Unknown values give an
		/// empty string.
		/// </summary>
		protected internal string GetVersion(ExtendedCertificateOrCertificate certificate)
		{
			string version;
			switch (((TextLineEncoder)(object)certificate.CertificateField.E.J.anb).u)
			{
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
		/// Both arguments are ignored; the result is the loaded key's key object, or null when
		/// there is no key or it is not an AsymmetricKey.
		/// </summary>
		public virtual AsymmetricKey GetPrivateKey(string subject, string passphrase)
		{
			object privateKey;
			if (Key != null)
			{
				privateKey = Key.GetKeyObject();
			}
			else
			{
				privateKey = null;
			}
			return privateKey as AsymmetricKey;
		}

		/// <summary>
		/// A loaded Key always wins. Without one, subject * keeps moving to later entries, so it
		/// ends on the last entry. An exact DN match replaces any earlier choice, a substring match
		/// counts only while nothing is chosen, and equal certificate bytes stop the search. With
		/// entries CN=A and CN=AB and subject CN=A, the first entry is chosen.
		/// </summary>
		public virtual IPublicKey FindKey(string subject, byte[] certificateData)
		{
			object publicKey;
			if (Key != null)
			{
				publicKey = Key.GetVerifierObject();
			}
			else
			{
				CertificateEntry found = null;
				int index = 0;
				while (index < this.Entries.CountItems())
				{
					CertificateEntry entry;
					entry = (CertificateEntry)this.Entries.Get(index);
					if (Operators.CompareString(subject, "*", false) == 0)
					{
						found = entry;
					}
					else if (Operators.CompareString(GetSubjectDn(entry.Certificate), subject, false) == 0)
					{
						found = entry;
					}
					else if (found == null && StringIndexer.b<string, string>(GetSubjectDn(entry.Certificate), subject, 359, 320) > -1)
					{
						found = entry;
					}
					if (CertificateCodec.BytesEqual(certificateData, this.GetPublicKeyBytes(entry.Certificate)))
					{
						found = entry;
						break;
					}
					index++;
				}
				publicKey = CreateCryptoKey(found != null ? found.Certificate : null);
			}
			return publicKey as IPublicKey;
		}

		/// <summary>
		/// Rebuilds a public key object from the certificate. RSA uses the modulus and exponent.
		/// DSA uses the public value plus three values decoded from the algorithm parameters,
		/// passed in the prime, subprime and generator order of DsaPublicKeySpec. Any failure while
		/// building becomes code 280, and a null certificate returns null.
		/// </summary>
		protected internal IPublicKey CreateCryptoKey(ExtendedCertificateOrCertificate certificate)
		{
			if (certificate == null)
			{
				return null;
			}
			IEncodableKey key = null;
			object publicKey = certificate.CertificateField.E.anf.f;
			KeyFactory factory;
			if (publicKey is RsaPublicKey)
			{
				try
				{
					factory = (KeyFactory)KeyFactory.ForAlgorithm("RSA");
					IntegerEncoder modulus;
					modulus = new IntegerEncoder(1, ((RsaPublicKey)publicKey).Modulus.ahh);
					IntegerEncoder exponent;
					exponent = new IntegerEncoder(1, ((RsaPublicKey)publicKey).Exponent.ahh);
					key = factory.GeneratePublic(new RsaPublicKeySpec(modulus, exponent));
				}
				catch (Exception)
				{
					string message;
					message = "Could not validate key data.";
					throw new ConnectorException2(280, message);
				}
			}
			else if (publicKey is ExtensionBase)
			{
				try
				{
					PathSequence parameters;
					parameters = new PathSequence();
					parameters.Q(certificate.CertificateField.E.anf.J.amz.W());
					IntegerEncoder publicValue;
					publicValue = new IntegerEncoder(1, ((ExtensionBase)publicKey).ahh);
					IntegerEncoder prime;
					prime = new IntegerEncoder(1, parameters.nameField.ahh);
					IntegerEncoder subPrime;
					subPrime = new IntegerEncoder(1, parameters.typeField.ahh);
					IntegerEncoder generator;
					generator = new IntegerEncoder(1, parameters.valueField.ahh);
					object spec;
					spec = new DsaPublicKeySpec(publicValue, prime, subPrime, generator);
					factory = (KeyFactory)KeyFactory.ForAlgorithm("DSA");
					key = factory.GeneratePublic(spec as KeySpec);
				}
				catch (Exception)
				{
					string message;
					message = "Could not validate key data.";
					throw new ConnectorException2(280, message);
				}
			}
			else
			{
				throw new ConnectorException2(280, "Unrecognized public key format.");
			}
			return (IPublicKey)(object)key;
		}

		/// <summary>
		/// Uses the same matching rules as FindKey, but a matched certificate is preferred over Key
		/// here. If nothing matches and no key is loaded, the result is an empty string. An unknown
		/// algorithm returns the encoded bytes without a PEM wrapper.
		/// </summary>
		public virtual string ExportPublicKey(string subject, byte[] certificateData)
		{
			CertificateEntry found = null;
			int index = 0;
			while (index < this.Entries.CountItems())
			{
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (Operators.CompareString(subject, "*", false) == 0)
				{
					found = entry;
				}
				else if (Operators.CompareString(GetSubjectDn(entry.Certificate), subject, false) == 0)
				{
					found = entry;
				}
				else if (found == null && StringIndexer.b<string, string>(GetSubjectDn(entry.Certificate), subject, 332, 363) > -1)
				{
					found = entry;
				}
				if (CertificateCodec.BytesEqual(certificateData, this.GetPublicKeyBytes(entry.Certificate)))
				{
					found = entry;
					break;
				}
				index++;
			}
			byte[] encoded;
			encoded = ComponentBase.EmptyBytes;
			object publicKey = null;
			string algorithm = "";
			if (found != null && found.Certificate != null)
			{
				publicKey = CreateCryptoKey(found.Certificate);
				algorithm = GetKeyAlgorithm(found.Certificate);
			}
			else if (Key != null)
			{
				publicKey = Key.GetVerifierObject();
				if (Key.GetKeyBits() == 1)
				{
					algorithm = "RSA_RSA";
				}
				else if (Key.GetKeyBits() == 2)
				{
					algorithm = "X957_DSA";
				}
			}
			if (publicKey as IPublicKey != null)
			{
				encoded = ((IPublicKey)publicKey).GetEncoded();
			}
			if (Operators.CompareString(algorithm, "RSA_RSA", false) == 0)
			{
				encoded = CertificateCodec.EncodePem(encoded, "RSA PUBLIC KEY");
			}
			else if (Operators.CompareString(algorithm, "X957_DSA", false) == 0)
			{
				encoded = CertificateCodec.EncodePem(encoded, "DSA PUBLIC KEY");
			}
			string text;
			text = CertificateCodec.BytesToString(encoded);
			return text;
		}

		/// <summary>
		/// Both arguments are ignored. The loaded key is encoded and wrapped by GetKeyType, 1 as
		/// RSA and 2 as DSA. Any exception, including a failed encode, returns null instead of
		/// throwing.
		/// </summary>
		public virtual string ExportPrivateKey(string subject, string passphrase)
		{
			try
			{
				IEncodableKey privateKey;
				if (Key == null)
				{
					return null;
				}
				privateKey = Key.GetKeyObject();
				object encoded;
				encoded = ComponentBase.EmptyBytes;
				if ((AsymmetricKey)(object)privateKey != null)
				{
					encoded = ((AsymmetricKey)(object)privateKey).GetEncoded();
				}
				int keyType;
				keyType = GetKeyType();
				switch (keyType)
				{
					case 1:
						encoded = CertificateCodec.EncodePem(encoded as byte[], "RSA PRIVATE KEY");
						break;
					case 2:
						encoded = CertificateCodec.EncodePem(encoded as byte[], "DSA PRIVATE KEY");
						break;
				}
				return CertificateCodec.BytesToString((byte[])encoded);
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Ignores subject and reports whether the loaded key has a key object; any exception gives
		/// false.
		/// </summary>
		public virtual bool HasPrivateKey(string subject)
		{
			try
			{
				if (Key == null)
				{
					return false;
				}
				return Key.GetKeyObject() != null;
			}
			catch (Exception)
			{
			}
			return false;
		}

		public virtual string GetContainerName(string subject)
		{
			string name;
			name = "";
			return name;
		}

		/// <summary>
		/// Returns GetKeyBits of the loaded key. Without a key it returns -1 when certificates are
		/// held and 0 when the store is empty.
		/// </summary>
		public virtual int GetKeyType()
		{
			int keyType;
			if (Key != null)
			{
				keyType = Key.GetKeyBits();
			}
			else if (this.Entries.CountItems() > 0)
			{
				keyType = -1;
			}
			else
			{
				keyType = 0;
			}
			return keyType;
		}

		/// <summary>
		/// The last entry whose KeyId equals keyId wins, and with no match the first entry is used.
		/// The result holds that certificate as PEM followed by whatever issuer chain
		/// AddIssuerChain can verify, and it is empty only when the store holds no entries.
		/// </summary>
		public virtual Certificate[] FindCertificates(string keyId)
		{
			SegmentArrayList certificates;
			certificates = new SegmentArrayList();
			ExtendedCertificateOrCertificate found = null;
			int index = 0;
			while (index < this.Entries.CountItems())
			{
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				if (Operators.CompareString(entry.KeyId, keyId, false) == 0)
				{
					found = entry.Certificate;
				}
				index++;
			}
			if (found == null && this.Entries.CountItems() > 0)
			{
				found = ((CertificateEntry)this.Entries.Get(0)).Certificate;
			}
			if (found != null)
			{
				AdapterInfo.w<object, ArrayList>(certificates, new Certificate(CertificateCodec.EncodePem(GetPublicKeyBytes(found), "CERTIFICATE")), 78, 61);
				AddIssuerChain(found, certificates);
			}
			Certificate[] result;
			result = (Certificate[])certificates.ToArray(typeof(Certificate));
			return result;
		}

		/// <summary>
		/// Stops at a self-issued certificate, where the subject DN equals the GetSubjectName name.
		/// Otherwise it looks for an entry whose subject equals that name and whose key verifies
		/// the certificate's signature, appends it and recurses from it. A CryptographicException
		/// during verification moves on to the next candidate.
		/// </summary>
		private void AddIssuerChain(ExtendedCertificateOrCertificate certificate, SegmentArrayList chain)
		{
			string subject = GetSubjectDn(certificate);
			string issuer = GetSubjectName(certificate);
			if (Operators.CompareString(subject, issuer, false) == 0)
			{
				return;
			}
			int index = 0;
			while (index < this.Entries.CountItems())
			{
				CertificateEntry entry = (CertificateEntry)this.Entries.Get(index);
				string entrySubject;
				entrySubject = GetSubjectDn(entry.Certificate);
				if (Operators.CompareString(issuer, entrySubject, false) == 0)
				{
					Certificate issuerCertificate;
					issuerCertificate = new Certificate(CertificateCodec.EncodePem(GetPublicKeyBytes(entry.Certificate), "CERTIFICATE"));
					try
					{
						if (KeyConverter.VerifyCertSignature(certificate.CertificateField, issuerCertificate))
						{
							AdapterInfo.w<object, ArrayList>(chain, issuerCertificate, 578, 561);
							AddIssuerChain(entry.Certificate, chain);
							return;
						}
					}
					catch (CryptographicException)
					{
					}
				}
				index++;
			}
		}

		/// <summary>
		/// Reports every entry in order to the settings as PEM, with its subject DN, GetSubjectName
		/// name and serial, always passing false.
		/// </summary>
		public virtual void ExportChain(CertificateExportSettings settings)
		{
			int index = 0;
			while (index < this.Entries.CountItems())
			{
				ExtendedCertificateOrCertificate certificate;
				certificate = ((CertificateEntry)this.Entries.Get(index)).Certificate;
				settings.LogCertificateFlags(CertificateCodec.EncodePem(GetPublicKeyBytes(certificate), "CERTIFICATE"), GetSubjectDn(certificate), GetSubjectName(certificate), GetSerialNumber(certificate), false);
				index++;
			}
		}

		/// <summary>
		/// Importing, renaming, key creation, encryption and handle access are not available on
		/// this store; each of these members throws code 702.
		/// </summary>
		public virtual void ImportCertificate(string p, int u, int z, Certificate ae, ConnectionSettings @as, SegmentArrayList au, string bb, int bc, string be)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual void RenameCertificate(string p, string u)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual void CreateKeyPair(string p, string u, string z, int ae)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual void ImportKey(byte[] p, string u, string z, int ae)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual void AddCertificateWithKey(string p, int u, int z, Certificate ae, ConnectionSettings @as, SegmentArrayList au, string bb, int bc, string be)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual string EncryptData(byte[] p, long u, int z, string ae)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual IntPtr GetHandle()
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public virtual void SetHandle(IntPtr p)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}
	}
}
