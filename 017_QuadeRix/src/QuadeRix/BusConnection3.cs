/*
 * Adapts an RfcConnection2 client to the IConnectionBase and IClientSession contracts, and
 * forwards the client's callbacks to a replaceable IAuditLogWriter. Each public member forwards to
 * one client call. The call goes either straight to the client, or through the object from
 * GetSystemAttributes, the object from LoadLibraryPath, or one of three certificate objects. The
 * ...Name getters turn integer codes from the client into fixed upper-case names, and the matching
 * ...Name setters parse those names back into codes. Two fields carry the shared state: client,
 * which every member dereferences, and listenerHolder, which the callbacks read each time they
 * run. Dispose must come last, because it sets client to null and every other member that touches
 * the client then throws NullReferenceException.
 */
using MelmeTro.PortOps;
using System;

namespace QuadeRix
{
	/// <summary>
	/// Wraps a RfcConnection2 and turns its ConnectionException failures into ErrorCodeException2. It
	/// serves as both session arguments passed to the client, so the client's server messages and
	/// data come back through Notify, Broadcast, Track and Untrack. Three certificate slots are
	/// exposed: the unprefixed members use GetEncryptionType, the Owner members use GetAttachments,
	/// and the Root members use GetSigningCertificate.
	/// </summary>
	internal class BusConnection3 : IConnectionBase, IClientSession, System.IDisposable
	{
		/// <summary>
		/// Null after Dispose, or after a failed construction. Dispose is the only member that
		/// tests it for null before use.
		/// </summary>
		private RfcConnection2 client;

		/// <summary>
		/// Created once in the constructor and never replaced, so the callbacks can read its Key
		/// without checking the holder itself. Key holds the current listener and may be null; the
		/// callbacks treat null as no listener.
		/// </summary>
		private RsaPrivateKeyReader.RsaKeyHolder listenerHolder;

		/// <summary>
		/// Passes a null listener, so the null checks in Notify, Broadcast, Track and Untrack drop
		/// any callback that arrives before SetTarget supplies a listener. The cast gives the null
		/// literal the listener type of the other constructor.
		/// </summary>
		public BusConnection3() : this((IAuditLogWriter)null)
		{
		}

		/// <summary>
		/// The holder is created and filled before RfcConnection2 is built. The client receives this
		/// object as its callback target, and every callback reads listenerHolder, so the holder
		/// must already exist when the client can call back.
		/// </summary>
		public BusConnection3(IAuditLogWriter listener)
		{
			this.listenerHolder = new RsaPrivateKeyReader.RsaKeyHolder();
			// The listener may be null here. SetTarget later overwrites this same slot.
			this.listenerHolder.Key = listener;
			// A ConnectionException raised here is swallowed, so construction never fails for that
			// reason. If RfcConnection2 itself threw, client stays null, and any later member that uses
			// it throws NullReferenceException instead of ErrorCodeException2.
			try
			{
				this.client = new RfcConnection2(this, this);
				// Runs after client is assigned. If this call throws ConnectionException, client
				// stays set but SetTimeout(60) below is skipped, so the timeout stays at whatever
				// the client started with.
				this.client.AddSignedElementId("");
				// Sets the initial timeout of 60 in the client's units. The public SetTimeout can
				// change it later. A ConnectionException here is swallowed like the others in this
				// block.
				this.client.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// A second call finds client null and does nothing. listenerHolder is left as it is, so
		/// the listener stays referenced until this object itself is collected.
		/// </summary>
		public void Dispose()
		{
			if (this.client != null)
			{
				this.client.Dispose();
				this.client = null;
			}
		}

		/// <summary>
		/// Takes effect at the next callback, because each callback reads listenerHolder.Key when
		/// it runs. Passing null stops forwarding. This method does not touch client, so it still
		/// works after Dispose.
		/// </summary>
		public void SetTarget(IAuditLogWriter listener)
		{
			this.listenerHolder.Key = listener;
		}

		/// <summary>
		/// Reads straight from the client. Like the other plain getters it has no try, so a
		/// ConnectionException reaches the caller unwrapped rather than as ErrorCodeException2. The
		/// direct (string) cast throws InvalidCastException for a non-string result, while the
		/// getters that use as return null instead. Both forms pass null through.
		/// </summary>
		public string GetName()
		{
			object value = this.client.GenerateKeyParameters();
			return (string)value;
		}

		/// <summary>
		/// Hands the value to AddSignedElementId, the same call the constructor makes during setup.
		/// Only the ConnectionException from it is converted.
		/// </summary>
		public void Open(string value)
		{
			try
			{
				this.client.AddSignedElementId(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// No try block, so a failure here is not converted to ErrorCodeException2.
		/// </summary>
		public bool IsOpen()
		{
			bool flag = this.client.IsConnected();
			return flag;
		}

		/// <summary>
		/// The as cast means a result of any non-string type comes back as null instead of
		/// throwing.
		/// </summary>
		public string GetPath()
		{
			object value = this.client.GetTableCount();
			return value as string;
		}

		/// <summary>
		/// Each system-attribute getter calls GetSystemAttributes again and reads one value from
		/// the result; nothing is cached here. The cast to the RfcConnection base type is how these
		/// members reach GetSystemAttributes.
		/// </summary>
		public string GetHost()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetDestination();
			return value as string;
		}

		public string GetLabel()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetOwnHost();
			return (string)value;
		}

		public string GetOwner()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetPartnerHost();
			return (string)value;
		}

		public string GetTitle()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetSystemNumber();
			return (string)value;
		}

		public string GetValue()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetSystemId();
			return (string)value;
		}

		public string GetRemark()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetClient();
			return (string)value;
		}

