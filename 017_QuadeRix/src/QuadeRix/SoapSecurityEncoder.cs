using System;
using System.Collections;
using System.Text;
using SX = System.Xml;

namespace QuadeRix
{
	/// <summary>
	/// The WS-Security SOAP-with-attachments message of an AS4 exchange. Outgoing: the header
	/// blocks and body given by the handler are put in a SOAP envelope, the envelope's signed ids,
	/// the body and the attachments are signed (exclusive c14n, Attachment-Content-Signature
	/// transform) with the signing certificate when it has a private key, the attachments are
	/// encrypted for the encryption certificates, and the whole goes out as multipart/related
	/// (MultipartStream). Incoming: the multipart body is split into the SOAP part and the
	/// attachments; ProcessSecurityHeaders decrypts the attachments and verifies the signature.
	/// </summary>
	internal sealed class SoapSecurityEncoder : SessionBase
	{
		private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
		private const string DsNs = "http://www.w3.org/2000/09/xmldsig#";
		private const string XencNs = "http://www.w3.org/2001/04/xmlenc#";
		private const string X509Type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
		private const string Base64Type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
		private const string TokenProfile = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#";
		private const string KeyTransport = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";

		private object owner;
		private LogFile logger;
		private string logOptions = "";
		private int logLevel = 1;
		private string tempDir = "";
		private string soapPrefix = "soapenv";
		private int soapVersion = 2;
		private CertificateRecord recipientCert, decryptionCert, signingCert;
		private string hashName = "sha256";
		private string encryptionAlgorithm = "3DES";
		private ElementList encryptionCerts = new ElementList();
		private bool passwordRequired, useNonce;
		private string username = "", password = "";
		private int passwordType;
		private int reservedInt;
		private string mimeHeaders = "";

		private ArrayList headerBlocks = new ArrayList();
		private ArrayList signIds = new ArrayList();
		private string bodyText = "";
		private MimeAttachment soapPart;
		private ElementList parts = new ElementList();
		private StreamWrapper input, output;
		private string boundary = "", startId = "", contentType = "";
		private string rootText = "";
		private string headerText = "", securityText = "";
		private bool built, signed, decrypted;

		public SoapSecurityEncoder(object owner, object syncRoot) : base(syncRoot)
		{
			this.owner = owner;
		}

		public void SetMessageLogger(LogFile value) { logger = value; }
		public void SetBoundaryValue(string value) { logOptions = EncodingHelper.NullToEmptyString(value); }
		public void SetLogLevel(int value) { logLevel = value; }
		public void SetRootElementId(string value) { tempDir = EncodingHelper.NullToEmptyString(value); }
		public void SetSoapPrefix(string value) { soapPrefix = value; }
		public void SetSoapVersion(int value) { soapVersion = value; }
		public void SetRecipientCertificate(CertificateRecord value) { recipientCert = value; }
		public CertificateRecord GetRecipientCertificate() { return recipientCert; }
		public void SetDecryptionCertificate(CertificateRecord value) { decryptionCert = value; }
		public CertificateRecord GetDecryptionCertificate() { return decryptionCert; }
		public void SetSigningCertificate(CertificateRecord value) { signingCert = value; }
		public new CertificateRecord GetSigningCertificate() { return signingCert; }
		public void SetEncryptionAlgorithm(string value) { encryptionAlgorithm = EncodingHelper.NullToEmptyString(value); }
		public string GetEncryptionAlgorithm() { return encryptionAlgorithm; }
		public void SetEncryptionCertificates(ElementList value) { encryptionCerts = value ?? new ElementList(); }
		public ElementList GetEncryptionCertificates() { return encryptionCerts; }
		public void SetPasswordRequired(bool value) { passwordRequired = value; }
		public void SetUsername(string value) { username = EncodingHelper.NullToEmptyString(value); }
		public void SetPassword(string value) { password = EncodingHelper.NullToEmptyString(value); }
		public void SetPasswordTypeIndex(int value) { passwordType = value; }
		public void SetUseNonce(bool value) { useNonce = value; }
		public void AddSignedId(string headerXml) { headerBlocks.Add(headerXml); }
		public void AddEncryptedElementId(string id) { signIds.Add(id); }
		public void AddBodyText(string text) { bodyText += text; }
		public void SetSoapDocumentPart(MimeAttachment part) { soapPart = part; }
		public MimeAttachment GetSoapDocumentPart() { return soapPart; }
		public ElementList GetAllParts() { return parts; }
		public ElementList GetPartList() { return parts; }
		public ElementList GetParts() { return parts; }
		public string GetBoundary() { return boundary; }
		public void SetInputStream(StreamWrapper value) { input = value; }
		public void SetOutputStream(StreamWrapper value) { output = value; }
		public bool HasSignature() { return signed; }
		public bool HasDecryptedParts() { return decrypted; }
		public void CopyBodyText(TextBuffer2 target) { target.SetBytes(Encoding.UTF8.GetBytes(bodyText)); }
		public void CopySignedIds(TextBuffer2 target) { target.SetBytes(Encoding.UTF8.GetBytes(headerText)); }
		public void CopySignatureText(TextBuffer2 target) { target.SetBytes(Encoding.UTF8.GetBytes(securityText)); }

