/*
 * Loads keys and certificates from a byte buffer whose text encoding is picked by a numeric format
 * code, and then answers lookups against what was loaded. SendPacket stores the password and
 * format and hands off to LoadStore, which fills Records with CertificateEntry2 items and sets Key
 * and KeyBlob. The Read helpers turn PEM, SSH2, PPK, PKCS#8 and XML forms into AsymmetricKey
 * objects. SelectCertificate, ExportItem, ComputeHash, ListItems, GetText and the other queries
 * all read that shared state, so SendPacket must run first. Failures raise SftpException2 with
 * code 271 for unreadable data, 272 when a certificate can't be found, 280 for bad key data and
 * 702 for operations this store does not support.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal class CertificateStore3 : SftpConnectionBase, ISessionClient
	{
		internal string Passphrase2;
		internal ObjectList PendingEntries = null;
		internal nint Handle = 0;
		internal Certificate Certificate = null;
		/// <summary>
		/// The last key parsed by LoadStore. It is replaced by each key block that is read, so when
		/// a PEM text holds several key blocks, the final one wins.
		/// </summary>
		protected internal AsymmetricKey Key = null;
		protected internal string KeyComment = "";
		/// <summary>
		/// Holds the password passed to SendPacket. It decrypts private keys, and when a PEM block
		/// has no label, a non-empty value makes LoadStore treat that block as a private key.
		/// </summary>
		protected internal string Identity = "";
		/// <summary>
		/// CertificateEntry2 items, in the order they were parsed. LoadStore appends to this list
		/// and never clears it.
		/// </summary>
		protected internal ObjectList Records = new ObjectList();
		/// <summary>
		/// Set by SelectCertificate to the subject DN of the certificate it chose.
		/// </summary>
		protected internal string SubjectName = "";
		protected internal int FormatCode = 0;
		/// <summary>
		/// The payload of the HostConfig most recently returned by SelectCertificate.
		/// </summary>
		protected internal byte[] Digest = SftpConnectionBase.EmptyBytes;
		protected internal byte[] Payload = SftpConnectionBase.EmptyBytes;
		/// <summary>
		/// Public key data kept in text form, either a whole PEM block or base64 SSH2 bytes. When
		/// it is non-empty, SelectCertificate describes this key rather than any certificate.
		/// </summary>
		protected internal byte[] KeyBlob = SftpConnectionBase.EmptyBytes;
		/// <summary>
		/// The text of the input before KeyCodec.DecodeStoreText ran. It is only set for the format
		/// codes that LoadStore decodes first.
		/// </summary>
		protected internal string EncodedText = null;

		protected internal CertificateStore3()
			: base(new object())
		{
		}

		/// <summary>
		/// Entry point that loads a store. The password must be stored before LoadStore runs,
		/// because the parsing helpers read Identity. Records is not reset, so a second call adds
		/// its certificates to those already loaded.
		/// </summary>
		public virtual void SendPacket(int format, byte[] data, string identity)
		{
			this.Identity = identity;
			this.FormatCode = format;
			this.LoadStore(format, data);
		}

		/// <summary>
		/// Only the cached encoded text is dropped; the loaded keys and records stay in place.
		/// </summary>
		public virtual void Disconnect()
		{
			this.EncodedText = null;
		}

		/// <summary>
		/// Parses the store data according to the format code. If the text holds PEM blocks, every
		/// block is handled in turn: certificates go to Records and keys replace Key. Otherwise the
		/// format code chooses one whole-text parser. Empty text does nothing. A format that no
		/// branch handles throws 271.
		/// </summary>
		private void LoadStore(int format, byte[] data)
		{
			string text = PemCodec.BytesToUtf8Text(data);
			// Formats 6, 8, 13, 14 and 16 carry text that must go through KeyCodec.DecodeStoreText
			// before it is parsed. The remaining formats are parsed as they arrive.
			bool plain = format != 6 && format != 8 && format != 13 && format != 14 && format != 16;
			if (!plain)
			{
				this.EncodedText = text;
				data = KeyCodec.DecodeStoreText(text);
				text = PemCodec.BytesToUtf8Text(data);
			}
			if (!PemCodec.IsNullOrEmpty(text))
			{
				// Taken before parsing, so that the check after the branches can tell whether this
				// call added any certificate.
				int recordCount = this.Records.GetCount();
				MatchCursor blocks = KeyCodec.PemPattern.Match(text);
				if (blocks.HasCurrent())
				{
					do
					{
						// Named groups of PemPattern: 0 is the whole block, 3 the label, 5 the key
						// type, 7 the key kind, 8 the header lines and 9 the base64 body.
						string block = blocks.GroupValue(0);
						string label = blocks.GroupValue(3);
						string keyType = blocks.GroupValue(5);
						string keyKind = blocks.GroupValue(7);
						string headers = blocks.GroupValue(8);
						string body = blocks.GroupValue(9);
						// A block with no label has its type and kind set here. Formats 6 to 9
						// reject such a block. Formats 10 and 13 turn the kind into an SSH2 type,
						// so a kind of PUBLIC yields "SSH2 PUBLIC". The kind then depends only on
						// whether a password was given.
						if (!(label != null && HttpFileReceiver.GetStringLength<string>(label, 498, 'Ƨ') != 0))
						{
							switch (format)
							{
								case 6:
								case 7:
								case 8:
								case 9:
									throw new SftpException2(271, "Cannot open certificate store: public key encoding method is unknown.");
								case 10:
								case 13:
									keyType = "SSH2 " + keyKind;
									break;
							}
							if (this.Identity != null && HttpFileReceiver.GetStringLength<string>(this.Identity, 402, 'Ǉ') > 0)
							{
								keyKind = "PRIVATE";
							}
							else
							{
								keyKind = "PUBLIC";
							}
						}
						// Label comparison ignores case, so a label of "certificate" is also taken
						// as a certificate block.
						if (label != null && PemCodec.EqualsIgnoreCase(label, "CERTIFICATE"))
						{
							CertificateEntry2 entry = new CertificateEntry2();
							entry.Certificate = ParseCertificate(KeyCodec.DecodeBase64(PemCodec.EncodeUtf8(body)));
							entry.Alias = GetSubjectDn(entry.Certificate);
							CipherDecryptor.AppendItem<ArrayList, object>(this.Records, entry, 'Ȍ', 'Ȳ');
						}
						else
						{
							// For public key blocks, the full PEM text is kept in KeyBlob so that
							// SelectCertificate can fingerprint it later.
							if (PemCodec.EqualsIgnoreCase(keyKind, "PUBLIC"))
							{
								this.KeyBlob = PemCodec.EncodeUtf8(block);
							}
							this.Key = ReadPemKey(body, this.Identity, headers, keyKind, keyType, this.KeyComment);
						}
					}
					while (blocks.MoveNext());
				}
				else if (format == 8 || format == 9)
				{
					try
					{
						CertificateEntry2 entry = new CertificateEntry2();
						entry.Certificate = ParseCertificate(KeyCodec.DecodeBase64(data));
						entry.Alias = GetSubjectDn(entry.Certificate);
						CipherDecryptor.AppendItem<ArrayList, object>(this.Records, entry, 'Ɗ', 'ƴ');
					}
					catch (SftpException2 ex)
					{
						throw new SftpException2(ex, 271, "Invalid certificate.");
					}
				}
				else if (format == 13 || format == 10)
				{
					MatchCursor publicMatch = KeyCodec.Ssh2PublicPattern.Match(text);
					if (publicMatch.HasCurrent())
					{
						text = publicMatch.GroupValue(2);
						data = PemCodec.EncodeUtf8(text);
					}
					this.KeyBlob = data;
					this.Key = ReadKeyBytes(data, "", "", "PUBLIC", "SSH2 PUBLIC", this.KeyComment);
				}
				else if (format == 14 || format == 15)
				{
					// PPK text must match PuttyKeyPattern; there is no fallback, so text that does
					// not match throws 271.
					MatchCursor puttyMatch = KeyCodec.PuttyKeyPattern.Match(text);
					if (puttyMatch.HasCurrent())
					{
						this.Key = ReadPuttyKey(puttyMatch, this.Identity, this.KeyComment);
					}
					else
					{
						throw new SftpException2(271, "Cannot open certificate store: PPK encoding method is unknown.");
					}
				}
				else if (format == 16 || format == 17)
				{
					// A cheap substring test that runs before XML parsing, so text containing none
					// of the three element names is rejected without building a DOM.
					bool hasXmlKey = TextSearchHelper.FindTextIndex<string, string>(text, "DSAKeyValue", 295, 333) >= 0 || TextSearchHelper.FindTextIndex<string, string>(text, "RSAKeyValue", 287, 373) >= 0 || TextSearchHelper.FindTextIndex<string, string>(text, "X509Data", 554, 576) >= 0;
					if (hasXmlKey)
					{
						XmlDomBuilder document = new XmlDomBuilder(null, new object());
						document.SetDomMode(true);
						document.AppendText(text);
						ObjectList keys = new ObjectList();
						ReadXmlKeys(document.CurrentNode, this.KeyComment, this.Records, keys);
						// The check uses the total size of Records, so certificates loaded by an
						// earlier SendPacket call also satisfy it. When several XML keys are
						// found, only the first becomes Key.
						if (!(this.Records.GetCount() > 0 || keys.GetCount() > 0))
						{
							throw new SftpException2(271, "Cannot open certificate store: XML encoding method is unknown.");
						}
						if (keys.GetCount() > 0)
						{
							this.Key = (AsymmetricKey)keys.GetElementAt(0);
						}
					}
					else
					{
						throw new SftpException2(271, "Cannot open certificate store: XML encoding method is unknown.");
					}
				}
				else
				{
					string message = "Cannot open certificate store: could not read store data.";
					throw new SftpException2(271, message);
				}
				// A private key loaded without any new certificate gets a generated self-signed
				// certificate. This gives the certificate lookups an entry for the key, and
				// HasPrivateKey marks that entry.
				if (this.Records.GetCount() == recordCount && this.Key != null && this.Key.GetPrivateKey() != null)
				{
					CertificateEntry2 entry = new CertificateEntry2();
					entry.Certificate = CreateSelfSignedEntry(this.Key);
					entry.Alias = GetSubjectDn(entry.Certificate);
					entry.HasPrivateKey = true;
					this.Records.Add(entry);
				}
			}
		}

		/// <summary>
		/// Builds a certificate for a key that arrived without one. Algorithm 2 is taken as DSA and
		/// every other value as RSA. CryptographicException from generation is wrapped in
		/// SftpException2.
		/// </summary>
		private static ExtendedCertificateChoice CreateSelfSignedEntry(AsymmetricKey key)
		{
			ExtendedCertificateChoice result = new ExtendedCertificateChoice();
			object keyPair = null;
			if (key.GetAlgorithm() == 2)
			{
				keyPair = KeyCodec.CreateDsaKey((IChannelFactory)key.GetPrivateKey(), (IChannelReader)key.GetPublicKey());
			}
			else
			{
				keyPair = KeyCodec.CreateRsaKey((IChannelBase)key.GetPrivateKey(), (IChannelSource)key.GetPublicKey());
			}
			try
			{
				// The subject is "CN=pem_key_" followed by PemCodec.NewLineText(). The certificate
				// is signed with SHA1.
				result.Certificate = KeyCodec.CreateSelfSignedCertificate(keyPair, "CN=pem_key_" + PemCodec.NewLineText(), 1, 365, null, null, "SHA1");
			}
			catch (CryptographicException ex)
			{
				throw new SftpException2(ex);
			}
			return result;
		}

		/// <summary>
		/// DecodeOrThrow raises on malformed DER, so callers never receive a half-built
		/// certificate.
		/// </summary>
		private static ExtendedCertificateChoice ParseCertificate(byte[] data)
		{
			ExtendedCertificateChoice result = new ExtendedCertificateChoice();
			result.DecodeOrThrow(data);
			return result;
		}

		/// <summary>
		/// Walks an XML DOM depth first. X509Data adds one certificate from its X509Certificate
		/// child, and RSAKeyValue or DSAKeyValue adds one key. The walk only goes down through
		/// nodes that match none of these names, so nothing nested inside a matched node is
		/// examined. A null node ends the branch.
		/// </summary>
		private static void ReadXmlKeys(RemoteNode node, string comment, ObjectList certificates, ObjectList keys)
		{
			if (node != null)
			{
				if (node.MatchesFilter("X509Data"))
				{
					object certificateNode = node.FindByName("X509Certificate");
					if (certificateNode != null)
					{
						CertificateEntry2 entry = new CertificateEntry2();
						entry.Certificate = ParseCertificate(PemCodec.DecodeBase64(((RemoteNode)certificateNode).GetPath()));
						entry.Alias = GetSubjectDn(entry.Certificate);
						CipherDecryptor.AppendItem<ArrayList, object>(certificates, entry, 'ɩ', 'ɗ');
					}
				}
				else if (node.MatchesFilter("RSAKeyValue"))
				{
					// Each child element with a known name fills one parameter from its base64
					// text; other children are ignored. Parameters that do not appear stay null,
					// so a document with only Modulus and Exponent produces a public-only
					// parameter set.
					RSAParameters rsaParameters = default(RSAParameters);
					for (int index = 0; index < node.GetDepth(); index++)
					{
						RemoteNode child = node.GetAt(index);
						if (child.MatchesFilter("Modulus"))
						{
							rsaParameters.Modulus = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("Exponent"))
						{
							rsaParameters.Exponent = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("D"))
						{
							rsaParameters.D = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("P"))
						{
							rsaParameters.P = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("Q"))
						{
							rsaParameters.Q = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("DP"))
						{
							rsaParameters.DP = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("DQ"))
						{
							rsaParameters.DQ = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("InverseQ"))
						{
							rsaParameters.InverseQ = PemCodec.DecodeBase64(child.GetPath());
						}
					}
					CipherDecryptor.AppendItem<ArrayList, object>(keys, new CharFinder(rsaParameters, comment), '̓', 'ͽ');
				}
				else if (node.MatchesFilter("DSAKeyValue"))
				{
					// Same approach as the RSA branch: P, Q, G, Y and the optional X are decoded
					// from base64 into DSAParameters.
					DSAParameters dsaParameters = default(DSAParameters);
					for (int index = 0; index < node.GetDepth(); index++)
					{
						RemoteNode child = node.GetAt(index);
						if (child.MatchesFilter("P"))
						{
							dsaParameters.P = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("Q"))
						{
							dsaParameters.Q = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("G"))
						{
							dsaParameters.G = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("Y"))
						{
							dsaParameters.Y = PemCodec.DecodeBase64(child.GetPath());
						}
						else if (child.MatchesFilter("X"))
						{
							dsaParameters.X = PemCodec.DecodeBase64(child.GetPath());
						}
					}
					CipherDecryptor.AppendItem<ArrayList, object>(keys, new DsaKeyReader(dsaParameters, comment), 'a', '_');
				}
				else
				{
					for (int index = 0; index < node.GetDepth(); index++)
					{
						ReadXmlKeys(node.GetAt(index), comment, certificates, keys);
					}
				}
			}
		}

		/// <summary>
		/// Decodes a PPK match. Group 3 names the encryption, group 6 holds the public blob and
		/// group 8 the private blob. The private blob is base64-decoded and decrypted with the
		/// password before any algorithm check, so a wrong password can fail here even for a
		/// supported key type.
		/// </summary>
		private static AsymmetricKey ReadPuttyKey(MatchCursor match, string password, string comment)
		{
			string encryption = match.GroupValue(3);
			string publicText = match.GroupValue(6);
			string privateText = match.GroupValue(8);
			PacketBuffer privateBuffer = new PacketBuffer(KeyCodec.DecryptPuttyKey(KeyCodec.DecodeBase64(PemCodec.EncodeUtf8(privateText)), password, encryption));
			PacketBuffer publicBuffer = new PacketBuffer(KeyCodec.DecodeBase64(PemCodec.EncodeUtf8(publicText)));
			object algorithm = "";
			try
			{
				// The first field of the public blob names the algorithm. Only ssh-rsa and ssh-dss
				// are accepted, compared without regard to case.
				algorithm = publicBuffer.ReadBigNumber();
			}
			catch (SftpException2 ex)
			{
				string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
				throw new SftpException2(ex, 271, message);
			}
			object key;
			if (PemCodec.EqualsIgnoreCase((string)algorithm, "ssh-rsa"))
			{
				key = new PpkRsaKey(publicBuffer, privateBuffer, comment);
			}
			else if (PemCodec.EqualsIgnoreCase((string)algorithm, "ssh-dss"))
			{
				key = new PpkDsaKey(publicBuffer, privateBuffer, comment);
			}
			else
			{
				throw new SftpException2(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
			}
			return (AsymmetricKey)key;
		}

		/// <summary>
		/// Thin wrapper: it converts the PEM body text to bytes, and ReadKeyBytes does the base64
		/// decoding.
		/// </summary>
		private static AsymmetricKey ReadPemKey(string body, string password, string headers, string keyKind, string keyType, string comment)
		{
			object key = ReadKeyBytes(PemCodec.EncodeUtf8(body), password, headers, keyKind, keyType, comment);
			return (AsymmetricKey)key;
		}

		/// <summary>
		/// Turns base64 key bytes into an AsymmetricKey. It takes the optional DEK-Info header into
		/// account and dispatches on the key type and kind. The order of checks matters: the two
		/// SSH2 types are tested before the generic private and public paths. If no branch builds a
		/// key, the method throws 271.
		/// </summary>
		private static AsymmetricKey ReadKeyBytes(byte[] data, string password, string headers, string keyKind, string keyType, string comment)
		{
			byte[] iv = null;
			object cipherName = null;
			bool isPrivate = keyKind != null && PemCodec.EqualsIgnoreCase(keyKind, "PRIVATE");
			object key = null;
			// Scans the PEM header lines. Only DEK-Info is used: its value "cipher,iv" is split on
			// the comma, and the part before it becomes the cipher name. The IV is derived from
			// the part after it by PemCodec.CompressSlice. A DEK-Info value without a comma would
			// leave parts[1] missing.
			if (headers != null && HttpFileReceiver.GetStringLength<string>(headers, 588, 'ș') > 0)
			{
				MatchCursor headerMatch = KeyCodec.HeaderPattern.Match(headers);
				if (headerMatch.HasCurrent())
				{
					do
					{
						string name = headerMatch.GroupValue(1);
						string value = headerMatch.GroupValue(2);
						if (value != null && HttpFileReceiver.GetStringLength<string>(value, 733, 'ʈ') > 0)
						{
							value = PbkdfKeyDeriver.TrimString<string>(value, 922, 941);
							if (PemCodec.EqualsIgnoreCase(name, "DEK-Info"))
							{
								string[] parts = PemCodec.SplitTextTrimmed(value, ",", true);
								cipherName = parts[0];
								iv = PemCodec.CompressSlice(8, PemCodec.EncodeUtf8(parts[1]));
							}
						}
					}
					while (headerMatch.MoveNext());
				}
			}
			// The data is decoded once here, so every branch below works on binary bytes.
			data = KeyCodec.DecodeBase64(data);

			if (PemCodec.EqualsIgnoreCase(keyType, "SSH2 ENCRYPTED PRIVATE"))
			{
				PacketBuffer buffer = new PacketBuffer(data);
				// The SSH2 encrypted private blob has to start with this fixed 32-bit value; any
				// other value throws 271.
				if (buffer.ReadUInt32() != 1064303083)
				{
					string message = "Cannot open certificate store: invalid header in \"" + keyType + "\" data.";
					throw new SftpException2(271, message);
				}
				// The second 32-bit field is read only to move past it. It is followed by the
				// algorithm name, the cipher name and the length-prefixed encrypted key.
				buffer.ReadUInt32();
				object algorithm = buffer.ReadBigNumber();
				cipherName = buffer.ReadBigNumber();
				data = buffer.ReadLengthPrefixedBytes();
				data = KeyCodec.DecryptPrivateKey(data, password, (string)cipherName, null, true);
				algorithm = SetOfAttributeEntries.ReadEnvironmentVariable<string>((string)algorithm, 273, 357);
				// Matched by prefix, so an algorithm string that carries extra text after the
				// prefix still selects RSA or DSA. Any other algorithm leaves key null, and the
				// final check throws.
				if (NameComponent.CheckPrefix<string, string>((string)algorithm, "if-modn{sign{rsa", 'Ċ', 'Ņ'))
				{
					key = new Ssh2RsaPrivateKey(data, comment);
				}
				else if (NameComponent.CheckPrefix<string, string>((string)algorithm, "dl-modp{sign{dsa", 'Ͱ', '̿'))
				{
					key = new Ssh2DsaPrivateKey(data, comment);
				}
			}
			else if (PemCodec.EqualsIgnoreCase(keyType, "SSH2 PUBLIC"))
			{
				PacketBuffer buffer = new PacketBuffer(data);
				object algorithm = "";
				try
				{
					algorithm = buffer.ReadBigNumber();
				}
				catch (SftpException2 ex)
				{
					string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
					throw new SftpException2(ex, 271, message);
				}
				if (PemCodec.EqualsIgnoreCase(algorithm as string, "ssh-rsa"))
				{
					key = new Ssh2RsaPublicKey(buffer, comment);
				}
				else if (PemCodec.EqualsIgnoreCase(algorithm as string, "ssh-dss"))
				{
					key = new Ssh2DsaPublicKey(buffer, comment);
				}
				else
				{
					string message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
					throw new SftpException2(271, message);
				}
			}
			else if (isPrivate)
			{
				// PKCS#8 is used only for the plain "PRIVATE" or "ENCRYPTED PRIVATE" types when no
				// DEK-Info header is present. For example, "RSA PRIVATE" without headers goes to
				// the legacy branch, and "PRIVATE" with a DEK-Info header also goes there.
				bool legacyFormat = cipherName is string || iv != null || (!PemCodec.EqualsIgnoreCase(keyType, "ENCRYPTED PRIVATE") && !PemCodec.EqualsIgnoreCase(keyType, "PRIVATE"));
				if (!legacyFormat)
				{
					key = ReadPkcs8Key(data, false, PemCodec.EqualsIgnoreCase(keyType, "ENCRYPTED PRIVATE"), password, comment);
				}
				else
				{
					// The legacy path passes cipherName and iv through, and both are null when
					// there was no DEK-Info header. A type other than RSA or DSA PRIVATE, such as
					// "EC PRIVATE", leaves key null, and the method then throws.
					data = KeyCodec.DecryptPrivateKey(data, password, cipherName as string, iv, false);
					if (PemCodec.EqualsIgnoreCase(keyType, "RSA PRIVATE"))
					{
						key = new PemRsaPrivateKey(data, comment);
					}
					else if (PemCodec.EqualsIgnoreCase(keyType, "DSA PRIVATE"))
					{
						key = new PemDsaPrivateKey(data, comment);
					}
				}
			}
			else
			{
				if (PemCodec.EqualsIgnoreCase(keyType, "RSA PUBLIC"))
				{
					key = new PemRsaPublicKey(data, comment);
				}
				else if (PemCodec.EqualsIgnoreCase(keyType, "DSA PUBLIC"))
				{
					key = new PemDsaPublicKey(data, comment);
				}
				else if (PemCodec.EqualsIgnoreCase(keyType, "PUBLIC"))
				{
					// A bare "PUBLIC" type is read as a DER SubjectPublicKeyInfo, and its
					// algorithm OID picks RSA or DSA.
					key = ReadPublicKeyInfo(data, comment);
				}
			}
			if (key as AsymmetricKey == null)
			{
				throw new SftpException2(271, "Cannot open certificate store: the private key format is unknown.");
			}
			return key as AsymmetricKey;
		}

		/// <summary>
		/// Parses a DER PKCS#8 key. When encrypted is true, the EncryptedPrivateKeyInfo is
		/// decrypted first, and then the algorithm OID of the PrivateKeyInfo picks the RSA or DSA
		/// class. The decode flag adds a base64 step, which ReadKeyBytes never requests because it
		/// passes false.
		/// </summary>
		private static AsymmetricKey ReadPkcs8Key(byte[] data, bool decode, bool encrypted, string password, string comment)
		{
			object key = null;
			Asn1Reader reader = null;
			try
			{
				if (decode)
				{
					data = KeyCodec.DecodeBase64(data);
				}
				if (encrypted)
				{
					reader = new Asn1Reader(data);
					// Element 1 of the outer sequence holds the encrypted bytes, and the nested
					// readers below walk the PBES2 parameters. The scheme OID is at [0][0], the
					// KDF OID with its salt and iteration count is at [0][0][1][0], and the cipher
					// OID with its IV is at [0][0][1][1].
					data = reader.GetSubReader(0).ReadBytesAt(1);
					string schemeOid = reader.GetSubReader(0).GetSubReader(0).ReadObjectIdentifier();
					string kdfOid = reader.GetSubReader(0).GetSubReader(0).GetSubReader(1).GetSubReader(0).ReadObjectIdentifier();
					Asn1Reader kdfParameters = reader.GetSubReader(0).GetSubReader(0).GetSubReader(1).GetSubReader(0).GetSubReader(1);
					byte[] salt = kdfParameters.ReadOctetString();
					int iterations = kdfParameters.ReadInteger();
					Asn1Reader cipherParameters = reader.GetSubReader(0).GetSubReader(0).GetSubReader(1).GetSubReader(1);
					string cipherOid = cipherParameters.ReadObjectIdentifier();
					byte[] cipherIv = cipherParameters.ReadOctetString();
					// Only PBES2 with PBKDF2, and DES-EDE3-CBC as the cipher, pass these checks;
					// other schemes throw 271 before any decryption is attempted.
					if (!(CodeLengthEncoder.AreStringsEqual<string, string>(kdfOid, "1.2.840.113549.1.5.12", 'ń', 368) && CodeLengthEncoder.AreStringsEqual<string, string>(schemeOid, "1.2.840.113549.1.5.13", ',', 24)))
					{
						throw new SftpException2(271, "Failed to decode PKCS8 private key: we only support pkcs5PBKDF2 & pkcs5PBES2.");
					}
					if (!CodeLengthEncoder.AreStringsEqual<string, string>(cipherOid, "1.2.840.113549.3.7", '\u009C', 168))
					{
						throw new SftpException2(271, "Failed to decode PKCS8 private key: we only support DES-EDE3-CBC encryption schema.");
					}
					cipherOid = "DES-EDE3-CBC";
					// The key is derived with PBKDF2 using HMAC-SHA1 and the salt and iteration
					// count taken from the file, and the data is then decrypted with the IV from
					// the cipher parameters.
					data = KeyCodec.DecryptPkcs8(data, password, cipherOid, salt, false, "hmacsha1", iterations, cipherIv);
				}
				reader = new Asn1Reader(data);
				reader.ReadSequence();
				// In a PrivateKeyInfo, element 0 is the version, so the algorithm identifier is at
				// index 1.
				string algorithmOid = reader.GetSubReader(1).ReadObjectIdentifier();
				if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.113549.1.1.1", '̝', 809))
				{
					key = new PemRsaPrivateKey(data, comment);
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.10040.4.1", '\u0004', 48))
				{
					key = new PemDsaPrivateKey(data, comment);
				}
				else
				{
					string message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
					throw new SftpException2(271, message);
				}
			}
			catch (SftpException2 ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new SftpException2(271, "Failed to decode PKCS8 private key: " + SftpException2.Describe(ex));
			}
			return key as AsymmetricKey;
		}

		/// <summary>
		/// Reads a SubjectPublicKeyInfo, where the algorithm identifier is element 0, and builds
		/// the RSA or DSA public key class. Exceptions are handled the same way as in ReadPkcs8Key.
		/// </summary>
		private static AsymmetricKey ReadPublicKeyInfo(byte[] data, string comment)
		{
			object key = null;
			try
			{
				Asn1Reader reader = new Asn1Reader(data);
				reader.ReadSequence();
				string algorithmOid = reader.GetSubReader(0).ReadObjectIdentifier();
				if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.113549.1.1.1", 'ī', 287))
				{
					key = new PemRsaPublicKey(data, comment);
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.10040.4.1", 'ʱ', 645))
				{
					key = new PemDsaPublicKey(data, comment);
				}
				else
				{
					string message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
					throw new SftpException2(271, message);
				}
			}
			catch (SftpException2 ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new SftpException2(271, "Failed to decode public key: " + SftpException2.Describe(ex));
			}
			return key as AsymmetricKey;
		}

		/// <summary>
		/// Looks up a certificate by issuer DN and serial number.
		/// </summary>
		public virtual HostConfig ReadRecordText(string issuer, string serial)
		{
			return this.SelectCertificate(issuer, serial, "", null);
		}

		/// <summary>
		/// Looks up a certificate by subject, by "*" or by matching encoded bytes.
		/// </summary>
		public virtual HostConfig ReadRecord(string subject, byte[] keyBytes)
		{
			return this.SelectCertificate("", "", subject, keyBytes);
		}

		/// <summary>
		/// Chooses a certificate and describes it in a HostConfig. If both issuer and serial are
		/// non-empty, entries must match both, and because that loop never breaks, the last match
		/// wins. Otherwise the rules are: "*" takes the first entry; an exact DN match or equal
		/// bytes stop the search; a substring match is kept only while nothing else has been found.
		/// </summary>
		protected internal virtual HostConfig SelectCertificate(string issuer, string serial, string subject, byte[] keyBytes)
		{
			CertificateEntry2 found = null;
			for (int index = 0; index < this.Records.GetCount(); index++)
			{
				CertificateEntry2 entry = (CertificateEntry2)this.Records.GetElementAt(index);
				if (HttpFileReceiver.GetStringLength<string>(issuer, 207, '\u009A') > 0 && HttpFileReceiver.GetStringLength<string>(serial, 534, 'Ƀ') > 0)
				{
					string entryIssuer = GetSubjectName(entry.Certificate);
					string entrySerial = GetSerialNumber(entry.Certificate);
					// The issuer DN must match exactly. Serials are compared after each one has
					// gone through AesTransform.GetUpperExtension, the same step GetSerialNumber
					// applies.
					if (CodeLengthEncoder.AreStringsEqual<string, string>(entryIssuer, issuer, 'ʍ', 697) && CodeLengthEncoder.AreStringsEqual<string, string>(AesTransform.GetUpperExtension<string>(entrySerial, 441, 'ǿ'), AesTransform.GetUpperExtension<string>(serial, 646, 'ˀ'), 'ř', 365))
					{
						found = entry;
					}
				}
				else
				{
					string entrySubject = GetSubjectDn(entry.Certificate);
					if (CodeLengthEncoder.AreStringsEqual<string, string>(subject, "*", '/', 27))
					{
						found = entry;
						break;
					}
					if (PemCodec.EqualsIgnoreCase(entrySubject, subject))
					{
						found = entry;
						break;
					}
					// The fallback substring test runs on both names after
					// SetOfAttributeEntries.ReadEnvironmentVariable. Because of found == null, an
					// earlier fuzzy match is not replaced by a later one, though an exact or byte
					// match still takes over.
					if (found == null && TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(entrySubject, 191, 203), SetOfAttributeEntries.ReadEnvironmentVariable<string>(subject, 239, 155), 107, 1) > -1)
					{
						found = entry;
					}
					if (PemCodec.BytesEqual(keyBytes, GetRawKeyBytes(entry.Certificate)))
					{
						found = entry;
						break;
					}
				}
			}

			HostConfig config = new HostConfig();
			// A loaded public key blob takes priority over any certificate. The config then holds
			// only the algorithm tag, three fingerprints and the key size.
			if (this.KeyBlob != null && this.KeyBlob.Length > 0)
			{
				config.SetPayload(this.KeyBlob);
				if (this.Key.GetAlgorithm() == 1)
				{
					config.SetTag("RSA_RSA");
				}
				else if (this.Key.GetAlgorithm() == 2)
				{
					config.SetTag("X957_DSA");
				}
				byte[] keyData;
				// A PEM-armoured blob has its key bytes extracted, and a bare blob is
				// base64-decoded. Either way, the fingerprints are computed over binary key data
				// and not over the text.
				MatchCursor pem = KeyCodec.PemPattern.Match(PemCodec.BytesToAsciiText(this.KeyBlob));
				if (pem.HasCurrent())
				{
					keyData = KeyCodec.ExtractKeyBytes(this.KeyBlob);
				}
				else
				{
					keyData = KeyCodec.DecodeBase64(this.KeyBlob);
				}
				config.SetLabel(KeyCodec.ComputeFingerprint("MD5", keyData));
				config.SetHostName(KeyCodec.ComputeFingerprint("SHA1", keyData));
				config.SetAlias(KeyCodec.ComputeFingerprint("SHA256", keyData));
				if (this.Key != null)
				{
					config.SetDepth(this.Key.GetKeySize());
				}
			}
			else if (found != null)
			{
				// Fills every field from the chosen certificate. Host is the issuer DN built by
				// GetSubjectName, while Mode and Comment carry the subject DN and the alias. The
				// fingerprints are taken over the bytes from GetRawKeyBytes.
				this.SubjectName = GetSubjectDn(found.Certificate);
				byte[] rawKey = GetRawKeyBytes(found.Certificate);
				config.SetPayload(rawKey);
				config.SetPrimaryName(this.GetNotBefore(found.Certificate));
				config.SetSecondaryName(GetNotAfter(found.Certificate));
				config.SetEntries(GetExtensions(found.Certificate));
				config.SetHost(GetSubjectName(found.Certificate));
				config.SetComment(found.Alias);
				config.SetTag(GetKeyAlgorithm(found.Certificate));
				config.SetDepth(GetKeySize(found.Certificate));
				config.SetOwner(GetSerialNumber(found.Certificate));
				config.SetRoot(GetSignatureAlgorithmName(found.Certificate));
				config.SetMode(this.SubjectName);
				config.SetLabel(KeyCodec.ComputeFingerprint("MD5", rawKey));
				config.SetHostName(KeyCodec.ComputeFingerprint("SHA1", rawKey));
				config.SetAlias(KeyCodec.ComputeFingerprint("SHA256", rawKey));
				config.SetNote(this.GetVersion(found.Certificate));
				config.SetKey(found.FriendlyName);
				config.SetEnabled(found.HasPrivateKey);
			}
			else if (this.Key == null)
			{
				throw new SftpException2(272, "Cannot find specified certificate.");
			}
			this.Digest = config.GetPayload();
			return config;
		}

		public virtual void DeleteItem(string name)
		{
			throw new SftpException2(702, "Not implemented.");
		}

		/// <summary>
		/// Returns a copy of the certificate's encoded bytes. These are the same bytes that
		/// ListItems and ApplyOptions wrap as CERTIFICATE PEM, and that the lookups compare against
		/// caller-supplied bytes.
		/// </summary>
		protected internal byte[] GetRawKeyBytes(ExtendedCertificateChoice certificate)
		{
			byte[] encoded = PemCodec.CopyBytes(certificate.GetValueBytes());
			return encoded;
		}

		/// <summary>
		/// The validity start is parsed as stored and formatted as dd-MMM-yyyy HH:mm:ss.
		/// </summary>
		protected internal string GetNotBefore(ExtendedCertificateChoice certificate)
		{
			DateTime notBefore = HttpDateTime.ParseDate(certificate.Certificate.TbsCertificate.Validity.NotBefore.TimeText);
			string text = HttpDateTime.FormatOffsetCompact(notBefore, "dd-MMM-yyyy HH:mm:ss");
			return text;
		}

		protected internal string GetNotAfter(ExtendedCertificateChoice certificate)
		{
			string timeText = certificate.Certificate.TbsCertificate.Validity.NotAfter.TimeText;
			// A 13-character time is a two-digit-year UTCTime. Years below 50 are given the prefix
			// "20", so "491231235959Z" becomes "20491231235959Z"; years from 50 up are left as
			// they are.
			if (HttpFileReceiver.GetStringLength<string>(timeText, 65, '\u0014') == 13)
			{
				int year = PemCodec.ParseInteger(PemCodec.Substring(timeText, 0, 2));
				if (year < 50)
				{
					timeText = "20" + timeText;
				}
			}
			DateTime notAfter = HttpDateTime.ParseDate(timeText);
			string text = HttpDateTime.FormatOffsetCompact(notAfter, "dd-MMM-yyyy HH:mm:ss");
			return text;
		}

		/// <summary>
		/// Returns one NamedBytes item for each extension, holding its OID, its raw value and its
		/// critical flag. The flag is true only when the critical field is present and its first
		/// byte is non-zero. A certificate without extensions gives an empty list.
		/// </summary>
		protected internal ObjectList GetExtensions(ExtendedCertificateChoice certificate)
		{
			ObjectList result = new ObjectList();
			if (certificate.Certificate.TbsCertificate.Extensions.AcceptsInput)
			{
				ExtensionList extensions = new ExtensionList();
				extensions.DecodeOrThrow(certificate.Certificate.TbsCertificate.Extensions.Content);
				for (int index = 0; index < extensions.ChildCount(); index++)
				{
					Extension extension = (Extension)extensions.GetChild(index);
					CipherDecryptor.AppendItem<ArrayList, object>(result, new NamedBytes(extension.SubjectField.ObjectIdentifier, extension.ValueField.Content, extension.CriticalField.GetAcceptsInput() && extension.CriticalField.Content[0] != 0), 'ρ', 'Ͽ');
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a comma-separated DN from the Issuer field, not the Subject. Values with tag 30
		/// (BMPString) are decoded as UTF-16BE and all others as UTF-8. A value that contains a
		/// comma is wrapped in quotes.
		/// </summary>
		protected internal string GetSubjectName(ExtendedCertificateChoice certificate)
		{
			ArrayList rdns = certificate.Certificate.TbsCertificate.Issuer.Rdns.Children;
			string name = "";
			for (int rdnIndex = 0; rdnIndex < (rdns as ObjectList).GetCount(); rdnIndex++)
			{
				RdnSequence2 rdn = (RdnSequence2)(rdns as ObjectList).GetElementAt(rdnIndex);
				ArrayList components = rdn.Children;
				for (int componentIndex = 0; componentIndex < (components as ObjectList).GetCount(); componentIndex++)
				{
					NameComponent component = (NameComponent)(components as ObjectList).GetElementAt(componentIndex);
					string attribute = ((AsnObjectIdentifierElement)component.Encoder).ObjectIdentifier;
					string value = "";
					if (component.InnerEncoder.Tag == 30)
					{
						value = PemCodec.DecodeText(component.InnerEncoder.Content, "UTF-16BE");
					}
					else
					{
						value = PemCodec.BytesToUtf8Text(component.InnerEncoder.Content);
					}
					if (TextSearchHelper.FindTextIndex<string, string>(value, ",", 961, 939) >= 0)
					{
						value = "\"" + value + "\"";
					}
					// Known OIDs are replaced by the short name that KeyCodec returns, and unknown
					// OIDs stay in dotted form.
					if (KeyCodec.GetOidName(attribute) != null)
					{
						attribute = KeyCodec.GetOidName(attribute);
					}
					string[] parts = new string[5];
					parts[0] = name;
					// A separator is added only after the first component. For example, components
					// with values a and b,c give "attr=a, attr=\"b,c\"".
					parts[1] = HttpFileReceiver.GetStringLength<string>(name, 998, 'γ') > 0 ? ", " : "";
					parts[2] = attribute;
					parts[3] = "=";
					parts[4] = value;
					name = KeyValueEncoder.JoinStrings(parts, '\u0382', 'ϳ');
				}
			}
			return name;
		}

		/// <summary>
		/// Wraps the certificate's SubjectPublicKeyInfo bytes in RSA or DSA PUBLIC KEY PEM
		/// according to its algorithm OID. Any other algorithm returns the bytes as text without
		/// armour.
		/// </summary>
		protected internal static string GetPublicKeyPem(ExtendedCertificateChoice certificate)
		{
			byte[] keyData = certificate.Certificate.TbsCertificate.SubjectPublicKeyInfo.GetValueBytes();
			string algorithmOid = certificate.Certificate.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Oid.ObjectIdentifier;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.113549.1.1.1", 'ɐ', 612))
			{
				keyData = PemCodec.ExtractPem(keyData, "RSA PUBLIC KEY");
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.10040.4.1", '˟', 747))
			{
				keyData = PemCodec.ExtractPem(keyData, "DSA PUBLIC KEY");
			}
			return PemCodec.BytesToUtf8Text(keyData);
		}

		/// <summary>
		/// Maps the key's algorithm OID to "RSA_RSA" or "X957_DSA", and to an empty string for any
		/// other algorithm.
		/// </summary>
		protected internal string GetKeyAlgorithm(ExtendedCertificateChoice certificate)
		{
			string algorithmOid = certificate.Certificate.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Oid.ObjectIdentifier;
			string algorithm;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.113549.1.1.1", '*', 30))
			{
				algorithm = "RSA_RSA";
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithmOid, "1.2.840.10040.4.1", 'ί', 923))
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
		/// The bit length is read from the RSA modulus (the first part of an AlgorithmPair) or from
		/// the raw DSA public value. Any other key form reports 0.
		/// </summary>
		protected internal int GetKeySize(ExtendedCertificateChoice certificate)
		{
			object publicKey = certificate.Certificate.TbsCertificate.SubjectPublicKeyInfo.PublicKey;
			int size;
			if (publicKey is AlgorithmPair)
			{
				size = RoundKeySize(((AlgorithmPair)publicKey).Algorithm.Content);
			}
			else if (publicKey is AsnRawElement)
			{
				size = RoundKeySize(((AsnRawElement)publicKey).Content);
			}
			else
			{
				size = 0;
			}
			return size;
		}

		private int RoundKeySize(byte[] value)
		{
			int bits = new BigNumber(value).GetBitLength();
			// Rounds up to a whole number of bytes, expressed in bits: 2047 bits gives
			// (2047+7)/8*8 = 2048, and 1024 bits stays 1024.
			int size = (bits + 7) / 8 * 8;
			return size;
		}

		protected internal string GetSerialNumber(ExtendedCertificateChoice certificate)
		{
			byte[] serialBytes = certificate.Certificate.TbsCertificate.SerialNumber.Content;
			// The serial is read as a positive integer and written in base 16. It is then
			// left-padded with '0' up to two characters per stored byte, so the leading zero bytes
			// survive. For example, bytes 00 0A give "a", padded to four characters as "000a".
			string serial = AesTransform.GetUpperExtension<string>(new BigNumber(1, serialBytes).ToRadixString(16), 30, 'X');
			for (int length = HttpFileReceiver.GetStringLength<string>(serial, 488, 'ƽ'); length < serialBytes.Length * 2; length++)
			{
				serial = StringJoiner.JoinStrings<string, string>("0", serial, 829, '\u034F');
			}
			return serial;
		}

		/// <summary>
		/// Four signature OIDs have fixed names here, and every other OID is named by
		/// KeyCodec.GetSignatureAlgorithmName.
		/// </summary>
		protected internal string GetSignatureAlgorithmName(ExtendedCertificateChoice certificate)
		{
			string signatureOid = certificate.Certificate.SignatureAlgorithm.Oid.ObjectIdentifier;
			string name;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(signatureOid, "1.3.14.3.2.29", 'ȅ', 561))
			{
				name = "sha1RSA";
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(signatureOid, "1.2.840.113549.1.1.5", 'ʩ', 669))
			{
				name = "RSA_SHA1RSA";
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(signatureOid, "1.2.840.10040.4.3", '̌', 824))
			{
				name = "DATA_STRUCTURE";
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(signatureOid, "1.2.840.113549.1.1.4", 'ċ', 319))
			{
				name = "RSA_MD5";
			}
			else
			{
				name = KeyCodec.GetSignatureAlgorithmName(signatureOid);
			}
			return name;
		}

		/// <summary>
		/// Same construction as GetSubjectName, but built from the Subject field. It is static
		/// because LoadStore and the other static parsers use it to set entry aliases.
		/// </summary>
		protected internal static string GetSubjectDn(ExtendedCertificateChoice certificate)
		{
			ArrayList rdns = certificate.Certificate.TbsCertificate.Subject.Rdns.Children;
			string name = "";
			for (int rdnIndex = 0; rdnIndex < (rdns as ObjectList).GetCount(); rdnIndex++)
			{
				RdnSequence2 rdn = (RdnSequence2)(rdns as ObjectList).GetElementAt(rdnIndex);
				ArrayList components = rdn.Children;
				for (int componentIndex = 0; componentIndex < (components as ObjectList).GetCount(); componentIndex++)
				{
					NameComponent component = (NameComponent)(components as ObjectList).GetElementAt(componentIndex);
					string attribute = ((AsnObjectIdentifierElement)component.Encoder).ObjectIdentifier;
					string value = "";
					if (component.InnerEncoder.Tag == 30)
					{
						value = PemCodec.DecodeText(component.InnerEncoder.Content, "UTF-16BE");
					}
					else
					{
						value = PemCodec.BytesToUtf8Text(component.InnerEncoder.Content);
					}
					if (TextSearchHelper.FindTextIndex<string, string>(value, ",", 375, 285) >= 0)
					{
						value = "\"" + value + "\"";
					}
					if (KeyCodec.GetOidName(attribute) != null)
					{
						attribute = KeyCodec.GetOidName(attribute);
					}
					string[] parts = new string[5];
					parts[0] = name;
					parts[1] = HttpFileReceiver.GetStringLength<string>(name, 986, 'Ώ') > 0 ? ", " : "";
					parts[2] = attribute;
					parts[3] = "=";
					parts[4] = value;
					name = KeyValueEncoder.JoinStrings(parts, 'ù', '\u0088');
				}
			}
			return name;
		}

		/// <summary>
		/// X.509 stores the version as 0 to 2, so this maps them to V1 to V3. Any other value gives
		/// an empty string.
		/// </summary>
		protected internal string GetVersion(ExtendedCertificateChoice certificate)
		{
			string version;
			switch (((PreAuthenticationHelper)(object)certificate.Certificate.TbsCertificate.Version.Number).Value)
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
		/// Returns the private part of the loaded key, or null when no key is loaded or the private
		/// part is not a KeyInfoBase.
		/// </summary>
		public virtual KeyInfoBase OpenItem(string name, string password)
		{
			IKeyProvider privateKey = null;
			if (this.Key != null)
			{
				privateKey = this.Key.GetPrivateKey();
			}
			return privateKey as KeyInfoBase;
		}

		/// <summary>
		/// A loaded key takes priority; otherwise a certificate is found the way SelectCertificate
		/// does it. Here "*" does not stop the loop, so the last entry wins unless a byte match
		/// breaks earlier. No match gives a null result from BuildPublicKey.
		/// </summary>
		public virtual PublicKeyInfo ExportItem(string subject, byte[] keyBytes)
		{
			object publicKey;
			if (this.Key != null)
			{
				publicKey = this.Key.GetPublicKey();
			}
			else
			{
				CertificateEntry2 found = null;
				for (int index = 0; index < this.Records.GetCount(); index++)
				{
					CertificateEntry2 entry = (CertificateEntry2)this.Records.GetElementAt(index);
					if (CodeLengthEncoder.AreStringsEqual<string, string>(subject, "*", 'ʛ', 687))
					{
						found = entry;
					}
					else if (CodeLengthEncoder.AreStringsEqual<string, string>(GetSubjectDn(entry.Certificate), subject, 'Ū', 350))
					{
						found = entry;
					}
					else if (found == null && TextSearchHelper.FindTextIndex<string, string>(GetSubjectDn(entry.Certificate), subject, 463, 421) > -1)
					{
						found = entry;
					}
					if (PemCodec.BytesEqual(keyBytes, GetRawKeyBytes(entry.Certificate)))
					{
						found = entry;
						break;
					}
				}
				publicKey = BuildPublicKey(found == null ? null : found.Certificate);
			}
			return (PublicKeyInfo)publicKey;
		}

		/// <summary>
		/// Rebuilds a public key object from the certificate fields. An AlgorithmPair gives RSA
		/// from its modulus and exponent, read as positive integers, and a raw element gives DSA
		/// with p, q and g from the algorithm parameters. Any failure throws 280, and a null
		/// certificate returns null.
		/// </summary>
		protected internal PublicKeyInfo BuildPublicKey(ExtendedCertificateChoice certificate)
		{
			IKeyProvider result = null;
			if (certificate != null)
			{
				object publicKey = certificate.Certificate.TbsCertificate.SubjectPublicKeyInfo.PublicKey;
				if (publicKey is AlgorithmPair)
				{
					try
					{
						PrivateKey factory = PrivateKey.CreateForAlgorithm("RSA");
						BigNumber modulus = new BigNumber(1, ((AlgorithmPair)publicKey).Algorithm.Content);
						BigNumber exponent = new BigNumber(1, ((AlgorithmPair)publicKey).Parameters.Content);
						result = factory.CreateKey(new RsaPublicKeySpec(modulus, exponent));
					}
					catch (Exception)
					{
						string message = "Could not validate key data.";
						throw new SftpException2(280, message);
					}
				}
				else if (publicKey is AsnRawElement)
				{
					try
					{
						TaggedValue parameters = new TaggedValue();
						parameters.DecodeOrThrow(certificate.Certificate.TbsCertificate.SubjectPublicKeyInfo.Algorithm.Parameters.GetValueBytes());
						BigNumber y = new BigNumber(1, ((AsnRawElement)publicKey).Content);
						BigNumber p = new BigNumber(1, parameters.Tag2.Content);
						BigNumber q = new BigNumber(1, parameters.Length.Content);
						BigNumber g = new BigNumber(1, parameters.Content2.Content);
						DiffieHellmanKeySpec spec = new DiffieHellmanKeySpec(y, p, q, g);
						PrivateKey factory = PrivateKey.CreateForAlgorithm("DSA");
						result = factory.CreateKey(spec);
					}
					catch (Exception)
					{
						string message = "Could not validate key data.";
						throw new SftpException2(280, message);
					}
				}
				else
				{
					throw new SftpException2(280, "Unrecognized public key format.");
				}
			}
			return (PublicKeyInfo)result;
		}

		/// <summary>
		/// Returns the public key as PEM text. The certificate search is the same as in ExportItem,
		/// but a found certificate here takes priority over the loaded key. With neither a
		/// certificate nor a key, keyData stays empty and no PEM armour is applied.
		/// </summary>
		public virtual string ComputeHash(string subject, byte[] keyBytes)
		{
			CertificateEntry2 found = null;
			for (int index = 0; index < this.Records.GetCount(); index++)
			{
				CertificateEntry2 entry = (CertificateEntry2)this.Records.GetElementAt(index);
				if (CodeLengthEncoder.AreStringsEqual<string, string>(subject, "*", 'Ε', 929))
				{
					found = entry;
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(GetSubjectDn(entry.Certificate), subject, 'ϊ', 1022))
				{
					found = entry;
				}
				else if (found == null && TextSearchHelper.FindTextIndex<string, string>(GetSubjectDn(entry.Certificate), subject, 430, 452) > -1)
				{
					found = entry;
				}
				if (PemCodec.BytesEqual(keyBytes, GetRawKeyBytes(entry.Certificate)))
				{
					found = entry;
					break;
				}
			}
			byte[] keyData = SftpConnectionBase.EmptyBytes;
			object publicKey = null;
			string algorithm = "";
			if (found != null && found.Certificate != null)
			{
				publicKey = BuildPublicKey(found.Certificate);
				algorithm = GetKeyAlgorithm(found.Certificate);
			}
			else if (this.Key != null)
			{
				publicKey = this.Key.GetPublicKey();
				if (this.Key.GetAlgorithm() == 1)
				{
					algorithm = "RSA_RSA";
				}
				else if (this.Key.GetAlgorithm() == 2)
				{
					algorithm = "X957_DSA";
				}
			}
			if (publicKey as PublicKeyInfo != null)
			{
				keyData = (publicKey as PublicKeyInfo).EncodePublicKey();
			}
			if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "RSA_RSA", 'Ǚ', 493))
			{
				keyData = PemCodec.ExtractPem(keyData, "RSA PUBLIC KEY");
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "X957_DSA", 'À', 244))
			{
				keyData = PemCodec.ExtractPem(keyData, "DSA PUBLIC KEY");
			}
			return PemCodec.BytesToUtf8Text(keyData);
		}

		/// <summary>
		/// Returns the private key as RSA or DSA PRIVATE KEY PEM, with the label chosen by
		/// GetErrorCode. No loaded key returns null, and so does any exception during encoding. An
		/// algorithm other than 1 or 2 returns the encoded bytes without armour.
		/// </summary>
		public virtual string GetText(string name, string password)
		{
			string result;
			try
			{
				if (this.Key == null)
				{
					return null;
				}
				KeyInfoBase privateKey = (KeyInfoBase)this.Key.GetPrivateKey();
				byte[] keyData = SftpConnectionBase.EmptyBytes;
				if (privateKey != null)
				{
					keyData = privateKey.EncodePublicKey();
				}
				switch (this.GetErrorCode())
				{
					case 1:
						keyData = PemCodec.ExtractPem(keyData, "RSA PRIVATE KEY");
						break;
					case 2:
						keyData = PemCodec.ExtractPem(keyData, "DSA PRIVATE KEY");
						break;
				}
				result = PemCodec.BytesToUtf8Text(keyData);
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// True only when the loaded key has a private part; if reading it throws, the result is
		/// false.
		/// </summary>
		public virtual bool Exists(string name)
		{
			bool exists;
			try
			{
				if (this.Key == null)
				{
					exists = false;
				}
				else
				{
					exists = this.Key.GetPrivateKey() != null;
				}
			}
			catch (Exception)
			{
				exists = false;
			}
			return exists;
		}

		public virtual string GetRemoteName(string name)
		{
			string result = "";
			return result;
		}

		/// <summary>
		/// Reports what was loaded. A key gives its algorithm, which the rest of the code treats as
		/// 1 for RSA and 2 for DSA. Certificates without a key give -1, and an empty store gives 0.
		/// </summary>
		public virtual int GetErrorCode()
		{
			int result;
			if (this.Key != null)
			{
				result = this.Key.GetAlgorithm();
			}
			else if (this.Records.GetCount() > 0)
			{
				result = -1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Builds a chain starting at the certificate whose alias equals the argument; the last
		/// equal alias wins. If no alias matches, the first record is used. The issuers found by
		/// AppendIssuerChain follow it, and an empty store returns an empty array.
		/// </summary>
		public virtual Certificate[] ListItems(string alias)
		{
			ObjectList chain = new ObjectList();
			ExtendedCertificateChoice selected = null;
			for (int index = 0; index < this.Records.GetCount(); index++)
			{
				CertificateEntry2 entry = (CertificateEntry2)this.Records.GetElementAt(index);
				if (CodeLengthEncoder.AreStringsEqual<string, string>(entry.Alias, alias, 'ə', 621))
				{
					selected = entry.Certificate;
				}
			}
			if (selected == null && this.Records.GetCount() > 0)
			{
				selected = ((CertificateEntry2)this.Records.GetElementAt(0)).Certificate;
			}
			if (selected != null)
			{
				CipherDecryptor.AppendItem<ArrayList, object>(chain, new Certificate(PemCodec.ExtractPem(GetRawKeyBytes(selected), "CERTIFICATE")), '˥', '˛');
				this.AppendIssuerChain(selected, chain);
			}
			Array result = chain.ToArray(typeof(Certificate));
			return (Certificate[])result;
		}

		/// <summary>
		/// Adds issuer certificates one level at a time. The walk stops at a certificate whose
		/// subject equals its issuer, or when no record has the issuer's DN as its subject and also
		/// verifies the signature. A CryptographicException during verification skips that
		/// candidate and the next one is tried.
		/// </summary>
		private void AppendIssuerChain(ExtendedCertificateChoice certificate, ObjectList chain)
		{
			string subject = GetSubjectDn(certificate);
			string issuer = GetSubjectName(certificate);
			if (!CodeLengthEncoder.AreStringsEqual<string, string>(subject, issuer, '¸', 140))
			{
				for (int index = 0; index < this.Records.GetCount(); index++)
				{
					CertificateEntry2 entry = (CertificateEntry2)this.Records.GetElementAt(index);
					string entrySubject = GetSubjectDn(entry.Certificate);
					if (CodeLengthEncoder.AreStringsEqual<string, string>(issuer, entrySubject, 'ď', 315))
					{
						Certificate issuerCertificate = new Certificate(PemCodec.ExtractPem(GetRawKeyBytes(entry.Certificate), "CERTIFICATE"));
						try
						{
							if (KeyCodec.IsSignedBy(certificate.Certificate, issuerCertificate))
							{
								CipherDecryptor.AppendItem<ArrayList, object>(chain, issuerCertificate, 'È', 'ö');
								this.AppendIssuerChain(entry.Certificate, chain);
								return;
							}
						}
						catch (CryptographicException)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes every loaded certificate to the session with its PEM form, subject DN, issuer DN,
		/// serial and a false flag.
		/// </summary>
		public virtual void ApplyOptions(CertStoreSession session)
		{
			for (int index = 0; index < this.Records.GetCount(); index++)
			{
				ExtendedCertificateChoice certificate = ((CertificateEntry2)this.Records.GetElementAt(index)).Certificate;
				session.WriteEntryFlag(PemCodec.ExtractPem(GetRawKeyBytes(certificate), "CERTIFICATE"), GetSubjectDn(certificate), GetSubjectName(certificate), GetSerialNumber(certificate), false);
			}
		}

		public virtual void OpenSession(string name, int port, int timeout, Certificate certificate, HostConfig config, ObjectList entries, string user, int flags, string options)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual void RenameItem(string name, string newName)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual void CopyItem(string source, string target, string options, int flags)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual void WriteBytesTo(byte[] data, string name, string options, int flags)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual void SendSession(string name, int port, int timeout, Certificate certificate, HostConfig config, ObjectList entries, string user, int flags, string options)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual string EncodeBlock(byte[] data, long offset, int length)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual nint GetHandleValue()
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public virtual void SetTimeout(nint handle)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		internal static int IndexOfEntry<T0, T1>(T1 list, T0 item, short key, char salt) where T1 : ArrayList
		{
			// Returns the position of item in list, or -1 when it is absent.
			return list.IndexOf(item);
		}

		internal static string RemoveFrom<T0>(T0 text, int startIndex, int key, short salt) where T0 : class
		{
			// Returns the text cut off at startIndex. Because of the cast, a T0 that is not a
			// string gives null text.
			return (text as string).Remove(startIndex);
		}

		/// <summary>
		/// Returns date minus other; the date is taken by reference but is not changed.
		/// </summary>
		internal static TimeSpan SubtractRefDate(ref DateTime date, DateTime other, short key, int salt)
		{
			return date.Subtract(other);
		}

		internal static TimeSpan GetDateDifference(DateTime date, DateTime other, char key, int salt)
		{
			return date - other;
		}
	}
}
