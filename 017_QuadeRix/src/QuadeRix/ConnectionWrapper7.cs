using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{

	/// <summary>
	/// Wraps a file request sender and forwards its events to a listener.
	/// </summary>
	internal class ConnectionWrapper7 : IFileRequestListener, IClientSession, IDisposable
	{
		internal sealed class ConnectionHolder {
			internal CalDavConnection target;
		}
		public const int ModeNone = 0;
		public const int ModeDefault = 1;
		public const int ZeroValue = 0;
		public const int OneValue = 1;
		public const int TwoValue = 2;
		public const int ThreeValue = 3;

		// Fields
		private IBufferWriter _listener;
		private FileRequestSender _connection;

		/// <summary>
		/// Without a listener the events are still received but dropped. A listener can be attached
		/// later with SetListener.
		/// </summary>
		public ConnectionWrapper7() : this((IBufferWriter)null)
		{
		}

		/// <summary>
		/// The listener may be null. Every event method checks it before forwarding.
		/// </summary>
		public ConnectionWrapper7(IBufferWriter listener)
		{
			_connection = null;
			_listener = listener;
			try
			{
				// The sender is given this object twice, so the event methods below receive its
				// callbacks. The setters that follow put each option into a known starting state
				// before any caller changes it.
				_connection = new FileRequestSender(this, this);
				_connection.SetSubject("1.0");
				_connection.StringToString("");
				_connection.EnsureParentDirectory("");
				_connection.SetDebug(true);
				_connection.SetHostName("");
				_connection.SetPassword("");
				_connection.WriteString("");
				_connection.SetRequestData(new byte[0]);
				_connection.SetRequestHeadersText("");
				// Chain mode starts at 3, which GetChainModeName reports as "NONE". A new wrapper
				// therefore signs without a chain until SetChainMode or SetChainModeFromName
				// changes it.
				_connection.SetBufferSize(3);
				_connection.SetResponseText("");
			}
			catch (ConnectionException) { }
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		public void Dispose()
		{
			// After the first call _connection is null, so Dispose can be called again and does
			// nothing. Any other member used after Dispose throws a NullReferenceException, not a
			// wrapped error.
			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}

		/// <summary>
		/// Sets the listener that receives the events.
		/// </summary>
		public void SetListener(IBufferWriter listener)
		{
			// Replacing the listener takes effect with the next event, and null silences all
			// forwarding. No lock is taken, so a change made while the sender raises events on
			// another thread may or may not be seen by an event already in progress.
			_listener = listener;
		}

		public string GetStringValue()
		{
			return (string)_connection.GetMessageText();
		}

		public string GetEnumerableValue()
		{
			return _connection.GetSender() as string;
		}

		public string GetConvertibleValue()
		{
			return _connection.GetSignatureAlgorithm() as string;
		}

		public string GetPrimaryText()
		{
			return (string)_connection.GetSigningCertificate();
		}

		public void SetPrimaryText(string value)
		{
			try { _connection.SetSubject(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#region Items

		public int GetItemCount()
		{
			// This counts the parts in the list returned by UT(). The index-based item members
			// below read the same list, so a valid index runs from 0 to this count minus 1.
			return Pop3Connection.CountItems<ArrayList>(_connection.GetAttachmentParts(), 430, '\u01E2');
		}

		public string GetItemText(int index)
		{
			// The list element is cast to EdiDocument. An element of another type throws
			// InvalidCastException, which is not wrapped, because only ConnectionException is
			// caught.
			return (string)((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u014A', 379)).GetContentType();
		}

		public void SetItemText(int index, string value)
		{
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u01FF', 462)).SetContentType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public byte[] GetItemBytes(int index)
		{
			return ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u00BC', 141)).GetBytes() as byte[];
		}

		public string GetItemHashedText(int index)
		{
			try
			{
				// The part's bytes are turned into text together with the session's signing
				// certificate, so the result depends on which certificate is loaded at the time of
				// the call.
				return (string)CodecHelper.GetString(((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '[', 106)).GetBytes(), ((SessionBase)_connection).GetSigningCertificate());
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetItemBytes(int index, byte[] value)
		{
			// A null value is passed through as null. Any other array is cloned first, so a caller
			// who reuses or changes its buffer after this call does not change the stored part.
			// Every byte[] setter in this class that calls CloneObject follows the same rule.
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u03CD', 1020)).SetBytes(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 873, '\u0364') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetItemBytesRange(int index, byte[] data, int offset, int length)
		{
			// Only the bytes from offset to offset + length are stored. For example, offset 4 and
			// length 10 on a 20-byte array store bytes 4 to 13. Range checks are left to
			// SliceBytes.
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u0345', 884)).SetBytes(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetItemTextEncoded(int index, string value)
		{
			// The string is turned into bytes by EncodeDefault before it is stored, so reading it
			// back with GetItemBytes gives the encoded bytes, not the text.
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u03DE', 1007)).SetBytes(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetItemConvertible(int index)
		{
			return (string)((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u02F8', 713)).GetFileName();
		}

		public void SetItemFormatted(int index, string value)
		{
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u0199', 424)).SetFileName(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetItemObjectText(int index)
		{
			return ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u00AA', 155)).GetHeadersText() as string;
		}

		public void SetItemValue(int index, string value)
		{
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u01DE', 495)).SetHeadersFromText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public Stream GetItemStream(int index)
		{
			return (Stream)((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u0230', 513)).GetContentId();
		}

		public void SetItemStream(int index, Stream stream)
		{
			// The stream must be a StreamWrapper. Any other Stream fails the cast with
			// InvalidCastException, which the catch below does not turn into
			// MelmeTroErrorException. A null stream passes the cast as null.
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u016F', 350)).SetFile((StreamWrapper)stream); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetItemObject(int index)
		{
			return (string)((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u0164', 341)).GetFrameworkLabel();
		}

		public void SetItemName(int index, string value)
		{
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u017D', 332)).SetName(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public Stream GetItemRawStream(int index)
		{
			return (Stream)((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u028C', 701)).TryGetFile();
		}

		public void SetItemRawStream(int index, Stream stream)
		{
			// The same cast rule applies here: only a StreamWrapper, or null, gets past the cast.
			try { ((EdiDocument)ListItemGetter.x<ArrayList>(_connection.GetAttachmentParts(), index, '\u026A', 603)).AddFile((StreamWrapper)stream); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#endregion

		#region Default certificate

		public void ResetDefaultOptions()
		{
			// This stores a new empty CertificateRecord, which replaces the default certificate
			// that was set before.
			try { _connection.SetCertificate(new CertificateRecord()); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetDefaultOptions(string value)
		{
			try { _connection.SetCertificate(new CertificateRecord(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetDefaultBytes(byte[] data)
		{
			try { _connection.SetCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 180, '\u00B9') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		/// <summary>
		/// storeType takes the codes listed in GetPrimaryKindName (0 = USER through 17 = XMLBLOB).
		/// Whether store and subject are read as a path, a store name or a subject depends on that
		/// code.
		/// </summary>
		public void SetDefaultCertificate(int storeType, string store, string password, string subject)
		{
			try { _connection.SetCertificate(new CertificateRecord(storeType, store, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetDefaultCertificate(int storeType, string store, string password, byte[] encoded)
		{
			try { _connection.SetCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 583, '\u024A') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetDefaultCertificate(int storeType, byte[] store, string password, string subject)
		{
			try { _connection.SetCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 866, '\u036F') : null, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetDefaultCertificate(int storeType, byte[] store, string password, byte[] encoded)
		{
			// Both arrays are cloned separately, and either one may be null without affecting the
			// other.
			try { _connection.SetCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 943, '\u03A2') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 295, '\u012A') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#endregion

		#region Primary certificate

		public string GetPrimaryTextObject()
		{
			return (string)_connection.GetAttachments().GetValidFromText();
		}

		public byte[] GetPrimaryBytes()
		{
			return (byte[])_connection.GetAttachments().GetExportData();
		}

		public void SetPrimaryBytes(byte[] data)
		{
			try { _connection.GetAttachments().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 155, '\u0096') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPrimaryBytesRange(byte[] data, int offset, int length)
		{
			try { _connection.GetAttachments().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPrimaryTextValue(string value)
		{
			try { _connection.GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPrimaryClone()
		{
			return _connection.GetAttachments().GetValidToText() as string;
		}

		public string GetPrimaryCopy()
		{
			return (string)_connection.GetAttachments().GetEnhancedKeyUsage();
		}

		public void SetPrimaryName(string value)
		{
			try { _connection.GetAttachments().SetEnhancedKeyUsage(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPrimaryLabel()
		{
			return (string)_connection.GetAttachments().GetSshPublicKey();
		}

		public string GetPrimaryChars()
		{
			return _connection.GetAttachments().GetSerialNumber() as string;
		}

		public string GetPrimaryObjectText()
		{
			return (string)_connection.GetAttachments().GetTextData();
		}

		public bool GetPrimaryFlag()
		{
			return _connection.GetAttachments().HasPrivateKey();
		}

		public string GetPrimaryKeyContainer()
		{
			return _connection.GetAttachments().GetKeyContainer() as string;
		}

		public string GetPrimaryCharData()
		{
			return _connection.GetAttachments().GetCharData() as string;
		}

		public string GetPrimaryKeyAlgorithm()
		{
			return (string)_connection.GetAttachments().GetKeyAlgorithmName();
		}

		public void SetPrimaryKeyAlgorithm(string value)
		{
			try { _connection.GetAttachments().SetKeyAlgorithm(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetPrimaryCount()
		{
			return _connection.GetAttachments().GetVersion();
		}

		public string GetPrimaryFriendlyName()
		{
			return (string)_connection.GetAttachments().GetFriendlyName();
		}

		public string GetPrimarySubjectSummary()
		{
			return (string)_connection.GetAttachments().GetSubjectSummary();
		}

		public byte[] GetPrimaryStoreBytes()
		{
			return _connection.GetAttachments().GetStoreBytes() as byte[];
		}

		public void SetPrimaryStoreData(byte[] data)
		{
			try { _connection.GetAttachments().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 299, '\u0126') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPrimaryStoreDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetAttachments().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPrimaryStoreDataText(string value)
		{
			try { _connection.GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPrimaryStorePath()
		{
			return _connection.GetAttachments().GetDotNetLabelText() as string;
		}

		public void SetPrimaryStorePath(string value)
		{
			try { _connection.GetAttachments().SetStorePath(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetPrimaryKind()
		{
			return _connection.GetAttachments().GetStoreType();
		}

		public string GetPrimaryKindName()
		{
			try
			{
				// Codes 0 to 17 map one-to-one to the names that SetPrimaryKindName accepts, so
				// converting a name to a code and back gives the same name. Any other code is
				// reported as invalid instead of being returned as a number.
				int val = GetPrimaryKind();
				switch (val)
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
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 724, 692));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPrimaryKind(int value)
		{
			try { _connection.GetAttachments().SetStoreType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPrimaryKindName(string value)
		{
			try
			{
				// A null name is rejected before the lookup, because TryGetValue on a Dictionary
				// throws ArgumentNullException for a null key, and that exception would escape
				// unwrapped.
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The lookup uses the trimmed text, but the error message below quotes the value
				// exactly as the caller gave it.
				string s = EnumParser.TrimText<string>(value, 578, 587);
				if (s != null)
				{
					// The table is built on first use and then shared through the static
					// LookupTables holder. Two threads may both see null and each build a table.
					// The last one stored wins, and both tables hold the same 18 entries.
					if (LookupTables.LookupTable068 == null)
					{
						// The dictionary uses the default ordinal comparer, so matching is
						// case-sensitive. For example, "user" is not found unless TrimText changes
						// the case first.
						Dictionary<string, int> dict = new Dictionary<string, int>(18);
						dict.Add("USER", 0);
						dict.Add("MACHINE", 1);
						dict.Add("PFXFILE", 2);
						dict.Add("PFXBLOB", 3);
						dict.Add("JKSFILE", 4);
						dict.Add("JKSBLOB", 5);
						dict.Add("PEMKEY_FILE", 6);
						dict.Add("PEMKEY_BLOB", 7);
						dict.Add("PUBLIC_KEY_FILE", 8);
						dict.Add("PUBLIC_KEY_BLOB", 9);
						dict.Add("SSHPUBLIC_KEY_BLOB", 10);
						dict.Add("P7BFILE", 11);
						dict.Add("P7BBLOB", 12);
						dict.Add("SSHPUBLIC_KEY_FILE", 13);
						dict.Add("PPKFILE", 14);
						dict.Add("PPKBLOB", 15);
						dict.Add("XMLFILE", 16);
						dict.Add("XMLBLOB", 17);
						LookupTables.LookupTable068 = dict;
					}
					int res;
					if (LookupTables.LookupTable068.TryGetValue(s, out res))
					{
						// The code goes through SetPrimaryKind, so setting by name and setting by
						// number reach the store type the same way.
						SetPrimaryKind(res);
						return;
					}
				}
				// Reached both when the trimmed text is null and when it is not in the table.
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '.', '%'));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPrimarySubject()
		{
			return (string)_connection.GetAttachments().GetSubjectName();
		}

		public void SetPrimarySubject(string value)
		{
			try { _connection.GetAttachments().LoadBySubject(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPrimarySubjectAltName()
		{
			return _connection.GetAttachments().GetSubjectAltNameText() as string;
		}

		public string GetPrimaryThumbprint()
		{
			return _connection.GetAttachments().GetThumbprintText() as string;
		}

		public string GetPrimaryIssuer()
		{
			return (string)_connection.GetAttachments().GetIssuerText();
		}

		public string GetPrimaryKeyUsage()
		{
			return (string)_connection.GetAttachments().GetKeyUsageText();
		}

		public void SetPrimaryKeyUsage(string value)
		{
			try { _connection.GetAttachments().SetKeyUsageText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetPrimaryKeyUsageFlags()
		{
			return _connection.GetAttachments().GetKeyUsageFlags();
		}

		public void SetPrimaryKeyUsageFlags(int value)
		{
			try { _connection.GetAttachments().SetKeyUsageFlags(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPrimaryPrivateKeyName()
		{
			return _connection.GetAttachments().GetPrivateKeyName() as string;
		}

		#endregion

		#region Compression

		public int GetCompressionKind()
		{
			// Only 0 (NONE) and 1 (ZLIB) can be named by GetCompressionKindName. Any other value
			// makes that method throw.
			return _connection.GenerateKeyParameters();
		}

		public string GetCompressionKindName()
		{
			try
			{
				int val = GetCompressionKind();
				switch (val)
				{
				case 0: return "NONE";
				case 1: return "ZLIB";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 621, 525));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public bool GetUseCompression()
		{
			// GetUseCompression and SetUseCompression read and write the sender's connected/secure
			// flag through IsConnected and SetSecure.
			return _connection.IsConnected();
		}

		public void SetUseCompression(bool value)
		{
			try { _connection.SetSecure(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#endregion

		#region Part

		public byte[] GetPartData()
		{
			// The sender is cast to As2Receiver for every member in this region. If the runtime
			// type is not an As2Receiver, the cast throws InvalidCastException, which is not
			// wrapped.
			return (byte[])((As2Receiver)_connection).GetSignatureAlgorithm().GetData();
		}

		public void SetPartData(byte[] data)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 137, '\u0084') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPartDataRange(byte[] data, int offset, int length)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetPartDataText(string value)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPartValue()
		{
			return (string)((As2Receiver)_connection).GetSignatureAlgorithm().GetFrameworkLabel();
		}

		public void SetPartValue(string value)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().ParseMimeType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPartType()
		{
			return (string)((As2Receiver)_connection).GetSignatureAlgorithm().GetDotNetLabelText();
		}

		public void SetPartType(string value)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetName(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public Stream GetPartStream()
		{
			return (Stream)((As2Receiver)_connection).GetSignatureAlgorithm().GetDocument();
		}

		public void SetPartStream(Stream stream)
		{
			// Only a StreamWrapper, or null, gets past this cast.
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetDocument((StreamWrapper)stream); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetPartName()
		{
			return ((As2Receiver)_connection).GetSignatureAlgorithm().GetLookupText() as string;
		}

		public void SetPartName(string value)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetFileName(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public Stream GetPartOutputStream()
		{
			return (Stream)((As2Receiver)_connection).GetSignatureAlgorithm().GetOsMajorVersion();
		}

		public void SetPartOutputStream(Stream stream)
		{
			try { ((As2Receiver)_connection).GetSignatureAlgorithm().SetAttachment((StreamWrapper)stream); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#endregion

		#region Proxy

		public void ResetProxyOptions()
		{
			// This stores a new FirewallSettings object, which replaces every proxy setting at
			// once: auto-detect, type, host, port and credentials.
			try { _connection.SetCertificate(new FirewallSettings()); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public bool GetProxyFlag()
		{
			return _connection.GetCertificate().GetFrameworkLabel();
		}

		public void SetProxyFlag(bool value)
		{
			try { _connection.GetCertificate().SetAutoDetect(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetProxyKind()
		{
			return _connection.GetCertificate().GetFirewallType();
		}

		public string GetProxyKindName()
		{
			try
			{
				// The codes 0 to 3 here match the names that SetProxyKindFromName accepts, in the
				// same order.
				int val = GetProxyKind();
				switch (val)
				{
				case 0: return "NONE";
				case 1: return "TUNNEL";
				case 2: return "SOCKS4";
				case 3: return "SOCKS5";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 1002, 906));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetProxyKind(int value)
		{
			try { _connection.GetCertificate().SetFirewallType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetProxyKindFromName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The names are compared one at a time with AreEqual, in the order NONE, TUNNEL,
				// SOCKS4, SOCKS5. The first match sets the code and returns.
				string s = EnumParser.TrimText<string>(value, 203, 194);
				if (s != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "NONE", '\u016B', '\u0156'))
					{
						SetProxyKind(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "TUNNEL", '\u0348', '\u0375'))
					{
						SetProxyKind(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "SOCKS4", '\u017B', '\u0146'))
					{
						SetProxyKind(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "SOCKS5", '\u0198', '\u01A5'))
					{
						SetProxyKind(3);
						return;
					}
				}
				// The same message is used when the trimmed text is null and when no name matches.
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetProxyHost()
		{
			return _connection.GetCertificate().GetHost() as string;
		}

		public void SetProxyHost(string value)
		{
			try { _connection.GetCertificate().SetHost(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetProxyUser()
		{
			return (string)_connection.GetCertificate().GetPassword();
		}

		public void SetProxyUser(string value)
		{
			try { _connection.GetCertificate().SetPassword(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetProxyPort()
		{
			return _connection.GetCertificate().GetPort();
		}

		public void SetProxyPort(int value)
		{
			try { _connection.GetCertificate().SetPort(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetProxyPassword()
		{
			return _connection.GetCertificate().GetUser() as string;
		}

		public void SetProxyPassword(string value)
		{
			try { _connection.GetCertificate().SetUser(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetProxyAuthHeader(string value)
		{
			try { _connection.SetLocation(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetProxyAuthValue()
		{
			return _connection.GetRecipient() as string;
		}

		public string GetProxyDescription()
		{
			return _connection.GetRemoteName() as string;
		}

		public void SetProxyDescription(string value)
		{
			try { _connection.SetRemoteName(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetProxyRealm()
		{
			return (string)_connection.GetResponseFileName();
		}

		public void SetProxyRealm(string value)
		{
			try { _connection.StringToString(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetProxyName()
		{
			return (string)((As2Receiver)_connection).GetHashAlgorithm();
		}

		#endregion

		#region Stream options

		public void ResetStreamOptions()
		{
			// This stores a new empty MdnReport, which replaces any receipt set before.
			try { _connection.SetReceipt(new MdnReport()); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetStreamOptions(string name, byte[] data)
		{
			// The name is passed unchanged, and the data is cloned when it is not null.
			try { _connection.SetReceipt(new MdnReport(name, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 772, '\u0309') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public byte[] GetStreamBytes()
		{
			return (byte[])_connection.GetReceipt().GetBytes();
		}

		public string GetStreamText()
		{
			return (string)_connection.GetReceipt().GetContent();
		}

		public string GetStreamTextAlt()
		{
			return _connection.GetReceipt().GetNotification() as string;
		}

		public string GetStreamTitle()
		{
			return (string)_connection.GetReceipt().GetTextBody();
		}

		public string GetStreamLabel()
		{
			return (string)_connection.GetReceipt().GetReceivedMic();
		}

		public string GetStreamSubtitle()
		{
			return _connection.GetReceipt().GetProtocol() as string;
		}

		public string GetStreamMime()
		{
			return (string)_connection.GetMessageId();
		}

		public void SetStreamMime(string value)
		{
			try { _connection.EnsureParentDirectory(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetStreamCharset()
		{
			return _connection.GetReceiptDeliveryOption() as string;
		}

		public bool GetStreamEnabled()
		{
			return _connection.IsDebug();
		}

		public void SetStreamEnabled(bool value)
		{
			try { _connection.SetDebug(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetStreamEncoding()
		{
			return _connection.GetHashAlgorithm() as string;
		}

		public void SetStreamEncoding(string value)
		{
			try { _connection.SetHostName(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetStreamHeader()
		{
			return _connection.GetHostName() as string;
		}

		public void SetStreamHeader(string value)
		{
			try { _connection.SetPassword(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetStreamFooter()
		{
			return _connection.GetBody() as string;
		}

		public void SetStreamFooter(string value)
		{
			try { _connection.WriteString(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetStreamIndex()
		{
			return _connection.GetPort();
		}

		public void SetStreamIndex(int value)
		{
			try { _connection.SetPort(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public byte[] GetStreamPayload()
		{
			return (byte[])_connection.GetRequestData();
		}

		public void SetStreamPayload(byte[] data)
		{
			// Unlike the other byte[] setters, this one passes the caller's array without cloning
			// it. Changes the caller makes to the array afterwards may therefore reach the stored
			// payload.
			try { _connection.SetRequestData(data); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetStreamPayloadRange(byte[] data, int offset, int length)
		{
			try { _connection.SetRequestData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetStreamPayloadText(string value)
		{
			try { _connection.SetRequestData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void RemoveStreamAt(int index)
		{
			// RemoveStreamAt, ClearStreams, AddDefaultStream, AddStream and the indexed stream
			// members all work on the same list returned by Uk(), so indexes shift after a
			// removal.
			BusException.RemoveItemAt<ArrayList>(_connection.GetRequestHeaders(), index, '\u0195', '\u01D3');
		}

		public void ClearStreams()
		{
			ListClearer.ClearList<ArrayList>(_connection.GetRequestHeaders(), '\u03D7', '\u0384');
		}

		public void AddDefaultStream()
		{
			// The new entry is added with no name and no value. It can be filled in later with
			// SetStreamNameAt and SetStreamValueAt.
			SessionHandler.CollectState<ArrayList, object>(_connection.GetRequestHeaders(), new TextAccumulator2(), 990, 955);
		}

		public void AddStream(string name, string value)
		{
			SessionHandler.CollectState<ArrayList, object>(_connection.GetRequestHeaders(), new TextAccumulator2(name, value), 890, 799);
		}

		public int GetStreamTotal()
		{
			// Valid indexes for the indexed stream members run from 0 to this count minus 1.
			return Pop3Connection.CountItems<ArrayList>(_connection.GetRequestHeaders(), 330, '\u0106');
		}

		public string GetStreamNameAt(int index)
		{
			// The list element is cast to TextAccumulator2. An element of another type throws
			// InvalidCastException, which is not wrapped.
			return (string)((TextAccumulator2)ListItemGetter.x<ArrayList>(_connection.GetRequestHeaders(), index, '?', 14)).GetFrameworkLabel();
		}

		public void SetStreamNameAt(int index, string value)
		{
			try { ((TextAccumulator2)ListItemGetter.x<ArrayList>(_connection.GetRequestHeaders(), index, '\u00FE', 207)).SetText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetStreamValueAt(int index)
		{
			return (string)((TextAccumulator2)ListItemGetter.x<ArrayList>(_connection.GetRequestHeaders(), index, '\u01E8', 473)).GetBuffer();
		}

		public void SetStreamValueAt(int index, string value)
		{
			try { ((TextAccumulator2)ListItemGetter.x<ArrayList>(_connection.GetRequestHeaders(), index, '\u0225', 532)).SetBuffer(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetStreamDefault()
		{
			return (string)_connection.GetRequestHeadersText();
		}

		public void SetStreamDefault(string value)
		{
			try { _connection.SetRequestHeadersText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetStreamFlags()
		{
			return _connection.GetProcessingFlags();
		}

		#endregion

		#region Entry certificate

		public void ResetStreamEntry()
		{
			// This replaces the certificate read back through Uc() with an empty record.
			try { _connection.SetSignerCert(new CertificateRecord()); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddStreamEntry(string value)
		{
			try { _connection.SetSignerCert(new CertificateRecord(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddStreamBytes(byte[] data)
		{
			try { _connection.SetSignerCert(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 992, '\u03ED') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddStreamEntry(int storeType, string store, string password, string subject)
		{
			try { _connection.SetSignerCert(new CertificateRecord(storeType, store, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddStreamEntry(int storeType, string store, string password, byte[] encoded)
		{
			try { _connection.SetSignerCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 179, '\u00BE') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddStreamEntry(int storeType, byte[] store, string password, string subject)
		{
			try { _connection.SetSignerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 806, '\u032B') : null, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddStreamEntry(int storeType, byte[] store, string password, byte[] encoded)
		{
			try { _connection.SetSignerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 250, '\u00F7') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 627, '\u027E') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntryValidFrom()
		{
			return (string)_connection.GetSignerCert().GetValidFromText();
		}

		public byte[] GetEntryExportData()
		{
			return (byte[])_connection.GetSignerCert().GetExportData();
		}

		public void SetEntryData(byte[] data)
		{
			try { _connection.GetSignerCert().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 11, '\u0006') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetEntryDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetSignerCert().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetEntryDataText(string value)
		{
			try { _connection.GetSignerCert().LoadFromData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntryValidTo()
		{
			return (string)_connection.GetSignerCert().GetValidToText();
		}

		public string GetEntryEnhancedKeyUsage()
		{
			return (string)_connection.GetSignerCert().GetEnhancedKeyUsage();
		}

		public void SetEntryEnhancedKeyUsage(string value)
		{
			try { _connection.GetSignerCert().SetEnhancedKeyUsage(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntrySshPublicKey()
		{
			return _connection.GetSignerCert().GetSshPublicKey() as string;
		}

		public string GetEntrySerialNumber()
		{
			return _connection.GetSignerCert().GetSerialNumber() as string;
		}

		public string GetEntryTextData()
		{
			return _connection.GetSignerCert().GetTextData() as string;
		}

		public bool GetEntryHasPrivateKey()
		{
			return _connection.GetSignerCert().HasPrivateKey();
		}

		public string GetEntryKeyContainer()
		{
			return (string)_connection.GetSignerCert().GetKeyContainer();
		}

		public string GetEntryCharData()
		{
			return (string)_connection.GetSignerCert().GetCharData();
		}

		public string GetEntryKeyAlgorithm()
		{
			return (string)_connection.GetSignerCert().GetKeyAlgorithmName();
		}

		public void SetEntryKeyAlgorithm(string value)
		{
			try { _connection.GetSignerCert().SetKeyAlgorithm(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetEntryVersion()
		{
			return _connection.GetSignerCert().GetVersion();
		}

		public string GetEntryFriendlyName()
		{
			return _connection.GetSignerCert().GetFriendlyName() as string;
		}

		public string GetEntrySubjectSummary()
		{
			return _connection.GetSignerCert().GetSubjectSummary() as string;
		}

		public byte[] GetEntryStoreBytes()
		{
			return _connection.GetSignerCert().GetStoreBytes() as byte[];
		}

		public void SetEntryStoreData(byte[] data)
		{
			try { _connection.GetSignerCert().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 658, '\u029F') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetEntryStoreDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetSignerCert().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetEntryStoreDataText(string value)
		{
			try { _connection.GetSignerCert().SetStoreData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntryStorePath()
		{
			return _connection.GetSignerCert().GetDotNetLabelText() as string;
		}

		public void SetEntryStorePath(string value)
		{
			try { _connection.GetSignerCert().SetStorePath(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetEntryStoreType()
		{
			return _connection.GetSignerCert().GetStoreType();
		}

		public string GetEntryStoreTypeName()
		{
			try
			{
				// This uses the same 0 to 17 store-type codes as the other certificate slots.
				int val = GetEntryStoreType();
				switch (val)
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
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 20, 116));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetEntryStoreType(int value)
		{
			try { _connection.GetSignerCert().SetStoreType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetEntryStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string s = EnumParser.TrimText<string>(value, 581, 588);
				if (s != null)
				{
					// This slot has its own lazily built table, LookupTable069, with the same
					// contents and the same possible race as the primary slot's table.
					if (LookupTables.LookupTable069 == null)
					{
						Dictionary<string, int> dict = new Dictionary<string, int>(18);
						dict.Add("USER", 0);
						dict.Add("MACHINE", 1);
						dict.Add("PFXFILE", 2);
						dict.Add("PFXBLOB", 3);
						dict.Add("JKSFILE", 4);
						dict.Add("JKSBLOB", 5);
						dict.Add("PEMKEY_FILE", 6);
						dict.Add("PEMKEY_BLOB", 7);
						dict.Add("PUBLIC_KEY_FILE", 8);
						dict.Add("PUBLIC_KEY_BLOB", 9);
						dict.Add("SSHPUBLIC_KEY_BLOB", 10);
						dict.Add("P7BFILE", 11);
						dict.Add("P7BBLOB", 12);
						dict.Add("SSHPUBLIC_KEY_FILE", 13);
						dict.Add("PPKFILE", 14);
						dict.Add("PPKBLOB", 15);
						dict.Add("XMLFILE", 16);
						dict.Add("XMLBLOB", 17);
						LookupTables.LookupTable069 = dict;
					}
					int res;
					if (LookupTables.LookupTable069.TryGetValue(s, out res))
					{
						SetEntryStoreType(res);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u019B', '\u0190'));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntrySubject()
		{
			return (string)_connection.GetSignerCert().GetSubjectName();
		}

		public void SetEntrySubject(string value)
		{
			try { _connection.GetSignerCert().LoadBySubject(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntrySubjectAltName()
		{
			return (string)_connection.GetSignerCert().GetSubjectAltNameText();
		}

		public string GetEntryThumbprint()
		{
			return (string)_connection.GetSignerCert().GetThumbprintText();
		}

		public string GetEntryIssuer()
		{
			return (string)_connection.GetSignerCert().GetIssuerText();
		}

		public string GetEntryKeyUsage()
		{
			return (string)_connection.GetSignerCert().GetKeyUsageText();
		}

		public void SetEntryKeyUsage(string value)
		{
			try { _connection.GetSignerCert().SetKeyUsageText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetEntryKeyUsageFlags()
		{
			return _connection.GetSignerCert().GetKeyUsageFlags();
		}

		public void SetEntryKeyUsageFlags(int value)
		{
			try { _connection.GetSignerCert().SetKeyUsageFlags(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetEntryPrivateKeyName()
		{
			return _connection.GetSignerCert().GetPrivateKeyName() as string;
		}

		#endregion

		#region Channel certificate

		public void ResetChannelCertificate()
		{
			// This replaces the certificate read back through GetStream() with an empty record.
			try { _connection.SetStream(new CertificateRecord()); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelCertificate(string value)
		{
			try { _connection.SetStream(new CertificateRecord(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelCertificateData(byte[] data)
		{
			try { _connection.SetStream(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 216, '\u00D5') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelCertificate(int storeType, string store, string password, string subject)
		{
			try { _connection.SetStream(new CertificateRecord(storeType, store, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelCertificate(int storeType, string store, string password, byte[] encoded)
		{
			try { _connection.SetStream(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 32, '-') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelCertificate(int storeType, byte[] store, string password, string subject)
		{
			try { _connection.SetStream(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 815, '\u0322') : null, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelCertificate(int storeType, byte[] store, string password, byte[] encoded)
		{
			try { _connection.SetStream(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 249, '\u00F4') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 286, '\u0113') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelValidFrom()
		{
			return _connection.GetStream().GetValidFromText() as string;
		}

		public byte[] GetChannelExportData()
		{
			return (byte[])_connection.GetStream().GetExportData();
		}

		public void SetChannelData(byte[] data)
		{
			try { _connection.GetStream().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 790, '\u031B') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetStream().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelDataText(string value)
		{
			try { _connection.GetStream().LoadFromData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelValidTo()
		{
			return _connection.GetStream().GetValidToText() as string;
		}

		public string GetChannelEnhancedKeyUsage()
		{
			return _connection.GetStream().GetEnhancedKeyUsage() as string;
		}

		public void SetChannelEnhancedKeyUsage(string value)
		{
			try { _connection.GetStream().SetEnhancedKeyUsage(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelSshPublicKey()
		{
			return (string)_connection.GetStream().GetSshPublicKey();
		}

		public string GetChannelSerialNumber()
		{
			return _connection.GetStream().GetSerialNumber() as string;
		}

		public string GetChannelTextData()
		{
			return _connection.GetStream().GetTextData() as string;
		}

		public bool GetChannelHasPrivateKey()
		{
			return _connection.GetStream().HasPrivateKey();
		}

		public string GetChannelKeyContainer()
		{
			return (string)_connection.GetStream().GetKeyContainer();
		}

		public string GetChannelCharData()
		{
			return (string)_connection.GetStream().GetCharData();
		}

		public string GetChannelKeyAlgorithm()
		{
			return (string)_connection.GetStream().GetKeyAlgorithmName();
		}

		public void SetChannelKeyAlgorithm(string value)
		{
			try { _connection.GetStream().SetKeyAlgorithm(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetChannelVersion()
		{
			return _connection.GetStream().GetVersion();
		}

		public string GetChannelFriendlyName()
		{
			return (string)_connection.GetStream().GetFriendlyName();
		}

		public string GetChannelSubjectSummary()
		{
			return (string)_connection.GetStream().GetSubjectSummary();
		}

		public byte[] GetChannelStoreBytes()
		{
			return (byte[])_connection.GetStream().GetStoreBytes();
		}

		public void SetChannelStoreData(byte[] data)
		{
			try { _connection.GetStream().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 369, '\u017C') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelStoreDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetStream().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelStoreDataText(string value)
		{
			try { _connection.GetStream().SetStoreData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelStorePath()
		{
			return _connection.GetStream().GetDotNetLabelText() as string;
		}

		public void SetChannelStorePath(string value)
		{
			try { _connection.GetStream().SetStorePath(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetChannelStoreType()
		{
			return _connection.GetStream().GetStoreType();
		}

		public string GetChannelStoreTypeName()
		{
			try
			{
				int val = GetChannelStoreType();
				switch (val)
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
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 622, 526));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelStoreType(int value)
		{
			try { _connection.GetStream().SetStoreType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChannelStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string s = EnumParser.TrimText<string>(value, 423, 430);
				if (s != null)
				{
					// This is the lazily built table for this slot, with the same 18 names and the
					// same possible race on first use.
					if (LookupTables.LookupTable070 == null)
					{
						Dictionary<string, int> dict = new Dictionary<string, int>(18);
						dict.Add("USER", 0);
						dict.Add("MACHINE", 1);
						dict.Add("PFXFILE", 2);
						dict.Add("PFXBLOB", 3);
						dict.Add("JKSFILE", 4);
						dict.Add("JKSBLOB", 5);
						dict.Add("PEMKEY_FILE", 6);
						dict.Add("PEMKEY_BLOB", 7);
						dict.Add("PUBLIC_KEY_FILE", 8);
						dict.Add("PUBLIC_KEY_BLOB", 9);
						dict.Add("SSHPUBLIC_KEY_BLOB", 10);
						dict.Add("P7BFILE", 11);
						dict.Add("P7BBLOB", 12);
						dict.Add("SSHPUBLIC_KEY_FILE", 13);
						dict.Add("PPKFILE", 14);
						dict.Add("PPKBLOB", 15);
						dict.Add("XMLFILE", 16);
						dict.Add("XMLBLOB", 17);
						LookupTables.LookupTable070 = dict;
					}
					int res;
					if (LookupTables.LookupTable070.TryGetValue(s, out res))
					{
						SetChannelStoreType(res);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u03E8', '\u03E3'));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelSubject()
		{
			return _connection.GetStream().GetSubjectName() as string;
		}

		public void SetChannelSubject(string value)
		{
			try { _connection.GetStream().LoadBySubject(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelSubjectAltName()
		{
			return (string)_connection.GetStream().GetSubjectAltNameText();
		}

		public string GetChannelThumbprint()
		{
			return _connection.GetStream().GetThumbprintText() as string;
		}

		public string GetChannelIssuer()
		{
			return _connection.GetStream().GetIssuerText() as string;
		}

		public string GetChannelKeyUsage()
		{
			return _connection.GetStream().GetKeyUsageText() as string;
		}

		public void SetChannelKeyUsage(string value)
		{
			try { _connection.GetStream().SetKeyUsageText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetChannelKeyUsageFlags()
		{
			return _connection.GetStream().GetKeyUsageFlags();
		}

		public void SetChannelKeyUsageFlags(int value)
		{
			try { _connection.GetStream().SetKeyUsageFlags(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetChannelPrivateKeyName()
		{
			return _connection.GetStream().GetPrivateKeyName() as string;
		}

		#endregion

		#region Target certificate

		public void ResetTargetCertificate()
		{
			// This replaces the certificate read back through H() with an empty record. The
			// setters in this region store through SetReader, while the getters read through H().
			try { _connection.SetReader(new CertificateRecord()); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetCertificate(string value)
		{
			try { _connection.SetReader(new CertificateRecord(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetCertificateData(byte[] data)
		{
			try { _connection.SetReader(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 136, '\u0085') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetCertificate(int storeType, string store, string password, string subject)
		{
			try { _connection.SetReader(new CertificateRecord(storeType, store, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetCertificate(int storeType, string store, string password, byte[] encoded)
		{
			try { _connection.SetReader(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 698, '\u02B7') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetCertificate(int storeType, byte[] store, string password, string subject)
		{
			try { _connection.SetReader(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 40, '%') : null, password, subject)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetCertificate(int storeType, byte[] store, string password, byte[] encoded)
		{
			try { _connection.SetReader(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 958, '\u03B3') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 632, '\u0275') : null)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetValidFrom()
		{
			return _connection.GetSslCert().GetValidFromText() as string;
		}

		public byte[] GetTargetExportData()
		{
			return _connection.GetSslCert().GetExportData() as byte[];
		}

		public void SetTargetData(byte[] data)
		{
			try { _connection.GetSslCert().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 185, '\u00B4') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetSslCert().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetDataText(string value)
		{
			try { _connection.GetSslCert().LoadFromData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetValidTo()
		{
			return (string)_connection.GetSslCert().GetValidToText();
		}

		public string GetTargetEnhancedKeyUsage()
		{
			return _connection.GetSslCert().GetEnhancedKeyUsage() as string;
		}

		public void SetTargetEnhancedKeyUsage(string value)
		{
			try { _connection.GetSslCert().SetEnhancedKeyUsage(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetSshPublicKey()
		{
			return (string)_connection.GetSslCert().GetSshPublicKey();
		}

		public string GetTargetSerialNumber()
		{
			return _connection.GetSslCert().GetSerialNumber() as string;
		}

		public string GetTargetTextData()
		{
			return (string)_connection.GetSslCert().GetTextData();
		}

		public bool GetTargetHasPrivateKey()
		{
			return _connection.GetSslCert().HasPrivateKey();
		}

		public string GetTargetKeyContainer()
		{
			return _connection.GetSslCert().GetKeyContainer() as string;
		}

		public string GetTargetCharData()
		{
			return (string)_connection.GetSslCert().GetCharData();
		}

		public string GetTargetKeyAlgorithm()
		{
			return (string)_connection.GetSslCert().GetKeyAlgorithmName();
		}

		public void SetTargetKeyAlgorithm(string value)
		{
			try { _connection.GetSslCert().SetKeyAlgorithm(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetTargetVersion()
		{
			return _connection.GetSslCert().GetVersion();
		}

		public string GetTargetFriendlyName()
		{
			return (string)_connection.GetSslCert().GetFriendlyName();
		}

		public string GetTargetSubjectSummary()
		{
			return _connection.GetSslCert().GetSubjectSummary() as string;
		}

		public byte[] GetTargetStoreBytes()
		{
			return (byte[])_connection.GetSslCert().GetStoreBytes();
		}

		public void SetTargetStoreData(byte[] data)
		{
			try { _connection.GetSslCert().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 742, '\u02EB') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetStoreDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetSslCert().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetStoreDataText(string value)
		{
			try { _connection.GetSslCert().SetStoreData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetStorePath()
		{
			return (string)_connection.GetSslCert().GetDotNetLabelText();
		}

		public void SetTargetStorePath(string value)
		{
			try { _connection.GetSslCert().SetStorePath(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetTargetStoreType()
		{
			return _connection.GetSslCert().GetStoreType();
		}

		public string GetTargetStoreTypeName()
		{
			try
			{
				int val = GetTargetStoreType();
				switch (val)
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
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 213, 181));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetStoreType(int value)
		{
			try { _connection.GetSslCert().SetStoreType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetTargetStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string s = EnumParser.TrimText<string>(value, 708, 717);
				if (s != null)
				{
					// This is the lazily built table for this slot, with the same contents as the
					// others.
					if (LookupTables.LookupTable071 == null)
					{
						Dictionary<string, int> dict = new Dictionary<string, int>(18);
						dict.Add("USER", 0);
						dict.Add("MACHINE", 1);
						dict.Add("PFXFILE", 2);
						dict.Add("PFXBLOB", 3);
						dict.Add("JKSFILE", 4);
						dict.Add("JKSBLOB", 5);
						dict.Add("PEMKEY_FILE", 6);
						dict.Add("PEMKEY_BLOB", 7);
						dict.Add("PUBLIC_KEY_FILE", 8);
						dict.Add("PUBLIC_KEY_BLOB", 9);
						dict.Add("SSHPUBLIC_KEY_BLOB", 10);
						dict.Add("P7BFILE", 11);
						dict.Add("P7BBLOB", 12);
						dict.Add("SSHPUBLIC_KEY_FILE", 13);
						dict.Add("PPKFILE", 14);
						dict.Add("PPKBLOB", 15);
						dict.Add("XMLFILE", 16);
						dict.Add("XMLBLOB", 17);
						LookupTables.LookupTable071 = dict;
					}
					int res;
					if (LookupTables.LookupTable071.TryGetValue(s, out res))
					{
						SetTargetStoreType(res);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0217', '\u021C'));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetSubject()
		{
			return (string)_connection.GetSslCert().GetSubjectName();
		}

		public void SetTargetSubject(string value)
		{
			try { _connection.GetSslCert().LoadBySubject(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetSubjectAltName()
		{
			return (string)_connection.GetSslCert().GetSubjectAltNameText();
		}

		public string GetTargetThumbprint()
		{
			return _connection.GetSslCert().GetThumbprintText() as string;
		}

		public string GetTargetIssuer()
		{
			return _connection.GetSslCert().GetIssuerText() as string;
		}

		public string GetTargetKeyUsage()
		{
			return _connection.GetSslCert().GetKeyUsageText() as string;
		}

		public void SetTargetKeyUsage(string value)
		{
			try { _connection.GetSslCert().SetKeyUsageText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetTargetKeyUsageFlags()
		{
			return _connection.GetSslCert().GetKeyUsageFlags();
		}

		public void SetTargetKeyUsageFlags(int value)
		{
			try { _connection.GetSslCert().SetKeyUsageFlags(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetTargetPrivateKeyName()
		{
			return _connection.GetSslCert().GetPrivateKeyName() as string;
		}

		#endregion

		#region Reader certificate

		/// <summary>
		/// This region has no setter that replaces the whole record. It only reads and changes the
		/// record returned by GetReader().
		/// </summary>
		public string GetReaderValidFrom()
		{
			return (string)_connection.GetReader().GetValidFromText();
		}

		public byte[] GetReaderExportData()
		{
			return (byte[])_connection.GetReader().GetExportData();
		}

		public void SetReaderData(byte[] data)
		{
			try { _connection.GetReader().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 880, '\u037D') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetReaderDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetReader().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetReaderDataText(string value)
		{
			try { _connection.GetReader().LoadFromData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetReaderValidTo()
		{
			return _connection.GetReader().GetValidToText() as string;
		}

		public string GetReaderEnhancedKeyUsage()
		{
			return (string)_connection.GetReader().GetEnhancedKeyUsage();
		}

		public void SetReaderEnhancedKeyUsage(string value)
		{
			try { _connection.GetReader().SetEnhancedKeyUsage(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetReaderSshPublicKey()
		{
			return _connection.GetReader().GetSshPublicKey() as string;
		}

		public string GetReaderSerialNumber()
		{
			return (string)_connection.GetReader().GetSerialNumber();
		}

		public string GetReaderTextData()
		{
			return _connection.GetReader().GetTextData() as string;
		}

		public bool GetReaderHasPrivateKey()
		{
			return _connection.GetReader().HasPrivateKey();
		}

		public string GetReaderKeyContainer()
		{
			return (string)_connection.GetReader().GetKeyContainer();
		}

		public string GetReaderCharData()
		{
			return _connection.GetReader().GetCharData() as string;
		}

		public string GetReaderKeyAlgorithm()
		{
			return _connection.GetReader().GetKeyAlgorithmName() as string;
		}

		public void SetReaderKeyAlgorithm(string value)
		{
			try { _connection.GetReader().SetKeyAlgorithm(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetReaderVersion()
		{
			return _connection.GetReader().GetVersion();
		}

		public string GetReaderFriendlyName()
		{
			return _connection.GetReader().GetFriendlyName() as string;
		}

		public string GetReaderSubjectSummary()
		{
			return _connection.GetReader().GetSubjectSummary() as string;
		}

		public byte[] GetReaderStoreBytes()
		{
			return (byte[])_connection.GetReader().GetStoreBytes();
		}

		public void SetReaderStoreData(byte[] data)
		{
			try { _connection.GetReader().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 40, '%') : null); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetReaderStoreDataRange(byte[] data, int offset, int length)
		{
			try { _connection.GetReader().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetReaderStoreDataText(string value)
		{
			try { _connection.GetReader().SetStoreData(EncodingHelper.EncodeDefault(value)); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetReaderStorePath()
		{
			return (string)_connection.GetReader().GetDotNetLabelText();
		}

		public void SetReaderStorePath(string value)
		{
			try { _connection.GetReader().SetStorePath(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetReaderStoreType()
		{
			return _connection.GetReader().GetStoreType();
		}

		public string GetReaderStoreTypeName()
		{
			try
			{
				int val = GetReaderStoreType();
				switch (val)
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
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 690, 722));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetReaderStoreType(int value)
		{
			try { _connection.GetReader().SetStoreType(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetReaderStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string s = EnumParser.TrimText<string>(value, 780, 773);
				if (s != null)
				{
					// This is the lazily built table for this slot, with the same contents as the
					// others.
					if (LookupTables.LookupTable072 == null)
					{
						Dictionary<string, int> dict = new Dictionary<string, int>(18);
						dict.Add("USER", 0);
						dict.Add("MACHINE", 1);
						dict.Add("PFXFILE", 2);
						dict.Add("PFXBLOB", 3);
						dict.Add("JKSFILE", 4);
						dict.Add("JKSBLOB", 5);
						dict.Add("PEMKEY_FILE", 6);
						dict.Add("PEMKEY_BLOB", 7);
						dict.Add("PUBLIC_KEY_FILE", 8);
						dict.Add("PUBLIC_KEY_BLOB", 9);
						dict.Add("SSHPUBLIC_KEY_BLOB", 10);
						dict.Add("P7BFILE", 11);
						dict.Add("P7BBLOB", 12);
						dict.Add("SSHPUBLIC_KEY_FILE", 13);
						dict.Add("PPKFILE", 14);
						dict.Add("PPKBLOB", 15);
						dict.Add("XMLFILE", 16);
						dict.Add("XMLBLOB", 17);
						LookupTables.LookupTable072 = dict;
					}
					int res;
					if (LookupTables.LookupTable072.TryGetValue(s, out res))
					{
						SetReaderStoreType(res);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u02F3', '\u02F8'));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetReaderSubject()
		{
			return _connection.GetReader().GetSubjectName() as string;
		}

		public void SetReaderSubject(string value)
		{
			try { _connection.GetReader().LoadBySubject(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetReaderSubjectAltName()
		{
			return _connection.GetReader().GetSubjectAltNameText() as string;
		}

		public string GetReaderThumbprint()
		{
			return (string)_connection.GetReader().GetThumbprintText();
		}

		public string GetReaderIssuer()
		{
			return _connection.GetReader().GetIssuerText() as string;
		}

		public string GetReaderKeyUsage()
		{
			return _connection.GetReader().GetKeyUsageText() as string;
		}

		public void SetReaderKeyUsage(string value)
		{
			try { _connection.GetReader().SetKeyUsageText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public int GetReaderKeyUsageFlags()
		{
			return _connection.GetReader().GetKeyUsageFlags();
		}

		public void SetReaderKeyUsageFlags(int value)
		{
			try { _connection.GetReader().SetKeyUsageFlags(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string GetReaderPrivateKeyName()
		{
			return _connection.GetReader().GetPrivateKeyName() as string;
		}

		#endregion

		#region Signing chain

		public int GetChainMode()
		{
			// The chain mode is stored in the sender through GetBufferSize and SetBufferSize. Its
			// values are 0 = AUTOMATIC, 1 = IMPLICIT, 2 = EXPLICIT and 3 = NONE, and 3 is set by
			// the constructor.
			return _connection.GetBufferSize();
		}

		public string GetChainModeName()
		{
			try
			{
				int val = GetChainMode();
				switch (val)
				{
				case 0: return "AUTOMATIC";
				case 1: return "IMPLICIT";
				case 2: return "EXPLICIT";
				case 3: return "NONE";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 408, 504));
				}
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChainMode(int value)
		{
			try { _connection.SetBufferSize(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetChainModeFromName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string s = EnumParser.TrimText<string>(value, 257, 264);
				if (s != null)
				{
					// The names are compared in declaration order, and the first match returns.
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "AUTOMATIC", '\u014E', '\u0173'))
					{
						SetChainMode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "IMPLICIT", '\u022B', '\u0216'))
					{
						SetChainMode(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "EXPLICIT", '\u03E3', '\u03DE'))
					{
						SetChainMode(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(s, "NONE", '\u0212', '\u022F'))
					{
						SetChainMode(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#endregion

		#region Operations

		public string GetResponseText()
		{
			// The text comes from ThrowPendingErrors, so a call to this getter may itself raise an
			// error. Unlike the setters, this getter does not wrap a ConnectionException.
			return _connection.ThrowPendingErrors() as string;
		}

		public void SetResponseText(string value)
		{
			try { _connection.SetResponseText(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void CheckTimeout()
		{
			// The result is thrown away. The call is made only for its side effects, and any
			// ConnectionException it raises is wrapped.
			try { _connection.GetTimeoutValue(); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public string ConvertText(string name)
		{
			// Returns null when the stored value is not a string, because of the as cast.
			try { return ((SessionBase)_connection).GetConfigValue(name) as string; }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void Configure(string first, string second, string third)
		{
			try { _connection.CreateReceipt(first, second, third); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void SetCulture(string value)
		{
			try { _connection.SetCulture(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void CheckSize(string value)
		{
			// As with CheckTimeout, only the side effects and any exception are kept.
			try { _connection.GetSizeOf(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void AddSignedElementId(string value)
		{
			try { _connection.AddSignedElementId(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void ParseValue(string value)
		{
			try { _connection.ParseInt(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void DeleteMessage(string value)
		{
			try { _connection.DeleteMessage(value); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void LoadSigningCertificate()
		{
			try { _connection.GetSigningCertificate2(); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void ResetProtocol()
		{
			try { _connection.ResetProtocol(); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void ParseRequest()
		{
			try { _connection.ParseRequest(); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void ResetState()
		{
			try { _connection.ResetState(); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void UploadFile(string path)
		{
			try { _connection.UploadFile(path); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void InitializeProtocol()
		{
			try { _connection.InitializeProtocol(); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		public void WriteMdnFile(string path)
		{
			try { _connection.WriteMdnFile(path); }
			catch (ConnectionException aex) { throw new MelmeTroErrorException(aex); }
		}

		#endregion

		#region Events

		/// <summary>
		/// Each handler below passes the sender's callback on to the listener method that the code
		/// pairs it with. The pairs do not always share a name: for example, OnEntry goes to
		/// OnWarning, OnStatus to OnError, and OnError to OnStarted. An override must keep these
		/// pairs to keep what the listener receives.
		/// </summary>
		public virtual void OnMessage(string name, int code, string text)
		{
			if (_listener != null)
			{
				_listener.OnStatusChanged(name, code, text);
			}
		}

		public virtual void OnTransfer(string source, string target, bool direction, long size, string text)
		{
			if (_listener != null)
			{
				_listener.OnFileTransferred(source, target, direction, size, text);
			}
		}

		public virtual void OnProgress(int percent)
		{
			if (_listener != null)
			{
				_listener.OnProgress(percent);
			}
		}

		public virtual void OnEntry(int code, string text)
		{
			if (_listener != null)
			{
				_listener.OnWarning(code, text);
			}
		}

		public virtual void OnStatus(int code, string text)
		{
			if (_listener != null)
			{
				_listener.OnError(code, text);
			}
		}

		public virtual void OnNotice(string name, string value)
		{
			if (_listener != null)
			{
				_listener.OnMessage(name, value);
			}
		}

		/// <summary>
		/// The flags array is passed by reference, so values the listener writes into it are
		/// visible to the sender after the call returns.
		/// </summary>
		public virtual void OnPayload(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (_listener != null)
			{
				_listener.OnDataReceived(data, first, second, third, flags);
			}
		}

		public virtual void OnError(string text)
		{
			if (_listener != null)
			{
				_listener.OnStarted(text);
			}
		}

		public virtual void OnCode(int code)
		{
			if (_listener != null)
			{
				_listener.OnCompleted(code);
			}
		}

		/// <summary>
		/// The data array is passed on without copying. Together with position and length it
		/// describes the chunk being moved, in the direction given by direction.
		/// </summary>
		public virtual void OnChunk(int direction, long position, int length, byte[] data)
		{
			if (_listener != null)
			{
				_listener.OnChunkReceived(direction, position, length, data);
			}
		}

		#endregion

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnPayload(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnError(message);
		}

		void IFileRequestListener.OnMessage(string name, int code, string text) { OnMessage(name, code, text); }

		void IFileRequestListener.OnStatus(int code, string text) { OnStatus(code, text); }

		void IFileRequestListener.OnTransfer(string source, string target, bool direction, long size, string text) { OnTransfer(source, target, direction, size, text); }

		void IFileRequestListener.OnProgress(int percent) { OnProgress(percent); }

		void IFileRequestListener.OnEntry(int code, string text) { OnEntry(code, text); }

		void IFileRequestListener.OnCode(int code) { OnCode(code); }

		void IFileRequestListener.OnChunk(int direction, long position, int length, byte[] data) { OnChunk(direction, position, length, data); }
	}
}