		/// <summary>The SOAP envelope: the one built for sending, or the one read.</summary>
		public string GetRootPartText()
		{
			if (!built && input == null && (headerBlocks.Count > 0 || bodyText.Length > 0))
				Build();
			return rootText;
		}

		/// <summary>A log category is on when the log options name it or "all".</summary>
		public bool IsLogCategoryEnabled(string category)
		{
			string options = "," + logOptions.ToLowerInvariant().Replace(" ", "") + ",";
			return logger != null && (options.Contains(",all,") || options.Contains("," + category.ToLowerInvariant() + ","));
		}

		public MimeAttachment FindPart(string contentId)
		{
			for (int i = 0; i < parts.Count; i++)
				if (((MimeAttachment)parts[i]).MatchesContentId(contentId))
					return (MimeAttachment)parts[i];
			return null;
		}

		/// <summary>Forgets the last message; the certificates and options stay.</summary>
		public void ResetSecurityState()
		{
			foreach (MimeAttachment part in parts)
			{
				try { part.CloseAll(); } catch (Exception) { }
			}
			parts = new ElementList();
			headerBlocks.Clear();
			signIds.Clear();
			bodyText = rootText = headerText = securityText = "";
			soapPart = null;
			input = output = null;
			boundary = startId = contentType = "";
			built = signed = decrypted = false;
		}

		/// <summary>The MIME headers of the message to send (a boundary is made when there is none).</summary>
		public void WriteHeaders(TextBuffer2 headers)
		{
			if (boundary.Length == 0)
				boundary = "MIMEBoundary_" + Guid.NewGuid().ToString("N");
			if (startId.Length == 0)
				startId = "soappart-" + Guid.NewGuid().ToString("N") + "@as4";
			headers.Append("MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"" + boundary + "\"; type=\"" + SoapMediaType() + "\"; start=\"<" + startId + ">\"");
		}

		/// <summary>Takes the Content-Type (boundary, start part) from a block of HTTP or MIME headers.</summary>
		public void ParseMultipartContent(string headers)
		{
			foreach (string line in EncodingHelper.NullToEmptyString(headers).Replace("\r\n", "\n").Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
				{
					contentType = line.Substring(colon + 1).Trim();
					string b = HeaderParam(contentType, "boundary");
					if (b.Length > 0)
						boundary = b;
					string s = HeaderParam(contentType, "start");
					if (s.Length > 0)
						startId = s.Trim('<', '>');
				}
			}
		}

		/// <summary>Writes the whole multipart body to the output stream.</summary>
		public void Encode()
		{
			MultipartStream body = GetEncodedStreamCore();
			byte[] buffer = new byte[4096];
			int read;
			while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
				output.WriteBlock(buffer, 0, read);
		}

		public StreamWrapper GetEncodedStream()
		{
			return GetEncodedStreamCore();
		}

		private MultipartStream GetEncodedStreamCore()
		{
			if (boundary.Length == 0)
				WriteHeaders(new TextBuffer2());
			if (!built)
				Build();
			return new MultipartStream(this);
		}

		private string SoapMediaType()
		{
			return soapVersion == 1 ? "text/xml" : "application/soap+xml";
		}

		private string SoapNs()
		{
			return soapVersion == 1 ? "http://schemas.xmlsoap.org/soap/envelope/" : "http://www.w3.org/2003/05/soap-envelope";
		}

