/*
 * Exposes one OFTP session as a flat set of get, set and action methods that take and return plain
 * strings, ints, bools, byte arrays and streams. Certificate data lives in four places: the record
 * from GetCurrentMessage, the record from GetSslCertificate, an ArrayList of records, and partner
 * sessions held in a Hashtable keyed by connection id. The constructor builds the session with
 * this instance as both of its callback arguments and applies defaults. Callers then configure,
 * act and finally Dispose, after which every member that touches the session fails. Store-type
 * codes 0 to 17 convert to and from fixed names in two mirrored pairs of methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Facade over one OftpSession held in state.Sink. Every member delegates to that session, to
	/// one of its certificate records, or to a partner session looked up by connection id. Session
	/// events come back through the Notify* methods and go to the handler in state.Filter. Setters
	/// and actions turn a ConnectionException into an MelmeTroErrorException, so callers see one
	/// exception type from them. Plain getters have no such wrapper, so whatever they throw reaches
	/// the caller unchanged.
	/// </summary>
	public class CertificateStoreClient : ProtocolListener, IStoreClient, IDisposable
	{
		/// <summary>
		/// Holds the session in Sink and the event handler in Filter. The constructor creates Sink
		/// and Dispose releases it. Every member reaches the session through this one field on each
		/// call, so no other member keeps its own session reference.
		/// </summary>
		private StreamBuffer.StreamState state;

		/// <summary>
		/// Chains with a null handler, so each Notify method drops its event until SetHandler
		/// supplies a handler.
		/// </summary>
		public CertificateStoreClient() : this(null)
		{
		}

		public CertificateStoreClient(IPublicSchemaSink handler)
		{
			this.state = new StreamBuffer.StreamState();
			// Both fields are cleared before the handler is stored. If the OftpSession constructor
			// below fails, Sink stays null while Filter still holds the handler.
			this.state.Sink = null;
			this.state.Filter = null;
			this.state.Filter = handler;
			// A ConnectionException from any step is swallowed. If it comes from the OftpSession
			// constructor, Sink stays null and later members throw NullReferenceException. If it
			// comes from one of the setters, the session is kept but the defaults after that
			// setter are never applied.
			try
			{
				// Passes this for both constructor parameters. The class implements both
				// ProtocolListener and IStoreClient, so the one instance serves whichever role
				// each parameter expects.
				this.state.Sink = new OftpSession(this, this);
				// The defaults are 60 through SetTimeout2, port 3305, three empty strings and
				// inactive. The same setters back WriteStoreSize, WriteStoreLength,
				// WriteStoreTitle, WriteStoreDescription, WriteStoreTag and WriteStoreEnabled, so
				// each of those members can later override one of these defaults.
				this.state.Sink.SetTimeout2(60);
				this.state.Sink.SetLocalPort(3305);
				this.state.Sink.ParseIntValue2("");
				this.state.Sink.SetResponseText("");
				this.state.Sink.SetServerSsid("");
				this.state.Sink.SetActive(false);
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			// The null check and the reset to null make a second Dispose do nothing. After
			// disposal, any member that dereferences Sink throws NullReferenceException, and no
			// catch block here converts that exception.
			if (this.state.Sink != null)
			{
				this.state.Sink.Dispose();
				this.state.Sink = null;
			}
		}

		public void SetHandler(IPublicSchemaSink handler)
		{
			// The handler can be replaced at any time. Passing null silences events, because every
			// Notify method checks Filter for null before forwarding.
			this.state.Filter = handler;
		}

		public void SendEmpty()
		{
			try
			{
				// Hands a fresh record to SetMessage. SendEmpty, SendText, SendBytes and the
				// four-argument variants below differ only in which CertificateRecord constructor
				// builds that record.
				this.state.Sink.SetMessage(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendText(string subject)
		{
			try
			{
				this.state.Sink.SetMessage(new CertificateRecord(subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendBytes(byte[] data)
		{
			try
			{
				// A null array is passed on as null instead of going to SinkBase.CloneObject. The
				// same guard appears wherever this class forwards a caller's whole byte array.
				this.state.Sink.SetMessage(new CertificateRecord((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 326, '\u014B')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendFields(int storeType, string store, string password, string subject)
		{
			try
			{
				// storeType is forwarded as given. Nothing here checks it against the 0 to 17
				// range that StoreTypeName and EntryTypeName map to names.
				this.state.Sink.SetMessage(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendFieldsBytes(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				this.state.Sink.SetMessage(new CertificateRecord(storeType, store, password, (encoded != null) ? ((byte[])SinkBase.CloneObject<Array>(encoded, 845, '\u0300')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendLeadBytes(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				// Here the store content arrives as bytes and the subject as a string.
				// SendMixedFields below takes both as bytes, and each array gets its own null
				// guard.
				this.state.Sink.SetMessage(new CertificateRecord(storeType, (storeData != null) ? ((byte[])SinkBase.CloneObject<Array>(storeData, 158, '\u0093')) : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendMixedFields(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				this.state.Sink.SetMessage(new CertificateRecord(storeType, (storeData != null) ? ((byte[])SinkBase.CloneObject<Array>(storeData, 764, '\u02F1')) : null, password, (encoded != null) ? ((byte[])SinkBase.CloneObject<Array>(encoded, 724, '\u02D9')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadText()
		{
			// The record is fetched anew on every call instead of being held in a field. Each
			// getter and setter therefore sees whatever record the session returns at that moment.
			return this.state.Sink.GetCurrentMessage().GetValidFromText();
		}

		public byte[] ReadBytes()
		{
			return this.state.Sink.GetCurrentMessage().GetExportData();
		}

		public void WriteBytes(byte[] data)
		{
			try
			{
				// WriteBytes, WriteSegment and WriteText are three input forms for the same
				// LoadFromData call: a whole array, a slice, or text encoded by
				// EncodingHelper.EncodeDefault.
				this.state.Sink.GetCurrentMessage().LoadFromData((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 541, '\u0210')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteSegment(byte[] data, int offset, int length)
		{
			try
			{
				// offset and length go to EncodingHelper.SliceBytes with no check here. Any range
				// error therefore comes from that helper or from LoadFromData, and only a
				// ConnectionException is converted.
				this.state.Sink.GetCurrentMessage().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteText(string value)
		{
			try
			{
				// A null value goes to EncodeDefault unchanged; this method adds no null handling
				// of its own.
				this.state.Sink.GetCurrentMessage().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadString()
		{
			return this.state.Sink.GetCurrentMessage().GetValidToText();
		}

		public string ReadConvertible()
		{
			return this.state.Sink.GetCurrentMessage().GetEnhancedKeyUsage();
		}

		public void WriteString(string value)
		{
			try
			{
				// WriteString is the setter that pairs with ReadConvertible: both reach the
				// enhanced-key-usage member of the current record.
				this.state.Sink.GetCurrentMessage().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadComparable()
		{
			return this.state.Sink.GetCurrentMessage().GetSshPublicKey();
		}

		public string ReadDelimited()
		{
			return this.state.Sink.GetCurrentMessage().GetSerialNumber();
		}

		public string ReadEnumerable()
		{
			return this.state.Sink.GetCurrentMessage().GetTextData();
		}

		public bool ReadFlag()
		{
			// Returns the record's HasPrivateKey result. No setter in this class changes it
			// directly; it follows whatever data the record was loaded from.
			return this.state.Sink.GetCurrentMessage().HasPrivateKey();
		}

		public string ReadKeyText()
		{
			return this.state.Sink.GetCurrentMessage().GetKeyContainer();
		}

		public string ReadSequence()
		{
			return this.state.Sink.GetCurrentMessage().GetCharData();
		}

		public string ReadCloneable()
		{
			return this.state.Sink.GetCurrentMessage().GetKeyAlgorithmName();
		}

		public void WriteKey(string value)
		{
			try
			{
				// WriteKey pairs with ReadCloneable. It sets the key algorithm, while
				// ReadCloneable reads the algorithm name from the same record.
				this.state.Sink.GetCurrentMessage().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadInt()
		{
			return this.state.Sink.GetCurrentMessage().GetVersion();
		}

		public string ReadEquatable()
		{
			return this.state.Sink.GetCurrentMessage().GetFriendlyName();
		}

		public string ReadIdentifier()
		{
			return this.state.Sink.GetCurrentMessage().GetSubjectSummary();
		}

		public byte[] ReadArray()
		{
			return this.state.Sink.GetCurrentMessage().GetStoreBytes();
		}

		public void WriteArray(byte[] data)
		{
			try
			{
				// WriteArray, WriteRange and WriteLiteral all end in SetStoreData, and ReadArray
				// reads the record's store bytes back through GetStoreBytes.
				this.state.Sink.GetCurrentMessage().SetStoreData((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 924, '\u0391')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteRange(byte[] data, int offset, int length)
		{
			try
			{
				this.state.Sink.GetCurrentMessage().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteLiteral(string value)
		{
			try
			{
				this.state.Sink.GetCurrentMessage().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadLiteral()
		{
			return this.state.Sink.GetCurrentMessage().GetDotNetLabelText();
		}

		public void WriteSetting(string value)
		{
			try
			{
				// Calls SetStorePath, which is a different member from the GetDotNetLabelText that
				// ReadLiteral calls. The two methods are not a guaranteed write-read pair.
				this.state.Sink.GetCurrentMessage().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadStoreTypeCode()
		{
			// Returns the raw code, which need not lie in 0 to 17. StoreTypeName is the path that
			// turns it into a name or rejects it.
			return this.state.Sink.GetCurrentMessage().GetStoreType();
		}

		/// <summary>
		/// Maps codes 0 to 17 to the names that ParseStoreType accepts. Any other code throws, and
		/// the throw is wrapped as MelmeTroErrorException. The two tables must stay identical in
		/// both order and spelling, or a round trip through name and code breaks.
		/// </summary>
		public string StoreTypeName()
		{
			try
			{
				// The read happens inside the try, so a ConnectionException raised while reading
				// the record is also wrapped, not only the bad-code case.
				int storeType = this.ReadStoreTypeCode();
				// For example, code 4 returns "JKSFILE" and ParseStoreType("JKSFILE") writes 4
				// back. Code 18 or -1 takes the default branch.
				switch (storeType)
				{
				case 0:
					return "USER";

				case 1:
					return "MACHINE";

				case 2:
					return "PFXFILE";

				case 3:
					return "PFXBLOB";

				case 4:
					return "JKSFILE";

				case 5:
					return "JKSBLOB";

				case 6:
					return "PEMKEY_FILE";

				case 7:
					return "PEMKEY_BLOB";

				case 8:
					return "PUBLIC_KEY_FILE";

				case 9:
					return "PUBLIC_KEY_BLOB";

				case 10:
					return "SSHPUBLIC_KEY_BLOB";

				case 11:
					return "P7BFILE";

				case 12:
					return "P7BBLOB";

				case 13:
					return "SSHPUBLIC_KEY_FILE";

				case 14:
					return "PPKFILE";

				case 15:
					return "PPKBLOB";

				case 16:
					return "XMLFILE";

				case 17:
					return "XMLBLOB";

				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)storeType, "' is invalid.", 983, 951));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteStoreType(int value)
		{
			try
			{
				// Accepts any int. Unlike ParseStoreType, which can only produce codes 0 to 17,
				// this setter leaves range checking to SetStoreType.
				this.state.Sink.GetCurrentMessage().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ParseStoreType(string value)
		{
			try
			{
				// A null value is rejected before trimming, with its own message distinct from the
				// invalid-value message at the end.
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Matching uses TrimText's result, but the error message at the end quotes the
				// original value. A null result skips the lookup and goes straight to that throw.
				string name = EnumParser.TrimText<string>(value, 722, 731);
				if (name != null)
				{
					// The table is built on the first call and kept in a static field, so later
					// calls on any instance reuse it. ParseEntryType keeps its own copy in
					// LookupTable108 with the same entries.
					if (LookupTables.LookupTable107 == null)
					{
						// The capacity of 18 matches the 18 names added for codes 0 to 17.
						// Dictionary.Add throws on a duplicate key, so each name may appear only
						// once. The default comparer is ordinal and case-sensitive, so "jksfile"
						// matches only if TrimText returns it in upper case.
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
						LookupTables.LookupTable107 = table;
					}
					int num;
					// Each case writes the code it matched. For example, "PEMKEY_FILE" yields 6
					// and calls WriteStoreType(6). The table holds only 0 to 17, so every
					// successful lookup hits a case and returns.
					if (LookupTables.LookupTable107.TryGetValue(name, out num))
					{
						switch (num)
						{
						case 0:
							this.WriteStoreType(0);
							return;

						case 1:
							this.WriteStoreType(1);
							return;

						case 2:
							this.WriteStoreType(2);
							return;

						case 3:
							this.WriteStoreType(3);
							return;

						case 4:
							this.WriteStoreType(4);
							return;

						case 5:
							this.WriteStoreType(5);
							return;

						case 6:
							this.WriteStoreType(6);
							return;

						case 7:
							this.WriteStoreType(7);
							return;

						case 8:
							this.WriteStoreType(8);
							return;

						case 9:
							this.WriteStoreType(9);
							return;

						case 10:
							this.WriteStoreType(10);
							return;

						case 11:
							this.WriteStoreType(11);
							return;

						case 12:
							this.WriteStoreType(12);
							return;

						case 13:
							this.WriteStoreType(13);
							return;

						case 14:
							this.WriteStoreType(14);
							return;

						case 15:
							this.WriteStoreType(15);
							return;

						case 16:
							this.WriteStoreType(16);
							return;

						case 17:
							this.WriteStoreType(17);
							return;
						}
					}
				}
				// Reached on an unknown name or a null trim result. The catch below wraps it just
				// like the null-value case.
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0015', '\u001E'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadComparableText()
		{
			return this.state.Sink.GetCurrentMessage().GetSubjectName();
		}

		public void WriteLabel(string value)
		{
			try
			{
				// Goes through LoadBySubject rather than a plain setter, the same call
				// WriteEntryPath and WriteListPath make on their own records.
				this.state.Sink.GetCurrentMessage().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadHashed()
		{
			return this.state.Sink.GetCurrentMessage().GetSubjectAltNameText();
		}

		public string ReadNamed()
		{
			return this.state.Sink.GetCurrentMessage().GetThumbprintText();
		}

		public string ReadTagged()
		{
			return this.state.Sink.GetCurrentMessage().GetIssuerText();
		}

		public string ReadCloneText()
		{
			return this.state.Sink.GetCurrentMessage().GetKeyUsageText();
		}

		public void WriteAlias(string value)
		{
			try
			{
				// Key usage exists here in two forms: text through GetKeyUsageText and
				// SetKeyUsageText, and an int through ReadCount and WriteCount. Each form has its
				// own getter and setter on the record.
				this.state.Sink.GetCurrentMessage().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadCount()
		{
			return this.state.Sink.GetCurrentMessage().GetKeyUsageFlags();
		}

		public void WriteCount(int value)
		{
			try
			{
				this.state.Sink.GetCurrentMessage().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadPath()
		{
			// Read-only: no member in this class sets the private key name.
			return this.state.Sink.GetCurrentMessage().GetPrivateKeyName();
		}

		public int ReadState()
		{
			// The cast to SocketServer reaches GetTimeoutValue. WriteState uses the same cast but
			// calls SetBacklog, a different member, so the value it writes is not necessarily what
			// this returns. A failed cast throws InvalidCastException, which is not wrapped.
			return ((SocketServer)this.state.Sink).GetTimeoutValue();
		}

		public void WriteState(int value)
		{
			try
			{
				((SocketServer)this.state.Sink).SetBacklog(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public object[] ReadAllItems()
		{
			// Casting to ConnectionHost selects the GetAttachments that yields a Hashtable.
			// Sink.GetAttachments() without the cast yields the ArrayList the List members use.
			// The array is sized from one call to GetHashtableKeys and filled by CopyTo from a
			// second call on the same table.
			Array array = new object[UserDataSettings.GetHashtableKeys<Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), '\u01F0', 411).Count];
			UserDataSettings.GetHashtableKeys<Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), '\u00CA', 161).CopyTo(array, 0);
			return (object[])array;
		}

		public bool GetItemFlag(object connectionId)
		{
			// Every Item member looks its partner up in that same Hashtable by connectionId and
			// casts the result to OftpClientSession. A null lookup result makes the call throw
			// NullReferenceException, and a wrong type throws InvalidCastException. Neither is
			// converted, not even in the setters.
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0177', 284)).IsReceiving();
		}

		public void SetItemFlag(object connectionId, bool value)
		{
			// Item setters wrap only a ConnectionException thrown inside the partner call; the
			// lookup and cast exceptions described above still pass through unchanged.
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0290', 763)).SetAutoRetry(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool GetItemToggle(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u009E', 245)).GetState();
		}

		public void SetItemToggle(object connectionId, bool value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '-', 70)).SetOverwriteFlag(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemLabel(object connectionId)
		{
			// The extra cast to SocketConnection makes this call that view's GetLocalHost on the
			// partner.
			return ((SocketConnection)(OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u00D0', 187)).GetLocalHost();
		}

		public string GetItemChars(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u03DC', 951)).GetLocalDirectory();
		}

		public void SetItemText(object connectionId, string value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\'', 76)).SetLocalDirectory(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemNumber(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u00AA', 193)).GetEncryptionType2();
		}

		public void SetItemNumber(object connectionId, int value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u018D', 486)).SetEncryptionType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemSequence(object connectionId)
		{
			// Casts to SocketConnection before calling GetRemoteHost. GetItemValue calls
			// GetRemoteHost on the OftpClientSession view instead, so the two members can reach
			// different methods.
			return ((SocketConnection)(OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u02A4', 719)).GetRemoteHost();
		}

		public int GetItemInt(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0117', 380)).GetDefaultHost();
		}

		public void SetItemInt(object connectionId, int value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0201', 618)).SetRecordLimit(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool HasItemBool(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u036A', 769)).IsReadyToReceive();
		}

		public byte[] GetItemBytes(object connectionId)
		{
			// Returns the byte array from the partner's GetTimeoutValue. The three setters below
			// write through SetInputKey instead.
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0362', 777)).GetTimeoutValue();
		}

		public void SetItemBytes(object connectionId, byte[] value)
		{
			// SetItemBytes, SetItemRange and SetItemLiteral feed SetInputKey with a whole array, a
			// slice from EncodingHelper.SliceBytes, or EncodeDefault text, just as the record
			// writers above do.
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u029E', 757)).SetInputKey((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 272, '\u011D')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemRange(object connectionId, byte[] value, int offset, int length)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u01CA', 417)).SetInputKey(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemLiteral(object connectionId, string value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u00BB', 208)).SetInputKey(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemName(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, 'l', 7)).GetPassword();
		}

		public void SetItemAlias(object connectionId, string value)
		{
			// Writes the partner's password directly. SetItemLabel below goes through
			// SetPasswordAndDigest, and GetItemName reads the value back through GetPassword.
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u009A', 241)).SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemCode(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u00A7', 204)).GetRecordSize();
		}

		public void SetItemCode(object connectionId, int value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u02AC', 711)).SetRecordSize(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemList(object connectionId)
		{
			// This is the partner session's own GetAttachments, which returns a string. It is
			// unrelated to the Hashtable or ArrayList that this class's session exposes.
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u03FD', 918)).GetAttachments();
		}

		public void SetItemLabel(object connectionId, string value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\r', 102)).SetPasswordAndDigest(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemValue(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0015', 126)).GetRemoteHost();
		}

		public int GetItemIndex(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, ':', 81)).GetRemotePort();
		}

		public string GetItemComparable(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u03DB', 944)).GetUserId();
		}

		public void SetItemKey(object connectionId, string value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0196', 509)).SetUserId(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool HasItemFlag(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u011C', 375)).IsAuthenticated2();
		}

		public void SetItemEnabled(object connectionId, bool value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0328', 835)).SetAuthenticated(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetItemHint(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0162', 265)).GetSessionCode();
		}

		public void SetItemHint(object connectionId, string value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u032F', 836)).SetSessionCode(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemPosition(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u014E', 293)).GetTimeoutSeconds();
		}

		public void SetItemPosition(object connectionId, int value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0010', 123)).SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetItemStream(object connectionId, Stream value)
		{
			// The Stream is cast to StreamWrapper before it reaches Send. Any other Stream type
			// throws InvalidCastException outside the wrapped path, while null passes the cast.
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u025B', 560)).Send((StreamWrapper)value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemLength(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u01C9', 418)).GetProtocolVersion();
		}

		public string GetItemText(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u026C', 519)).GetSendingDateTime();
		}

		public void SetItemBlob(object connectionId, string value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u02E5', 654)).SetSendingDateTime(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemCount(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u010A', 353)).GetFileCompression();
		}

		public void SetItemCount(object connectionId, int value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u038F', 996)).SetFileCompression(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetItemOffset(object connectionId)
		{
			return ((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u03E0', 907)).GetVirtualFileSecurityLevel();
		}

		public void SetItemOffset(object connectionId, int value)
		{
			try
			{
				((OftpClientSession)MelmeTro.help.mft.pg_advintro_rst.LookupHashtableItem<object, Hashtable>(((ConnectionHost)this.state.Sink).GetAttachments(), connectionId, '\u0271', 538)).SetVirtualFileSecurityLevel(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadStoreSize()
		{
			// GetDefaultHost is read here, but WriteStoreSize writes through SetTimeout2, the
			// setter the constructor calls with 60.
			return this.state.Sink.GetDefaultHost();
		}

		public void WriteStoreSize(int value)
		{
			try
			{
				this.state.Sink.SetTimeout2(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool ReadStoreFlag()
		{
			return this.state.Sink.GetSigningCertificate2();
		}

		public void WriteStoreFlag(bool value)
		{
			try
			{
				// Not a plain setter: the value is handed to the session's Start. ReadStoreFlag
				// reads GetSigningCertificate2 rather than anything Start is shown to set.
				this.state.Sink.Start(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadStoreName()
		{
			return this.state.Sink.GetLocalHost();
		}

		public void WriteStoreName(string value)
		{
			try
			{
				this.state.Sink.SetLocalHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadStoreLength()
		{
			return this.state.Sink.GetLocalPort();
		}

		public void WriteStoreLength(int value)
		{
			try
			{
				// The constructor sets 3305 through this same setter, and ReadStoreLength reads it
				// back through GetLocalPort.
				this.state.Sink.SetLocalPort(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadStoreTitle()
		{
			// Returns HasPendingWrite's string. WriteStoreTitle writes through ParseIntValue2, the
			// setter the constructor calls with an empty string.
			return this.state.Sink.HasPendingWrite();
		}

		public void WriteStoreTitle(string value)
		{
			try
			{
				this.state.Sink.ParseIntValue2(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadStoreDescription()
		{
			// Reads GetSfidCode, while WriteStoreDescription calls SetResponseText. SetStoreValue
			// further down reaches SetResponseText through a ConnectionHost cast.
			return this.state.Sink.GetSfidCode();
		}

		public void WriteStoreDescription(string value)
		{
			try
			{
				this.state.Sink.SetResponseText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadStoreTag()
		{
			return this.state.Sink.GetServerSsid();
		}

		public void WriteStoreTag(string value)
		{
			try
			{
				this.state.Sink.SetServerSsid(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool ReadStoreEnabled()
		{
			return this.state.Sink.GetActive();
		}

		public void WriteStoreEnabled(bool value)
		{
			try
			{
				// The constructor starts the session inactive through this same SetActive call, so
				// it stays inactive until a caller passes true here.
				this.state.Sink.SetActive(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ClearStore()
		{
			try
			{
				// Replaces the session's SSL certificate record with an empty one. AddStoreEntry
				// through AddStoreMixedBytes build the replacement from the same constructor forms
				// the Send methods use.
				this.state.Sink.SetSslCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreEntry(string subject)
		{
			try
			{
				this.state.Sink.SetSslCertificate(new CertificateRecord(subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreBytes(byte[] data)
		{
			try
			{
				this.state.Sink.SetSslCertificate(new CertificateRecord((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 559, '\u0222')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreFields(int storeType, string store, string password, string subject)
		{
			try
			{
				this.state.Sink.SetSslCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreFieldsBytes(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				this.state.Sink.SetSslCertificate(new CertificateRecord(storeType, store, password, (encoded != null) ? ((byte[])SinkBase.CloneObject<Array>(encoded, 914, '\u039F')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreMixed(int storeType, byte[] storeData, string password, string subject)
		{
			try
			{
				this.state.Sink.SetSslCertificate(new CertificateRecord(storeType, (storeData != null) ? ((byte[])SinkBase.CloneObject<Array>(storeData, 680, '\u02A5')) : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreMixedBytes(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			try
			{
				this.state.Sink.SetSslCertificate(new CertificateRecord(storeType, (storeData != null) ? ((byte[])SinkBase.CloneObject<Array>(storeData, 237, '\u00E0')) : null, password, (encoded != null) ? ((byte[])SinkBase.CloneObject<Array>(encoded, 360, '\u0165')) : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryText()
		{
			// The Entry members mirror the current-message members one for one. They fetch
			// GetSslCertificate on each call in place of GetCurrentMessage.
			return this.state.Sink.GetSslCertificate().GetValidFromText();
		}

		public byte[] ReadEntryBytes()
		{
			return this.state.Sink.GetSslCertificate().GetExportData();
		}

		public void WriteEntryBytes(byte[] data)
		{
			try
			{
				// The same null guard as elsewhere: only a non-null array goes to CloneObject
				// before LoadFromData.
				this.state.Sink.GetSslCertificate().LoadFromData((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 8, '\u0005')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteEntryRange(byte[] data, int offset, int length)
		{
			try
			{
				this.state.Sink.GetSslCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteEntryText(string value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryValue()
		{
			return this.state.Sink.GetSslCertificate().GetValidToText();
		}

		public string ReadEntryAlias()
		{
			return this.state.Sink.GetSslCertificate().GetEnhancedKeyUsage();
		}

		public void WriteEntryName(string value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryChars()
		{
			return this.state.Sink.GetSslCertificate().GetSshPublicKey();
		}

		public string ReadEntryDelimited()
		{
			return this.state.Sink.GetSslCertificate().GetSerialNumber();
		}

		public string ReadEntrySequence()
		{
			return this.state.Sink.GetSslCertificate().GetTextData();
		}

		public bool EntryFlag()
		{
			return this.state.Sink.GetSslCertificate().HasPrivateKey();
		}

		public string ReadEntryKey()
		{
			return this.state.Sink.GetSslCertificate().GetKeyContainer();
		}

		public string ReadEntrySeries()
		{
			return this.state.Sink.GetSslCertificate().GetCharData();
		}

		public string ReadEntryIdentifier()
		{
			return this.state.Sink.GetSslCertificate().GetKeyAlgorithmName();
		}

		public void WriteEntryKey(string value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadEntryNumber()
		{
			return this.state.Sink.GetSslCertificate().GetVersion();
		}

		public string ReadEntryToken()
		{
			return this.state.Sink.GetSslCertificate().GetFriendlyName();
		}

		public string ReadEntryCode()
		{
			return this.state.Sink.GetSslCertificate().GetSubjectSummary();
		}

		public byte[] ReadEntryArray()
		{
			return this.state.Sink.GetSslCertificate().GetStoreBytes();
		}

		public void WriteEntryArray(byte[] data)
		{
			try
			{
				// WriteEntryArray, WriteEntryRangeData and WriteEntryLiteral all end in
				// SetStoreData on the SSL record, and ReadEntryArray reads it back.
				this.state.Sink.GetSslCertificate().SetStoreData((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 836, '\u0349')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteEntryRangeData(byte[] data, int offset, int length)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteEntryLiteral(string value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryHandle()
		{
			return this.state.Sink.GetSslCertificate().GetDotNetLabelText();
		}

		public void WriteEntryHandle(string value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadEntryType()
		{
			return this.state.Sink.GetSslCertificate().GetStoreType();
		}

		public string EntryTypeName()
		{
			try
			{
				// The code is read inside the try, so a failure while reading it is wrapped along
				// with the bad-code throw. The names are identical to StoreTypeName's for each
				// code from 0 to 17.
				int storeType = this.ReadEntryType();
				switch (storeType)
				{
				case 0:
					return "USER";

				case 1:
					return "MACHINE";

				case 2:
					return "PFXFILE";

				case 3:
					return "PFXBLOB";

				case 4:
					return "JKSFILE";

				case 5:
					return "JKSBLOB";

				case 6:
					return "PEMKEY_FILE";

				case 7:
					return "PEMKEY_BLOB";

				case 8:
					return "PUBLIC_KEY_FILE";

				case 9:
					return "PUBLIC_KEY_BLOB";

				case 10:
					return "SSHPUBLIC_KEY_BLOB";

				case 11:
					return "P7BFILE";

				case 12:
					return "P7BBLOB";

				case 13:
					return "SSHPUBLIC_KEY_FILE";

				case 14:
					return "PPKFILE";

				case 15:
					return "PPKBLOB";

				case 16:
					return "XMLFILE";

				case 17:
					return "XMLBLOB";

				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)storeType, "' is invalid.", 1007, 911));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteEntryType(int value)
		{
			try
			{
				// Accepts any int; only ParseEntryType limits the value to codes 0 to 17.
				this.state.Sink.GetSslCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ParseEntryType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// As in ParseStoreType, matching uses the trimmed text, while the final error
				// message quotes the value as given.
				string name = EnumParser.TrimText<string>(value, 896, 905);
				if (name != null)
				{
					// A separate static field from ParseStoreType's, built the same way on first
					// use. Its 18 entries must stay identical to EntryTypeName's table for a round
					// trip through name and code to hold.
					if (LookupTables.LookupTable108 == null)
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
						LookupTables.LookupTable108 = table;
					}
					int num;
					// For example, "XMLBLOB" yields 17 and calls WriteEntryType(17). Since only 0
					// to 17 are stored, every found name returns from inside the switch.
					if (LookupTables.LookupTable108.TryGetValue(name, out num))
					{
						switch (num)
						{
						case 0:
							this.WriteEntryType(0);
							return;

						case 1:
							this.WriteEntryType(1);
							return;

						case 2:
							this.WriteEntryType(2);
							return;

						case 3:
							this.WriteEntryType(3);
							return;

						case 4:
							this.WriteEntryType(4);
							return;

						case 5:
							this.WriteEntryType(5);
							return;

						case 6:
							this.WriteEntryType(6);
							return;

						case 7:
							this.WriteEntryType(7);
							return;

						case 8:
							this.WriteEntryType(8);
							return;

						case 9:
							this.WriteEntryType(9);
							return;

						case 10:
							this.WriteEntryType(10);
							return;

						case 11:
							this.WriteEntryType(11);
							return;

						case 12:
							this.WriteEntryType(12);
							return;

						case 13:
							this.WriteEntryType(13);
							return;

						case 14:
							this.WriteEntryType(14);
							return;

						case 15:
							this.WriteEntryType(15);
							return;

						case 16:
							this.WriteEntryType(16);
							return;

						case 17:
							this.WriteEntryType(17);
							return;
						}
					}
				}
				// Reached on an unknown name or a null trim result, and wrapped by the catch
				// below.
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0332', '\u0339'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryPath()
		{
			return this.state.Sink.GetSslCertificate().GetSubjectName();
		}

		public void WriteEntryPath(string value)
		{
			try
			{
				// Loads the SSL record by subject name. ReadEntryPath reads the subject back
				// through GetSubjectName.
				this.state.Sink.GetSslCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryTag()
		{
			return this.state.Sink.GetSslCertificate().GetSubjectAltNameText();
		}

		public string ReadEntryMarker()
		{
			return this.state.Sink.GetSslCertificate().GetThumbprintText();
		}

		public string ReadEntryStatus()
		{
			return this.state.Sink.GetSslCertificate().GetIssuerText();
		}

		public string ReadEntryLabel()
		{
			return this.state.Sink.GetSslCertificate().GetKeyUsageText();
		}

		public void WriteEntryLabel(string value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadEntryCount()
		{
			return this.state.Sink.GetSslCertificate().GetKeyUsageFlags();
		}

		public void WriteEntryCount(int value)
		{
			try
			{
				this.state.Sink.GetSslCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadEntryMode()
		{
			return this.state.Sink.GetSslCertificate().GetPrivateKeyName();
		}

		public void ResetListItem(int index)
		{
			// The uncast Sink.GetAttachments() gives the ArrayList of records. ResetListItem,
			// ClearList, the Add methods and ListCount have no try block, so every exception they
			// raise reaches the caller unchanged.
			BusException.RemoveItemAt<ArrayList>(this.state.Sink.GetAttachments(), index, '\u00E9', '\u00AF');
		}

		public void ClearList()
		{
			ListClearer.ClearList<ArrayList>(this.state.Sink.GetAttachments(), '\u00AD', '\u00FE');
		}

		public void AddEmptyListItem()
		{
			// The Add methods append either through SessionHandler.CollectState or through
			// ArrayList.Add directly. In every case the item is a new CertificateRecord, and the
			// (CertificateRecord) casts in the List readers rely on that.
			SessionHandler.CollectState<ArrayList, object>(this.state.Sink.GetAttachments(), new CertificateRecord(), 1022, 923);
		}

		public void AddListText(string subject)
		{
			SessionHandler.CollectState<ArrayList, object>(this.state.Sink.GetAttachments(), new CertificateRecord(subject), 597, 560);
		}

		public void AddListBytes(byte[] data)
		{
			this.state.Sink.GetAttachments().Add(new CertificateRecord((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 868, '\u0369')) : null));
		}

		public void AddListFields(int storeType, string store, string password, string subject)
		{
			SessionHandler.CollectState<ArrayList, object>(this.state.Sink.GetAttachments(), new CertificateRecord(storeType, store, password, subject), 142, 235);
		}

		public void AddListFieldsBytes(int storeType, string store, string password, byte[] encoded)
		{
			this.state.Sink.GetAttachments().Add(new CertificateRecord(storeType, store, password, (encoded != null) ? ((byte[])SinkBase.CloneObject<Array>(encoded, 968, '\u03C5')) : null));
		}

		public void AddListMixed(int storeType, byte[] storeData, string password, string subject)
		{
			this.state.Sink.GetAttachments().Add(new CertificateRecord(storeType, (storeData != null) ? ((byte[])SinkBase.CloneObject<Array>(storeData, 106, 'g')) : null, password, subject));
		}

		public void AddListMixedBytes(int storeType, byte[] storeData, string password, byte[] encoded)
		{
			this.state.Sink.GetAttachments().Add(new CertificateRecord(storeType, (storeData != null) ? ((byte[])SinkBase.CloneObject<Array>(storeData, 7, '\n')) : null, password, (encoded != null) ? ((byte[])SinkBase.CloneObject<Array>(encoded, 590, '\u0243')) : null));
		}

		public int ListCount()
		{
			// The count comes from Pop3Connection.CountItems on the same ArrayList, so it covers
			// records added by every Add method here.
			return Pop3Connection.CountItems<ArrayList>(this.state.Sink.GetAttachments(), 841, '\u0305');
		}

		public string ReadListText(int index)
		{
			// Items are fetched through ListItemGetter.GetItem by index and cast to
			// CertificateRecord. An item of another type throws InvalidCastException. This class
			// does no bounds check of its own.
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02A2', 659)).GetValidFromText();
		}

		public byte[] ReadListBytes(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u01C5', 500)).GetExportData();
		}

		public string ReadListChars(int index)
		{
			try
			{
				// Turns the record's export bytes into text through CodecHelper.GetString. The
				// second argument comes from the SessionBase view of the session, so the cast
				// selects that class's GetSigningCertificate.
				return CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0238', 521)).GetExportData(), ((SessionBase)this.state.Sink).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteListBytes(int index, byte[] data)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0144', 373)).LoadFromData((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 645, '\u0288')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteListRange(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u00D8', 233)).LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteListText(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0153', 354)).LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadListValue(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0309', 824)).GetValidToText();
		}

		public string ReadListAlias(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0313', 802)).GetEnhancedKeyUsage();
		}

		public void WriteListAlias(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u036E', 863)).SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadListSource(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '#', 18)).GetSshPublicKey();
		}

		public string ReadListDelimited(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0166', 343)).GetSerialNumber();
		}

		public string ReadListSequence(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02B2', 643)).GetTextData();
		}

		public bool ReadListFlag(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0097', 166)).HasPrivateKey();
		}

		public string ReadListKey(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0004', 53)).GetKeyContainer();
		}

		public string ReadListIdentifier(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u01BD', 396)).GetCharData();
		}

		public string ReadListComparable(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0390', 929)).GetKeyAlgorithmName();
		}

		public void WriteListKey(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02E8', 729)).SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadListNumber(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u03A7', 918)).GetVersion();
		}

		public string ReadListToken(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02B8', 649)).GetFriendlyName();
		}

		public string ReadListCode(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0187', 438)).GetSubjectSummary();
		}

		public byte[] ReadListArray(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u03B9', 904)).GetStoreBytes();
		}

		public string ReadListTextSpan(int index)
		{
			try
			{
				// Does the same as ReadListChars but decodes the store bytes from GetStoreBytes in
				// place of the export data.
				return CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u01D6', 487)).GetStoreBytes(), ((SessionBase)this.state.Sink).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteListArray(int index, byte[] data)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0295', 676)).SetStoreData((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 39, '*')) : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteListRangeData(int index, byte[] data, int offset, int length)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '}', 76)).SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void WriteListLiteral(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u03DB', 1002)).SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadListHandle(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u023D', 524)).GetDotNetLabelText();
		}

		public void WriteListHandle(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0178', 329)).SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadListType(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02C6', 759)).GetStoreType();
		}

		public void WriteListType(int index, int value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u00F7', 198)).SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadListPath(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u03DD', 1004)).GetSubjectName();
		}

		public void WriteListPath(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u013C', 269)).LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadListTag(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02D0', 737)).GetSubjectAltNameText();
		}

		public string ReadListMarker(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u038C', 957)).GetThumbprintText();
		}

		public string ReadListStatus(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u01CC', 509)).GetIssuerText();
		}

		public string ReadListLabel(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, 'p', 65)).GetKeyUsageText();
		}

		public void WriteListLabel(int index, string value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u03A8', 921)).SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int ReadListCapacity(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u02E2', 723)).GetKeyUsageFlags();
		}

		public void WriteListCapacity(int index, int value)
		{
			try
			{
				((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u0330', 769)).SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ReadListMode(int index)
		{
			return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.state.Sink.GetAttachments(), index, '\u01F1', 448)).GetPrivateKeyName();
		}

		public bool StoreFlag()
		{
			// StoreFlag reads ListenLoop's result, while SetStoreFlag writes through SetConnected;
			// the two do not share one named member.
			return this.state.Sink.ListenLoop();
		}

		public void SetStoreFlag(bool value)
		{
			try
			{
				this.state.Sink.SetConnected(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ResolveStoreName(string name)
		{
			try
			{
				// Returns the session's configuration answer for the given name. Unlike most
				// getters, it is wrapped because GetConfigValue can raise ConnectionException.
				return this.state.Sink.GetConfigValue(name);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void RemoveStoreEntry(string connectionId)
		{
			try
			{
				// RemoveStoreEntry closes the connection with this id through CloseConnection,
				// while DeleteStoreEntry calls ResetChannel with an id of the same form.
				this.state.Sink.CloseConnection(connectionId);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ClearStoreLocks()
		{
			try
			{
				// Calls the session's Abort with no arguments, so it acts on the session as a
				// whole rather than on one connection id.
				this.state.Sink.Abort();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddStoreItem(string connectionId, string fileName, string virtualFileName, int format)
		{
			try
			{
				// Forwards the connection id, the local file name, the virtual file name and the
				// format code in that order to SendEncryptedFile.
				this.state.Sink.SendEncryptedFile(connectionId, fileName, virtualFileName, format);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ListStoreEntries()
		{
			try
			{
				// Calls PersistState on the session; nothing is listed or returned.
				this.state.Sink.PersistState();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetStoreValue(string value)
		{
			try
			{
				((ConnectionHost)this.state.Sink).SetResponseText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void DeleteStoreEntry(string connectionId)
		{
			try
			{
				this.state.Sink.ResetChannel(connectionId);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void FlushStore()
		{
			try
			{
				// Calls the session's Initialize and nothing else; the settings written through
				// the setters above are not reapplied here.
				this.state.Sink.Initialize();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ImportRecord(string connectionId, string text1, string text2, string text3, string text4, string text5, int code, string text6, string text7, string text8)
		{
			try
			{
				// All ten arguments reach SetChannelState unchanged and in the same order; the int
				// code sits sixth among the texts.
				this.state.Sink.SetChannelState(connectionId, text1, text2, text3, text4, text5, code, text6, text7, text8);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void RegisterStoreEntry(string connectionId, string command, string text1, string text2)
		{
			try
			{
				this.state.Sink.SendChannelCommand(connectionId, command, text1, text2);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void CommitStore()
		{
			try
			{
				// The result of GetSigningCertificate is discarded, so this method's only effects
				// are those of the call itself and a wrapped ConnectionException.
				this.state.Sink.GetSigningCertificate();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Each Notify method is virtual, so a subclass can override the forwarding, and each drops
		/// its event when no handler is set. Arrays are passed by reference, so anything the
		/// handler writes into them reaches the session after the call.
		/// </summary>
		public virtual void NotifyKeyCreated(string connectionId, string text1, string text2, int code, int[] codes, bool[] flags, int[] values, string[] texts)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnDataBlock(connectionId, text1, text2, code, codes, flags, values, texts);
			}
		}

		/// <summary>
		/// Forwards to OnRecordUpdate. The flags, accept, codes and results arrays are the same
		/// objects the session passed in, so any answers the handler writes into them reach the
		/// session after the call.
		/// </summary>
		public virtual void NotifyKeyImported(string connectionId, string text1, string text2, string text3, string text4, bool[] flags, string[] texts, bool[] accept, int[] codes, string[] results)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnRecordUpdate(connectionId, text1, text2, text3, text4, flags, texts, accept, codes, results);
			}
		}

		public virtual void NotifyKeyRenamed(string connectionId, string text, int code)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnStatusChanged(connectionId, text, code);
			}
		}

		/// <summary>
		/// The method names do not match their targets: NotifyEntryUpdated goes to OnWarning,
		/// NotifyEntryRemoved goes to OnError, and NotifyEntryPurged goes to OnClosed.
		/// </summary>
		public virtual void NotifyEntryUpdated(string connectionId, int code, string description)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnWarning(connectionId, code, description);
			}
		}

		public virtual void NotifyFlagsChanged(string connectionId, int code, bool[] accept)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnFlagsReceived(connectionId, code, accept);
			}
		}

		public virtual void NotifyLabelChanged(string connectionId, int code, string message)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnMessage(connectionId, code, message);
			}
		}

		public virtual void NotifyRecordWritten(string connectionId, string text1, string text2, string text3, string text4, string text5, string text6, int code, string text7, string[] texts, string text8, int value)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnSessionOpened(connectionId, text1, text2, text3, text4, text5, text6, code, text7, texts, text8, value);
			}
		}

		public virtual void NotifyRecordCopied(string connectionId, int code, string text1, string text2, string text3, string text4, long size, string text5, bool[] accept)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnTransferProgress(connectionId, code, text1, text2, text3, text4, size, text5, accept);
			}
		}

		public virtual void NotifyEntryRemoved(string connectionId, int code, string description)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnError(connectionId, code, description);
			}
		}

		/// <summary>
		/// Forwards the direction, the buffer and a separate length. The handler gets the whole
		/// array and must honour the length itself.
		/// </summary>
		public virtual void NotifyBlobStored(string connectionId, int direction, byte[] data, int length, string text)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnBinaryChunk(connectionId, direction, data, length, text);
			}
		}

		public virtual void NotifyEntryPurged(string connectionId)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnClosed(connectionId);
			}
		}

		public virtual void NotifyPermissionsSet(string connectionId, byte[] data, string text1, string text2, string text3, bool[] accept)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnFileReceived(connectionId, data, text1, text2, text3, accept);
			}
		}

		/// <summary>
		/// The only event without a connection id: just a name and a value reach OnAttributeSet.
		/// </summary>
		public virtual void NotifyAliasSet(string name, string value)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnAttributeSet(name, value);
			}
		}

		public virtual void NotifyTagsAssigned(string connectionId, int code, string[] texts, string text1, string text2, string text3, string text4)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnListReceived(connectionId, code, texts, text1, text2, text3, text4);
			}
		}

		public virtual void NotifyRecordArchived(string connectionId, int code, string text1, string text2, string text3, string text4, long size, byte[] data)
		{
			if (this.state.Filter != null)
			{
				this.state.Filter.OnPayloadReceived(connectionId, code, text1, text2, text3, text4, size, data);
			}
		}

		/// <summary>
		/// A plain holder of ten string fields and three bool fields with no behaviour. A new
		/// instance starts with null strings and false flags, and no member in this class reads or
		/// writes it.
		/// </summary>
		internal sealed class ConnectionSettings
		{
			internal string Host;

			internal string UserName;

			internal string Password;

			internal string Domain;

			internal string Title;

			internal string Path;

			internal string Label;

			internal string Alias;

			internal string Token;

			internal string Location;

			internal bool IsReadOnly;

			internal bool IsHidden;

			internal bool IsSecure;

			internal ConnectionSettings()
			{
			}
		}
	}
}