		public string GetDetail()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetUser();
			return value as string;
		}

		public string GetTag()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetLanguage();
			return (string)value;
		}

		/// <summary>
		/// Returns the raw code as an int with no range check. GetServerType is the member that
		/// validates the code and names it.
		/// </summary>
		public int GetModeCode()
		{
			int num = ((RfcConnection)this.client).GetSystemAttributes().GetPartnerType();
			return num;
		}

		/// <summary>
		/// Maps the GetModeCode value to a name from 0 (UNKNOWN) to 5 (SHM); for example, 2 gives
		/// R3SERVER. The read sits inside the try, so a ConnectionException from GetModeCode is
		/// wrapped here too, unlike a direct call to GetModeCode.
		/// </summary>
		public string GetServerType()
		{
			int num;
			string text;
			try
			{
				num = this.GetModeCode();
				switch (num)
				{
				case 0:
					text = "UNKNOWN";
					break;
				case 1:
					text = "R2SERVER";
					break;
				case 2:
					text = "R3SERVER";
					break;
				case 3:
					text = "EXTERNAL";
					break;
				case 4:
					text = "REGISTERED_EXTERNAL";
					break;
				case 5:
					text = "SHM";
					break;
				default:
					// Any code outside 0 to 5, such as 6 or -1, raises a ConnectionException whose
					// message JoinValues builds around the code. Because this throw is inside the
					// try, the caller receives it as ErrorCodeException2.
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 76, 44));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		public string GetNote()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetIsoLanguage();
			return value as string;
		}

		/// <summary>
		/// Returned unvalidated. Unlike the mode, kind, state and role codes, this one has no name
		/// mapping here.
		/// </summary>
		public int GetLevel()
		{
			int num = ((RfcConnection)this.client).GetSystemAttributes().GetCodepage();
			return num;
		}

		public string GetSource()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetPartnerCodepage();
			return (string)value;
		}

		public string GetAlias()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetRelease();
			return (string)value;
		}

		/// <summary>
		/// Raw code that GetKindName turns into a name using a six-entry table keyed 0 to 5.
		/// </summary>
		public int GetKind()
		{
			int num = ((RfcConnection)this.client).GetSystemAttributes().GetRfcType();
			return num;
		}

		/// <summary>
		/// Same shape as GetServerType, but driven by GetKind. The read and the range check share
		/// one try, so both kinds of failure arrive as ErrorCodeException2. Example: GetKind
		/// returning 5 gives SHM, and 6 fails.
		/// </summary>
		public string GetKindName()
		{
			int num;
			string text;
			try
			{
				num = this.GetKind();
				switch (num)
				{
				case 0:
					text = "UNKNOWN";
					break;
				case 1:
					text = "R2SERVER";
					break;
				case 2:
					text = "R3SERVER";
					break;
				case 3:
					text = "EXTERNAL";
					break;
				case 4:
					text = "REGESTERED_EXTERNAL";
					break;
				case 5:
					text = "SHM";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 630, 534));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		public string GetCaption()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetPartnerRelease();
			return (string)value;
		}

		/// <summary>
		/// Unvalidated code. GetStateName accepts only 0 to 3.
		/// </summary>
		public int GetState()
		{
			int num = ((RfcConnection)this.client).GetSystemAttributes().GetPasswordState();
			return num;
		}

		/// <summary>
		/// Four-entry table. For example, 2 yields STATE_EXPIRED, while 4 is reported as an invalid
		/// Enum value and reaches the caller wrapped in ErrorCodeException2.
		/// </summary>
		public string GetStateName()
		{
			int num;
			string text;
			try
			{
				num = this.GetState();
				switch (num)
				{
				case 0:
					text = "STATE_UNKNOWN";
					break;
				case 1:
					text = "STATE_OK";
					break;
				case 2:
					text = "STATE_EXPIRED";
					break;
				case 3:
					text = "STATE_CANT_BE_CHANGED";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 69, 37));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		public string GetFlag()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetKernelRelease();
			return value as string;
		}

		public int GetRole()
		{
			int num = ((RfcConnection)this.client).GetSystemAttributes().GetRfcRole();
			return num;
		}

		/// <summary>
		/// Three names for 0 to 2. For instance, a role of 2 yields SERVER, and 3 raises the
		/// invalid-value error, which is wrapped by the catch.
		/// </summary>
		public string GetRoleName()
		{
			int num;
			string text;
			try
			{
				num = this.GetRole();
				switch (num)
				{
				case 0:
					text = "UNKNOWN";
					break;
				case 1:
					text = "CLIENT";
					break;
				case 2:
					text = "SERVER";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 42, 74));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		/// <summary>
		/// Direct cast, so a non-string result throws InvalidCastException, not
		/// ErrorCodeException2.
		/// </summary>
		public string GetIdentifier()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetConversationId();
			return (string)value;
		}

		public int GetPriority()
		{
			int num = ((RfcConnection)this.client).GetSystemAttributes().GetTraceLevel();
			return num;
		}

		/// <summary>
		/// Reads the trace flag. GetPriority reads the trace level from the same attributes object.
		/// </summary>
		public bool IsEnabled()
		{
			bool flag = ((RfcConnection)this.client).GetSystemAttributes().GetTrace();
			return flag;
		}

		public string GetDescriptor()
		{
			object value = ((RfcConnection)this.client).GetSystemAttributes().GetProgramName();
			return (string)value;
		}

		/// <summary>
		/// Replaces the client settings with a ConnectionSettings2 built by its parameterless
		/// constructor. Register is the variant that supplies four strings.
		/// </summary>
		public void Commit()
		{
			try
			{
				this.client.SetSettings(new ConnectionSettings2());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The four strings go to the ConnectionSettings2 constructor in the order received. None
		/// is checked here, so null handling is left to that constructor and the client.
		/// </summary>
		public void Register(string first, string second, string third, string fourth)
		{
			try
			{
				this.client.SetSettings(new ConnectionSettings2(first, second, third, fourth));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads from the object returned by LoadLibraryPath. Each member of this group calls
		/// LoadLibraryPath again instead of keeping the object. SetPassword writes through
		/// SetClient, the accessor this getter reads.
		/// </summary>
		public string GetPassword()
		{
			object value = this.client.LoadLibraryPath().GetClient();
			return value as string;
		}

		public void SetPassword(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetClient(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns the connection-type code unvalidated. GetAlgorithmName and SetAlgorithmName
		/// convert between this code and five names.
		/// </summary>
		public int GetAlgorithm()
		{
			int num = this.client.LoadLibraryPath().GetConnectionType();
			return num;
		}

		/// <summary>
		/// Five names for codes 0 to 4; for example, 1 gives CLASSIC. A 5 becomes an invalid-Enum
		/// ConnectionException, which the catch rethrows as ErrorCodeException2.
		/// </summary>
		public string GetAlgorithmName()
		{
			int num;
			string text;
			try
			{
				num = this.GetAlgorithm();
				switch (num)
				{
				case 0:
					text = "NET_WEAVER";
					break;
				case 1:
					text = "CLASSIC";
					break;
				case 2:
					text = "CLASSIC_UNICODE";
					break;
				case 3:
					text = "SOAP";
					break;
				case 4:
					text = "JAVA_CONNECTOR";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 994, 898));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		/// <summary>
		/// Passes the code through without a range check, so a value that SetAlgorithmName would
		/// never produce, such as 9, is still handed to SetConnectionType.
		/// </summary>
		public void SetAlgorithm(int value)
		{
			try
			{
				this.client.LoadLibraryPath().SetConnectionType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Parses a name into SetAlgorithm's code. Null is rejected first with its own message.
		/// Otherwise the input goes through EnumParser.TrimText, and the result is tried against
		/// the five names in code order, stopping at the first match; for example, SOAP leads to
		/// SetAlgorithm(3).
		/// </summary>
		public void SetAlgorithmName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// If TrimText yields null, every comparison is skipped and the invalid-value error
				// below is raised.
				object trimmed = EnumParser.TrimText<string>(value, 259, 266);
				string name = (string)trimmed;
				if (name != null)
				{
					// Matching uses SendFileOpBase.AreEqual rather than the string switch used by
					// the store-type setters, so the comparison rules here are that helper's.
					if (SendFileOpBase.AreEqual<string, string>(name, "NET_WEAVER", 'Ȋ', 'ȷ'))
					{
						this.SetAlgorithm(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "CLASSIC", 'ű', 'Ō'))
					{
						this.SetAlgorithm(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "CLASSIC_UNICODE", 'Ϛ', 'ϧ'))
					{
						this.SetAlgorithm(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "SOAP", ';', '\u0006'))
					{
						this.SetAlgorithm(3);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "JAVA_CONNECTOR", 'J', 'w'))
					{
						this.SetAlgorithm(4);
						return;
					}
				}
				// Reached when no name matched. The message quotes the caller's original value,
				// not the trimmed text.
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Uses the as cast, so a non-string Destination value comes back as null.
		/// </summary>
		public string GetCertificate()
		{
			object value = this.client.LoadLibraryPath().GetDestination();
			return value as string;
		}

		/// <summary>
		/// Like every setter in this class, only ConnectionException is converted; exceptions of
		/// any other type pass through unchanged.
		/// </summary>
		public void SetCertificate(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetDestination(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetContent()
		{
			object value = this.client.LoadLibraryPath().GetFrameworkLabel();
			return (string)value;
		}

		public void SetContent(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetGatewayHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetThumbprint()
		{
			object value = this.client.LoadLibraryPath().GetGatewayService();
			return (string)value;
		}

		public void SetThumbprint(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetGatewayService(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSubject()
		{
			object value = this.client.LoadLibraryPath().GetLookupText();
			return value as string;
		}

		public void SetSubject(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetAppServerHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetIssuer()
		{
			object value = this.client.LoadLibraryPath().GetLanguage();
			return (string)value;
		}

		public void SetIssuer(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetLanguage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// GetExpiry and SetExpiry read and write the password accessors of the LoadLibraryPath
		/// object.
		/// </summary>
		public string GetExpiry()
		{
			object value = this.client.LoadLibraryPath().GetPassword();
			return value as string;
		}

		public void SetExpiry(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFriendlyName()
		{
			object value = this.client.LoadLibraryPath().GetAuxiliaryText();
			return (string)value;
		}

		public void SetFriendlyName(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetAuxiliaryText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Integer-valued. SetKeyLength passes any int straight to SetSystemNumber without a range
		/// check.
		/// </summary>
		public int GetKeyLength()
		{
			int num = this.client.LoadLibraryPath().GetSystemNumber();
			return num;
		}

		public void SetKeyLength(int value)
		{
			try
			{
				this.client.LoadLibraryPath().SetSystemNumber(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetPublicKey()
		{
			object value = this.client.LoadLibraryPath().GetUser();
			return value as string;
		}

		public void SetPublicKey(string value)
		{
			try
			{
				this.client.LoadLibraryPath().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Passes an empty CertificateRecord to SetFunction. The seven members from here to
		/// AddBinaryEntry each build one CertificateRecord and hand it to SetFunction; they differ
		/// only in which constructor they use.
		/// </summary>
		public void ResetData()
		{
			try
			{
				this.client.SetFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Single-string CertificateRecord. A null value reaches that constructor as null.
		/// </summary>
		public void SetData(string value)
		{
			try
			{
				this.client.SetFunction(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// A null array skips CloneObject and is given to CertificateRecord as null. A non-null
		/// array first goes through SinkBase.CloneObject and is cast back to byte[].
		/// </summary>
		public void SetBytes(byte[] value)
		{
			try
			{
				this.client.SetFunction(new CertificateRecord((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 199, 'Ê')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// storeType is not range-checked here. store, storePassword and subject go to the
		/// four-argument CertificateRecord unchanged.
		/// </summary>
		public void AddEntry(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				this.client.SetFunction(new CertificateRecord(storeType, store, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same as AddEntry, except that subject is a byte array, null-guarded before CloneObject.
		/// </summary>
		public void AddEntryBytes(int storeType, string store, string storePassword, byte[] subject)
		{
			try
			{
				this.client.SetFunction(new CertificateRecord(storeType, store, storePassword, (subject != null) ? ((byte[])SinkBase.CloneObject<Array>(subject, 161, '¬')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Here store is the byte array and subject the string, the reverse of AddEntryBytes.
		/// </summary>
		public void AddEntryData(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				this.client.SetFunction(new CertificateRecord(storeType, (store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 834, '\u034F')) : null, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The two arrays are handled independently: either may be null while the other still goes
		/// through CloneObject.
		/// </summary>
		public void AddBinaryEntry(int storeType, byte[] store, string storePassword, byte[] subject)
		{
			try
			{
				this.client.SetFunction(new CertificateRecord(storeType, (store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 530, 'ȟ')) : null, storePassword, (subject != null) ? ((byte[])SinkBase.CloneObject<Array>(subject, 520, 'ȅ')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Unprefixed certificate members call GetEncryptionType on every access and act on
		/// whatever object it returns at that moment.
		/// </summary>
		public string GetTextData()
		{
			object value = this.client.GetEncryptionType().GetValidFromText();
			return value as string;
		}

		/// <summary>
		/// Direct cast: a null result comes back as null, and any value that is not a byte[] throws
		/// InvalidCastException.
		/// </summary>
		public byte[] GetBinaryData()
		{
			object value = this.client.GetEncryptionType().GetExportData();
			return (byte[])value;
		}

		/// <summary>
		/// SetBinaryData, SetSegment and SetText all end in LoadFromData on the same object. They
		/// are three ways to give it input: a whole array, a slice, or encoded text.
		/// </summary>
		public void SetBinaryData(byte[] value)
		{
			try
			{
				this.client.GetEncryptionType().LoadFromData((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 143, '\u0082')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// SliceBytes runs inside the try, so a ConnectionException from it is wrapped as well. Any
		/// other exception from it reaches the caller as it is.
		/// </summary>
		public void SetSegment(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// EncodingHelper.EncodeDefault turns the string into bytes before LoadFromData, so the
		/// encoding used is that helper's choice.
		/// </summary>
		public void SetText(string value)
		{
			try
			{
				this.client.GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSalt()
		{
			object value = this.client.GetEncryptionType().GetValidToText();
			return value as string;
		}

		public string GetHeader()
		{
			object value = this.client.GetEncryptionType().GetEnhancedKeyUsage();
			return (string)value;
		}

		public void SetHeader(string value)
		{
			try
			{
				this.client.GetEncryptionType().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFooter()
		{
			object value = this.client.GetEncryptionType().GetSshPublicKey();
			return (string)value;
		}

		public string GetChecksum()
		{
			object value = this.client.GetEncryptionType().GetSerialNumber();
			return (string)value;
		}

		public string GetNonce()
		{
			object value = this.client.GetEncryptionType().GetTextData();
			return value as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the current certificate object, unwrapped on failure.
		/// </summary>
		public bool IsVerified()
		{
			bool flag = this.client.GetEncryptionType().HasPrivateKey();
			return flag;
		}

		public string GetSignature()
		{
			object value = this.client.GetEncryptionType().GetKeyContainer();
			return (string)value;
		}

		public string GetDigest()
		{
			object value = this.client.GetEncryptionType().GetCharData();
			return value as string;
		}

		public string GetMetadata()
		{
			object value = this.client.GetEncryptionType().GetKeyAlgorithmName();
			return value as string;
		}

		public void SetMetadata(string value)
		{
			try
			{
				this.client.GetEncryptionType().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCount()
		{
			int num = this.client.GetEncryptionType().GetVersion();
			return num;
		}

		public string GetDisplayName()
		{
			object value = this.client.GetEncryptionType().GetFriendlyName();
			return (string)value;
		}

		public string GetDetails()
		{
			object value = this.client.GetEncryptionType().GetSubjectSummary();
			return (string)value;
		}

		public byte[] GetPayload()
		{
			object value = this.client.GetEncryptionType().GetStoreBytes();
			return value as byte[];
		}

		/// <summary>
		/// Feeds SetStoreData. AppendSegment and SetPayloadText below feed the same call, so
		/// AppendSegment passes its slice to SetStoreData exactly as SetPayload passes a whole
		/// array.
		/// </summary>
		public void SetPayload(byte[] value)
		{
			try
			{
				this.client.GetEncryptionType().SetStoreData((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 818, '̿')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AppendSegment(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetPayloadText(string value)
		{
			try
			{
				this.client.GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLocation()
		{
			object value = this.client.GetEncryptionType().GetDotNetLabelText();
			return (string)value;
		}

		/// <summary>
		/// Writes through SetStorePath, while GetLocation reads GetDotNetLabelText.
		/// </summary>
		public void SetLocation(string value)
		{
			try
			{
				this.client.GetEncryptionType().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Raw store-type code, not validated here.
		/// </summary>
		public int GetStoreType()
		{
			int num = this.client.GetEncryptionType().GetStoreType();
			return num;
		}

		/// <summary>
		/// Eighteen names for codes 0 to 17. The order is not strictly file and blob pairs: 10 is
		/// SSHPUBLIC_KEY_BLOB while SSHPUBLIC_KEY_FILE is 13, so read the table rather than assume
		/// a pattern. Example: 13 returns SSHPUBLIC_KEY_FILE, and 18 fails with
		/// ErrorCodeException2.
		/// </summary>
		public string GetStoreTypeName()
		{
			int num;
			string text;
			try
			{
				num = this.GetStoreType();
				switch (num)
				{
				case 0:
					text = "USER";
					break;
				case 1:
					text = "MACHINE";
					break;
				case 2:
					text = "PFXFILE";
					break;
				case 3:
					text = "PFXBLOB";
					break;
				case 4:
					text = "JKSFILE";
					break;
				case 5:
					text = "JKSBLOB";
					break;
				case 6:
					text = "PEMKEY_FILE";
					break;
				case 7:
					text = "PEMKEY_BLOB";
					break;
				case 8:
					text = "PUBLIC_KEY_FILE";
					break;
				case 9:
					text = "PUBLIC_KEY_BLOB";
					break;
				case 10:
					text = "SSHPUBLIC_KEY_BLOB";
					break;
				case 11:
					text = "P7BFILE";
					break;
				case 12:
					text = "P7BBLOB";
					break;
				case 13:
					text = "SSHPUBLIC_KEY_FILE";
					break;
				case 14:
					text = "PPKFILE";
					break;
				case 15:
					text = "PPKBLOB";
					break;
				case 16:
					text = "XMLFILE";
					break;
				case 17:
					text = "XMLBLOB";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 542, 638));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		/// <summary>
		/// No range check here. SetStoreTypeName is the path that accepts only the eighteen listed
		/// names.
		/// </summary>
		public void SetStoreType(int value)
		{
			try
			{
				this.client.GetEncryptionType().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Inverse of GetStoreTypeName, so any name that method returns maps back to the same code.
		/// After the null check and TrimText, the C# string switch compares with ordinal,
		/// case-sensitive equality, so only exact listed names match; for example, PFXBLOB gives
		/// SetStoreType(3).
		/// </summary>
		public void SetStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object trimmed = EnumParser.TrimText<string>(value, 724, 733);
				string name = (string)trimmed;
				if (name != null)
				{
					switch (name)
					{
					case "USER":
						this.SetStoreType(0);
						return;
					case "MACHINE":
						this.SetStoreType(1);
						return;
					case "PFXFILE":
						this.SetStoreType(2);
						return;
					case "PFXBLOB":
						this.SetStoreType(3);
						return;
					case "JKSFILE":
						this.SetStoreType(4);
						return;
					case "JKSBLOB":
						this.SetStoreType(5);
						return;
					case "PEMKEY_FILE":
						this.SetStoreType(6);
						return;
					case "PEMKEY_BLOB":
						this.SetStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetStoreType(10);
						return;
					case "P7BFILE":
						this.SetStoreType(11);
						return;
					case "P7BBLOB":
						this.SetStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetStoreType(13);
						return;
					case "PPKFILE":
						this.SetStoreType(14);
						return;
					case "PPKBLOB":
						this.SetStoreType(15);
						return;
					case "XMLFILE":
						this.SetStoreType(16);
						return;
					case "XMLBLOB":
						this.SetStoreType(17);
						return;
					}
				}
				// Reached when no case matched or TrimText returned null. The message is built
				// around the original value, and the catch below rethrows it as
				// ErrorCodeException2.
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʦ', 'ʭ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetVersion()
		{
			object value = this.client.GetEncryptionType().GetSubjectName();
			return (string)value;
		}

		/// <summary>
		/// Passes the value to LoadBySubject, while GetVersion reads GetSubjectName.
		/// </summary>
		public void SetVersion(string value)
		{
			try
			{
				this.client.GetEncryptionType().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRevision()
		{
			object value = this.client.GetEncryptionType().GetSubjectAltNameText();
			return value as string;
		}

		public string GetBuild()
		{
			object value = this.client.GetEncryptionType().GetThumbprintText();
			return (string)value;
		}

		public string GetEdition()
		{
			object value = this.client.GetEncryptionType().GetIssuerText();
			return (string)value;
		}

		public string GetChannel()
		{
			object value = this.client.GetEncryptionType().GetKeyUsageText();
			return value as string;
		}

		public void SetChannel(string value)
		{
			try
			{
				this.client.GetEncryptionType().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Key-usage flags as a raw int. Both this getter and SetRetryCount pass the value through
		/// without checks.
		/// </summary>
		public int GetRetryCount()
		{
			int num = this.client.GetEncryptionType().GetKeyUsageFlags();
			return num;
		}

		public void SetRetryCount(int value)
		{
			try
			{
				this.client.GetEncryptionType().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTimeout()
		{
			object value = this.client.GetEncryptionType().GetPrivateKeyName();
			return value as string;
		}

		/// <summary>
		/// ResetOptions through AddOptionPair mirror ResetData through AddBinaryEntry. They use the
		/// same CertificateRecord constructors and null handling, but hand the record to
		/// SetCurrentFunction instead of SetFunction.
		/// </summary>
		public void ResetOptions()
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetOptions(string value)
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetOptionsBytes(byte[] value)
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 654, 'ʃ')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AddOption(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord(storeType, store, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AddOptionBytes(int storeType, string store, string storePassword, byte[] subject)
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord(storeType, store, storePassword, (subject != null) ? ((byte[])SinkBase.CloneObject<Array>(subject, 886, 'ͻ')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AddOptionData(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord(storeType, (store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 893, 'Ͱ')) : null, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Both arrays are null-guarded independently, as in AddBinaryEntry.
		/// </summary>
		public void AddOptionPair(int storeType, byte[] store, string storePassword, byte[] subject)
		{
			try
			{
				this.client.SetCurrentFunction(new CertificateRecord(storeType, (store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 422, 'ƫ')) : null, storePassword, (subject != null) ? ((byte[])SinkBase.CloneObject<Array>(subject, 269, 'Ā')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The Owner members repeat the unprefixed certificate members, calling the same method
		/// names on the object GetAttachments returns, fetched again on each call.
		/// </summary>
		public string GetOwnerName()
		{
			object value = this.client.GetAttachments().GetValidFromText();
			return (string)value;
		}

		public byte[] GetOwnerKey()
		{
			object value = this.client.GetAttachments().GetExportData();
			return value as byte[];
		}

		public void SetOwnerKey(byte[] value)
		{
			try
			{
				this.client.GetAttachments().LoadFromData((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 163, '®')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Calls LoadFromData just like SetOwnerKey, with the slice as its data.
		/// </summary>
		public void AppendOwnerSegment(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetAttachments().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetOwnerText(string value)
		{
			try
			{
				this.client.GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetOwnerAlias()
		{
			object value = this.client.GetAttachments().GetValidToText();
			return value as string;
		}

		public string GetOwnerHeader()
		{
			object value = this.client.GetAttachments().GetEnhancedKeyUsage();
			return (string)value;
		}

		public void SetOwnerHeader(string value)
		{
			try
			{
				this.client.GetAttachments().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetOwnerFooter()
		{
			object value = this.client.GetAttachments().GetSshPublicKey();
			return (string)value;
		}

		public string GetOwnerChecksum()
		{
			object value = this.client.GetAttachments().GetSerialNumber();
			return value as string;
		}

		public string GetOwnerNonce()
		{
			object value = this.client.GetAttachments().GetTextData();
			return (string)value;
		}

		public bool IsOwnerVerified()
		{
			bool flag = this.client.GetAttachments().HasPrivateKey();
			return flag;
		}

		public string GetOwnerSignature()
		{
			object value = this.client.GetAttachments().GetKeyContainer();
			return (string)value;
		}

		public string GetOwnerDigest()
		{
			object value = this.client.GetAttachments().GetCharData();
			return (string)value;
		}

		public string GetOwnerMetadata()
		{
			object value = this.client.GetAttachments().GetKeyAlgorithmName();
			return (string)value;
		}

		public void SetOwnerMetadata(string value)
		{
			try
			{
				this.client.GetAttachments().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetOwnerCount()
		{
			int num = this.client.GetAttachments().GetVersion();
			return num;
		}

		public string GetOwnerLabel()
		{
			object value = this.client.GetAttachments().GetFriendlyName();
			return value as string;
		}

		public string GetOwnerDetails()
		{
			object value = this.client.GetAttachments().GetSubjectSummary();
			return value as string;
		}

		public byte[] GetOwnerPayload()
		{
			object value = this.client.GetAttachments().GetStoreBytes();
			return (byte[])value;
		}

		public void SetOwnerPayload(byte[] value)
		{
			try
			{
				this.client.GetAttachments().SetStoreData((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 477, 'ǐ')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AppendOwnerPayload(byte[] data, int offset, int length)
		{
			try
			{
				this.client.GetAttachments().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetOwnerPayloadText(string value)
		{
			try
			{
				this.client.GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetOwnerLocation()
		{
			object value = this.client.GetAttachments().GetDotNetLabelText();
			return (string)value;
		}

		public void SetOwnerLocation(string value)
		{
			try
			{
				this.client.GetAttachments().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetOwnerStoreType()
		{
			int num = this.client.GetAttachments().GetStoreType();
			return num;
		}

		/// <summary>
		/// Same eighteen-entry table as GetStoreTypeName, applied to the code read from the
		/// GetAttachments object.
		/// </summary>
		public string GetOwnerStoreTypeName()
		{
			int num;
			string text;
			try
			{
				num = this.GetOwnerStoreType();
				switch (num)
				{
				case 0:
					text = "USER";
					break;
				case 1:
					text = "MACHINE";
					break;
				case 2:
					text = "PFXFILE";
					break;
				case 3:
					text = "PFXBLOB";
					break;
				case 4:
					text = "JKSFILE";
					break;
				case 5:
					text = "JKSBLOB";
					break;
				case 6:
					text = "PEMKEY_FILE";
					break;
				case 7:
					text = "PEMKEY_BLOB";
					break;
				case 8:
					text = "PUBLIC_KEY_FILE";
					break;
				case 9:
					text = "PUBLIC_KEY_BLOB";
					break;
				case 10:
					text = "SSHPUBLIC_KEY_BLOB";
					break;
				case 11:
					text = "P7BFILE";
					break;
				case 12:
					text = "P7BBLOB";
					break;
				case 13:
					text = "SSHPUBLIC_KEY_FILE";
					break;
				case 14:
					text = "PPKFILE";
					break;
				case 15:
					text = "PPKBLOB";
					break;
				case 16:
					text = "XMLFILE";
					break;
				case 17:
					text = "XMLBLOB";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 205, 173));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		public void SetOwnerStoreType(int value)
		{
			try
			{
				this.client.GetAttachments().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same parsing as SetStoreTypeName, ending in SetOwnerStoreType; only the helper arguments
		/// and the target object differ.
		/// </summary>
		public void SetOwnerStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object trimmed = EnumParser.TrimText<string>(value, 642, 651);
				string name = (string)trimmed;
				if (name != null)
				{
					switch (name)
					{
					case "USER":
						this.SetOwnerStoreType(0);
						return;
					case "MACHINE":
						this.SetOwnerStoreType(1);
						return;
					case "PFXFILE":
						this.SetOwnerStoreType(2);
						return;
					case "PFXBLOB":
						this.SetOwnerStoreType(3);
						return;
					case "JKSFILE":
						this.SetOwnerStoreType(4);
						return;
					case "JKSBLOB":
						this.SetOwnerStoreType(5);
						return;
					case "PEMKEY_FILE":
						this.SetOwnerStoreType(6);
						return;
					case "PEMKEY_BLOB":
						this.SetOwnerStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetOwnerStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetOwnerStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetOwnerStoreType(10);
						return;
					case "P7BFILE":
						this.SetOwnerStoreType(11);
						return;
					case "P7BBLOB":
						this.SetOwnerStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetOwnerStoreType(13);
						return;
					case "PPKFILE":
						this.SetOwnerStoreType(14);
						return;
					case "PPKBLOB":
						this.SetOwnerStoreType(15);
						return;
					case "XMLFILE":
						this.SetOwnerStoreType(16);
						return;
					case "XMLBLOB":
						this.SetOwnerStoreType(17);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ú', 'Ñ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetOwnerVersion()
		{
			object value = this.client.GetAttachments().GetSubjectName();
			return value as string;
		}

		/// <summary>
		/// Calls LoadBySubject on the attachments object. GetOwnerVersion reads GetSubjectName from
		/// that object.
		/// </summary>
		public void SetOwnerVersion(string value)
		{
			try
			{
				this.client.GetAttachments().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetOwnerRevision()
		{
			object value = this.client.GetAttachments().GetSubjectAltNameText();
			return (string)value;
		}

		public string GetOwnerBuild()
		{
			object value = this.client.GetAttachments().GetThumbprintText();
			return value as string;
		}

		public string GetOwnerEdition()
		{
			object value = this.client.GetAttachments().GetIssuerText();
			return (string)value;
		}

		public string GetOwnerChannel()
		{
			object value = this.client.GetAttachments().GetKeyUsageText();
			return value as string;
		}

		public void SetOwnerChannel(string value)
		{
			try
			{
				this.client.GetAttachments().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetOwnerRetryCount()
		{
			int num = this.client.GetAttachments().GetKeyUsageFlags();
			return num;
		}

		public void SetOwnerRetryCount(int value)
		{
			try
			{
				this.client.GetAttachments().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetOwnerTimeout()
		{
			object value = this.client.GetAttachments().GetPrivateKeyName();
			return value as string;
		}

		/// <summary>
		/// The Root members follow the same pattern on GetSigningCertificate. The cast is to
		/// RfcConnection2, the field's declared type, so it names the same object as this.client.
		/// </summary>
		public string GetRootName()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetValidFromText();
			return (string)value;
		}

		public byte[] GetRootKey()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetExportData();
			return (byte[])value;
		}

		public void SetRootKey(byte[] value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().LoadFromData((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 563, 'Ⱦ')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The slice is taken inside the try, so only a ConnectionException from SliceBytes or
		/// LoadFromData becomes ErrorCodeException2.
		/// </summary>
		public void SetRootSegment(byte[] data, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetRootText(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRootAlias()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetValidToText();
			return (string)value;
		}

		public string GetRootHeader()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetEnhancedKeyUsage();
			return (string)value;
		}

		public void SetRootHeader(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRootFooter()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetSshPublicKey();
			return value as string;
		}

		public string GetRootChecksum()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetSerialNumber();
			return (string)value;
		}

		public string GetRootNonce()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetTextData();
			return (string)value;
		}

		public bool IsRootVerified()
		{
			bool flag = ((RfcConnection2)this.client).GetSigningCertificate().HasPrivateKey();
			return flag;
		}

		public string GetRootSignature()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetKeyContainer();
			return value as string;
		}

		public string GetRootDigest()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetCharData();
			return (string)value;
		}

		public string GetRootMetadata()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetKeyAlgorithmName();
			return value as string;
		}

		public void SetRootMetadata(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetRootCount()
		{
			int num = ((RfcConnection2)this.client).GetSigningCertificate().GetVersion();
			return num;
		}

		public string GetRootLabel()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetFriendlyName();
			return value as string;
		}

		public string GetRootDetails()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetSubjectSummary();
			return (string)value;
		}

		public byte[] GetRootPayload()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetStoreBytes();
			return (byte[])value;
		}

		/// <summary>
		/// As with SetPayload, a null array goes to SetStoreData as null without passing through
		/// CloneObject.
		/// </summary>
		public void SetRootPayload(byte[] value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetStoreData((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 731, '˖')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AppendRootPayload(byte[] data, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetRootPayloadText(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRootLocation()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetDotNetLabelText();
			return (string)value;
		}

		public void SetRootLocation(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetRootStoreType()
		{
			int num = ((RfcConnection2)this.client).GetSigningCertificate().GetStoreType();
			return num;
		}

		/// <summary>
		/// The eighteen-entry table again, applied to the code read from the signing-certificate
		/// object.
		/// </summary>
		public string GetRootStoreTypeName()
		{
			int num;
			string text;
			try
			{
				num = this.GetRootStoreType();
				switch (num)
				{
				case 0:
					text = "USER";
					break;
				case 1:
					text = "MACHINE";
					break;
				case 2:
					text = "PFXFILE";
					break;
				case 3:
					text = "PFXBLOB";
					break;
				case 4:
					text = "JKSFILE";
					break;
				case 5:
					text = "JKSBLOB";
					break;
				case 6:
					text = "PEMKEY_FILE";
					break;
				case 7:
					text = "PEMKEY_BLOB";
					break;
				case 8:
					text = "PUBLIC_KEY_FILE";
					break;
				case 9:
					text = "PUBLIC_KEY_BLOB";
					break;
				case 10:
					text = "SSHPUBLIC_KEY_BLOB";
					break;
				case 11:
					text = "P7BFILE";
					break;
				case 12:
					text = "P7BBLOB";
					break;
				case 13:
					text = "SSHPUBLIC_KEY_FILE";
					break;
				case 14:
					text = "PPKFILE";
					break;
				case 15:
					text = "PPKBLOB";
					break;
				case 16:
					text = "XMLFILE";
					break;
				case 17:
					text = "XMLBLOB";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 852, 820));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return text;
		}

		public void SetRootStoreType(int value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same parsing as SetStoreTypeName, writing through SetRootStoreType. A partial name such
		/// as PFX fails, because only whole listed names match.
		/// </summary>
		public void SetRootStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object trimmed = EnumParser.TrimText<string>(value, 32, 41);
				string name = (string)trimmed;
				if (name != null)
				{
					switch (name)
					{
					case "USER":
						this.SetRootStoreType(0);
						return;
					case "MACHINE":
						this.SetRootStoreType(1);
						return;
					case "PFXFILE":
						this.SetRootStoreType(2);
						return;
					case "PFXBLOB":
						this.SetRootStoreType(3);
						return;
					case "JKSFILE":
						this.SetRootStoreType(4);
						return;
					case "JKSBLOB":
						this.SetRootStoreType(5);
						return;
					case "PEMKEY_FILE":
						this.SetRootStoreType(6);
						return;
					case "PEMKEY_BLOB":
						this.SetRootStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetRootStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetRootStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetRootStoreType(10);
						return;
					case "P7BFILE":
						this.SetRootStoreType(11);
						return;
					case "P7BBLOB":
						this.SetRootStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetRootStoreType(13);
						return;
					case "PPKFILE":
						this.SetRootStoreType(14);
						return;
					case "PPKBLOB":
						this.SetRootStoreType(15);
						return;
					case "XMLFILE":
						this.SetRootStoreType(16);
						return;
					case "XMLBLOB":
						this.SetRootStoreType(17);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ō', 'ņ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRootVersion()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetSubjectName();
			return value as string;
		}

		/// <summary>
		/// Calls LoadBySubject on the signing-certificate object.
		/// </summary>
		public void SetRootVersion(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRootRevision()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetSubjectAltNameText();
			return (string)value;
		}

		public string GetRootBuild()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetThumbprintText();
			return (string)value;
		}

		public string GetRootEdition()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetIssuerText();
			return value as string;
		}

		public string GetRootChannel()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetKeyUsageText();
			return (string)value;
		}

		public void SetRootChannel(string value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetRootRetryCount()
		{
			int num = ((RfcConnection2)this.client).GetSigningCertificate().GetKeyUsageFlags();
			return num;
		}

		public void SetRootRetryCount(int value)
		{
			try
			{
				((RfcConnection2)this.client).GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRootTimeout()
		{
			object value = ((RfcConnection2)this.client).GetSigningCertificate().GetPrivateKeyName();
			return (string)value;
		}

		/// <summary>
		/// Reads GetCurrentTable directly, without a try.
		/// </summary>
		public int GetSessionCount()
		{
			int num = this.client.GetCurrentTable();
			return num;
		}

		/// <summary>
		/// Replaces the 60 set in the constructor.
		/// </summary>
		public void SetTimeout(int value)
		{
			try
			{
				this.client.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Passes the value to AbortCall.
		/// </summary>
		public void Attach(string value)
		{
			try
			{
				this.client.AbortCall(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Flush()
		{
			try
			{
				this.client.Disconnect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The lookup is wrapped, but the string cast comes after the try. A non-string result
		/// therefore raises InvalidCastException rather than ErrorCodeException2, and a null result
		/// is returned as null.
		/// </summary>
		public string Resolve(string value)
		{
			object result;
			try
			{
				result = this.client.GetConfigValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return (string)result;
		}

		/// <summary>
		/// Calls the client's Ih, not its Reset; the client's Reset is reached through End.
		/// </summary>
		public void Reset()
		{
			try
			{
				this.client.Ih();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Refresh()
		{
			try
			{
				// Reads the current function's definition (its function info), which a call needs first.
				this.client.GetTransactionId();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Calls FetchAttributes on the client.
		/// </summary>
		public void Sync()
		{
			try
			{
				this.client.FetchAttributes();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Close()
		{
			try
			{
				this.client.Abort();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Begin()
		{
			try
			{
				this.client.Connect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void End()
		{
			try
			{
				this.client.Reset();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Virtual, so a subclass can change the forwarding. With no listener, the code and message
		/// are dropped without error; otherwise both go to HandleResponse unchanged.
		/// </summary>
		public virtual void Notify(int code, string message)
		{
			if (this.listenerHolder.Key != null)
			{
				this.listenerHolder.Key.HandleResponse(code, message);
			}
		}

		/// <summary>
		/// All five values, including the flags array, reach HandleDataBatch as the same
		/// references. Any element the listener writes into flags is therefore seen by whoever
		/// passed the array in.
		/// </summary>
		public virtual void Broadcast(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (this.listenerHolder.Key != null)
			{
				this.listenerHolder.Key.HandleDataBatch(data, first, second, third, flags);
			}
		}

		/// <summary>
		/// Forwards to the listener's OnError; Untrack below uses OnWarning instead.
		/// </summary>
		public virtual void Track(string message)
		{
			if (this.listenerHolder.Key != null)
			{
				this.listenerHolder.Key.OnError(message);
			}
		}

		public virtual void Untrack(string message)
		{
			if (this.listenerHolder.Key != null)
			{
				this.listenerHolder.Key.OnWarning(message);
			}
		}

		/// <summary>
		/// Explicit IClientSession member that routes to the virtual Broadcast, so an override of
		/// Broadcast also changes what happens here. certificate, subject, issuer, status and
		/// accept map in order onto Broadcast's data, first, second, third and flags.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			Broadcast(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Routes through the virtual Track, so this message reaches the listener's OnError.
		/// </summary>
		void IClientSession.uN(string message)
		{
			Track(message);
		}
	}
}