		/// <summary>Builds the envelope (signing and encrypting as set up) into the SOAP part.</summary>
		private void Build()
		{
			built = true;
			if (startId.Length == 0)
				startId = "soappart-" + Guid.NewGuid().ToString("N") + "@as4";
			string p = soapPrefix;
			string bodyId = "_body-" + Guid.NewGuid().ToString("N");
			StringBuilder header = new StringBuilder();
			foreach (string block in headerBlocks)
				header.Append(block);
			foreach (MimeAttachment part in parts)
			{
				string id = part.GetContentId();
				if (id.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
					part.SetContentId(id.Substring(4));
			}
			string envelope = "<" + p + ":Envelope xmlns:" + p + "=\"" + SoapNs() + "\"><" + p + ":Header>\u0001" + header + "</" + p + ":Header><" + p + ":Body xmlns:wsu=\"" + WsuNs + "\" wsu:Id=\"" + bodyId + "\">" + bodyText + "</" + p + ":Body></" + p + ":Envelope>";
			foreach (MimeAttachment part in parts)
				LoadContent(part);
			StringBuilder security = new StringBuilder();
			if (passwordRequired)
				security.Append(UsernameToken());
			if (signingCert != null && signingCert.HasPrivateKey())
			{
				ArrayList ids = new ArrayList(signIds);
				ids.Add(bodyId);
				security.Append(Sign(envelope.Replace("\u0001", ""), ids));
			}
			if (encryptionCerts.Count > 0 && parts.Count > 0)
				security.Insert(0, EncryptParts());
			if (security.Length > 0)
				security.Insert(0, "<wsse:Security xmlns:wsse=\"" + WsseNs + "\" xmlns:wsu=\"" + WsuNs + "\" " + p + ":mustUnderstand=\"true\">").Append("</wsse:Security>");
			rootText = envelope.Replace("\u0001", security.ToString());
			if (soapPart == null)
			{
				soapPart = new MimeAttachment();
				soapPart.BeginPart(tempDir);
			}
			else
			{
				soapPart.SetPendingFile(null);
				soapPart.SetOutputStream(new TempBackedStream(tempDir, ""));
			}
			soapPart.WriteBytes(Encoding.UTF8.GetBytes(rootText));
			soapPart.SetContentId(startId);
			soapPart.SetContentType(SoapMediaType() + "; charset=UTF-8");
			Log(3, "SOAP envelope built: " + rootText);
		}

		/// <summary>
		/// Reads a part given as a stream into its content, so that it can be digested and then
		/// encrypted or sent; the part is marked as transformed so the digest takes that content.
		/// </summary>
		private static void LoadContent(MimeAttachment part)
		{
			StreamWrapper file = part.GetPendingFile();
			if (file != null)
			{
				System.IO.MemoryStream data = new System.IO.MemoryStream();
				byte[] buffer = new byte[4096];
				int read;
				while ((read = file.Read(buffer)) > 0)
					data.Write(buffer, 0, read);
				part.ClosePendingFile();
				part.SetPendingFile(null);
				part.WriteBytes(data.ToArray());
			}
			part.SetTransformed(true);
		}

		private string UsernameToken()
		{
			string created = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
			byte[] nonce = CryptoHelper.GenerateRandomBytes(16);
			string pass = password;
			if (passwordType == 1)
			{
				byte[] n = useNonce ? nonce : new byte[0];
				byte[] rest = Encoding.UTF8.GetBytes(created + password);
				byte[] all = new byte[n.Length + rest.Length];
				Array.Copy(n, all, n.Length);
				Array.Copy(rest, 0, all, n.Length, rest.Length);
				pass = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(all));
			}
			string token = "<wsse:UsernameToken wsu:Id=\"UsernameToken-" + Guid.NewGuid().ToString("N") + "\"><wsse:Username>" + Escape(username) + "</wsse:Username><wsse:Password Type=\"" + TokenProfile + (passwordType == 1 ? "PasswordDigest" : "PasswordText") + "\">" + Escape(pass) + "</wsse:Password>";
			if (useNonce)
				token += "<wsse:Nonce EncodingType=\"" + Base64Type + "\">" + Convert.ToBase64String(nonce) + "</wsse:Nonce>";
			return token + "<wsu:Created>" + created + "</wsu:Created></wsse:UsernameToken>";
		}

