using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Flat wrapper over one MessageSender. Setters and the send and receipt steps turn a
	/// ConnectionException into an MelmeTroErrorException. Plain getters and the list Add, Remove
	/// and Count calls let exceptions pass through unchanged.
	/// </summary>
	internal class ProtocolConfigurator : ProtocolBase, IClientSession, IDisposable
	{
		public const int ModeAutomatic = 0;
		public const int ModeImplicit = 1;
		public const int ModeNone = 0;
		public const int ModeExplicit = 1;
		public const int ModeThird = 2;
		public const int ModeFourth = 3;

		/// <summary>
		/// The position of each name is its numeric store type, so "USER" is 0 and "PFXFILE" is 2.
		/// Reordering or inserting names changes the value every name-based setter stores and every
		/// type-name getter returns.
		/// </summary>
		private static readonly string[] StoreTypeNames = new string[]
		{
			"USER",
			"MACHINE",
			"PFXFILE",
			"PFXBLOB",
			"JKSFILE",
			"JKSBLOB",
			"PEMKEY_FILE",
			"PEMKEY_BLOB",
			"PUBLIC_KEY_FILE",
			"PUBLIC_KEY_BLOB",
			"SSHPUBLIC_KEY_BLOB",
			"P7BFILE",
			"P7BBLOB",
			"SSHPUBLIC_KEY_FILE",
			"PPKFILE",
			"PPKBLOB",
			"XMLFILE",
			"XMLBLOB"
		};

		private IEventBatchSink listener;
		private RegistrySubKeyOpener.ProtocolSession session;

		public ProtocolConfigurator() : this((IEventBatchSink)null)
		{
		}

		public ProtocolConfigurator(IEventBatchSink value)
		{
			// The session is created and its Sender set to null before anything can throw. That
			// way Dispose can always test Sender, even when the client was never created.
			this.session = new RegistrySubKeyOpener.ProtocolSession();
			session.Sender = null;
			this.listener = value;

			// If a default below throws a ConnectionException, construction still succeeds. Sender
			// keeps whatever defaults were applied before the failure.
			try
			{
				// This object is passed in twice, once as owner and once as the event target. The
				// client's events come back through the On* methods at the end of the class.
				IClientSession client = new MessageSender(this, this);
				session.Sender = (MessageSender)client;
				// Compression 0 reads back as "NONE" in GetModeName.
				session.Sender.SetCompressionFormat(0);
				((As2Sender2)session.Sender).SetPayload("3DES");
				session.Sender.SetAs2Version("");
				((As2Sender2)session.Sender).SetMessageFilePath("");
				session.Sender.ShouldLog("");
				session.Sender.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1, md5");
				session.Sender.SetMdnTo("");
				session.Sender.ParseMic("");
				session.Sender.SetMessageFilePath("");
				session.Sender.SetToAddress("");
				session.Sender.SetMicAlgorithm("sha1");
				// SetAutoMode writes through this same setter, so 3 is also what GetAutoMode
				// starts from.
				session.Sender.SetRetryLimit(3);
				session.Sender.SetSubject("AS1 Message");
				session.Sender.SetPayload("");
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Sender is cleared after disposing, so a second Dispose does nothing. Any other member
		/// called after Dispose dereferences a null Sender and throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (session.Sender != null)
			{
				session.Sender.Dispose();
				session.Sender = null;
			}
		}

		/// <summary>
		/// The listener can be swapped or set to null at any time. Events raised after that go only
		/// to the new value.
		/// </summary>
		public void SetListener(IEventBatchSink value)
		{
			listener = value;
		}

		/// <summary>
		/// Maps each name to its position in StoreTypeNames, e.g. "JKSFILE" -&gt; 4. Dictionary.Add
		/// throws ArgumentException on a duplicate name, so the names must stay distinct. Lookups
		/// use the default comparer, which is ordinal and case-sensitive.
		/// </summary>
		private static Dictionary<string, int> CreateStoreTypeTable()
		{
			Dictionary<string, int> table = new Dictionary<string, int>(StoreTypeNames.Length);
			for (int i = 0; i < StoreTypeNames.Length; i++)
			{
				table.Add(StoreTypeNames[i], i);
			}
			return table;
		}

		/// <summary>
		/// The entry methods address the sender's MIME part list by zero-based index. Removing an
		/// entry shifts the index of every later one down by one.
		/// </summary>
		public void RemoveEntry(int index)
		{
			// Not wrapped, so failures here reach the caller as thrown by the helper.
			BusException.RemoveItemAt<ArrayList>(session.Sender.GetMimeParts(), index, 'P', '\u0016');
		}

		public void ClearEntries()
		{
			ListClearer.ClearList<ArrayList>(session.Sender.GetMimeParts(), '\u034F', '̜');
		}

		/// <summary>
		/// Each Add appends to the end, so the new entry's index is the count before the call.
		/// </summary>
		public void AddEmptyEntry()
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetMimeParts(), new EdiDocument(), 839, 802);
		}

		public void AddEntry(string value)
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetMimeParts(), new EdiDocument(value), 458, 431);
		}

		public void AddEntryPair(string first, string second)
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetMimeParts(), new EdiDocument(first, second), 1011, 918);
		}

		public void AddEntryTriple(string first, string second, string third)
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetMimeParts(), new EdiDocument(first, second, third), 781, 872);
		}

		public int CountEntries()
		{
			return Pop3Connection.CountItems<ArrayList>(session.Sender.GetMimeParts(), 981, 'Ι');
		}

		public string GetEntryText(int index)
		{
			return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ƹ', 392)).GetContentType();
		}

		public void SetEntryText(int index, string value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ȩ', 536)).SetContentType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public byte[] GetEntryBytes(int index)
		{
			return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ϑ', 992)).GetBytes();
		}

		public string GetEntryDecoded(int index)
		{
			try
			{
				// Decodes the part bytes using the sender's signing-certificate setting as the
				// second argument. The result depends on that setting at the time of the call.
				return CodecHelper.GetString(((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, '|', 77)).GetBytes(), ((SessionBase)session.Sender).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEntryBytes(int index, byte[] value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ϧ', 982)).SetBytes(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 699, 'ʶ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEntryByteRange(int index, byte[] value, int offset, int count)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, ']', 108)).SetBytes(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEntryEncoded(int index, string value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ʴ', 645)).SetBytes(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEntryKey(int index)
		{
			return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ǔ', 485)).GetFileName();
		}

		public void SetEntryKey(int index, string value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ϵ', 964)).SetFileName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEntryChars(int index)
		{
			return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'U', 100)).GetHeadersText();
		}

		public void SetEntryValue(int index, string value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, '\u0088', 185)).SetHeadersFromText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public Stream OpenEntryStream(int index)
		{
			return (Stream)((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ʒ', 675)).GetContentId();
		}

		public void SetEntryStream(int index, Stream value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'Ɋ', 635)).SetFile((StreamWrapper)value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEntryName(int index)
		{
			return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'a', 80)).GetFrameworkLabel();
		}

		public void SetEntryName(int index, string value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ʳ', 642)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public Stream ReadEntryStream(int index)
		{
			return (Stream)((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, 'ĕ', 292)).TryGetFile();
		}

		public void WriteEntryStream(int index, Stream value)
		{
			try
			{
				((EdiDocument)ListItemGetter.GetItem<ArrayList>(session.Sender.GetMimeParts(), index, '̞', 815)).AddFile((StreamWrapper)value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetStatus()
		{
			return session.Sender.GetCompressionFormat();
		}

		/// <summary>
		/// Only 0 and 1 have names. Any other stored value is reported as an invalid enum, wrapped
		/// in MelmeTroErrorException.
		/// </summary>
		public string GetModeName()
		{
			try
			{
				int value = GetStatus();
				switch (value)
				{
					case 0:
						return "NONE";
					case 1:
						return "ZLIB";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 408, 504));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetMode(int value)
		{
			try
			{
				session.Sender.SetCompressionFormat(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Null is rejected before trimming. The error message quotes the untrimmed input.
		/// </summary>
		public void SetModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 241, 248);
				// The NONE and ZLIB names must stay in step with the numbers GetModeName maps
				// back.
				if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", 'Ί', 'η'))
				{
					SetMode(0);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "ZLIB", 'ɻ', 'Ɇ'))
				{
					SetMode(1);
				}
				else
				{
					throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ƶ', 'ƾ'));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool IsEnabled()
		{
			return session.Sender.IsAuthenticated();
		}

		public void SetEnabled(bool value)
		{
			try
			{
				session.Sender.SetAutoRetry(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ResetOptions()
		{
			try
			{
				session.Sender.SetOutgoingFile(new MimeEnvelope());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Replaces the outgoing file with a new envelope, so earlier payload settings on the old
		/// one are discarded.
		/// </summary>
		public void ApplyOptions(byte[] data, string name)
		{
			try
			{
				session.Sender.SetOutgoingFile(new MimeEnvelope(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 724, '˙') : null, name));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddOption(string text, string name)
		{
			try
			{
				session.Sender.SetOutgoingFile(new MimeEnvelope(text, name));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public byte[] GetPayload()
		{
			return session.Sender.GetOutgoingFile().GetData();
		}

		public void SetPayload(byte[] value)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 216, 'Õ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetPayloadRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetPayloadText(string value)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetPayloadText()
		{
			return session.Sender.GetOutgoingFile().GetFrameworkLabel();
		}

		public void SetPayloadKey(string value)
		{
			try
			{
				session.Sender.GetOutgoingFile().ParseMimeType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetPayloadLabel()
		{
			return session.Sender.GetOutgoingFile().GetDotNetLabelText();
		}

		public void SetPayloadLabel(string value)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public Stream OpenPayloadStream()
		{
			return (Stream)session.Sender.GetOutgoingFile().GetDocument();
		}

		public void SetPayloadStream(Stream value)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetDocument((StreamWrapper)value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetPayloadFormat()
		{
			return session.Sender.GetOutgoingFile().GetLookupText();
		}

		public void SetPayloadFormat(string value)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetFileName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public Stream ReadPayloadStream()
		{
			return (Stream)session.Sender.GetOutgoingFile().GetOsMajorVersion();
		}

		public void WritePayloadStream(Stream value)
		{
			try
			{
				session.Sender.GetOutgoingFile().SetAttachment((StreamWrapper)value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetPayloadDescription()
		{
			return session.Sender.GetPayload();
		}

		public void SetPayloadDescription(string value)
		{
			try
			{
				((As2Sender2)session.Sender).SetPayload(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ResetPayload()
		{
			try
			{
				session.Sender.SetCertificate(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool IsFlagSet()
		{
			return session.Sender.GetCertificate().GetFrameworkLabel();
		}

		public void SetFlag(bool value)
		{
			try
			{
				session.Sender.GetCertificate().SetAutoDetect(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetProxyIndex()
		{
			return session.Sender.GetCertificate().GetFirewallType();
		}

		/// <summary>
		/// 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5. SetProxyTypeByName must use the same
		/// numbers.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				int value = GetProxyIndex();
				switch (value)
				{
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 225, 129));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetProxyType(int value)
		{
			try
			{
				session.Sender.GetCertificate().SetFirewallType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// The accepted names are the four that GetProxyTypeName returns, each compared after
		/// trimming.
		/// </summary>
		public void SetProxyTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 439, 446);
				if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", '͝', '͠'))
				{
					SetProxyType(0);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TUNNEL", 'ź', 'Ň'))
				{
					SetProxyType(1);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS4", 'ď', 'Ĳ'))
				{
					SetProxyType(2);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS5", 'Ϻ', 'χ'))
				{
					SetProxyType(3);
				}
				else
				{
					throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyHost()
		{
			return session.Sender.GetCertificate().GetHost();
		}

		public void SetProxyHost(string value)
		{
			try
			{
				session.Sender.GetCertificate().SetHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyUser()
		{
			return session.Sender.GetCertificate().GetPassword();
		}

		public void SetProxyUser(string value)
		{
			try
			{
				session.Sender.GetCertificate().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetProxyPort()
		{
			return session.Sender.GetCertificate().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try
			{
				session.Sender.GetCertificate().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyPassword()
		{
			return session.Sender.GetCertificate().GetUser();
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				session.Sender.GetCertificate().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyDomain()
		{
			return session.Sender.GetFromAddressText();
		}

		public void SetProxyRealm(string value)
		{
			try
			{
				session.Sender.SetAs2Version(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyRealm()
		{
			return session.Sender.GetMessageHeaders();
		}

		public void SetProxyDomain(string value)
		{
			try
			{
				session.Sender.SetMessageHeaders(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyScheme()
		{
			return session.Sender.GetResponseFileName();
		}

		public void SetProxyScheme(string value)
		{
			try
			{
				((As2Sender2)session.Sender).SetMessageFilePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyAlias()
		{
			return session.Sender.GetLogDirectory();
		}

		public string GetProxyCharset()
		{
			return session.Sender.GetStatusText();
		}

		public int GetProxyCount()
		{
			return session.Sender.GetMessageCount();
		}

		public string GetProxyUrl()
		{
			return session.Sender.GetLastError();
		}

		public string GetProxyLabel()
		{
			return session.Sender.GetUserName();
		}

		public string GetProxyToken()
		{
			return session.Sender.GetHostName();
		}

		public int GetProxyTimeout()
		{
			return session.Sender.GetRetryCount();
		}

		public void SetProxyTimeout(int value)
		{
			try
			{
				session.Sender.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyHeader()
		{
			return session.Sender.GetPasswordText();
		}

		public int GetProxyRetries()
		{
			return session.Sender.GetSessionState();
		}

		public string GetProxyMode()
		{
			return session.Sender.GetBodyText();
		}

		public string GetProxyCipher()
		{
			return session.Sender.GetRecipient();
		}

		public string GetProxyKey()
		{
			return session.Sender.GetSubject2();
		}

		public string GetProxyNonce()
		{
			return session.Sender.GetContentType();
		}

		public string GetProxySalt()
		{
			return session.Sender.GetLocalHost();
		}

		public void SetLogFilter(string value)
		{
			try
			{
				session.Sender.ShouldLog(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyLocation()
		{
			return session.Sender.GetMdnOptions();
		}

		public void SetProxyLocation(string value)
		{
			try
			{
				session.Sender.SetMdnOptions(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Installs an empty receipt record, so the receipt getters below read from that new
		/// record.
		/// </summary>
		public void ResetTrust()
		{
			try
			{
				session.Sender.ProcessMdn(new MdnReport());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddTrust(string name, byte[] data)
		{
			try
			{
				session.Sender.ProcessMdn(new MdnReport(name, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 740, '˩') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public byte[] GetTrustData()
		{
			return session.Sender.GetMdn().GetBytes();
		}

		public string GetTrustName()
		{
			return session.Sender.GetMdn().GetContent();
		}

		public string GetTrustLabel()
		{
			return session.Sender.GetMdn().GetNotification();
		}

		public string GetTrustValue()
		{
			return session.Sender.GetMdn().GetTextBody();
		}

		public string GetTrustKey()
		{
			return session.Sender.GetMdn().GetReceivedMic();
		}

		public string GetTrustId()
		{
			return session.Sender.GetMdn().GetProtocol();
		}

		public string GetTrustSubject()
		{
			return session.Sender.GetMdnTo();
		}

		public void SetTrustSubject(string value)
		{
			try
			{
				session.Sender.SetMdnTo(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetTrustIssuer()
		{
			return session.Sender.GetOriginatorAddress();
		}

		public void SetTrustIssuer(string value)
		{
			try
			{
				session.Sender.SetMessageId(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetTrustSerial()
		{
			return session.Sender.GetOriginalMic();
		}

		public void SetTrustSerial(string value)
		{
			try
			{
				session.Sender.ParseMic(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetTrustThumbprint()
		{
			return session.Sender.GetContentId();
		}

		public void SetTrustThumbprint(string value)
		{
			try
			{
				session.Sender.SetMessageFilePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Replaces the receipt signer with an empty record. Later receipt getters and setters act
		/// on it.
		/// </summary>
		public void ResetReceipt()
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddReceipt(string value)
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddReceiptBytes(byte[] value)
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 72, 'E') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddReceiptEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddReceiptEntryBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 836, '͉') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddReceiptEntryLeadBytes(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 765, '˰') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddReceiptEntryBothBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				session.Sender.SetReceiptSigner(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 505, 'Ǵ') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 637, 'ɰ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetReceiptText()
		{
			return session.Sender.GetReceiptSigner().GetValidFromText();
		}

		public byte[] GetReceiptBytes()
		{
			return session.Sender.GetReceiptSigner().GetExportData();
		}

		public void SetReceiptBytes(byte[] value)
		{
			try
			{
				session.Sender.GetReceiptSigner().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 987, 'ϖ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetReceiptRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetReceiptSigner().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetReceiptEncoded(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetReceiptEncoded()
		{
			return session.Sender.GetReceiptSigner().GetValidToText();
		}

		public string GetReceiptKey()
		{
			return session.Sender.GetReceiptSigner().GetEnhancedKeyUsage();
		}

		public void SetReceiptKey(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetReceiptLabel()
		{
			return session.Sender.GetReceiptSigner().GetSshPublicKey();
		}

		public string GetReceiptDescription()
		{
			return session.Sender.GetReceiptSigner().GetSerialNumber();
		}

		public string GetReceiptMime()
		{
			return session.Sender.GetReceiptSigner().GetTextData();
		}

		public bool IsReceiptRequired()
		{
			return session.Sender.GetReceiptSigner().HasPrivateKey();
		}

		public string GetReceiptFormat()
		{
			return session.Sender.GetReceiptSigner().GetKeyContainer();
		}

		public string GetReceiptValue()
		{
			return session.Sender.GetReceiptSigner().GetCharData();
		}

		public string GetReceiptSource()
		{
			return session.Sender.GetReceiptSigner().GetKeyAlgorithmName();
		}

		public void SetReceiptSource(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetReceiptCount()
		{
			return session.Sender.GetReceiptSigner().GetVersion();
		}

		public string GetReceiptName()
		{
			return session.Sender.GetReceiptSigner().GetFriendlyName();
		}

		public string GetReceiptSubject()
		{
			return session.Sender.GetReceiptSigner().GetSubjectSummary();
		}

		public byte[] GetReceiptPayload()
		{
			return session.Sender.GetReceiptSigner().GetStoreBytes();
		}

		public void SetReceiptPayload(byte[] value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 587, 'Ɇ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetReceiptPayloadRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetReceiptPayloadText(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetReceiptTimestamp()
		{
			return session.Sender.GetReceiptSigner().GetDotNetLabelText();
		}

		public void SetReceiptTimestamp(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetStoreIndex()
		{
			return session.Sender.GetReceiptSigner().GetStoreType();
		}

		/// <summary>
		/// Range-checked against StoreTypeNames, so only 0 to 17 have names. Anything else becomes
		/// an invalid-enum error.
		/// </summary>
		public string GetKeyStoreType()
		{
			try
			{
				int value = GetStoreIndex();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 483, 387));
				}
				return StoreTypeNames[value];
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetKeyStoreType(int value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Names are trimmed first, then matched exactly against StoreTypeNames. For example, "
		/// PFXBLOB " stores 3, while "pfxblob" is rejected because the match is case-sensitive.
		/// </summary>
		public void SetKeyStoreTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 499, 506);
				if (text != null)
				{
					// The table is built on first use and then shared through a static field. If
					// two threads race here, both build identical tables and either one may end up
					// stored.
					if (LookupTables.LookupTable051 == null)
					{
						LookupTables.LookupTable051 = CreateStoreTypeTable();
					}
					int index;
					if (LookupTables.LookupTable051.TryGetValue(text, out index))
					{
						SetKeyStoreType(index);
						return;
					}
				}
				// Reached both when trimming yields null and when the name is unknown. The message
				// quotes the original value.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0015', '\u001E'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetKeyStoreAlias()
		{
			return session.Sender.GetReceiptSigner().GetSubjectName();
		}

		public void SetKeyStoreAlias(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetKeyStorePath()
		{
			return session.Sender.GetReceiptSigner().GetSubjectAltNameText();
		}

		public string GetKeyStoreLabel()
		{
			return session.Sender.GetReceiptSigner().GetThumbprintText();
		}

		public string GetKeyStorePassword()
		{
			return session.Sender.GetReceiptSigner().GetIssuerText();
		}

		public string GetKeyStoreSecret()
		{
			return session.Sender.GetReceiptSigner().GetKeyUsageText();
		}

		public void SetKeyStoreSecret(string value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetKeyStoreIndex()
		{
			return session.Sender.GetReceiptSigner().GetKeyUsageFlags();
		}

		public void SetKeyStoreIndex(int value)
		{
			try
			{
				session.Sender.GetReceiptSigner().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetKeyStoreFormat()
		{
			return session.Sender.GetReceiptSigner().GetPrivateKeyName();
		}

		/// <summary>
		/// The attachment methods index the sender's custom header list, which holds certificate
		/// records. Indexes shift down after a removal.
		/// </summary>
		public void RemoveAttachment(int index)
		{
			BusException.RemoveItemAt<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ø', '¾');
		}

		public void ClearAttachments()
		{
			ListClearer.ClearList<ArrayList>(session.Sender.GetCustomHeaders(), '_', '\u000C');
		}

		public void AddEmptyAttachment()
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetCustomHeaders(), new CertificateRecord(), 1001, 908);
		}

		public void AddAttachment(string value)
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetCustomHeaders(), new CertificateRecord(value), 567, 594);
		}

		public void AddAttachmentBytes(byte[] value)
		{
			// Appended with the list's own Add rather than the helper the other Add methods use.
			session.Sender.GetCustomHeaders().Add(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 177, '¼') : null));
		}

		public void AddAttachmentEntry(int storeType, string store, string password, string subject)
		{
			SessionHandler.AddToList<ArrayList, object>(session.Sender.GetCustomHeaders(), new CertificateRecord(storeType, store, password, subject), 927, 1018);
		}

		public void AddAttachmentEntryBytes(int storeType, string store, string password, byte[] subject)
		{
			session.Sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 948, 'ι') : null));
		}

		public void AddAttachmentLeadBytes(int storeType, byte[] store, string password, string subject)
		{
			session.Sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 105, 'd') : null, password, subject));
		}

		public void AddAttachmentBothBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			session.Sender.GetCustomHeaders().Add(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 562, 'ȿ') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 684, 'ʡ') : null));
		}

		public int CountAttachments()
		{
			return Pop3Connection.CountItems<ArrayList>(session.Sender.GetCustomHeaders(), 602, 'Ȗ');
		}

		public string GetAttachmentText(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ȕ', 549)).GetValidFromText();
		}

		public byte[] GetAttachmentBytes(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '\u001D', 44)).GetExportData();
		}

		public string GetAttachmentDecoded(int index)
		{
			try
			{
				return CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ͳ', 834)).GetExportData(), ((SessionBase)session.Sender).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAttachmentBytes(int index, byte[] value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 't', 69)).LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 252, 'ñ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAttachmentByteRange(int index, byte[] value, int offset, int count)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Τ', 917)).LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAttachmentEncoded(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '̅', 820)).LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentEncoded(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ü', 205)).GetValidToText();
		}

		public string GetAttachmentKey(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ý', 204)).GetEnhancedKeyUsage();
		}

		public void SetAttachmentKey(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ŭ', 348)).SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentLabel(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '¡', 144)).GetSshPublicKey();
		}

		public string GetAttachmentDescription(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '.', 31)).GetSerialNumber();
		}

		public string GetAttachmentMime(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ű', 320)).GetTextData();
		}

		public bool IsAttachmentRequired(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '?', 14)).HasPrivateKey();
		}

		public string GetAttachmentFormat(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '͎', 895)).GetKeyContainer();
		}

		public string GetAttachmentValue(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '͍', 892)).GetCharData();
		}

		public string GetAttachmentSource(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ɨ', 601)).GetKeyAlgorithmName();
		}

		public void SetAttachmentSource(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '5', 4)).SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAttachmentCount(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ĺ', 267)).GetVersion();
		}

		public string GetAttachmentName(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ò', 227)).GetFriendlyName();
		}

		public string GetAttachmentSubject(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ε', 900)).GetSubjectSummary();
		}

		public byte[] GetAttachmentPayload(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '˾', 719)).GetStoreBytes();
		}

		public string GetAttachmentDecodedText(int index)
		{
			try
			{
				return CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '\u03A2', 915)).GetStoreBytes(), ((SessionBase)session.Sender).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAttachmentPayload(int index, byte[] value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ƈ', 438)).SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 424, 'ƥ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAttachmentPayloadRange(int index, byte[] value, int offset, int count)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '˫', 730)).SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAttachmentPayloadText(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ʠ', 657)).SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentTimestamp(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '0', 1)).GetDotNetLabelText();
		}

		public void SetAttachmentTimestamp(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ȟ', 558)).SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAttachmentIndex(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ϋ', 922)).GetStoreType();
		}

		public void SetAttachmentIndex(int index, int value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Þ', 239)).SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentFormatName(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '̀', 817)).GetSubjectName();
		}

		public void SetAttachmentFormat(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ě', 299)).LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentHeader(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '\u0089', 184)).GetSubjectAltNameText();
		}

		public string GetAttachmentFooter(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ȳ', 514)).GetThumbprintText();
		}

		public string GetAttachmentBody(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '̦', 791)).GetIssuerText();
		}

		public string GetAttachmentTail(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ί', 955)).GetKeyUsageText();
		}

		public void SetAttachmentTail(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'ƅ', 436)).SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAttachmentRetries(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, 'Ɓ', 432)).GetKeyUsageFlags();
		}

		public void SetAttachmentRetries(int index, int value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '6', 7)).SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentLimit(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(session.Sender.GetCustomHeaders(), index, '͆', 887)).GetPrivateKeyName();
		}

		public string GetSessionLabel()
		{
			return session.Sender.GetToAddressText();
		}

		public void SetSessionName(string value)
		{
			try
			{
				session.Sender.SetToAddress(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionStatus()
		{
			return session.Sender.GetMicAlgorithm();
		}

		public void SetSessionStatus(string value)
		{
			try
			{
				session.Sender.SetMicAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ResetSession()
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSession(string value)
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionBytes(byte[] value)
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 231, 'ê') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionEntryBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 252, 'ñ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionEntryLeadBytes(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 679, 'ʪ') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionEntryBothBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				session.Sender.SetSigningCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 28, '\u0011') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 990, 'ϓ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadText()
		{
			return session.Sender.GetSigningCert().GetValidFromText();
		}

		public byte[] GetSessionPayload()
		{
			return session.Sender.GetSigningCert().GetExportData();
		}

		public void SetSessionPayload(byte[] value)
		{
			try
			{
				session.Sender.GetSigningCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 631, 'ɺ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionPayloadRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetSigningCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionPayloadText(string value)
		{
			try
			{
				session.Sender.GetSigningCert().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadLabel()
		{
			return session.Sender.GetSigningCert().GetValidToText();
		}

		public string GetSessionPayloadMime()
		{
			return session.Sender.GetSigningCert().GetEnhancedKeyUsage();
		}

		public void SetSessionPayloadMime(string value)
		{
			try
			{
				session.Sender.GetSigningCert().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadKey()
		{
			return session.Sender.GetSigningCert().GetSshPublicKey();
		}

		public string GetSessionPayloadFormat()
		{
			return session.Sender.GetSigningCert().GetSerialNumber();
		}

		public string GetSessionPayloadValue()
		{
			return session.Sender.GetSigningCert().GetTextData();
		}

		public bool IsSessionPayloadRequired()
		{
			return session.Sender.GetSigningCert().HasPrivateKey();
		}

		public string GetSessionPayloadSource()
		{
			return session.Sender.GetSigningCert().GetKeyContainer();
		}

		public string GetSessionPayloadSubject()
		{
			return session.Sender.GetSigningCert().GetCharData();
		}

		public string GetSessionPayloadName()
		{
			return session.Sender.GetSigningCert().GetKeyAlgorithmName();
		}

		public void SetSessionPayloadName(string value)
		{
			try
			{
				session.Sender.GetSigningCert().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSessionPayloadCount()
		{
			return session.Sender.GetSigningCert().GetVersion();
		}

		public string GetSessionPayloadAlias()
		{
			return session.Sender.GetSigningCert().GetFriendlyName();
		}

		public string GetSessionPayloadIssuer()
		{
			return session.Sender.GetSigningCert().GetSubjectSummary();
		}

		public byte[] GetSessionPayloadBytes()
		{
			return session.Sender.GetSigningCert().GetStoreBytes();
		}

		public void SetSessionPayloadBytes(byte[] value)
		{
			try
			{
				session.Sender.GetSigningCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 503, 'Ǻ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionPayloadByteRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetSigningCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionPayloadEncoded(string value)
		{
			try
			{
				session.Sender.GetSigningCert().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadEncoded()
		{
			return session.Sender.GetSigningCert().GetDotNetLabelText();
		}

		public void SetSessionPayloadEncodedText(string value)
		{
			try
			{
				session.Sender.GetSigningCert().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSessionPayloadIndex()
		{
			return session.Sender.GetSigningCert().GetStoreType();
		}

		public string GetSessionPayloadTypeName()
		{
			try
			{
				int value = GetSessionPayloadIndex();
				// Same 0 to 17 range as StoreTypeNames.
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 355, 259));
				}
				return StoreTypeNames[value];
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionPayloadIndex(int value)
		{
			try
			{
				session.Sender.GetSigningCert().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionPayloadTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Same matching rules as SetKeyStoreTypeByName, with a separate cached table.
				string text = EnumParser.TrimText<string>(value, 91, 82);
				if (text != null)
				{
					if (LookupTables.LookupTable052 == null)
					{
						LookupTables.LookupTable052 = CreateStoreTypeTable();
					}
					int index;
					if (LookupTables.LookupTable052.TryGetValue(text, out index))
					{
						SetSessionPayloadIndex(index);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ō', 'Ň'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadTimestamp()
		{
			return session.Sender.GetSigningCert().GetSubjectName();
		}

		public void SetSessionPayloadTimestamp(string value)
		{
			try
			{
				session.Sender.GetSigningCert().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadHeader()
		{
			return session.Sender.GetSigningCert().GetSubjectAltNameText();
		}

		public string GetSessionPayloadFooter()
		{
			return session.Sender.GetSigningCert().GetThumbprintText();
		}

		public string GetSessionPayloadBody()
		{
			return session.Sender.GetSigningCert().GetIssuerText();
		}

		public string GetSessionPayloadTail()
		{
			return session.Sender.GetSigningCert().GetKeyUsageText();
		}

		public void SetSessionPayloadTail(string value)
		{
			try
			{
				session.Sender.GetSigningCert().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSessionPayloadRetries()
		{
			return session.Sender.GetSigningCert().GetKeyUsageFlags();
		}

		public void SetSessionPayloadRetries(int value)
		{
			try
			{
				session.Sender.GetSigningCert().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionPayloadLimit()
		{
			return session.Sender.GetSigningCert().GetPrivateKeyName();
		}

		/// <summary>
		/// Passes an empty record to AddRecipient.
		/// </summary>
		public void ResetSessionEntry()
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionItem(string value)
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionItemBytes(byte[] value)
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 51, '>') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionItemEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionItemEntryBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 247, 'ú') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionItemLeadBytes(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 474, 'Ǘ') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSessionItemBothBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				session.Sender.AddRecipient(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 677, 'ʨ') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 790, '̛') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryText()
		{
			return session.Sender.GetRecipientSet().GetValidFromText();
		}

		public byte[] GetSessionEntryBytes()
		{
			return session.Sender.GetRecipientSet().GetExportData();
		}

		public void SetSessionEntryBytes(byte[] value)
		{
			try
			{
				session.Sender.GetRecipientSet().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 122, 'w') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionEntryByteRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetRecipientSet().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionEntryEncoded(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryEncoded()
		{
			return session.Sender.GetRecipientSet().GetValidToText();
		}

		public string GetSessionEntryKey()
		{
			return session.Sender.GetRecipientSet().GetEnhancedKeyUsage();
		}

		public void SetSessionEntryKey(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryLabel()
		{
			return session.Sender.GetRecipientSet().GetSshPublicKey();
		}

		public string GetSessionEntryDescription()
		{
			return session.Sender.GetRecipientSet().GetSerialNumber();
		}

		public string GetSessionEntryMime()
		{
			return session.Sender.GetRecipientSet().GetTextData();
		}

		public bool IsSessionEntryRequired()
		{
			return session.Sender.GetRecipientSet().HasPrivateKey();
		}

		public string GetSessionEntryFormat()
		{
			return session.Sender.GetRecipientSet().GetKeyContainer();
		}

		public string GetSessionEntryValue()
		{
			return session.Sender.GetRecipientSet().GetCharData();
		}

		public string GetSessionEntrySource()
		{
			return session.Sender.GetRecipientSet().GetKeyAlgorithmName();
		}

		public void SetSessionEntrySource(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSessionEntryCount()
		{
			return session.Sender.GetRecipientSet().GetVersion();
		}

		public string GetSessionEntryName()
		{
			return session.Sender.GetRecipientSet().GetFriendlyName();
		}

		public string GetSessionEntrySubject()
		{
			return session.Sender.GetRecipientSet().GetSubjectSummary();
		}

		public byte[] GetSessionEntryPayload()
		{
			return session.Sender.GetRecipientSet().GetStoreBytes();
		}

		public void SetSessionEntryPayload(byte[] value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 491, 'Ǧ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionEntryPayloadRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetRecipientSet().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionEntryPayloadText(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryPayloadText()
		{
			return session.Sender.GetRecipientSet().GetDotNetLabelText();
		}

		public void SetSessionEntryPayloadName(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSessionEntryIndex()
		{
			return session.Sender.GetRecipientSet().GetStoreType();
		}

		public string GetSessionEntryTypeName()
		{
			try
			{
				int value = GetSessionEntryIndex();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 715, 683));
				}
				return StoreTypeNames[value];
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionEntryIndex(int value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSessionEntryTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 537, 528);
				if (text != null)
				{
					if (LookupTables.LookupTable053 == null)
					{
						LookupTables.LookupTable053 = CreateStoreTypeTable();
					}
					int index;
					if (LookupTables.LookupTable053.TryGetValue(text, out index))
					{
						SetSessionEntryIndex(index);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ą', 'ď'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryTimestamp()
		{
			return session.Sender.GetRecipientSet().GetSubjectName();
		}

		public void SetSessionEntryTimestamp(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryHeader()
		{
			return session.Sender.GetRecipientSet().GetSubjectAltNameText();
		}

		public string GetSessionEntryFooter()
		{
			return session.Sender.GetRecipientSet().GetThumbprintText();
		}

		public string GetSessionEntryBody()
		{
			return session.Sender.GetRecipientSet().GetIssuerText();
		}

		public string GetSessionEntryTail()
		{
			return session.Sender.GetRecipientSet().GetKeyUsageText();
		}

		public void SetSessionEntryTail(string value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSessionEntryRetries()
		{
			return session.Sender.GetRecipientSet().GetKeyUsageFlags();
		}

		public void SetSessionEntryRetries(int value)
		{
			try
			{
				session.Sender.GetRecipientSet().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionEntryLimit()
		{
			return session.Sender.GetRecipientSet().GetPrivateKeyName();
		}

		/// <summary>
		/// Each of these builds a record and passes it to RemoveRecipient.
		/// </summary>
		public void ResetItem()
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddItem(string value)
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddItemBytes(byte[] value)
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 725, '˘') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddItemEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddItemEntryBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 733, 'ː') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddItemLeadBytes(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 338, 'ş') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddItemBothBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				session.Sender.RemoveRecipient(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 142, '\u0083') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 417, 'Ƭ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemText()
		{
			return session.Sender.GetActiveConnection().GetValidFromText();
		}

		public byte[] GetItemBytes()
		{
			return session.Sender.GetActiveConnection().GetExportData();
		}

		public void SetItemBytes(byte[] value)
		{
			try
			{
				session.Sender.GetActiveConnection().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 787, '̞') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemByteRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetActiveConnection().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemEncoded(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemEncoded()
		{
			return session.Sender.GetActiveConnection().GetValidToText();
		}

		public string GetItemKey()
		{
			return session.Sender.GetActiveConnection().GetEnhancedKeyUsage();
		}

		public void SetItemKey(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemLabel()
		{
			return session.Sender.GetActiveConnection().GetSshPublicKey();
		}

		public string GetItemDescription()
		{
			return session.Sender.GetActiveConnection().GetSerialNumber();
		}

		public string GetItemMime()
		{
			return session.Sender.GetActiveConnection().GetTextData();
		}

		public bool IsItemRequired()
		{
			return session.Sender.GetActiveConnection().HasPrivateKey();
		}

		public string GetItemFormat()
		{
			return session.Sender.GetActiveConnection().GetKeyContainer();
		}

		public string GetItemValue()
		{
			return session.Sender.GetActiveConnection().GetCharData();
		}

		public string GetItemSource()
		{
			return session.Sender.GetActiveConnection().GetKeyAlgorithmName();
		}

		public void SetItemSource(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemCount()
		{
			return session.Sender.GetActiveConnection().GetVersion();
		}

		public string GetItemName()
		{
			return session.Sender.GetActiveConnection().GetFriendlyName();
		}

		public string GetItemSubject()
		{
			return session.Sender.GetActiveConnection().GetSubjectSummary();
		}

		public byte[] GetItemPayload()
		{
			return session.Sender.GetActiveConnection().GetStoreBytes();
		}

		public void SetItemPayload(byte[] value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 232, 'å') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemPayloadRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetActiveConnection().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemPayloadText(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemPayloadText()
		{
			return session.Sender.GetActiveConnection().GetDotNetLabelText();
		}

		public void SetItemName(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemIndex()
		{
			return session.Sender.GetActiveConnection().GetStoreType();
		}

		public string GetItemTypeName()
		{
			try
			{
				int value = GetItemIndex();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 524, 620));
				}
				return StoreTypeNames[value];
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemIndex(int value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 46, 39);
				if (text != null)
				{
					if (LookupTables.LookupTable054 == null)
					{
						LookupTables.LookupTable054 = CreateStoreTypeTable();
					}
					int index;
					if (LookupTables.LookupTable054.TryGetValue(text, out index))
					{
						SetItemIndex(index);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ς', 'ω'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemTimestamp()
		{
			return session.Sender.GetActiveConnection().GetSubjectName();
		}

		public void SetItemTimestamp(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemHeader()
		{
			return session.Sender.GetActiveConnection().GetSubjectAltNameText();
		}

		public string GetItemFooter()
		{
			return session.Sender.GetActiveConnection().GetThumbprintText();
		}

		public string GetItemBody()
		{
			return session.Sender.GetActiveConnection().GetIssuerText();
		}

		public string GetItemTail()
		{
			return session.Sender.GetActiveConnection().GetKeyUsageText();
		}

		public void SetItemTail(string value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemRetries()
		{
			return session.Sender.GetActiveConnection().GetKeyUsageFlags();
		}

		public void SetItemRetries(int value)
		{
			try
			{
				session.Sender.GetActiveConnection().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemLimit()
		{
			return session.Sender.GetActiveConnection().GetPrivateKeyName();
		}

		public string GetItemMarker()
		{
			return session.Sender.GetStatusRecord().GetValidFromText();
		}

		public byte[] GetItemMarkerBytes()
		{
			return session.Sender.GetStatusRecord().GetExportData();
		}

		public void SetItemMarker(byte[] value)
		{
			try
			{
				session.Sender.GetStatusRecord().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 226, 'ï') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemMarkerRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetStatusRecord().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemMarkerText(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemMarkerText()
		{
			return session.Sender.GetStatusRecord().GetValidToText();
		}

		public string GetItemMarkerKey()
		{
			return session.Sender.GetStatusRecord().GetEnhancedKeyUsage();
		}

		public void SetItemMarkerKey(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemMarkerLabel()
		{
			return session.Sender.GetStatusRecord().GetSshPublicKey();
		}

		public string GetItemMarkerDescription()
		{
			return session.Sender.GetStatusRecord().GetSerialNumber();
		}

		public string GetItemMarkerMime()
		{
			return session.Sender.GetStatusRecord().GetTextData();
		}

		public bool IsItemMarkerRequired()
		{
			return session.Sender.GetStatusRecord().HasPrivateKey();
		}

		public string GetItemMarkerFormat()
		{
			return session.Sender.GetStatusRecord().GetKeyContainer();
		}

		public string GetItemMarkerValue()
		{
			return session.Sender.GetStatusRecord().GetCharData();
		}

		public string GetItemMarkerSource()
		{
			return session.Sender.GetStatusRecord().GetKeyAlgorithmName();
		}

		public void SetItemMarkerSource(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemMarkerCount()
		{
			return session.Sender.GetStatusRecord().GetVersion();
		}

		public string GetItemMarkerName()
		{
			return session.Sender.GetStatusRecord().GetFriendlyName();
		}

		public string GetItemMarkerSubject()
		{
			return session.Sender.GetStatusRecord().GetSubjectSummary();
		}

		public byte[] GetItemMarkerPayload()
		{
			return session.Sender.GetStatusRecord().GetStoreBytes();
		}

		public void SetItemMarkerPayload(byte[] value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 692, 'ʹ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemMarkerPayloadRange(byte[] value, int offset, int count)
		{
			try
			{
				session.Sender.GetStatusRecord().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemMarkerPayloadText(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemMarkerPayloadText()
		{
			return session.Sender.GetStatusRecord().GetDotNetLabelText();
		}

		public void SetItemMarkerName(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemMarkerIndex()
		{
			return session.Sender.GetStatusRecord().GetStoreType();
		}

		public string GetItemMarkerTypeName()
		{
			try
			{
				int value = GetItemMarkerIndex();
				if (value < 0 || value >= StoreTypeNames.Length)
				{
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 259, 355));
				}
				return StoreTypeNames[value];
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemMarkerIndex(int value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemMarkerTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 389, 396);
				if (text != null)
				{
					if (LookupTables.LookupTable055 == null)
					{
						LookupTables.LookupTable055 = CreateStoreTypeTable();
					}
					int index;
					if (LookupTables.LookupTable055.TryGetValue(text, out index))
					{
						SetItemMarkerIndex(index);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ˍ', 'ˆ'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemMarkerTimestamp()
		{
			return session.Sender.GetStatusRecord().GetSubjectName();
		}

		public void SetItemMarkerTimestamp(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemMarkerHeader()
		{
			return session.Sender.GetStatusRecord().GetSubjectAltNameText();
		}

		public string GetItemMarkerFooter()
		{
			return session.Sender.GetStatusRecord().GetThumbprintText();
		}

		public string GetItemMarkerBody()
		{
			return session.Sender.GetStatusRecord().GetIssuerText();
		}

		public string GetItemMarkerTail()
		{
			return session.Sender.GetStatusRecord().GetKeyUsageText();
		}

		public void SetItemMarkerTail(string value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemMarkerRetries()
		{
			return session.Sender.GetStatusRecord().GetKeyUsageFlags();
		}

		public void SetItemMarkerRetries(int value)
		{
			try
			{
				session.Sender.GetStatusRecord().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemMarkerLimit()
		{
			return session.Sender.GetStatusRecord().GetPrivateKeyName();
		}

		public int GetAutoMode()
		{
			return session.Sender.GetConnectionCount();
		}

		/// <summary>
		/// 0 to 3 map to AUTOMATIC, IMPLICIT, EXPLICIT and NONE. SetAutoModeByName must keep the
		/// same numbers.
		/// </summary>
		public string GetAutoModeName()
		{
			try
			{
				int value = GetAutoMode();
				switch (value)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 514, 610));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAutoMode(int value)
		{
			try
			{
				session.Sender.SetRetryLimit(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// The accepted names are the four that GetAutoModeName returns. Any other name, after
		/// trimming, is rejected with the original value quoted.
		/// </summary>
		public void SetAutoModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 243, 250);
				if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "AUTOMATIC", 'Ŗ', 'ū'))
				{
					SetAutoMode(0);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "IMPLICIT", 'Ǵ', 'ǉ'))
				{
					SetAutoMode(1);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "EXPLICIT", 'I', 't'))
				{
					SetAutoMode(2);
				}
				else if (text != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", '\u0095', '¨'))
				{
					SetAutoMode(3);
				}
				else
				{
					throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAutoLabel()
		{
			return session.Sender.GetSubject();
		}

		public void SetAutoLabel(string value)
		{
			try
			{
				session.Sender.SetSubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAutoValue()
		{
			return session.Sender.GetAttachmentName();
		}

		public void SetAutoValue(string value)
		{
			try
			{
				session.Sender.SetPayload(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ComputeAuto(string value)
		{
			try
			{
				return session.Sender.GetConfigValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ResetAuto()
		{
			try
			{
				session.Sender.ConfigureConnection();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ClearAuto()
		{
			try
			{
				session.Sender.FinishSession();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void FlushAuto()
		{
			try
			{
				session.Sender.CloseSession();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAuto(string value)
		{
			try
			{
				session.Sender.SetAs2To(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void RemoveAuto(string value)
		{
			try
			{
				session.Sender.SetAs2From(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ResetSecurity()
		{
			try
			{
				session.Sender.ReadAddresses();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ClearSecurity()
		{
			try
			{
				session.Sender.ResetState();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Runs the send step with whatever payload, certificates and headers are set at the time
		/// of the call.
		/// </summary>
		public void FlushSecurity()
		{
			try
			{
				session.Sender.SendMessage();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddSecurity(string name, string value)
		{
			try
			{
				session.Sender.SetCustomHeader(name, value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Checks an asynchronous receipt against the state the sender holds at the time of the
		/// call.
		/// </summary>
		public void SyncSecurity()
		{
			try
			{
				session.Sender.VerifyAsyncReceipt();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// The event forwarders pass the event on only when a listener is set; with no listener the
		/// event is dropped.
		/// </summary>
		public virtual void OnEvent(string name, int code, string text)
		{
			if (listener != null)
			{
				listener.SendMessage(name, code, text);
			}
		}

		public virtual void OnComplete()
		{
			if (listener != null)
			{
				listener.Reset();
			}
		}

		public virtual void OnValue(int code, string text)
		{
			if (listener != null)
			{
				listener.SetOption(code, text);
			}
		}

		public virtual void OnPair(string name, string value)
		{
			if (listener != null)
			{
				listener.SetHeader(name, value);
			}
		}

		public virtual void OnFailure(int code, string text)
		{
			if (listener != null)
			{
				listener.SetErrorMessage(code, text);
			}
		}

		/// <summary>
		/// cancel is an array, so a listener that writes cancel[0] changes the value the sender
		/// sees after this returns.
		/// </summary>
		public virtual void OnData(byte[] data, string first, string second, string third, bool[] cancel)
		{
			if (listener != null)
			{
				listener.SendRequest(data, first, second, third, cancel);
			}
		}

		public virtual void OnText(string text)
		{
			if (listener != null)
			{
				listener.OpenSession(text);
			}
		}

		public virtual void OnFinish()
		{
			if (listener != null)
			{
				listener.Disconnect();
			}
		}

		public virtual void OnProgress(long value)
		{
			if (listener != null)
			{
				listener.SetTimeout(value);
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnData(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnText(message);
		}
		void ProtocolBase.QV(int code, string text) { OnFailure(code, text); }
		void ProtocolBase.uJ(string name, int code, string text) { OnEvent(name, code, text); }
		void ProtocolBase.Qf(string name, string value) { OnPair(name, value); }
		void ProtocolBase.QR(int code, string text) { OnValue(code, text); }
		void ProtocolBase.OZ() { OnComplete(); }
		void ProtocolBase.BO(long value) { OnProgress(value); }
		void ProtocolBase.Yi() { OnFinish(); }
	}
}
