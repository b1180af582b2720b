/*
 * Loads trust service status lists given as a file path, a URL or inline XML, and checks
 * certificates against the certificates taken from them. ImportTrustList turns the source into
 * text, stores it in a TrustList through SetContent, and then calls ParseTrustList. That method
 * walks the provider, service and digital identity nodes, builds nested PgpImportBatch and
 * MessageStore objects, and appends each certificate to the caller's list. ValidateCertificate
 * takes such a list as its trusted set: it checks expiry, then builds an X509Chain in which one
 * element must match a trusted thumbprint. ExportCertificate writes one certificate's bytes to a
 * file, and errors surface as ConnectionException.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MelmeTro.help.mft;
namespace QuadeRix {
internal sealed class TrustList {
	/// <summary>
	/// Holds the raw trust list XML, which must be set before ParseTrustList is called.
	/// </summary>
	private string content;
	/// <summary>
	/// Holds one PgpImportBatch per parsed provider, in document order.
	/// </summary>
	private ElementList entries;
	public TrustList() {
		this.Initialize();
	}
	/// <summary>
	/// Resets both fields, so any content and entries from an earlier parse are dropped.
	/// </summary>
	public void Initialize() {
		content = "";
		entries = new ElementList();
	}
	public string GetContent() {
		return content;
	}
	public void SetContent(string value) {
		content = value;
	}
	public int GetCount() {
		int count = entries.GetCount();
		return count;
	}
	public PgpImportBatch GetEntry(int index) {
		return entries.GetItem(index) as PgpImportBatch;
	}
	public void AddEntry(PgpImportBatch entry) {
		entries.Add(entry);
	}
	/// <summary>
	/// The XPath indexes start at 1, so each loop runs from 1 up to the count that GetNodeIndex
	/// returns after ValidateXPath on the parent path. A list with two providers, each with one
	/// service holding three identities, adds six certificates to `certificates`, three under each
	/// provider.
	/// </summary>
	public void ParseTrustList(ElementList certificates) {
		XmlParser parser = new XmlParser(null, new object());
		parser.SetBuildDom(true);
		parser.AppendString(content);
		string providersPath = "/TrustServiceStatusList/TrustServiceProviderList/";
		parser.ValidateXPath(providersPath);
		int providerCount = parser.GetNodeIndex();
		for (int providerIndex = 1; providerIndex <= providerCount; providerIndex++) {
			string providerPath = string.Concat(providersPath, "[", providerIndex, "]/");
			PgpImportBatch provider = new PgpImportBatch();
			// The TSP name becomes the batch id, the trade name the key data, and the electronic
			// address URI the batch name.
			provider.SetBatchId(parser.FindNode(providerPath + "TSPInformation/TSPName/Name").GetTextContent());
			provider.SetKeyData(parser.FindNode(providerPath + "TSPInformation/TSPTradeName/Name").GetTextContent());
			provider.SetBatchName(parser.FindNode(providerPath + "TSPInformation/TSPAddress/ElectronicAddress/URI").GetTextContent());
			string servicesPath = providerPath + "TSPServices/";
			parser.ValidateXPath(servicesPath);
			int serviceCount = parser.GetNodeIndex();
			for (int serviceIndex = 1; serviceIndex <= serviceCount; serviceIndex++) {
				string servicePath = string.Concat(servicesPath, "[", serviceIndex, "]/");
				MessageStore service = new MessageStore();
				service.SetStoreKey(parser.FindNode(servicePath + "ServiceInformation/ServiceName/Name").GetTextContent());
				string identitiesPath = servicePath + "ServiceInformation/ServiceDigitalIdentity/";
				parser.ValidateXPath(identitiesPath);
				int identityCount = parser.GetNodeIndex();
				for (int identityIndex = 1; identityIndex <= identityCount; identityIndex++) {
					string identityPath = string.Concat(identitiesPath, "[", identityIndex, "]/");
					string encoded = parser.FindNode(identityPath + "X509Certificate").GetTextContent();
					// The base64 body from the XML is wrapped in PEM header and footer lines, so
					// CertificateRecord receives PEM text.
					encoded = "-----BEGIN CERTIFICATE-----\r\n" + encoded + "\r\n-----END CERTIFICATE-----";
					CertificateRecord certificate = new CertificateRecord(9, encoded, "", "*");
					service.AddMessage(certificate);
					// The same record goes both into the service and into the caller's flat list,
					// which callers can later pass as `trusted`.
					certificates.Add(certificate);
				}
				provider.AddStore(service);
			}
			this.AddEntry(provider);
		}
	}
	/// <summary>
	/// A null certificate or an empty trusted list skips every check and returns without error.
	/// </summary>
	public static void ValidateCertificate(CertificateRecord certificate, ElementList trusted) {
		if (certificate == null) {
			return;
		}
		if (trusted.GetCount() == 0) {
			return;
		}
		// A nonzero result from CheckValidity is reported as expiry before any chain building is
		// tried.
		if (certificate.CheckValidity() != 0) {
			throw new ConnectionException(690, "The certificate is expired.");
		}
		VerifyChain(certificate, trusted);
	}
	public static void ImportTrustList(string source, ElementList certificates, string charset, int timeout) {
		if (source == null || source.Trim().Length == 0) {
			return;
		}
		// When no charset is given, the text is decoded as ISO-8859-1.
		if (charset == null || charset.Trim().Length == 0) {
			charset = "ISO-8859-1";
		}
		try {
			// A file that exists is read first. Because the URL check runs afterwards on the
			// file's text, a file whose text starts with a URL is then downloaded.
			if (new FileWrapper(source).Exists()) {
				source = ReadFileText(source, charset);
			} else if (LooksLikeFilePath(source)) {
				throw new ConnectionException(303, "Could not find file '" + source + "'.");
			}
			// Only the first ten characters, after passing through EncodeValue, are searched for
			// an http or https scheme.
			string head = TransferEventsBase.EncodeValue(EncodingHelper.Substring(source, 0, 10), '\u01A5', 446);
			if (head.Contains("http://") || head.Contains("https://")) {
				source = DownloadText(source, charset, timeout);
			}
			TrustList list = new TrustList();
			list.SetContent(source);
			list.ParseTrustList(certificates);
		} catch (Exception ex) {
			throw new ConnectionException(ex, 691, string.Concat("Failed to import trusted certificates : ", ConnectionException.GetExceptionText(ex)));
		}
	}
	public static string ExportCertificate(string store, int storeType, string subject, string directory) {
		if (subject == null || subject.Trim().Length == 0) {
			subject = "*";
		}
		CertificateRecord certificate = new CertificateRecord(storeType, store, "", subject);
		byte[] data = certificate.GetCertBytes();
		string path = "";
		// The store string is passed on only for store type 8; every other type passes an empty
		// string.
		if (storeType == 8) {
			path = OdetteFtpHelper.ReadFileViaTempCopy(directory, store);
		} else {
			path = OdetteFtpHelper.ReadFileViaTempCopy(directory, "");
		}
		StreamWrapper output = null;
		try {
			try {
				output = new FileWriteStream(path);
				output.Write(data);
				output.Close();
			} catch (IOException ex) {
				throw new ConnectionException(ex);
			}
		} finally {
			if (output != null) {
				try {
					output.Flush();
				} catch (IOException) {
				}
			}
		}
		return path;
	}
	private static string ReadFileText(string path, string charset) {
		StreamWrapper input = null;
		string text;
		try {
			FileWrapper file = new FileWrapper(path);
			input = new FileReadStream(path);
			// The buffer is sized from the file length cast to int and filled with a single Read
			// call.
			byte[] data = new byte[(int)file.Length];
			input.Read(data);
			text = Encoding.GetEncoding(charset).GetString(data, 0, data.Length);
		} finally {
			if (input != null) {
				try {
					input.Flush();
				} catch (IOException) {
				}
			}
		}
		return text;
	}
	private static string DownloadText(string url, string charset, int timeout) {
		ISoapClientEngine client = new ISoapClientEngine(null, new object());
		client.hasListener = true;
		// The timeout argument is what this client gets through SetRedirectPolicy.
		client.SetRedirectPolicy(timeout);
		client.DoGet(url);
		byte[] data = client.GetReceivedBytes();
		string text = Encoding.GetEncoding(charset).GetString(data, 0, data.Length);
		return text;
	}
	/// <summary>
	/// Returns false for text longer than 256 characters or for text holding a URL scheme or a
	/// wildcard, quote, angle bracket or pipe. For example, `C:\lists\tl.xml` counts as a path,
	/// while inline XML fails because it contains '&lt;'.
	/// </summary>
	private static bool LooksLikeFilePath(string value) {
		if (value.Length > 256) {
			return false;
		}
		string[] markers = new string[] {"http://", "https://", "*", "?", "\"", "<", ">", "|"};
		for (int index = 0; index < markers.Length; index++) {
			if (value.Contains(markers[index])) {
				return false;
			}
		}
		return true;
	}
	private static void VerifyChain(CertificateRecord certificate, ElementList trusted) {
		try {
			X509Certificate2 target = ToX509Certificate(certificate);
			X509Chain chain = new X509Chain(false);
			ElementList trustedThumbprints = new ElementList();
			for (int index = 0; index < trusted.Count; index++) {
				X509Certificate2 extra = ToX509Certificate((CertificateRecord)trusted.GetItem(index));
				chain.ChainPolicy.ExtraStore.Add(extra);
				trustedThumbprints.Add(extra.Thumbprint);
			}
			chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
			chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
			// AllFlags makes Build ignore the flagged errors, so trust is decided by the
			// thumbprint walk below. Online revocation is still checked for the end certificate
			// only.
			chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
			if (!chain.Build(target)) {
				throw new ConnectionException(690, "Failed to build certificate chain.");
			}
			int elementCount = chain.ChainElements.Count;
			if (elementCount > 0) {
				X509Certificate2 root = chain.ChainElements[elementCount - 1].Certificate;
				bool found = false;
				// The walk goes from the leaf toward the root and stops at the first element whose
				// thumbprint is in the trusted set. In a leaf, intermediate, root chain where only
				// the intermediate is trusted, a match is found at position 1. An element with a
				// bad signature, basic constraints or usage stops the walk before any element
				// above it is checked.
				for (int position = 0; position < elementCount && !found; position++) {
					X509ChainElement element = chain.ChainElements[position];
					for (int index = 0; index < trustedThumbprints.Count; index++) {
						string thumbprint = (string)trustedThumbprints.GetItem(index);
						if (string.Equals(element.Certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase)) {
							found = true;
							break;
						}
					}
					if (!found && IsInvalidLink(element)) {
						break;
					}
				}
				if (!found) {
					throw new ConnectionException(690, string.Concat("The root is not trusted.(", root.Issuer, ")"));
				}
			}
		} catch (Exception ex) {
			throw new ConnectionException(690, ex.Message);
		}
	}
	private static bool IsInvalidLink(X509ChainElement element) {
		foreach (X509ChainStatus status in element.ChainElementStatus) {
			if ((status.Status & (X509ChainStatusFlags.NotSignatureValid | X509ChainStatusFlags.InvalidBasicConstraints | X509ChainStatusFlags.NotValidForUsage)) != 0) {
				return true;
			}
		}
		return false;
	}
	private static X509Certificate2 ToX509Certificate(CertificateRecord certificate) {
		IntPtr handle = IntPtr.Zero;
		try {
			// An exception from GetNativeHandle is swallowed and handled like a zero handle, so
			// the byte path is used.
			handle = certificate.GetNativeHandle();
		} catch (Exception) {
		}
		if (handle != IntPtr.Zero) {
			return new X509Certificate2(handle);
		}
		byte[] data = certificate.GetStoreBytes();
		int storeType = certificate.GetStoreType();
		string password = certificate.GetDotNetLabelText();
		// For these store types the bytes are turned into text, which the X509Certificate2 string
		// constructor treats as a file name. Other types are loaded from the raw bytes.
		if (storeType == 2 || storeType == 11 || storeType == 6 || storeType == 8 || storeType == 13) {
			return new X509Certificate2(EncodingHelper.DecodeBytesToText(data), password);
		}
		return new X509Certificate2(data, password);
	}

		/// <summary>
		/// Applies the single option value to the socket with SetSocketOption.
		/// </summary>
		internal static void ConfigureSocket(System.Net.Sockets.Socket socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, int value, int key1, int key2)
		{
			socket.SetSocketOption(level, name, value);
		}
	}
}