		private static string Escape(string text)
		{
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		private string SignatureUri()
		{
			switch (hashName)
			{
				case "sha1": return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
				case "sha384": return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384";
				case "sha512": return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
				case "sha224": return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha224";
				case "md5": return "http://www.w3.org/2001/04/xmldsig-more#rsa-md5";
				default: return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
			}
		}

		private static string DigestUri(string hash)
		{
			switch (hash)
			{
				case "sha1": return XmlCryptoAlgorithms.Sha1DigestUri;
				case "sha384": return XmlCryptoAlgorithms.Sha384DigestUri;
				case "sha512": return XmlCryptoAlgorithms.Sha512DigestUri;
				case "sha224": return XmlCryptoAlgorithms.Sha224DigestUri;
				case "md5": return XmlCryptoAlgorithms.Md5DigestUri;
				default: return XmlCryptoAlgorithms.Sha256DigestUri;
			}
		}

		private static string HashOfUri(string uri)
		{
			foreach (string h in new string[] { "sha1", "sha224", "sha256", "sha384", "sha512", "md5" })
				if (uri.EndsWith(h, StringComparison.OrdinalIgnoreCase))
					return h;
			return "sha256";
		}

		/// <summary>The ds:Signature over the given wsu:Ids of the envelope and over every attachment.</summary>
		private string Sign(string envelope, ArrayList ids)
		{
			SX.XmlDocument doc = Load(envelope);
			ElementList references = new ElementList();
			const string ExcC14n = "http://www.w3.org/2001/10/xml-exc-c14n#";
			foreach (string id in ids)
			{
				SX.XmlElement e = FindById(doc, id);
				if (e != null)
					references.Add(XmlSecurityHelper.BuildReferenceXml("#" + id, ExcC14n, "", DigestUri(hashName), Digest(Canonical(e), hashName)));
			}
			foreach (MimeAttachment part in parts)
			{
				TextBuffer2 digest = new TextBuffer2();
				part.SetDigestAlgorithm(hashName);
				part.SetTransformMode(MimeAttachment.ModeContentSignature);
				if (!part.ComputeDigest(digest, false))
					throw new ConnectionException(1207, "Could not compute the digest of part " + part.GetContentId());
				references.Add(XmlSecurityHelper.BuildReferenceXml("cid:" + part.GetContentId(), MimeAttachment.ContentSignatureTransform, "", DigestUri(hashName), Convert.ToBase64String(digest.ToArray())));
			}
			string tokenId = "X509-" + Guid.NewGuid().ToString("N");
			string keyInfo = "<ds:KeyInfo><wsse:SecurityTokenReference><wsse:Reference URI=\"#" + tokenId + "\" ValueType=\"" + X509Type + "\"/></wsse:SecurityTokenReference></ds:KeyInfo>";
			string signature = XmlSecurityHelper.BuildSignatureXml("SIG-" + Guid.NewGuid().ToString("N"), ExcC14n, "", SignatureUri(), references, "{sv}", keyInfo);
			SX.XmlDocument sigDoc = Load(signature.Replace("<ds:KeyInfo>", "<ds:KeyInfo xmlns:wsse=\"" + WsseNs + "\">"));
			string signedInfo = Encoding.UTF8.GetString(Canonical((SX.XmlElement)sigDoc.GetElementsByTagName("SignedInfo", DsNs)[0]));
			string value = XmlSecurityHelper.SignHash(signedInfo, signingCert, SignatureUri());
			string token = "<wsse:BinarySecurityToken EncodingType=\"" + Base64Type + "\" ValueType=\"" + X509Type + "\" wsu:Id=\"" + tokenId + "\">" + Convert.ToBase64String(signingCert.GetCertBytes()) + "</wsse:BinarySecurityToken>";
			return token + signature.Replace("{sv}", value);
		}

		/// <summary>Encrypts every attachment with one new key, sent in an EncryptedKey for each encryption certificate.</summary>
		private string EncryptParts()
		{
			string uri; int size;
			CipherOf(encryptionAlgorithm, out uri, out size);
			ByteBuffer key = new ByteBuffer();
			byte[] raw = CryptoHelper.GenerateRandomBytes(size);
			key.Set(raw, raw.Length);
			ElementList dataRefs = new ElementList();
			string keyId = "EK-" + Guid.NewGuid().ToString("N");
			StringBuilder data = new StringBuilder();
			foreach (MimeAttachment part in parts)
			{
				string id = "ED-" + Guid.NewGuid().ToString("N");
				dataRefs.Add("#" + id);
				data.Append(XmlSecurityHelper.BuildAttachmentEncryptedDataXml(id, uri, "#" + keyId, part.GetContentType(), "cid:" + part.GetContentId(), MimeAttachment.CiphertextTransform, "wsse"));
				// MimeAttachment.DecryptStream runs the Encryptor: the content goes out encrypted.
				part.DecryptStream(key, uri);
				part.SetContentType("application/octet-stream");
			}
			StringBuilder keys = new StringBuilder();
			foreach (object o in encryptionCerts)
			{
				CertificateRecord cert = (CertificateRecord)o;
				ByteBuffer encrypted = new ByteBuffer();
				XmlSecurityHelper.EncryptKeyRsa(Convert.ToBase64String(raw), KeyTransport, "sha1", cert, encrypted);
				keys.Append(XmlSecurityHelper.BuildEncryptedKeyXml(keys.Length == 0 ? keyId : "EK-" + Guid.NewGuid().ToString("N"), KeyTransport, XmlCryptoAlgorithms.Sha1DigestUri, cert.GetIssuerText(), cert.GetSerialNumber(), Convert.ToBase64String(encrypted.GetBytes()), dataRefs, "wsse"));
			}
			return keys.ToString() + data.ToString();
		}

		private static void CipherOf(string name, out string uri, out int size)
		{
			string n = EncodingHelper.NullToEmptyString(name).ToUpperInvariant().Replace("-", "");
			if (n.StartsWith("HTTP"))
			{
				uri = name;
				n = n.Contains("AES128") ? "AES128" : n.Contains("AES192") ? "AES192" : n.Contains("AES256") ? "AES256" : "3DES";
				if (name.Contains("gcm"))
					n += "GCM";
				size = n.StartsWith("AES128") ? 16 : n.StartsWith("AES256") ? 32 : 24;
				return;
			}
			switch (n)
			{
				case "AES128": uri = XencNs + "aes128-cbc"; size = 16; break;
				case "AES192": uri = XencNs + "aes192-cbc"; size = 24; break;
				case "AES256": uri = XencNs + "aes256-cbc"; size = 32; break;
				case "AES128GCM": uri = "http://www.w3.org/2009/xmlenc11#aes128-gcm"; size = 16; break;
				case "AES256GCM": uri = "http://www.w3.org/2009/xmlenc11#aes256-gcm"; size = 32; break;
				case "DES": uri = XencNs + "des-cbc"; size = 8; break;
				default: uri = XencNs + "tripledes-cbc"; size = 24; break;
			}
		}

		/// <summary>Reads the message from the input stream: the SOAP part and the attachments.</summary>
		public void DecodeIncomingMessage()
		{
			System.IO.MemoryStream all = new System.IO.MemoryStream();
			if (input != null)
			{
				byte[] buffer = new byte[4096];
				int read;
				while ((read = input.Read(buffer)) > 0)
					all.Write(buffer, 0, read);
			}
			byte[] data = all.ToArray();
			byte[] root = data;
			if (contentType.ToLowerInvariant().StartsWith("multipart/") && boundary.Length > 0)
			{
				root = null;
				byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
				int pos = IndexOf(data, delimiter, 0);
				while (pos >= 0)
				{
					int start = pos + delimiter.Length;
					if (start + 1 < data.Length && data[start] == '-' && data[start + 1] == '-')
						break;
					int next = IndexOf(data, delimiter, start);
					if (next < 0)
						break;
					int headEnd = IndexOf(data, new byte[] { 13, 10, 13, 10 }, start);
					if (headEnd < 0 || headEnd > next)
						throw new ConnectionException(1201, "Invalid MIME part.");
					int end = next;
					if (end >= 2 && data[end - 2] == 13 && data[end - 1] == 10)
						end -= 2;
					string head = Encoding.ASCII.GetString(data, start, headEnd - start);
					byte[] body = new byte[Math.Max(0, end - headEnd - 4)];
					Array.Copy(data, headEnd + 4, body, 0, body.Length);
					MimeAttachment part = new MimeAttachment();
					part.BeginPart(tempDir);
					string cte = "";
					foreach (string line in head.Replace("\r\n", "\n").Split('\n'))
					{
						int colon = line.IndexOf(':');
						if (colon <= 0)
							continue;
						string name = line.Substring(0, colon).Trim().ToLowerInvariant(), value = line.Substring(colon + 1).Trim();
						if (name == "content-type") part.SetContentType(value);
						else if (name == "content-id") part.SetContentId(value);
						else if (name == "content-disposition") part.SetDisposition(value);
						else if (name == "content-location") part.SetContentLocation(value);
						else if (name == "content-description") part.SetContentDescription(value);
						else if (name == "content-transfer-encoding") cte = value.ToLowerInvariant();
					}
					if (cte == "base64")
						body = Convert.FromBase64String(Encoding.ASCII.GetString(body));
					part.SetContentMode(-1);
					bool isRoot = root == null && (startId.Length == 0 || part.MatchesContentId(startId));
					if (isRoot)
					{
						root = body;
						soapPart = part;
					}
					else
					{
						part.WriteSourceBytes(body);
						parts.Add(part);
					}
					pos = next;
				}
				if (root == null)
					throw new ConnectionException(1201, "No SOAP part in the message.");
			}
			rootText = Encoding.UTF8.GetString(root);
			if (rootText.Trim().Length == 0)
			{
				rootText = "";
				return;
			}
			if (soapPart == null)
			{
				soapPart = new MimeAttachment();
				soapPart.BeginPart(tempDir);
			}
			soapPart.WriteBytes(root);
			Log(3, "SOAP envelope read: " + rootText);
			SX.XmlDocument doc = Load(rootText);
			ReadParts(doc);
		}

		/// <summary>Keeps the header blocks (less wsse:Security), the Security element and the body of the envelope.</summary>
		private void ReadParts(SX.XmlDocument doc)
		{
			SX.XmlElement envelope = doc.DocumentElement;
			if (envelope == null || envelope.LocalName != "Envelope")
				throw new ConnectionException(1201, "The SOAP part holds no Envelope.");
			StringBuilder header = new StringBuilder();
			securityText = "";
			foreach (SX.XmlNode child in envelope.ChildNodes)
			{
				if (!(child is SX.XmlElement))
					continue;
				if (child.LocalName == "Header")
				{
					foreach (SX.XmlNode block in child.ChildNodes)
					{
						if (block is SX.XmlElement && block.LocalName == "Security" && block.NamespaceURI == WsseNs)
							securityText = block.OuterXml;
						else if (block is SX.XmlElement)
							header.Append(block.OuterXml);
					}
				}
				else if (child.LocalName == "Body")
					bodyText = child.InnerXml;
			}
			headerText = header.ToString();
		}

		/// <summary>Decrypts the encrypted attachments and verifies the signature of the message read.</summary>
		public void ProcessSecurityHeaders()
		{
			if (rootText.Length == 0)
				return;
			SX.XmlDocument doc = Load(rootText);
			SX.XmlNodeList keys = doc.GetElementsByTagName("EncryptedKey", XencNs);
			if (keys.Count > 0)
				Decrypt(doc, (SX.XmlElement)keys[0]);
			SX.XmlNodeList signatures = doc.GetElementsByTagName("Signature", DsNs);
			if (signatures.Count > 0)
				Verify(doc, (SX.XmlElement)signatures[0]);
		}

		private void Decrypt(SX.XmlDocument doc, SX.XmlElement encryptedKey)
		{
			if (decryptionCert == null)
				throw new ConnectionException(1241, "The message is encrypted, but no decryption certificate is set.");
			SX.XmlElement method = (SX.XmlElement)encryptedKey.GetElementsByTagName("EncryptionMethod", XencNs)[0];
			SX.XmlNode digest = encryptedKey.GetElementsByTagName("DigestMethod", DsNs).Count > 0 ? encryptedKey.GetElementsByTagName("DigestMethod", DsNs)[0] : null;
			string cipher = encryptedKey.GetElementsByTagName("CipherValue", XencNs)[0].InnerText.Trim();
			ByteBuffer encrypted = new ByteBuffer();
			encrypted.SetBytes(Convert.FromBase64String(cipher));
			string keyText = XmlSecurityHelper.DecryptKeyRsa(encrypted, method.GetAttribute("Algorithm"), digest == null ? "sha1" : HashOfUri(((SX.XmlElement)digest).GetAttribute("Algorithm")), decryptionCert);
			byte[] raw = Convert.FromBase64String(keyText);
			ByteBuffer key = new ByteBuffer();
			key.Set(raw, raw.Length);
			foreach (SX.XmlElement data in doc.GetElementsByTagName("EncryptedData", XencNs))
			{
				SX.XmlElement reference = (SX.XmlElement)data.GetElementsByTagName("CipherReference", XencNs)[0];
				SX.XmlElement algorithm = (SX.XmlElement)data.GetElementsByTagName("EncryptionMethod", XencNs)[0];
				if (reference == null)
					throw new ConnectionException(1241, "Only encrypted attachments are supported.");
				MimeAttachment part = FindPart(reference.GetAttribute("URI").Substring(4));
				if (part == null)
					throw new ConnectionException(1204, "No part for " + reference.GetAttribute("URI"));
				// MimeAttachment.EncryptStream runs the Decryptor over the part as received.
				part.EncryptStream(key, algorithm.GetAttribute("Algorithm"));
				part.SetTransformed(true);
				if (data.GetAttribute("MimeType").Length > 0)
					part.SetContentType(data.GetAttribute("MimeType"));
				decrypted = true;
			}
		}

		private void Verify(SX.XmlDocument doc, SX.XmlElement signature)
		{
			SX.XmlElement signedInfo = (SX.XmlElement)signature.GetElementsByTagName("SignedInfo", DsNs)[0];
			foreach (SX.XmlElement reference in signedInfo.GetElementsByTagName("Reference", DsNs))
			{
				string uri = reference.GetAttribute("URI");
				string hash = HashOfUri(((SX.XmlElement)reference.GetElementsByTagName("DigestMethod", DsNs)[0]).GetAttribute("Algorithm"));
				string expected = reference.GetElementsByTagName("DigestValue", DsNs)[0].InnerText.Trim();
				string actual;
				if (uri.StartsWith("#"))
				{
					SX.XmlElement e = FindById(doc, uri.Substring(1));
					if (e == null)
						throw new ConnectionException(1207, "Signed element not found: " + uri);
					actual = Digest(Canonical(e), hash);
				}
				else
				{
					MimeAttachment part = FindPart(uri.StartsWith("cid:") ? uri.Substring(4) : uri);
					if (part == null)
						throw new ConnectionException(1207, "Signed part not found: " + uri);
					SX.XmlNodeList transforms = reference.GetElementsByTagName("Transform", DsNs);
					if (transforms.Count > 0)
						part.SetTransform(((SX.XmlElement)transforms[0]).GetAttribute("Algorithm"));
					part.SetDigestAlgorithm(hash);
					TextBuffer2 digest = new TextBuffer2();
					if (!part.ComputeDigest(digest, false))
						throw new ConnectionException(1207, "Could not compute the digest of " + uri);
					actual = Convert.ToBase64String(digest.ToArray());
				}
				if (actual != expected)
					throw new ConnectionException(1207, "Digest mismatch for " + uri);
			}
			CertificateRecord cert = signingCert;
			SX.XmlNodeList tokens = doc.GetElementsByTagName("BinarySecurityToken", WsseNs);
			if (tokens.Count > 0)
				cert = new CertificateRecord(Convert.FromBase64String(tokens[0].InnerText.Trim()));
			if (cert == null)
				throw new ConnectionException(1207, "No certificate to verify the signature with.");
			string method = ((SX.XmlElement)signedInfo.GetElementsByTagName("SignatureMethod", DsNs)[0]).GetAttribute("Algorithm");
			string value = signature.GetElementsByTagName("SignatureValue", DsNs)[0].InnerText.Trim();
			XmlSecurityHelper.VerifySignature(Encoding.UTF8.GetString(Canonical(signedInfo)), cert, method, value);
			signed = true;
		}

		private static SX.XmlDocument Load(string xml)
		{
			SX.XmlDocument doc = new SX.XmlDocument();
			doc.PreserveWhitespace = true;
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			return doc;
		}

		private static SX.XmlElement FindById(SX.XmlDocument doc, string id)
		{
			foreach (SX.XmlElement e in doc.GetElementsByTagName("*"))
				foreach (SX.XmlAttribute a in e.Attributes)
					if (a.LocalName == "Id" && a.Value == id)
						return e;
			return null;
		}

		/// <summary>Exclusive c14n of an element, with the namespaces declared above it in scope.</summary>
		private static byte[] Canonical(SX.XmlElement e)
		{
			SX.XmlDocument d = new SX.XmlDocument();
			d.PreserveWhitespace = true;
			SX.XmlElement copy = (SX.XmlElement)d.ImportNode(e, true);
			d.AppendChild(copy);
			for (SX.XmlNode a = e.ParentNode; a is SX.XmlElement; a = a.ParentNode)
				foreach (SX.XmlAttribute x in a.Attributes)
					if ((x.Prefix == "xmlns" || x.Name == "xmlns") && !copy.HasAttribute(x.Name))
						copy.SetAttribute(x.Name, x.Value);
			System.Security.Cryptography.Xml.XmlDsigExcC14NTransform t = new System.Security.Cryptography.Xml.XmlDsigExcC14NTransform();
			t.LoadInput(d);
			System.IO.MemoryStream m = new System.IO.MemoryStream();
			((System.IO.Stream)t.GetOutput(typeof(System.IO.Stream))).CopyTo(m);
			return m.ToArray();
		}

		private static string Digest(byte[] data, string hash)
		{
			return Convert.ToBase64String(CryptoHelper.CreateHashTransform(hash).ComputeHash(data));
		}

		private static string HeaderParam(string header, string name)
		{
			foreach (string item in header.Split(';'))
			{
				int eq = item.IndexOf('=');
				if (eq > 0 && item.Substring(0, eq).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
					return item.Substring(eq + 1).Trim().Trim('"');
			}
			return "";
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}

		private void Log(int level, string text)
		{
			if (level <= logLevel && IsLogCategoryEnabled("log"))
				logger.WriteText(".log", "[Debug]" + text + SessionBase.NewLine);
		}

		// The members below are those of the stand-alone security component (CryptoStoreClient).

		/// <summary>The SOAP envelope to process, or the one built.</summary>
		public new string ThrowPendingErrors() { return GetRootPartText(); }
		public new void StringToString(string xml) { rootText = EncodingHelper.NullToEmptyString(xml); built = rootText.Length > 0; }
		/// <summary>The canonicalization method (CryptoStoreClient.C14N ... ExcC14NComments).</summary>
		public int GetReservedInt() { return reservedInt; }
		public void SetReservedInt(int value) { reservedInt = value; }
		public string GetPlaceholderString() { return ""; }
		public void NoOpStringSetter(string value) { }
		public string GetEmptyValue() { return ""; }
		public void NoOpValueSetter(string value) { }
		/// <summary>The MIME headers of the message: the ones read, or the ones made for sending.</summary>
		public string GetMimeHeaders() { return mimeHeaders; }
		public void SetMimeHeaders(string value) { mimeHeaders = EncodingHelper.NullToEmptyString(value); ParseMultipartContent(mimeHeaders); }
		/// <summary>The wsu:Ids of the envelope to sign, comma separated.</summary>
		public string GetSignedElementIds() { return string.Join(",", (string[])signIds.ToArray(typeof(string))); }
		public new void AddSignedElementId(string ids)
		{
			signIds.Clear();
			foreach (string id in EncodingHelper.NullToEmptyString(ids).Split(','))
				if (id.Trim().Length > 0)
					signIds.Add(id.Trim());
		}
		public string GetSignatureAlgorithm2() { return hashName; }
		public void ResetState() { ResetSecurityState(); }

		/// <summary>The canonical form of an XML text by the canonicalization method set.</summary>
		public string ComputeText(string xml)
		{
			SX.XmlDocument doc = Load(xml);
			if (reservedInt >= 4)
				return Encoding.UTF8.GetString(Canonical(doc.DocumentElement));
			System.Security.Cryptography.Xml.Transform t = new System.Security.Cryptography.Xml.XmlDsigC14NTransform(reservedInt % 2 == 1);
			t.LoadInput(doc);
			return new System.IO.StreamReader((System.IO.Stream)t.GetOutput(typeof(System.IO.Stream)), Encoding.UTF8).ReadToEnd();
		}

		/// <summary>Signs and encrypts the envelope set (or given by its parts) into the root text.</summary>
		public void StartEncoding()
		{
			if (built && rootText.Length > 0 && headerBlocks.Count == 0 && bodyText.Length == 0)
				ReadParts(Load(rootText));
			string header = headerText;
			if (header.Length > 0 && headerBlocks.Count == 0)
				headerBlocks.Add(header);
			Build();
		}

		/// <summary>Writes the MIME headers of the message into GetMimeHeaders.</summary>
		public void FinishEncoding()
		{
			TextBuffer2 headers = new TextBuffer2();
			WriteHeaders(headers);
			mimeHeaders = headers.GetText();
		}

		/// <summary>Writes the multipart message to the output stream.</summary>
		public void EncodeBody() { Encode(); }

		/// <summary>Reads the message: from the input stream, or the root text set.</summary>
		public void StartDecoding()
		{
			if (input != null)
				DecodeIncomingMessage();
			else
				ReadParts(Load(rootText));
		}

		/// <summary>Decrypts and verifies the message read.</summary>
		public void DecodeBody() { ProcessSecurityHeaders(); }

		/// <summary>Closes the parts read.</summary>
		public void FinishDecoding()
		{
			foreach (MimeAttachment part in parts)
				part.ClosePendingFile();
		}

		/// <summary>The signature algorithm: a hash name or its OID ("sha256" when empty).</summary>
		public void SetSignatureAlgorithm(string value)
		{
			string v = EncodingHelper.NullToEmptyString(value).ToLowerInvariant().Replace("-", "");
			hashName = v == "" ? "sha256" : v == "1.3.14.3.2.26" ? "sha1" : v == "2.16.840.1.101.3.4.2.1" ? "sha256" : v == "2.16.840.1.101.3.4.2.2" ? "sha384" : v == "2.16.840.1.101.3.4.2.3" ? "sha512" : v;
		}
	}
}
