using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
namespace QuadeRix
{
	/// <summary>
	/// Public wrapper over one AS4Client held in holder.Handle. Almost every member reads or writes
	/// that handle directly, so after Dispose, or if the constructor failed before the handle was
	/// assigned, every member except Dispose, SetSink and the event forwarders fails with a null
	/// reference.
	/// </summary>
	public class ConnectionClient2 : ExcelCellRange, IClientSession, IDisposable
	{
		/// <summary>
		/// These constants must stay equal to the integers used by the matching Get*Name switches
		/// and Set*Name parsers below. Each group has its own numbering, so 0 and 1 mean different
		/// things in each group.
		/// </summary>
		public const int CompressionNone = 0;
		public const int CompressionGzip = 1;
		public const int ProfileStandard = 0;
		public const int ProfileEntsog = 1;
		public const int ReceiptSync = 0;
		public const int ReceiptAsync = 1;
		public const int ReceiptNone = 2;
		public const int TokenPasswordDigest = 0;
		public const int TokenPasswordText = 1;
		private IMessageSink sink;
		private MelmeTro.SftpportOps.Delete.SessionHolder holder;
		/// <summary>
		/// Builds a client with no listener. Events raised by the engine are then dropped until
		/// SetSink is called.
		/// </summary>
		public ConnectionClient2() : this((IMessageSink) null) { }
		public ConnectionClient2(IMessageSink f)
		{
			holder = new MelmeTro.SftpportOps.Delete.SessionHolder();
			holder.Handle = null;
			// The sink is cleared and then assigned, so it ends up as f, which may be null.
			sink = null;
			sink = f;
			// Pushes the starting values into the engine: empty identifiers, compression 0,
			// profile 0, receipt mode 0, token password type 0, the "3DES" and "sha256" algorithm
			// names, the two AS4 service and action URIs, and 60 through SetTimeoutValue, which is the same
			// call SetTimeout uses.
			try
			{
				// The client is passed as both constructor arguments, so the engine calls back
				// into this object. That is how the virtual methods at the end of the class
				// receive events.
				holder.Handle = new AS4Client(this, this);
				holder.Handle.SetAgreementRef("");
				holder.Handle.SetAgreementType("");
				holder.Handle.SetCompressionFormat(0);
				holder.Handle.SetConversationId("");
				holder.Handle.SetEncryptionAlgorithm("3DES");
				holder.Handle.SetOriginalMessageId("");
				holder.Handle.SetLogDirectory("");
				holder.Handle.SetMpc("");
				holder.Handle.SetProfile(0);
				holder.Handle.SetProcessingMode(0);
				holder.Handle.SetService("http://docs.oasis-open.org/ebxml-msg/as4/200902/service");
				holder.Handle.SetAction("http://docs.oasis-open.org/ebxml-msg/as4/200902/action");
				holder.Handle.SetServiceType("");
				holder.Handle.SetSigningAlgorithm("sha256");
				holder.Handle.SetTimeout(60);
				holder.Handle.SetTokenPassword("");
				holder.Handle.SetTokenPasswordType(0);
				holder.Handle.SetTokenUser("");
				((ISoapClientEngine)holder.Handle).SetTargetUrl("");
			}
			catch (ConnectionException)
			{
			}
		}
		/// <summary>
		/// Safe to call more than once: the handle is nulled after its first disposal, and a null
		/// handle is skipped.
		/// </summary>
		public void Dispose()
		{
			if (holder.Handle != null)
			{
				holder.Handle.Dispose();
				holder.Handle = null;
			}
		}
		/// <summary>
		/// Replaces the listener at any time. Passing null silences all forwarded events from then
		/// on.
		/// </summary>
		public void SetSink(IMessageSink value)
		{
			sink = value;
		}
		/// <summary>
		/// This getter and the other plain getters below do not wrap failures. Only setters and
		/// operations turn a ConnectionException into an MelmeTroErrorException.
		/// </summary>
		public string GetAgreementRef()
		{
			return holder.Handle.GetAgreementRef() as string;
		}
		/// <summary>
		/// The setters all follow one pattern: ConnectionException is wrapped in
		/// MelmeTroErrorException, which keeps the original as its argument, and any other exception
		/// type passes through unchanged.
		/// </summary>
		public void SetAgreementRef(string value)
		{
			try
			{
				holder.Handle.SetAgreementRef(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The folder where the engine keeps what it needs to match an asynchronous receipt to the
		/// message it answers.
		/// </summary>
		public void SetAsyncReceiptInfoDir(string value)
		{
			try
			{
				holder.Handle.SetAsyncReceiptInfoDir(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Replaces the sending party with an empty PartyInfo rather than clearing fields one by
		/// one. The To-party and certificate Reset methods use the same approach.
		/// </summary>
		public void ResetFromParty()
		{
			try
			{
				holder.Handle.SetFromParty(new PartyInfo());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetFromParty(string partyId, string partyType)
		{
			try
			{
				holder.Handle.SetFromParty(new PartyInfo(partyId, partyType));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetFromParty(string partyId, string partyType, string role)
		{
			try
			{
				holder.Handle.SetFromParty(new PartyInfo(partyId, partyType, role));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The From-party accessors act on the PartyInfo currently held by the engine, so a later
		/// SetFromParty or ResetFromParty replaces what these edited.
		/// </summary>
		public string GetFromPartyId()
		{
			return holder.Handle.GetFromParty().GetLookupText() as string;
		}
		public void SetFromPartyId(string value)
		{
			try
			{
				holder.Handle.GetFromParty().SetPartyId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetFromPartyType()
		{
			return holder.Handle.GetFromParty().GetDotNetLabelText() as string;
		}
		public void SetFromPartyType(string value)
		{
			try
			{
				holder.Handle.GetFromParty().SetPartyType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetFromRole()
		{
			return holder.Handle.GetFromParty().GetFrameworkLabel() as string;
		}
		public void SetFromRole(string value)
		{
			try
			{
				holder.Handle.GetFromParty().SetRole(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The To-party methods mirror the From-party ones, but go through v and iL instead of r
		/// and iA.
		/// </summary>
		public void ResetToParty()
		{
			try
			{
				holder.Handle.SetToParty(new PartyInfo());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetToParty(string partyId, string partyType)
		{
			try
			{
				holder.Handle.SetToParty(new PartyInfo(partyId, partyType));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetToParty(string partyId, string partyType, string role)
		{
			try
			{
				holder.Handle.SetToParty(new PartyInfo(partyId, partyType, role));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetToPartyId()
		{
			return holder.Handle.GetToParty().GetLookupText() as string;
		}
		public void SetToPartyId(string value)
		{
			try
			{
				holder.Handle.GetToParty().SetPartyId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetToPartyType()
		{
			return holder.Handle.GetToParty().GetDotNetLabelText() as string;
		}
		public void SetToPartyType(string value)
		{
			try
			{
				holder.Handle.GetToParty().SetPartyType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetToRole()
		{
			return holder.Handle.GetToParty().GetFrameworkLabel() as string;
		}
		public void SetToRole(string value)
		{
			try
			{
				holder.Handle.GetToParty().SetRole(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAgreementType()
		{
			return holder.Handle.GetAgreementType() as string;
		}
		public void SetAgreementType(string value)
		{
			try
			{
				holder.Handle.SetAgreementType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The main certificate, together with the signer, accepted-server, SSL and client
		/// certificates, has the same set of overloads. Each passes a new CertificateRecord to its
		/// own engine setter: k, yO, w, SetTrustedServerCertificate and SetSslClientCertificate.
		/// </summary>
		public void ResetCertificate()
		{
			try
			{
				holder.Handle.SetDecryptionCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificate(string subject)
		{
			try
			{
				holder.Handle.SetDecryptionCertificate(new CertificateRecord(subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificate(byte[] data)
		{
			try
			{
				// A null array is passed on as null without calling CloneObject. Every byte[]
				// overload in this class uses the same guard.
				holder.Handle.SetDecryptionCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 704, 'ˍ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificate(int storeType, string store, string password, string subject)
		{
			try
			{
				holder.Handle.SetDecryptionCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificate(int storeType, string store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetDecryptionCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 99, 'n') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificate(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				holder.Handle.SetDecryptionCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 985, 'ϔ') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificate(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetDecryptionCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 465, 'ǜ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 847, '͂') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificateValidFrom()
		{
			return holder.Handle.GetDecryptionCertificate().GetValidFromText() as string;
		}
		public byte[] GetCertificateData()
		{
			return holder.Handle.GetDecryptionCertificate().GetExportData() as byte[];
		}
		/// <summary>
		/// This edits the certificate record the engine already holds, through it(), instead of
		/// replacing it the way the SetCertificate overloads do.
		/// </summary>
		public void SetCertificateData(byte[] value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 512, 'ȍ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The slice overload hands value, offset and length to EncodingHelper.SliceBytes. Range
		/// checking is left to that helper.
		/// </summary>
		public void SetCertificateData(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The string overload turns text into bytes with EncodingHelper.EncodeDefault before
		/// loading it.
		/// </summary>
		public void SetCertificateData(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificateValidTo()
		{
			return holder.Handle.GetDecryptionCertificate().GetValidToText() as string;
		}
		public string GetCertificateEnhancedKeyUsage()
		{
			return holder.Handle.GetDecryptionCertificate().GetEnhancedKeyUsage() as string;
		}
		public void SetCertificateEnhancedKeyUsage(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificateSshPublicKey()
		{
			return holder.Handle.GetDecryptionCertificate().GetSshPublicKey() as string;
		}
		public string GetCertificateSerialNumber()
		{
			return holder.Handle.GetDecryptionCertificate().GetSerialNumber() as string;
		}
		public string GetCertificateTextData()
		{
			return holder.Handle.GetDecryptionCertificate().GetTextData() as string;
		}
		public bool CertificateHasPrivateKey()
		{
			return holder.Handle.GetDecryptionCertificate().HasPrivateKey();
		}
		public string GetCertificateKeyContainer()
		{
			return holder.Handle.GetDecryptionCertificate().GetKeyContainer() as string;
		}
		public string GetCertificateCharData()
		{
			return holder.Handle.GetDecryptionCertificate().GetCharData() as string;
		}
		public string GetCertificateKeyAlgorithm()
		{
			return holder.Handle.GetDecryptionCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetCertificateKeyAlgorithm(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetCertificateVersion()
		{
			return holder.Handle.GetDecryptionCertificate().GetVersion();
		}
		public string GetCertificateFriendlyName()
		{
			return holder.Handle.GetDecryptionCertificate().GetFriendlyName() as string;
		}
		public string GetCertificateSubjectSummary()
		{
			return holder.Handle.GetDecryptionCertificate().GetSubjectSummary() as string;
		}
		public byte[] GetCertificateStore()
		{
			return holder.Handle.GetDecryptionCertificate().GetStoreBytes() as byte[];
		}
		public void SetCertificateStore(byte[] value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 413, 'Ɛ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificateStore(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificateStore(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificateStorePath()
		{
			return holder.Handle.GetDecryptionCertificate().GetDotNetLabelText() as string;
		}
		public void SetCertificateStorePath(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetCertificateStoreType()
		{
			return holder.Handle.GetDecryptionCertificate().GetStoreType();
		}
		/// <summary>
		/// Maps the store type number to its name. Any value outside 0 to 17 throws, and the
		/// exception is then wrapped as MelmeTroErrorException.
		/// </summary>
		public string GetCertificateStoreTypeName()
		{
			try
			{
				int value = GetCertificateStoreType();
				// This list must match LookupTable078 in SetCertificateStoreTypeName and the four
				// other store-type switches and tables in this class. Adding a type means editing
				// all ten places.
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 293, 325));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCertificateStoreType(int value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Turns a store type name back into its number. Null is rejected with its own message
		/// before trimming.
		/// </summary>
		public void SetCertificateStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The name is trimmed by EnumParser.TrimText before lookup. If that yields null,
				// the code falls through to the invalid-value error.
				string key = EnumParser.TrimText<string>(value, 131, 138) as string;
				if (key != null)
				{
					// The table is shared and built lazily on first use. The dictionary lookup is
					// exact, so matching depends on what TrimText returns.
					if (LookupTables.LookupTable078 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable078 = table;
					}
					int index;
					if (LookupTables.LookupTable078.TryGetValue(key, out index))
					{
						SetCertificateStoreType(index);
						return;
					}
				}
				// An unknown name reaches here and is reported using the caller's original,
				// untrimmed string.
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ͧ', 'ͬ'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificateSubject()
		{
			return holder.Handle.GetDecryptionCertificate().GetSubjectName() as string;
		}
		public void SetCertificateSubject(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificateSubjectAltNames()
		{
			return holder.Handle.GetDecryptionCertificate().GetSubjectAltNameText() as string;
		}
		public string GetCertificateThumbprint()
		{
			return holder.Handle.GetDecryptionCertificate().GetThumbprintText() as string;
		}
		public string GetCertificateIssuer()
		{
			return holder.Handle.GetDecryptionCertificate().GetIssuerText() as string;
		}
		public string GetCertificateUsage()
		{
			return holder.Handle.GetDecryptionCertificate().GetKeyUsageText() as string;
		}
		public void SetCertificateUsage(string value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetCertificateUsageFlags()
		{
			return holder.Handle.GetDecryptionCertificate().GetKeyUsageFlags();
		}
		public void SetCertificateUsageFlags(int value)
		{
			try
			{
				holder.Handle.GetDecryptionCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCertificatePrivateKeyName()
		{
			return holder.Handle.GetDecryptionCertificate().GetPrivateKeyName() as string;
		}
		/// <summary>
		/// The compression format is the value the constructor sets to 0 (CompressionNone).
		/// </summary>
		public int GetCompressionFormat()
		{
			return holder.Handle.GetCompressionFormat();
		}
		public string GetCompressionFormatName()
		{
			try
			{
				int value = GetCompressionFormat();
				switch (value)
				{
					case 0: return "NONE";
					case 1: return "GZIP";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 642, 738));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetCompressionFormat(int value)
		{
			try
			{
				holder.Handle.SetCompressionFormat(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The short enum parsers compare with SendFileOpBase.AreEqual instead of a table. They
		/// keep the same null check, trim and error paths as the table-based parsers.
		/// </summary>
		public void SetCompressionFormatName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 435, 442) as string;
				if (key != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NONE", 'Ę', 'ĥ'))
					{
						SetCompressionFormat(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "GZIP", 'ƀ', 'ƽ'))
					{
						SetCompressionFormat(1);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ň', 'Ō'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetConversationId()
		{
			return holder.Handle.GetConversationId() as string;
		}
		public void SetConversationId(string value)
		{
			try
			{
				holder.Handle.SetConversationId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The cookie list comes from GetRequestCookies(). Removal, count, add and clear go through shared
		/// helpers, and the index rules are whatever those helpers enforce.
		/// </summary>
		public void RemoveCookieAt(int index)
		{
			BusException.RemoveItemAt<ArrayList>(holder.Handle.GetRequestCookies(), index, 's', '5');
		}
		public void ClearCookies()
		{
			ListClearer.ClearList<ArrayList>(holder.Handle.GetRequestCookies(), 'ɹ', 'Ȫ');
		}
		public void AddCookie()
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetRequestCookies(), new Cookie(), 175, 202);
		}
		public void AddCookie(string name, string value)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetRequestCookies(), new Cookie(name, value), 365, 264);
		}
		public int GetCookieCount()
		{
			return Pop3Connection.CountItems<ArrayList>(holder.Handle.GetRequestCookies(), 42, 'f');
		}
		/// <summary>
		/// The indexed cookie accessors cast the list item to Cookie. An item of another type in
		/// the list would fail at the cast.
		/// </summary>
		public string GetCookieDomain(int index)
		{
			return ((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'Ȇ', 567)).GetDomain() as string;
		}
		public string GetCookieExpires(int index)
		{
			return ((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'Ά', 951)).GetExpires() as string;
		}
		public string GetCookieName(int index)
		{
			return ((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'Ȏ', 575)).GetName() as string;
		}
		public void SetCookieName(int index, string value)
		{
			try
			{
				((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'Ͻ', 972)).SetName(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetCookiePath(int index)
		{
			return ((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'X', 105)).GetFrameworkLabel() as string;
		}
		public bool IsCookieSecure(int index)
		{
			return ((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'Ǐ', 510)).GetSecure();
		}
		public string GetCookieValue(int index)
		{
			return ((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, 'Ƹ', 393)).GetValue() as string;
		}
		public void SetCookieValue(int index, string value)
		{
			try
			{
				((Cookie)ListItemGetter.x<ArrayList>(holder.Handle.GetRequestCookies(), index, '͆', 887)).SetValue(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The EDI attachment list comes from iR(). Each indexed accessor casts the item to
		/// EdiAttachment.
		/// </summary>
		public void RemoveEdiDataAt(int index)
		{
			BusException.RemoveItemAt<ArrayList>(holder.Handle.GetPayloads(), index, 'Ǘ', 'Ƒ');
		}
		public void ClearEdiData()
		{
			ListClearer.ClearList<ArrayList>(holder.Handle.GetPayloads(), '.', '}');
		}
		public void AddEdiData()
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetPayloads(), new EdiAttachment(), 753, 660);
		}
		/// <summary>
		/// Unlike the other Add overloads, this one calls ArrayList.Add directly instead of going
		/// through Nbx.AddToList.
		/// </summary>
		public void AddEdiData(byte[] content, string contentType)
		{
			holder.Handle.GetPayloads().Add((object)new EdiAttachment(content != null ? (byte[])SinkBase.CloneObject<Array>(content, 916, 'Ι') : null, contentType));
		}
		public void AddEdiData(string content, string contentType)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetPayloads(), new EdiAttachment(content, contentType), 533, 624);
		}
		public int GetEdiDataCount()
		{
			return Pop3Connection.CountItems<ArrayList>(holder.Handle.GetPayloads(), 91, '\u0017');
		}
		public byte[] GetEdiContent(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ȕ', 548)).GetContent() as byte[];
		}
		/// <summary>
		/// Decodes the attachment bytes with CodecHelper.GetString. The second argument is the
		/// session value returned by GetSigningCertificate.
		/// </summary>
		public string GetEdiContentText(int index)
		{
			try
			{
				return CodecHelper.GetString(((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ɪ', 603)).GetContent(), ((SessionBase)holder.Handle).GetSigningCertificate()) as string;
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetEdiContent(int index, byte[] value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ƚ', 524)).SetContent(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 414, 'Ɠ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetEdiContent(int index, byte[] value, int offset, int length)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ø', 233)).SetContent(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetEdiContent(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '²', 131)).SetContent(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiContentType(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ũ', 345)).GetDotNetLabelText() as string;
		}
		public void SetEdiContentType(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ǎ', 511)).SetContentType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiRawValue(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'č', 316)).GetRawValue() as string;
		}
		public void SetEdiRawValue(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ơ', 401)).ParseHeaderValue(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public Stream GetEdiHeaderStream(int index)
		{
			return (Stream)((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '˱', 704)).GetHeader();
		}
		/// <summary>
		/// The stream is cast to StreamWrapper, so any other Stream type throws
		/// InvalidCastException. That exception is not wrapped.
		/// </summary>
		public void SetEdiHeaderStream(int index, Stream value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '[', 106)).SetHeader((StreamWrapper)value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiFileName(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ʹ', 648)).GetFileName() as string;
		}
		public void SetEdiFileName(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'r', 67)).SetFileName(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public Stream GetEdiSecurityStream(int index)
		{
			return (Stream)((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ϲ', 968)).GetSecurity();
		}
		public void SetEdiSecurityStream(int index, Stream value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ó', 194)).SetSecurity((StreamWrapper)value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetEdiPropertyCount(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ƀ', 433)).GetPropertyCount();
		}
		/// <summary>
		/// Resizes the attachment's property list. GetEdiPropertyIndex and SetEdiPropertyIndex then
		/// choose which entry the property name and value accessors act on.
		/// </summary>
		public void SetEdiPropertyCount(int index, int value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '\u001D', 44)).ResizeProperties(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetEdiPropertyIndex(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ŷ', 327)).GetPropertyIndex();
		}
		public void SetEdiPropertyIndex(int index, int value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ɹ', 584)).SetPropertyIndex(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiPropertyName(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '\u0084', 181)).GetPropertyName() as string;
		}
		public void SetEdiPropertyName(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '̹', 776)).SetPropertyName(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiPropertyValue(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ɔ', 613)).GetPropertyValue() as string;
		}
		public void SetEdiPropertyValue(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ϛ', 1002)).SetPropertyValue(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiDescription(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Ź', 328)).GetDescription() as string;
		}
		public void SetEdiDescription(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ƀ', 433)).SetDescription(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiContentLocation(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'H', 121)).GetContentLocation() as string;
		}
		public void SetEdiContentLocation(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'ɖ', 615)).SetContentLocation(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetEdiSubject(int index)
		{
			return ((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, 'Γ', 930)).GetSubject() as string;
		}
		public void SetEdiSubject(int index, string value)
		{
			try
			{
				((EdiAttachment)ListItemGetter.x<ArrayList>(holder.Handle.GetPayloads(), index, '\r', 60)).SetSubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Returns the value the constructor sets to "3DES" through P. SetEncryptionAlgorithm
		/// writes through the same P call.
		/// </summary>
		public string GetEncryptionAlgorithm()
		{
			return holder.Handle.GetHeaderList() as string;
		}
		public void SetEncryptionAlgorithm(string value)
		{
			try
			{
				holder.Handle.SetEncryptionAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The error list comes from iC() and holds ErrorDetail items.
		/// </summary>
		public void RemoveErrorAt(int index)
		{
			BusException.RemoveItemAt<ArrayList>(holder.Handle.GetErrors(), index, '3', 'u');
		}
		public void ClearErrors()
		{
			ListClearer.ClearList<ArrayList>(holder.Handle.GetErrors(), 'ʾ', '˭');
		}
		public void AddError()
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetErrors(), new ErrorDetail(), 932, 961);
		}
		public void AddError(string errorCode, int severity)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetErrors(), new ErrorDetail(errorCode, severity), 201, 172);
		}
		public void AddError(string errorCode, int severity, string category, string description)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetErrors(), new ErrorDetail(errorCode, severity, category, description), 935, 962);
		}
		public int GetErrorCount()
		{
			return Pop3Connection.CountItems<ArrayList>(holder.Handle.GetErrors(), 733, 'ʑ');
		}
		public string GetErrorCategory(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'Ǹ', 457)).GetCategory() as string;
		}
		public void SetErrorCategory(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '\u008B', 186)).SetCategory(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Reads the code through GetOsMajorVersion on ErrorDetail. SetErrorCode writes it through
		/// SetErrorCode.
		/// </summary>
		public string GetErrorCode(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'ϖ', 999)).GetOsMajorVersion() as string;
		}
		public void SetErrorCode(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '»', 138)).SetErrorCode(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetErrorDescription(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'ˁ', 752)).GetDescription() as string;
		}
		public void SetErrorDescription(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '7', 6)).SetDescription(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetErrorOrigin(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'ɸ', 585)).GetOrigin() as string;
		}
		public void SetErrorOrigin(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'n', 95)).SetOrigin(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetErrorProtocol(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'Č', 317)).GetProtocol() as string;
		}
		public void SetErrorProtocol(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'ϼ', 973)).SetProtocol(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetErrorReference(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '̕', 804)).GetReference() as string;
		}
		public void SetErrorReference(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, 'ņ', 375)).SetReference(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetErrorSeverity(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '͍', 892)).GetSeverity();
		}
		public void SetErrorSeverity(int index, int value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '\u009E', 175)).SetSeverity(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetErrorShortDescription(int index)
		{
			return ((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '˼', 717)).GetShortDescription() as string;
		}
		public void SetErrorShortDescription(int index, string value)
		{
			try
			{
				((ErrorDetail)ListItemGetter.x<ArrayList>(holder.Handle.GetErrors(), index, '˔', 741)).SetShortDescription(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Replaces all firewall settings with a new FirewallSettings. The individual accessors
		/// below then edit the object returned by GetFirewallConfig().
		/// </summary>
		public void ResetFirewall()
		{
			try
			{
				holder.Handle.SetFirewall(new FirewallSettings());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public bool GetFirewallAutoDetect()
		{
			return holder.Handle.GetFirewallConfig().GetFrameworkLabel();
		}
		public void SetFirewallAutoDetect(bool value)
		{
			try
			{
				holder.Handle.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetFirewallType()
		{
			return holder.Handle.GetFirewallConfig().GetFirewallType();
		}
		/// <summary>
		/// Firewall types are 0 NONE, 1 TUNNEL, 2 SOCKS4 and 3 SOCKS5. SetFirewallTypeName must
		/// keep the same numbers.
		/// </summary>
		public string GetFirewallTypeName()
		{
			try
			{
				int value = GetFirewallType();
				switch (value)
				{
					case 0: return "NONE";
					case 1: return "TUNNEL";
					case 2: return "SOCKS4";
					case 3: return "SOCKS5";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 541, 637));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetFirewallType(int value)
		{
			try
			{
				holder.Handle.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetFirewallTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 917, 924) as string;
				if (key != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NONE", 'Ϫ', 'ϗ'))
					{
						SetFirewallType(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "TUNNEL", '˦', '˛'))
					{
						SetFirewallType(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SOCKS4", '(', '\u0015'))
					{
						SetFirewallType(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SOCKS5", 'ɜ', 'ɡ'))
					{
						SetFirewallType(3);
						return;
					}
				}
				// This parser builds its error text with string.Concat, where others use
				// TransferPump.ReplaceText. The message text is the same.
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetFirewallHost()
		{
			return holder.Handle.GetFirewallConfig().GetHost() as string;
		}
		public void SetFirewallHost(string value)
		{
			try
			{
				holder.Handle.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetFirewallPassword()
		{
			return holder.Handle.GetFirewallConfig().GetPassword() as string;
		}
		public void SetFirewallPassword(string value)
		{
			try
			{
				holder.Handle.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetFirewallPort()
		{
			return holder.Handle.GetFirewallConfig().GetPort();
		}
		public void SetFirewallPort(int value)
		{
			try
			{
				holder.Handle.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetFirewallUser()
		{
			return holder.Handle.GetFirewallConfig().GetUser() as string;
		}
		public void SetFirewallUser(string value)
		{
			try
			{
				holder.Handle.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetIncomingMessageId()
		{
			return holder.Handle.GetOriginalMessageId() as string;
		}
		public void SetIncomingMessageId(string value)
		{
			try
			{
				holder.Handle.SetOriginalMessageId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetLocalHost()
		{
			return holder.Handle.GetLocalHost() as string;
		}
		/// <summary>
		/// Writes through the handle's SetLocalHost.
		/// </summary>
		public void SetLocalHost(string value)
		{
			try
			{
				holder.Handle.SetLocalHost(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetLogDirectory()
		{
			return holder.Handle.GetResponseFileName() as string;
		}
		public void SetLogDirectory(string value)
		{
			try
			{
				holder.Handle.SetLogDirectory(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Read only. No setter exists for the log file in this class.
		/// </summary>
		public string GetLogFile()
		{
			return holder.Handle.GetLogFilename() as string;
		}
		public string GetMessageId()
		{
			return holder.Handle.GetMessageId() as string;
		}
		public void SetMessageId(string value)
		{
			try
			{
				holder.Handle.SetMessageId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The message property list comes from iN() and holds MessageProperty items.
		/// </summary>
		public void RemoveMessagePropertyAt(int index)
		{
			BusException.RemoveItemAt<ArrayList>(holder.Handle.GetMessageProperties(), index, 'c', '%');
		}
		public void ClearMessageProperties()
		{
			ListClearer.ClearList<ArrayList>(holder.Handle.GetMessageProperties(), '̋', '͘');
		}
		public void AddMessageProperty()
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetMessageProperties(), new MessageProperty(), 106, 15);
		}
		public void AddMessageProperty(string name, string value)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetMessageProperties(), new MessageProperty(name, value), 785, 884);
		}
		public void AddMessageProperty(string name, string value, string propertyNamespace)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetMessageProperties(), new MessageProperty(name, value, propertyNamespace), 570, 607);
		}
		public int GetMessagePropertyCount()
		{
			return Pop3Connection.CountItems<ArrayList>(holder.Handle.GetMessageProperties(), 256, 'Ō');
		}
		public string GetMessagePropertyName(int index)
		{
			return ((MessageProperty)ListItemGetter.x<ArrayList>(holder.Handle.GetMessageProperties(), index, 'Ī', 283)).GetName() as string;
		}
		public void SetMessagePropertyName(int index, string value)
		{
			try
			{
				((MessageProperty)ListItemGetter.x<ArrayList>(holder.Handle.GetMessageProperties(), index, '\u0003', 50)).SetName(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetMessagePropertyNamespace(int index)
		{
			return ((MessageProperty)ListItemGetter.x<ArrayList>(holder.Handle.GetMessageProperties(), index, '·', 134)).GetNamespace() as string;
		}
		public void SetMessagePropertyNamespace(int index, string value)
		{
			try
			{
				((MessageProperty)ListItemGetter.x<ArrayList>(holder.Handle.GetMessageProperties(), index, 'ǰ', 449)).SetNamespace(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetMessagePropertyValue(int index)
		{
			return ((MessageProperty)ListItemGetter.x<ArrayList>(holder.Handle.GetMessageProperties(), index, 'Ê', 251)).GetLookupText() as string;
		}
		public void SetMessagePropertyValue(int index, string value)
		{
			try
			{
				((MessageProperty)ListItemGetter.x<ArrayList>(holder.Handle.GetMessageProperties(), index, 'Ĝ', 301)).SetValue(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetOriginalMessage()
		{
			return holder.Handle.ReceiveRequest() as string;
		}
		public void SetOriginalMessage(string value)
		{
			try
			{
				holder.Handle.SetMpc(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetPayload()
		{
			return holder.Handle.GetOriginalMessage() as string;
		}
		public void SetPayload(string value)
		{
			try
			{
				holder.Handle.SetPayload(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetPModeId()
		{
			return holder.Handle.GetPModeId() as string;
		}
		public void SetPModeId(string value)
		{
			try
			{
				holder.Handle.SetPModeId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Profiles are 0 STANDARD and 1 ENTSOG, matching ProfileStandard and ProfileEntsog.
		/// </summary>
		public int GetProfile()
		{
			return holder.Handle.GetProfile();
		}
		public string GetProfileName()
		{
			try
			{
				int value = GetProfile();
				switch (value)
				{
					case 0: return "STANDARD";
					case 1: return "ENTSOG";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 763, 667));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProfile(int value)
		{
			try
			{
				holder.Handle.SetProfile(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProfileName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 252, 245) as string;
				if (key != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "STANDARD", '{', 'F'))
					{
						SetProfile(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "ENTSOG", '\u0086', '»'))
					{
						SetProfile(1);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'η', 'μ'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Replaces the whole proxy configuration. Later field setters edit the object returned by
		/// GetRequestProxy().
		/// </summary>
		public void ResetProxy()
		{
			try
			{
				holder.Handle.SetRequestProxy(new ProxySettings2());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProxy(string server, int port)
		{
			try
			{
				holder.Handle.SetRequestProxy(new ProxySettings2(server, port));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProxy(string server, int port, string user, string password)
		{
			try
			{
				holder.Handle.SetRequestProxy(new ProxySettings2(server, port, user, password));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetProxyAuthScheme()
		{
			return holder.Handle.GetRequestProxy().GetFrameworkLabel();
		}
		/// <summary>
		/// In this enum NONE is 3 and BASIC is 0, so the default numeric value is not "no
		/// authentication". LookupTable079 must keep the same numbers.
		/// </summary>
		public string GetProxyAuthSchemeName()
		{
			try
			{
				int value = GetProxyAuthScheme();
				switch (value)
				{
					case 0: return "BASIC";
					case 1: return "DIGEST";
					case 2: return "PROPRIETARY";
					case 3: return "NONE";
					case 4: return "NTLM";
					case 5: return "NEGOTIATE";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 76, 44));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProxyAuthScheme(int value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetStatus(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProxyAuthSchemeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 200, 193) as string;
				if (key != null)
				{
					if (LookupTables.LookupTable079 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(6);
						table.Add("BASIC", 0);
						table.Add("DIGEST", 1);
						table.Add("PROPRIETARY", 2);
						table.Add("NONE", 3);
						table.Add("NTLM", 4);
						table.Add("NEGOTIATE", 5);
						LookupTables.LookupTable079 = table;
					}
					int index;
					if (LookupTables.LookupTable079.TryGetValue(key, out index))
					{
						SetProxyAuthScheme(index);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ǧ', 'ǭ'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public bool GetProxyAutoDetect()
		{
			return holder.Handle.GetRequestProxy().IsEnabled();
		}
		public void SetProxyAutoDetect(bool value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetEnabled(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetProxyPassword()
		{
			return holder.Handle.GetRequestProxy().GetPassword() as string;
		}
		public void SetProxyPassword(string value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetPassword(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetProxyPort()
		{
			return holder.Handle.GetRequestProxy().GetPort();
		}
		public void SetProxyPort(int value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetPort(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetProxyServer()
		{
			return holder.Handle.GetRequestProxy().GetServerUrl() as string;
		}
		public void SetProxyServer(string value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetServerUrl(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetProxySsl()
		{
			return holder.Handle.GetRequestProxy().GetMode();
		}
		/// <summary>
		/// Proxy SSL modes are 0 AUTOMATIC, 1 ALWAYS, 2 NEVER and 3 TUNNEL.
		/// </summary>
		public string GetProxySslName()
		{
			try
			{
				int value = GetProxySsl();
				switch (value)
				{
					case 0: return "AUTOMATIC";
					case 1: return "ALWAYS";
					case 2: return "NEVER";
					case 3: return "TUNNEL";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 719, 687));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProxySsl(int value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetMode(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetProxySslName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 373, 380) as string;
				if (key != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "AUTOMATIC", 'ɗ', 'ɪ'))
					{
						SetProxySsl(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "ALWAYS", '̼', '́'))
					{
						SetProxySsl(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NEVER", '̴', '̉'))
					{
						SetProxySsl(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "TUNNEL", 'ˈ', '˵'))
					{
						SetProxySsl(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetProxyUser()
		{
			return holder.Handle.GetRequestProxy().GetUserName() as string;
		}
		public void SetProxyUser(string value)
		{
			try
			{
				holder.Handle.GetRequestProxy().SetUserName(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Replaces the receipt service and action pair through yx with a new ServiceAction.
		/// </summary>
		public void ResetReceiptServiceAction()
		{
			try
			{
				holder.Handle.SetReceipt(new ServiceAction());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetReceiptServiceAction(string service, string action)
		{
			try
			{
				holder.Handle.SetReceipt(new ServiceAction(service, action));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetReceiptAction()
		{
			return holder.Handle.GetReceipt().GetAction() as string;
		}
		public string GetReceiptService()
		{
			return holder.Handle.GetReceipt().GetOsMajorVersion() as string;
		}
		public string GetReceiptRefToMessageId() { return GetReceiptService(); }
		public string GetReceiptContent() { return GetReceiptAction(); }
		public int GetReceiptReplyMode()
		{
			return holder.Handle.GetProcessingMode();
		}
		/// <summary>
		/// Receipt modes are 0 SYNC, 1 ASYNC and 2 NONE, matching the Receipt* constants. The
		/// constructor starts in mode 0.
		/// </summary>
		public string GetReceiptReplyModeName()
		{
			try
			{
				int value = GetReceiptReplyMode();
				switch (value)
				{
					case 0: return "SYNC";
					case 1: return "ASYNC";
					case 2: return "NONE";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 272, 368));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetReceiptReplyMode(int value)
		{
			try
			{
				holder.Handle.SetProcessingMode(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetReceiptReplyModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 424, 417) as string;
				if (key != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SYNC", 'í', 'Ð'))
					{
						SetReceiptReplyMode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "ASYNC", ':', '\u0007'))
					{
						SetReceiptReplyMode(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NONE", 'Ì', 'ñ'))
					{
						SetReceiptReplyMode(2);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Recipient certificates are a list from X(). They are added rather than replaced, and
		/// each is addressed by index.
		/// </summary>
		public void RemoveRecipientCertAt(int index)
		{
			BusException.RemoveItemAt<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u008A', 'Ì');
		}
		public void ClearRecipientCerts()
		{
			ListClearer.ClearList<ArrayList>(holder.Handle.GetEncryptionCertificates(), 'ʔ', 'ˇ');
		}
		public void AddRecipientCert()
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetEncryptionCertificates(), new CertificateRecord(), 918, 1011);
		}
		public void AddRecipientCert(string subject)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetEncryptionCertificates(), new CertificateRecord(subject), 102, 3);
		}
		/// <summary>
		/// The byte[] overloads here call ArrayList.Add directly, while the subject and
		/// string-store overloads use Nbx.AddToList.
		/// </summary>
		public void AddRecipientCert(byte[] data)
		{
			holder.Handle.GetEncryptionCertificates().Add((object)new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 126, 's') : null));
		}
		public void AddRecipientCert(int storeType, string store, string password, string subject)
		{
			SessionHandler.AddToList<ArrayList, object>(holder.Handle.GetEncryptionCertificates(), new CertificateRecord(storeType, store, password, subject), 81, 52);
		}
		public void AddRecipientCert(int storeType, string store, string password, byte[] data)
		{
			holder.Handle.GetEncryptionCertificates().Add((object)new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 944, 'ν') : null));
		}
		public void AddRecipientCert(int storeType, byte[] store, string password, string subject)
		{
			holder.Handle.GetEncryptionCertificates().Add((object)new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 509, 'ǰ') : null, password, subject));
		}
		public void AddRecipientCert(int storeType, byte[] store, string password, byte[] data)
		{
			holder.Handle.GetEncryptionCertificates().Add((object)new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 375, 'ź') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 835, '͎') : null));
		}
		public int GetRecipientCertCount()
		{
			return Pop3Connection.CountItems<ArrayList>(holder.Handle.GetEncryptionCertificates(), 265, 'Ņ');
		}
		public string GetRecipientCertValidFrom(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u0344', 885)).GetValidFromText() as string;
		}
		public byte[] GetRecipientCertData(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ĥ', 276)).GetExportData() as byte[];
		}
		public string GetRecipientCertDataText(int index)
		{
			try
			{
				return CodecHelper.GetString(((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '{', 74)).GetExportData(), ((SessionBase)holder.Handle).GetSigningCertificate()) as string;
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetRecipientCertData(int index, byte[] value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ȱ', 513)).LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 418, 'Ư') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetRecipientCertData(int index, byte[] value, int offset, int length)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ȇ', 566)).LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetRecipientCertData(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ʎ', 703)).LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetRecipientCertValidTo(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'š', 336)).GetValidToText() as string;
		}
		public string GetRecipientCertEnhancedKeyUsage(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ϥ', 981)).GetEnhancedKeyUsage() as string;
		}
		public void SetRecipientCertEnhancedKeyUsage(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u038B', 954)).SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetRecipientCertSshPublicKey(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ț', 555)).GetSshPublicKey() as string;
		}
		public string GetRecipientCertSerialNumber(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ȯ', 542)).GetSerialNumber() as string;
		}
		public string GetRecipientCertTextData(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Β', 931)).GetTextData() as string;
		}
		public bool RecipientCertHasPrivateKey(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ʨ', 665)).HasPrivateKey();
		}
		public string GetRecipientCertKeyContainer(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'í', 220)).GetKeyContainer() as string;
		}
		public string GetRecipientCertCharData(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ũ', 345)).GetCharData() as string;
		}
		public string GetRecipientCertKeyAlgorithm(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u0008', 57)).GetKeyAlgorithmName() as string;
		}
		public void SetRecipientCertKeyAlgorithm(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u0344', 885)).SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetRecipientCertVersion(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ϯ', 990)).GetVersion();
		}
		public string GetRecipientCertFriendlyName(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ή', 952)).GetFriendlyName() as string;
		}
		public string GetRecipientCertSubjectSummary(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '̲', 771)).GetSubjectSummary() as string;
		}
		public byte[] GetRecipientCertStore(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '¯', 158)).GetStoreBytes() as byte[];
		}
		/// <summary>
		/// Decodes the store bytes to text, using the same GetSigningCertificate argument as
		/// GetEdiContentText.
		/// </summary>
		public string GetRecipientCertStoreText(int index)
		{
			try
			{
				return CodecHelper.GetString(((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'þ', 207)).GetStoreBytes(), ((SessionBase)holder.Handle).GetSigningCertificate()) as string;
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetRecipientCertStore(int index, byte[] value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ͼ', 975)).SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 597, 'ɘ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetRecipientCertStore(int index, byte[] value, int offset, int length)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ͤ', 853)).SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetRecipientCertStore(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u008E', 191)).SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetRecipientCertStorePath(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ψ', 1017)).GetDotNetLabelText() as string;
		}
		public void SetRecipientCertStorePath(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'j', 91)).SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetRecipientCertStoreType(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '\u0007', 54)).GetStoreType();
		}
		public void SetRecipientCertStoreType(int index, int value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ɏ', 639)).SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetRecipientCertSubject(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '͉', 888)).GetSubjectName() as string;
		}
		public void SetRecipientCertSubject(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ʢ', 659)).LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetRecipientCertSubjectAltNames(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ǅ', 500)).GetSubjectAltNameText() as string;
		}
		public string GetRecipientCertThumbprint(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ȸ', 521)).GetThumbprintText() as string;
		}
		public string GetRecipientCertIssuer(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ń', 373)).GetIssuerText() as string;
		}
		public string GetRecipientCertUsage(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'ʅ', 692)).GetKeyUsageText() as string;
		}
		public void SetRecipientCertUsage(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'Ø', 233)).SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetRecipientCertUsageFlags(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, 'œ', 354)).GetKeyUsageFlags();
		}
		public void SetRecipientCertUsageFlags(int index, int value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '̉', 824)).SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetRecipientCertPrivateKeyName(int index)
		{
			return ((CertificateRecord)ListItemGetter.x<ArrayList>(holder.Handle.GetEncryptionCertificates(), index, '̓', 802)).GetPrivateKeyName() as string;
		}
		/// <summary>
		/// Service and action start as the two AS4 URIs set in the constructor.
		/// </summary>
		public string GetService()
		{
			return holder.Handle.GetService() as string;
		}
		public void SetService(string value)
		{
			try
			{
				holder.Handle.SetService(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServiceAction()
		{
			return holder.Handle.GetAction() as string;
		}
		public void SetServiceAction(string value)
		{
			try
			{
				holder.Handle.SetAction(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServiceType()
		{
			return holder.Handle.GetServiceType() as string;
		}
		public void SetServiceType(string value)
		{
			try
			{
				holder.Handle.SetServiceType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignatureAlgorithm()
		{
			return holder.Handle.GetSigningAlgorithm() as string;
		}
		public void ApplySettings(string value) { SetSignatureAlgorithm(value); }
		public void SetSignatureAlgorithm(string value)
		{
			try
			{
				holder.Handle.SetSigningAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void ResetSignerCert()
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCert(string subject)
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord(subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCert(byte[] data)
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 878, 'ͣ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCert(int storeType, string store, string password, string subject)
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCert(int storeType, string store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 35, '.') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 358, 'ū') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCert(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetSignerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 690, 'ʿ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 151, '\u009A') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertValidFrom()
		{
			return holder.Handle.GetSignerCertificate().GetValidFromText() as string;
		}
		public byte[] GetSignerCertData()
		{
			return holder.Handle.GetSignerCertificate().GetExportData() as byte[];
		}
		public void SetSignerCertData(byte[] value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 4, '\t') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCertData(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetSignerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCertData(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertValidTo()
		{
			return holder.Handle.GetSignerCertificate().GetValidToText() as string;
		}
		public string GetSignerCertEnhancedKeyUsage()
		{
			return holder.Handle.GetSignerCertificate().GetEnhancedKeyUsage() as string;
		}
		public void SetSignerCertEnhancedKeyUsage(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertSshPublicKey()
		{
			return holder.Handle.GetSignerCertificate().GetSshPublicKey() as string;
		}
		public string GetSignerCertSerialNumber()
		{
			return holder.Handle.GetSignerCertificate().GetSerialNumber() as string;
		}
		public string GetSignerCertTextData()
		{
			return holder.Handle.GetSignerCertificate().GetTextData() as string;
		}
		public bool SignerCertHasPrivateKey()
		{
			return holder.Handle.GetSignerCertificate().HasPrivateKey();
		}
		public string GetSignerCertKeyContainer()
		{
			return holder.Handle.GetSignerCertificate().GetKeyContainer() as string;
		}
		public string GetSignerCertCharData()
		{
			return holder.Handle.GetSignerCertificate().GetCharData() as string;
		}
		public string GetSignerCertKeyAlgorithm()
		{
			return holder.Handle.GetSignerCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetSignerCertKeyAlgorithm(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetSignerCertVersion()
		{
			return holder.Handle.GetSignerCertificate().GetVersion();
		}
		public string GetSignerCertFriendlyName()
		{
			return holder.Handle.GetSignerCertificate().GetFriendlyName() as string;
		}
		public string GetSignerCertSubjectSummary()
		{
			return holder.Handle.GetSignerCertificate().GetSubjectSummary() as string;
		}
		public byte[] GetSignerCertStore()
		{
			return holder.Handle.GetSignerCertificate().GetStoreBytes() as byte[];
		}
		public void SetSignerCertStore(byte[] value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 445, 'ư') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCertStore(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCertStore(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertStorePath()
		{
			return holder.Handle.GetSignerCertificate().GetDotNetLabelText() as string;
		}
		public void SetSignerCertStorePath(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetSignerCertStoreType()
		{
			return holder.Handle.GetSignerCertificate().GetStoreType();
		}
		/// <summary>
		/// This switch and LookupTable080 must match the other store-type lists.
		/// </summary>
		public string GetSignerCertStoreTypeName()
		{
			try
			{
				int value = GetSignerCertStoreType();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 912, 1008));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCertStoreType(int value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSignerCertStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 737, 744) as string;
				if (key != null)
				{
					if (LookupTables.LookupTable080 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable080 = table;
					}
					int index;
					if (LookupTables.LookupTable080.TryGetValue(key, out index))
					{
						SetSignerCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Χ', 'ά'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertSubject()
		{
			return holder.Handle.GetSignerCertificate().GetSubjectName() as string;
		}
		public void SetSignerCertSubject(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertSubjectAltNames()
		{
			return holder.Handle.GetSignerCertificate().GetSubjectAltNameText() as string;
		}
		public string GetSignerCertThumbprint()
		{
			return holder.Handle.GetSignerCertificate().GetThumbprintText() as string;
		}
		public string GetSignerCertIssuer()
		{
			return holder.Handle.GetSignerCertificate().GetIssuerText() as string;
		}
		public string GetSignerCertUsage()
		{
			return holder.Handle.GetSignerCertificate().GetKeyUsageText() as string;
		}
		public void SetSignerCertUsage(string value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetSignerCertUsageFlags()
		{
			return holder.Handle.GetSignerCertificate().GetKeyUsageFlags();
		}
		public void SetSignerCertUsageFlags(int value)
		{
			try
			{
				holder.Handle.GetSignerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSignerCertPrivateKeyName()
		{
			return holder.Handle.GetSignerCertificate().GetPrivateKeyName() as string;
		}
		public void ResetAcceptedServerCert()
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCert(string subject)
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord(subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCert(byte[] data)
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 696, 'ʵ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCert(int storeType, string store, string password, string subject)
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCert(int storeType, string store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 391, 'Ɗ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 953, 'δ') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCert(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetRecipientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 470, 'Ǜ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 661, 'ʘ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertValidFrom()
		{
			return holder.Handle.GetRecipientCertificate().GetValidFromText() as string;
		}
		public byte[] GetAcceptedServerCertData()
		{
			return holder.Handle.GetRecipientCertificate().GetExportData() as byte[];
		}
		public void SetAcceptedServerCertData(byte[] value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 39, '*') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCertData(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCertData(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertValidTo()
		{
			return holder.Handle.GetRecipientCertificate().GetValidToText() as string;
		}
		public string GetAcceptedServerCertEnhancedKeyUsage()
		{
			return holder.Handle.GetRecipientCertificate().GetEnhancedKeyUsage() as string;
		}
		public void SetAcceptedServerCertEnhancedKeyUsage(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertSshPublicKey()
		{
			return holder.Handle.GetRecipientCertificate().GetSshPublicKey() as string;
		}
		public string GetAcceptedServerCertSerialNumber()
		{
			return holder.Handle.GetRecipientCertificate().GetSerialNumber() as string;
		}
		public string GetAcceptedServerCertTextData()
		{
			return holder.Handle.GetRecipientCertificate().GetTextData() as string;
		}
		public bool AcceptedServerCertHasPrivateKey()
		{
			return holder.Handle.GetRecipientCertificate().HasPrivateKey();
		}
		public string GetAcceptedServerCertKeyContainer()
		{
			return holder.Handle.GetRecipientCertificate().GetKeyContainer() as string;
		}
		public string GetAcceptedServerCertCharData()
		{
			return holder.Handle.GetRecipientCertificate().GetCharData() as string;
		}
		public string GetAcceptedServerCertKeyAlgorithm()
		{
			return holder.Handle.GetRecipientCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetAcceptedServerCertKeyAlgorithm(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetAcceptedServerCertVersion()
		{
			return holder.Handle.GetRecipientCertificate().GetVersion();
		}
		public string GetAcceptedServerCertFriendlyName()
		{
			return holder.Handle.GetRecipientCertificate().GetFriendlyName() as string;
		}
		public string GetAcceptedServerCertSubjectSummary()
		{
			return holder.Handle.GetRecipientCertificate().GetSubjectSummary() as string;
		}
		public byte[] GetAcceptedServerCertStore()
		{
			return holder.Handle.GetRecipientCertificate().GetStoreBytes() as byte[];
		}
		public void SetAcceptedServerCertStore(byte[] value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 125, 'p') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCertStore(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCertStore(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertStorePath()
		{
			return holder.Handle.GetRecipientCertificate().GetDotNetLabelText() as string;
		}
		public void SetAcceptedServerCertStorePath(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetAcceptedServerCertStoreType()
		{
			return holder.Handle.GetRecipientCertificate().GetStoreType();
		}
		/// <summary>
		/// This switch and LookupTable081 must match the other store-type lists.
		/// </summary>
		public string GetAcceptedServerCertStoreTypeName()
		{
			try
			{
				int value = GetAcceptedServerCertStoreType();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 987, 955));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCertStoreType(int value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetAcceptedServerCertStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 564, 573) as string;
				if (key != null)
				{
					if (LookupTables.LookupTable081 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable081 = table;
					}
					int index;
					if (LookupTables.LookupTable081.TryGetValue(key, out index))
					{
						SetAcceptedServerCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ÿ', 'ų'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertSubject()
		{
			return holder.Handle.GetRecipientCertificate().GetSubjectName() as string;
		}
		public void SetAcceptedServerCertSubject(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertSubjectAltNames()
		{
			return holder.Handle.GetRecipientCertificate().GetSubjectAltNameText() as string;
		}
		public string GetAcceptedServerCertThumbprint()
		{
			return holder.Handle.GetRecipientCertificate().GetThumbprintText() as string;
		}
		public string GetAcceptedServerCertIssuer()
		{
			return holder.Handle.GetRecipientCertificate().GetIssuerText() as string;
		}
		public string GetAcceptedServerCertUsage()
		{
			return holder.Handle.GetRecipientCertificate().GetKeyUsageText() as string;
		}
		public void SetAcceptedServerCertUsage(string value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetAcceptedServerCertUsageFlags()
		{
			return holder.Handle.GetRecipientCertificate().GetKeyUsageFlags();
		}
		public void SetAcceptedServerCertUsageFlags(int value)
		{
			try
			{
				holder.Handle.GetRecipientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetAcceptedServerCertPrivateKeyName()
		{
			return holder.Handle.GetRecipientCertificate().GetPrivateKeyName() as string;
		}
		public void ResetSslCert()
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCert(string subject)
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord(subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCert(byte[] data)
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 710, 'ˋ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCert(int storeType, string store, string password, string subject)
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCert(int storeType, string store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 247, 'ú') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 989, 'ϐ') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCert(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 316, 'ı') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 720, '˝') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertValidFrom()
		{
			return holder.Handle.GetTrustedServerCertificate().GetValidFromText() as string;
		}
		public byte[] GetSslCertData()
		{
			return holder.Handle.GetTrustedServerCertificate().GetExportData() as byte[];
		}
		public void SetSslCertData(byte[] value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 908, '\u0381') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCertData(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCertData(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertValidTo()
		{
			return holder.Handle.GetTrustedServerCertificate().GetValidToText() as string;
		}
		public string GetSslCertEnhancedKeyUsage()
		{
			return holder.Handle.GetTrustedServerCertificate().GetEnhancedKeyUsage() as string;
		}
		public void SetSslCertEnhancedKeyUsage(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertSshPublicKey()
		{
			return holder.Handle.GetTrustedServerCertificate().GetSshPublicKey() as string;
		}
		public string GetSslCertSerialNumber()
		{
			return holder.Handle.GetTrustedServerCertificate().GetSerialNumber() as string;
		}
		public string GetSslCertTextData()
		{
			return holder.Handle.GetTrustedServerCertificate().GetTextData() as string;
		}
		public bool SslCertHasPrivateKey()
		{
			return holder.Handle.GetTrustedServerCertificate().HasPrivateKey();
		}
		public string GetSslCertKeyContainer()
		{
			return holder.Handle.GetTrustedServerCertificate().GetKeyContainer() as string;
		}
		public string GetSslCertCharData()
		{
			return holder.Handle.GetTrustedServerCertificate().GetCharData() as string;
		}
		public string GetSslCertKeyAlgorithm()
		{
			return holder.Handle.GetTrustedServerCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetSslCertKeyAlgorithm(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetSslCertVersion()
		{
			return holder.Handle.GetTrustedServerCertificate().GetVersion();
		}
		public string GetSslCertFriendlyName()
		{
			return holder.Handle.GetTrustedServerCertificate().GetFriendlyName() as string;
		}
		public string GetSslCertSubjectSummary()
		{
			return holder.Handle.GetTrustedServerCertificate().GetSubjectSummary() as string;
		}
		public byte[] GetSslCertStore()
		{
			return holder.Handle.GetTrustedServerCertificate().GetStoreBytes() as byte[];
		}
		public void SetSslCertStore(byte[] value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 460, 'ǁ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCertStore(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCertStore(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertStorePath()
		{
			return holder.Handle.GetTrustedServerCertificate().GetDotNetLabelText() as string;
		}
		public void SetSslCertStorePath(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetSslCertStoreType()
		{
			return holder.Handle.GetTrustedServerCertificate().GetStoreType();
		}
		/// <summary>
		/// This switch and LookupTable082 must match the other store-type lists.
		/// </summary>
		public string GetSslCertStoreTypeName()
		{
			try
			{
				int value = GetSslCertStoreType();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 112, 16));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCertStoreType(int value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetSslCertStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 929, 936) as string;
				if (key != null)
				{
					if (LookupTables.LookupTable082 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable082 = table;
					}
					int index;
					if (LookupTables.LookupTable082.TryGetValue(key, out index))
					{
						SetSslCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ˢ', '˩'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertSubject()
		{
			return holder.Handle.GetTrustedServerCertificate().GetSubjectName() as string;
		}
		public void SetSslCertSubject(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertSubjectAltNames()
		{
			return holder.Handle.GetTrustedServerCertificate().GetSubjectAltNameText() as string;
		}
		public string GetSslCertThumbprint()
		{
			return holder.Handle.GetTrustedServerCertificate().GetThumbprintText() as string;
		}
		public string GetSslCertIssuer()
		{
			return holder.Handle.GetTrustedServerCertificate().GetIssuerText() as string;
		}
		public string GetSslCertUsage()
		{
			return holder.Handle.GetTrustedServerCertificate().GetKeyUsageText() as string;
		}
		public void SetSslCertUsage(string value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetSslCertUsageFlags()
		{
			return holder.Handle.GetTrustedServerCertificate().GetKeyUsageFlags();
		}
		public void SetSslCertUsageFlags(int value)
		{
			try
			{
				holder.Handle.GetTrustedServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetSslCertPrivateKeyName()
		{
			return holder.Handle.GetTrustedServerCertificate().GetPrivateKeyName() as string;
		}
		public void ResetClientCert()
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCert(string subject)
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord(subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCert(byte[] data)
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 816, '̽') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCert(int storeType, string store, string password, string subject)
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCert(int storeType, string store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 497, 'Ǽ') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 230, 'ë') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCert(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				holder.Handle.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 118, '{') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 964, 'ω') : null));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertValidFrom()
		{
			return holder.Handle.GetSslClientCertificate().GetValidFromText() as string;
		}
		public byte[] GetClientCertData()
		{
			return holder.Handle.GetSslClientCertificate().GetExportData() as byte[];
		}
		public void SetClientCertData(byte[] value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 140, '\u0081') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCertData(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCertData(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertValidTo()
		{
			return holder.Handle.GetSslClientCertificate().GetValidToText() as string;
		}
		public string GetClientCertEnhancedKeyUsage()
		{
			return holder.Handle.GetSslClientCertificate().GetEnhancedKeyUsage() as string;
		}
		public void SetClientCertEnhancedKeyUsage(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertSshPublicKey()
		{
			return holder.Handle.GetSslClientCertificate().GetSshPublicKey() as string;
		}
		public string GetClientCertSerialNumber()
		{
			return holder.Handle.GetSslClientCertificate().GetSerialNumber() as string;
		}
		public string GetClientCertTextData()
		{
			return holder.Handle.GetSslClientCertificate().GetTextData() as string;
		}
		public bool ClientCertHasPrivateKey()
		{
			return holder.Handle.GetSslClientCertificate().HasPrivateKey();
		}
		public string GetClientCertKeyContainer()
		{
			return holder.Handle.GetSslClientCertificate().GetKeyContainer() as string;
		}
		public string GetClientCertCharData()
		{
			return holder.Handle.GetSslClientCertificate().GetCharData() as string;
		}
		public string GetClientCertKeyAlgorithm()
		{
			return holder.Handle.GetSslClientCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetClientCertKeyAlgorithm(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetClientCertVersion()
		{
			return holder.Handle.GetSslClientCertificate().GetVersion();
		}
		public string GetClientCertFriendlyName()
		{
			return holder.Handle.GetSslClientCertificate().GetFriendlyName() as string;
		}
		public string GetClientCertSubjectSummary()
		{
			return holder.Handle.GetSslClientCertificate().GetSubjectSummary() as string;
		}
		public byte[] GetClientCertStore()
		{
			return holder.Handle.GetSslClientCertificate().GetStoreBytes() as byte[];
		}
		public void SetClientCertStore(byte[] value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 919, 'Κ') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCertStore(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCertStore(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertStorePath()
		{
			return holder.Handle.GetSslClientCertificate().GetDotNetLabelText() as string;
		}
		public void SetClientCertStorePath(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetClientCertStoreType()
		{
			return holder.Handle.GetSslClientCertificate().GetStoreType();
		}
		/// <summary>
		/// This switch and LookupTable083 must match the other store-type lists.
		/// </summary>
		public string GetClientCertStoreTypeName()
		{
			try
			{
				int value = GetClientCertStoreType();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 331, 299));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCertStoreType(int value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetClientCertStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 436, 445) as string;
				if (key != null)
				{
					if (LookupTables.LookupTable083 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable083 = table;
					}
					int index;
					if (LookupTables.LookupTable083.TryGetValue(key, out index))
					{
						SetClientCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '͠', 'ͫ'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertSubject()
		{
			return holder.Handle.GetSslClientCertificate().GetSubjectName() as string;
		}
		public void SetClientCertSubject(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertSubjectAltNames()
		{
			return holder.Handle.GetSslClientCertificate().GetSubjectAltNameText() as string;
		}
		public string GetClientCertThumbprint()
		{
			return holder.Handle.GetSslClientCertificate().GetThumbprintText() as string;
		}
		public string GetClientCertIssuer()
		{
			return holder.Handle.GetSslClientCertificate().GetIssuerText() as string;
		}
		public string GetClientCertUsage()
		{
			return holder.Handle.GetSslClientCertificate().GetKeyUsageText() as string;
		}
		public void SetClientCertUsage(string value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetClientCertUsageFlags()
		{
			return holder.Handle.GetSslClientCertificate().GetKeyUsageFlags();
		}
		public void SetClientCertUsageFlags(int value)
		{
			try
			{
				holder.Handle.GetSslClientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetClientCertPrivateKeyName()
		{
			return holder.Handle.GetSslClientCertificate().GetPrivateKeyName() as string;
		}
		/// <summary>
		/// The server certificate has no Set or Reset overloads taking a whole record. It is edited
		/// only in place through GetPeerCertificate().
		/// </summary>
		public string GetServerCertValidFrom()
		{
			return holder.Handle.GetPeerCertificate().GetValidFromText() as string;
		}
		public byte[] GetServerCertData()
		{
			return holder.Handle.GetPeerCertificate().GetExportData() as byte[];
		}
		public void SetServerCertData(byte[] value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 721, '˜') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetServerCertData(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetServerCertData(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServerCertValidTo()
		{
			return holder.Handle.GetPeerCertificate().GetValidToText() as string;
		}
		public string GetServerCertEnhancedKeyUsage()
		{
			return holder.Handle.GetPeerCertificate().GetEnhancedKeyUsage() as string;
		}
		public void SetServerCertEnhancedKeyUsage(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServerCertSshPublicKey()
		{
			return holder.Handle.GetPeerCertificate().GetSshPublicKey() as string;
		}
		public string GetServerCertSerialNumber()
		{
			return holder.Handle.GetPeerCertificate().GetSerialNumber() as string;
		}
		public string GetServerCertTextData()
		{
			return holder.Handle.GetPeerCertificate().GetTextData() as string;
		}
		public bool ServerCertHasPrivateKey()
		{
			return holder.Handle.GetPeerCertificate().HasPrivateKey();
		}
		public string GetServerCertKeyContainer()
		{
			return holder.Handle.GetPeerCertificate().GetKeyContainer() as string;
		}
		public string GetServerCertCharData()
		{
			return holder.Handle.GetPeerCertificate().GetCharData() as string;
		}
		public string GetServerCertKeyAlgorithm()
		{
			return holder.Handle.GetPeerCertificate().GetKeyAlgorithmName() as string;
		}
		public void SetServerCertKeyAlgorithm(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetServerCertVersion()
		{
			return holder.Handle.GetPeerCertificate().GetVersion();
		}
		public string GetServerCertFriendlyName()
		{
			return holder.Handle.GetPeerCertificate().GetFriendlyName() as string;
		}
		public string GetServerCertSubjectSummary()
		{
			return holder.Handle.GetPeerCertificate().GetSubjectSummary() as string;
		}
		public byte[] GetServerCertStore()
		{
			return holder.Handle.GetPeerCertificate().GetStoreBytes() as byte[];
		}
		public void SetServerCertStore(byte[] value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 55, ':') : null);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetServerCertStore(byte[] value, int offset, int length)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetServerCertStore(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServerCertStorePath()
		{
			return holder.Handle.GetPeerCertificate().GetDotNetLabelText() as string;
		}
		public void SetServerCertStorePath(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetServerCertStoreType()
		{
			return holder.Handle.GetPeerCertificate().GetStoreType();
		}
		/// <summary>
		/// This switch and LookupTable084 must match the other store-type lists.
		/// </summary>
		public string GetServerCertStoreTypeName()
		{
			try
			{
				int value = GetServerCertStoreType();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 385, 481));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetServerCertStoreType(int value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetServerCertStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 105, 96) as string;
				if (key != null)
				{
					if (LookupTables.LookupTable084 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable084 = table;
					}
					int index;
					if (LookupTables.LookupTable084.TryGetValue(key, out index))
					{
						SetServerCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ζ', 'Ν'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServerCertSubject()
		{
			return holder.Handle.GetPeerCertificate().GetSubjectName() as string;
		}
		public void SetServerCertSubject(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServerCertSubjectAltNames()
		{
			return holder.Handle.GetPeerCertificate().GetSubjectAltNameText() as string;
		}
		public string GetServerCertThumbprint()
		{
			return holder.Handle.GetPeerCertificate().GetThumbprintText() as string;
		}
		public string GetServerCertIssuer()
		{
			return holder.Handle.GetPeerCertificate().GetIssuerText() as string;
		}
		public string GetServerCertUsage()
		{
			return holder.Handle.GetPeerCertificate().GetKeyUsageText() as string;
		}
		public void SetServerCertUsage(string value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetServerCertUsageFlags()
		{
			return holder.Handle.GetPeerCertificate().GetKeyUsageFlags();
		}
		public void SetServerCertUsageFlags(int value)
		{
			try
			{
				holder.Handle.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetServerCertPrivateKeyName()
		{
			return holder.Handle.GetPeerCertificate().GetPrivateKeyName() as string;
		}
		/// <summary>
		/// Starts at 60, from the constructor. The unit is defined by the engine.
		/// </summary>
		public int GetTimeout()
		{
			return holder.Handle.GetTimeoutSeconds();
		}
		public void SetTimeout(int value)
		{
			try
			{
				holder.Handle.SetTimeout(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetTokenPassword()
		{
			return holder.Handle.GetTokenPassword() as string;
		}
		public void SetTokenPassword(string value)
		{
			try
			{
				holder.Handle.SetTokenPassword(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public int GetTokenPasswordType()
		{
			return holder.Handle.GetTokenPasswordType();
		}
		/// <summary>
		/// Token password types are 0 DIGEST and 1 TEXT, matching TokenPasswordDigest and
		/// TokenPasswordText.
		/// </summary>
		public string GetTokenPasswordTypeName()
		{
			try
			{
				int value = GetTokenPasswordType();
				switch (value)
				{
					case 0: return "DIGEST";
					case 1: return "TEXT";
					default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 450, 418));
				}
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetTokenPasswordType(int value)
		{
			try
			{
				holder.Handle.SetTokenPasswordType(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SetTokenPasswordTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string key = EnumParser.TrimText<string>(value, 736, 745) as string;
				if (key != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "DIGEST", 'ϓ', 'Ϯ'))
					{
						SetTokenPasswordType(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "TEXT", 'Ξ', 'Σ'))
					{
						SetTokenPasswordType(1);
						return;
					}
				}
				throw new ConnectionException(QuadeRix.TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ĝ', 'Ė'));
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetTokenUser()
		{
			return holder.Handle.GetTokenUser() as string;
		}
		public void SetTokenUser(string value)
		{
			try
			{
				holder.Handle.SetTokenUser(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public string GetUrl()
		{
			return holder.Handle.GetTargetUrl() as string;
		}
		public void SetUrl(string value)
		{
			try
			{
				((ISoapClientEngine)holder.Handle).SetTargetUrl(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// Returns the engine's reply for the setting string, cast to string. A non-string reply
		/// comes back as null.
		/// </summary>
		public string Config(string setting)
		{
			try
			{
				return ((SessionBase)holder.Handle).GetConfigValue(setting) as string;
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void ProcessEvents()
		{
			try
			{
				holder.Handle.WaitShort();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void Interrupt()
		{
			try
			{
				holder.Handle.Abort();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SendPullRequest()
		{
			try
			{
				holder.Handle.SendPullRequest();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void Reset()
		{
			try
			{
				holder.Handle.Reset();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SendUserMessage()
		{
			try
			{
				holder.Handle.SendUserMessage();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		public void SendReceipt()
		{
			try
			{
				holder.Handle.SendReceipt();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
		/// <summary>
		/// The engine calls these methods back. Each forwards to the sink only when one is set, so
		/// with no sink the events are dropped.
		/// </summary>
		public virtual void Oe(int code, string text)
		{
			if (sink != null)
			{
				sink.NotifyStatus(code, text);
			}
		}
		public virtual void Og(int code, string text)
		{
			if (sink != null)
			{
				sink.NotifyWarning(code, text);
			}
		}
		public virtual void BN(int code)
		{
			if (sink != null)
			{
				sink.NotifyCode(code);
			}
		}
		public virtual void Oh(int code, string text)
		{
			if (sink != null)
			{
				sink.OnAllocate(code, text);
			}
		}
		public virtual void Oa(string name, string value)
		{
			if (sink != null)
			{
				sink.NotifyMessage(name, value);
			}
		}
		public virtual void OM(string name, string value)
		{
			if (sink != null)
			{
				sink.OnNameChanged(name, value);
			}
		}
		/// <summary>
		/// The four strings are passed to OnFieldsWritten in the same order they arrive.
		/// </summary>
		public virtual void x(string first, string second, string third, string fourth)
		{
			if (sink != null)
			{
				sink.OnFieldsWritten(first, second, third, fourth);
			}
		}
		public virtual void d(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if (sink != null)
			{
				sink.NotifyFullRecord(first, second, third, fourth, fifth, flag);
			}
		}
		public virtual void uM(string first, string second, string third)
		{
			if (sink != null)
			{
				sink.OnValueSet(first, second, third);
			}
		}
		public virtual void J(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (sink != null)
			{
				sink.NotifyAttachment(data, first, second, third, flags);
			}
		}
		public virtual void uN(string text)
		{
			if (sink != null)
			{
				sink.NotifyText(text);
			}
		}
		public virtual void Bl(int index)
		{
			if (sink != null)
			{
				sink.NotifyIndex(index);
			}
		}
		/// <summary>
		/// Forwards code, position, length and data unchanged. The sink must not assume data holds
		/// exactly length bytes unless the engine guarantees it.
		/// </summary>
		public virtual void R(int code, long position, int length, byte[] data)
		{
			if (sink != null)
			{
				sink.NotifyBlock(code, position, length, data);
			}
		}
	}
}
