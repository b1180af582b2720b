/*
 * Wraps one As2Message, held in connector.Value, behind a flat set of read and write members, and
 * relays notifications from the message engine to an optional IPublicRouteNotifier. The
 * constructor builds the message with this object as both constructor arguments and seeds its
 * settings with defaults. Every other member reads or writes one setting on the message, on one of
 * its certificate records, on its proxy or firewall records, or on one of its three ArrayList
 * collections. Setters and the few operations wrap a ConnectionException in
 * MelmeTroErrorException, while plain reads and list helpers let exceptions through unchanged.
 * Incoming callbacks are passed to virtual Forward* methods, which call the sink only when one is
 * set.
 */
using System;
using System.IO;
using QuadeRix;

namespace QuadeRix
{
	/// <summary>
	/// The Forward* methods are virtual, so a subclass can intercept notifications instead of, or
	/// in addition to, supplying a sink.
	/// </summary>
	public class SolviTiaion : BaseConnection, IClientSession, IDisposable
	{
		/* Constants */
		public const int ModeNone = 0;

		public const int ModeSingle = 1;

		public const int ModeMultiple = 2;

		/// <summary>
		/// ModeOff and ModeNone share the value 0, as do StateIdle and LevelLow, so a comparison
		/// against one of them also matches the others.
		/// </summary>
		public const int ModeOff = 0;

		public const int ModeOn = 1;

		public const int StateIdle = 0;

		public const int StateBusy = 1;

		public const int LevelLow = 0;

		public const int LevelHigh = 1;

		/// <summary>
		/// Receiver of forwarded notifications. It may be null, in which case every Forward* method
		/// does nothing. SetEventSink replaces it at any time.
		/// </summary>
		private IPublicRouteNotifier eventSink;

		/// <summary>
		/// The single message object behind all members, reached through its Value field. Value is
		/// null if construction failed and after Dispose, and every member that dereferences it
		/// then throws NullReferenceException.
		/// </summary>
		private MelmeTro.RSBData.RequestState connector;

		/// <summary>
		/// Chains to the sink constructor with a null sink, so notifications are dropped until
		/// SetEventSink supplies one.
		/// </summary>
		public SolviTiaion() : this((IPublicRouteNotifier)null)
		{
		}

		public SolviTiaion(IPublicRouteNotifier sink)
		{
			// Cleared before the try block so that Value is null rather than unset if the
			// As2Message constructor throws.
			connector.Value = null;
			eventSink = sink;

			// A ConnectionException raised anywhere in this block is swallowed and construction
			// still completes. Value is then null if the As2Message constructor threw, or holds
			// the message with only the defaults applied before the failing call.
			try
			{
				// Passes this for both constructor arguments. The class derives from
				// BaseConnection and implements IClientSession, and the overrides and explicit
				// members at the end of the class receive the calls that come back from the
				// message.
				connector.Value = new As2Message(this, this);

				// Seeds each setting with a neutral default: empty strings, false flags and a zero
				// retry interval. Only two settings get other values, the authentication id (set
				// to "3DES") and the timeout (set to 60).
				connector.Value.SetActionCode("");
				connector.Value.SetEncryptionEnabled(false);
				connector.Value.SetConversationId("");
				connector.Value.SetFromPartnerId("");
				connector.Value.SetPartnerCode("");
				connector.Value.SetDispositionType("");
				// The only non-empty string default. WriteConnectionNote writes this same setting
				// later.
				connector.Value.SetAuthenticationId("3DES");
				connector.Value.SetServiceCode("");
				connector.Value.SetEndpointAddress("");
				// Zero here matches code 0, the "TEST" name in the environment mapping, because
				// WriteEnvironmentCode writes the same setter.
				connector.Value.SetRetryInterval(0);
				connector.Value.SetMimeVersion("");
				connector.Value.SetAuthenticationScheme("");
				connector.Value.SetSubjectLine("");
				connector.Value.SetPassword("");
				connector.Value.SetTransportHost("");
				connector.Value.SetTransportPath("");
				connector.Value.SetHttpMethod("");
				connector.Value.SetMessageBoxId("");
				connector.Value.SetCustomHeader("");
				connector.Value.SetRemoteAddress("");
				connector.Value.SetMessageId("");
				connector.Value.SetReceiptRequested(false);
				connector.Value.SetNotificationUrl("");
				connector.Value.SetMessageDigestAlgorithm("");
				connector.Value.SetRequestBody("");
				connector.Value.SetEncryptionAlgorithm("");
				connector.Value.SetSignatureAlgorithm("");
				connector.Value.SetContentTransferEncoding("");
				connector.Value.SetFileName("");
				connector.Value.SetTimeStamped(false);
				connector.Value.SetCompressionEnabled(false);
				connector.Value.SetPartnerName("");
				connector.Value.SetProcessCode("");
				connector.Value.SetToPartnerId("");
				connector.Value.SetSignatureRequired(false);
				connector.Value.SetServiceHeader("");
				connector.Value.SetContentType("");
				connector.Value.SetCharset("");
				// Timeout starts at 60. WriteSessionTimeout replaces it, and ReadSessionState
				// reads GetTimeoutSeconds.
				connector.Value.SetTimeout(60);
				connector.Value.SetPayloadFormat("");
				connector.Value.SetDocumentType("");
				connector.Value.SetSessionToken("");
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Disposes the message and then nulls the reference. A second call finds null and does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (connector.Value != null)
			{
				connector.Value.Dispose();

				connector.Value = null;
			}
		}

		/// <summary>
		/// Affects only notifications that arrive after the call. Passing null turns forwarding
		/// off.
		/// </summary>
		public void SetEventSink(IPublicRouteNotifier sink)
		{
			eventSink = sink;
		}

		/// <summary>
		/// Returns the message's authentication scheme. Reads like this one have no try block, so a
		/// ConnectionException from the getter reaches the caller unwrapped. The as-cast returns
		/// null for a result that is not a string.
		/// </summary>
		public string ReadSessionText()
		{
			return connector.Value.GetAuthenticationScheme() as string;
		}

		/// <summary>
		/// Stores value as the action code, which the constructor set to an empty string. A
		/// ConnectionException is rethrown as a MelmeTroErrorException built around the original;
		/// every try/catch in the class follows this pattern.
		/// </summary>
		public void WriteSessionText(string value)
		{
			try
			{
				connector.Value.SetActionCode(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns IsReceiptRequested from the message without any exception wrapping.
		/// </summary>
		public bool ReadSessionFlag()
		{
			return connector.Value.IsReceiptRequested();
		}

		/// <summary>
		/// Sets the encryption-enabled flag, which the constructor first set to false.
		/// </summary>
		public void WriteSessionFlag(bool value)
		{
			try
			{
				connector.Value.SetEncryptionEnabled(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's user name, or null if the result is not a string.
		/// </summary>
		public string ReadSessionValue()
		{
			return connector.Value.GetUserName() as string;
		}

		/// <summary>
		/// Sets the conversation id, which starts as an empty string from the constructor.
		/// </summary>
		public void WriteSessionValue(string value)
		{
			try
			{
				connector.Value.SetConversationId(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPassword from the message. A non-string result comes back as null.
		/// </summary>
		public string ReadSessionLabel()
		{
			return connector.Value.GetPassword() as string;
		}

		/// <summary>
		/// Sets the from-partner id, which the constructor initialised to an empty string.
		/// </summary>
		public void WriteSessionLabel(string value)
		{
			try
			{
				connector.Value.SetFromPartnerId(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Removes the element at index from the header list through BusException.RemoveItemAt.
		/// This and the other list helpers below have no try block, so their exceptions arrive as
		/// thrown. Positions of later elements may shift, so cached indices should be refreshed.
		/// </summary>
		public void RemoveParameterAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'Ό', 'ϊ');
		}

		/// <summary>
		/// Hands the header list to ListClearer.ClearList. Positions that callers kept for the
		/// ReadParameter and WriteParameter members should not be reused afterwards.
		/// </summary>
		public void ClearParameters()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(connector.Value.GetHeaderList(), '"', 'q');
		}

		/// <summary>
		/// Appends a new, argument-less AttachmentMessage to the header list through
		/// SessionHandler.CollectState. Every parameter accessor below casts list elements back to
		/// this type.
		/// </summary>
		public void AddParameter()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetHeaderList(), new AttachmentMessage(), 919, 1010);
		}

		/// <summary>
		/// Same as AddParameter, but the new element is built from name alone.
		/// </summary>
		public void AddNamedParameter(string name)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetHeaderList(), new AttachmentMessage(name), 871, 770);
		}

		/// <summary>
		/// Adds an element built from a name and a value through the two-string AttachmentMessage
		/// constructor.
		/// </summary>
		public void AddKeyedParameter(string name, string value)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetHeaderList(), new AttachmentMessage(name, value), 966, 931);
		}

		/// <summary>
		/// Adds an element from three strings; the third is passed as tag.
		/// </summary>
		public void AddTaggedParameter(string name, string value, string tag)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetHeaderList(), new AttachmentMessage(name, value, tag), 166, 195);
		}

		/// <summary>
		/// Uses the four-string AttachmentMessage constructor; the fourth argument is extra.
		/// </summary>
		public void AddFullParameter(string name, string value, string tag, string extra)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetHeaderList(), new AttachmentMessage(name, value, tag, extra), 187, 222);
		}

		/// <summary>
		/// Returns the header-list size computed by Pop3Connection.CountItems. Call it again after
		/// any add, remove or clear.
		/// </summary>
		public int CountParameters()
		{
			return Pop3Connection.CountItems<System.Collections.ArrayList>(connector.Value.GetHeaderList(), 310, 'ź');
		}

		/// <summary>
		/// Fetches the element at index with ListItemGetter.GetItem and returns its GetData result.
		/// The cast to AttachmentMessage throws InvalidCastException if that element is of another
		/// type. The as-cast returns null when the data is not a byte array.
		/// </summary>
		public byte[] ReadParameterBytes(int index)
		{
			object retObj = ((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'Ã', 242)).GetData();
			return retObj as byte[];
		}

		/// <summary>
		/// Decodes the element's data with CodecHelper.GetString, supplying the signing certificate
		/// obtained by casting the message to SessionBase. Of the parameter reads, only this one
		/// sits in a try block, so a ConnectionException from the lookup, the cast target or the
		/// decode becomes MelmeTroErrorException. The final string cast throws if GetString returns
		/// a non-string.
		/// </summary>
		public string ReadParameterText(int index)
		{
			object retObj;
			try
			{
				retObj = CodecHelper.GetString(((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ϧ', 982)).GetData(), ((SessionBase)connector.Value).GetSigningCertificate());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return (string)retObj;
		}

		/// <summary>
		/// Replaces the element's data with value after passing it through SinkBase.CloneObject. A
		/// null value skips CloneObject and clears the data with null.
		/// </summary>
		public void WriteParameterBytes(int index, byte[] value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ċ', 314)).SetData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 908, '\u0381') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets the element's data to what EncodingHelper.SliceBytes returns for value, offset and
		/// size. There is no null guard here, so how null is handled depends on SliceBytes.
		/// </summary>
		public void WriteParameterSegment(int index, byte[] value, int offset, int size)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ɏ', 638)).SetData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Stores the string as the byte array produced by EncodingHelper.EncodeDefault. Byte and
		/// text writes therefore go to the same SetData target.
		/// </summary>
		public void WriteParameterText(int index, string value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ɩ', 600)).SetData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the element's message text. The direct string cast throws on a non-string
		/// result, where most other reads here return null instead.
		/// </summary>
		public string ReadParameterName(int index)
		{
			object retObj = ((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'Ʋ', 387)).GetMessageText();
			return (string)retObj;
		}

		/// <summary>
		/// Sets the element's message text. Failures in GetItem or in the cast are not
		/// ConnectionException and pass through unwrapped.
		/// </summary>
		public void WriteParameterName(int index, string value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'o', 94)).SetMessageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the element's file name, or null for a non-string result.
		/// </summary>
		public string ReadParameterValue(int index)
		{
			object retObj = ((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, '¾', 143)).GetFileName();
			return retObj as string;
		}

		/// <summary>
		/// Writes value through SetFileName on the element at index.
		/// </summary>
		public void WriteParameterValue(int index, string value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'Η', 934)).SetFileName(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDisplayName of the element at index, or null if the result is not a string.
		/// </summary>
		public string ReadParameterString(int index)
		{
			object retObj = ((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ύ', 1020)).GetDisplayName();
			return retObj as string;
		}

		/// <summary>
		/// Passes value to SetBoundary on the element at index.
		/// </summary>
		public void WriteParameterString(int index, string value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, '÷', 198)).SetBoundary(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the element's attachment. The Stream cast throws InvalidCastException for any
		/// non-null object that is not a Stream.
		/// </summary>
		public Stream ReadParameterStream(int index)
		{
			object retObj = (Stream)((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, '̵', 772)).GetAttachment();
			return (Stream)retObj;
		}

		/// <summary>
		/// Casts the Stream to StreamWrapper before SetAttachment. A framework stream such as
		/// MemoryStream therefore throws InvalidCastException, which the ConnectionException
		/// handler does not catch. Null passes the cast unchanged.
		/// </summary>
		public void WriteParameterStream(int index, Stream value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'Ø', 233)).SetAttachment((StreamWrapper)value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetContentName of the element, with null for non-string results.
		/// </summary>
		public string ReadParameterTag(int index)
		{
			object retObj = ((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ǹ', 456)).GetContentName();
			return retObj as string;
		}

		/// <summary>
		/// Passes value to SetHeader on the element at index.
		/// </summary>
		public void WriteParameterTag(int index, string value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'ώ', 1023)).SetHeader(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the element's stream body as a Stream; other non-null types make the cast throw.
		/// </summary>
		public Stream ReadParameterBlob(int index)
		{
			object retObj = (Stream)((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'è', 217)).GetStreamBody();
			return (Stream)retObj;
		}

		/// <summary>
		/// Has the same StreamWrapper requirement as WriteParameterStream, applied here to
		/// SetStreamBody.
		/// </summary>
		public void WriteParameterBlob(int index, Stream value)
		{
			try
			{
				((AttachmentMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetHeaderList(), index, 'q', 64)).SetStreamBody((StreamWrapper)value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's receipt URL, or null for a non-string result.
		/// </summary>
		public string ReadConnectionTitle()
		{
			return connector.Value.GetReceiptUrl() as string;
		}

		/// <summary>
		/// Sets the partner code, which the constructor first set to an empty string.
		/// </summary>
		public void WriteConnectionTitle(string value)
		{
			try
			{
				connector.Value.SetPartnerCode(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Installs an argument-less CertificateRecord as the message's certificate, replacing the
		/// previous record as a whole. The ReadSecondary and WriteSecondary members act on whatever
		/// GetCertificate returns afterwards.
		/// </summary>
		public void SendDefaultRequest()
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the replacement record from one string.
		/// </summary>
		public void SendTextRequest(string text)
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord(text));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the replacement record from a byte array passed through SinkBase.CloneObject, or
		/// from null when data is null, since the check keeps null away from CloneObject.
		/// </summary>
		public void SendBytesRequest(byte[] data)
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 456, 'ǅ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Uses the four-argument CertificateRecord constructor with an int code and three strings.
		/// </summary>
		public void SendTaggedRequest(int code, string first, string second, string third)
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord(code, first, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Same shape as SendTaggedRequest, except the fourth argument is bytes, passed through
		/// CloneObject unless null.
		/// </summary>
		public void SendBlobRequest(int code, string first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord(code, first, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 455, 'Ǌ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Here the second argument is the byte array; it gets the same null check before
		/// CloneObject.
		/// </summary>
		public void SendMixedRequest(int code, byte[] first, string second, string third)
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 388, 'Ɖ') : null, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Both byte arrays, the second and the fourth arguments, are checked for null separately,
		/// so either may be null independently.
		/// </summary>
		public void SendFullRequest(int code, byte[] first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 433, 'Ƽ') : null, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 495, 'Ǣ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Reads GetValidFromText from the record GetCertificate currently returns, such as one
		/// installed by a SendRequest call. A null record would make this throw
		/// NullReferenceException.
		/// </summary>
		public string ReadSecondaryText()
		{
			return connector.Value.GetCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the current certificate record as a byte array, or null for any
		/// other type.
		/// </summary>
		public byte[] ReadSecondaryBytes()
		{
			return connector.Value.GetCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the record from bytes through LoadFromData, after SinkBase.CloneObject for a
		/// non-null value. The write changes the record already installed instead of creating a new
		/// one.
		/// </summary>
		public void WriteSecondaryBytes(byte[] value)
		{
			try
			{
				connector.Value.GetCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 24, '\u0015') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the record from whatever EncodingHelper.SliceBytes returns for value, offset and
		/// size.
		/// </summary>
		public void WriteSecondarySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the record from the string's EncodeDefault bytes, so text and byte inputs end in
		/// the same LoadFromData call.
		/// </summary>
		public void WriteSecondaryText(string value)
		{
			try
			{
				connector.Value.GetCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the current certificate record.
		/// </summary>
		public string ReadSecondaryLabel()
		{
			return connector.Value.GetCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the record's enhanced key usage text.
		/// </summary>
		public string ReadSecondaryName()
		{
			return connector.Value.GetCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Writes the enhanced key usage that ReadSecondaryName returns, going through the same
		/// record.
		/// </summary>
		public void WriteSecondaryTag(string value)
		{
			try
			{
				connector.Value.GetCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the record, with null for non-string values.
		/// </summary>
		public string ReadSecondaryTag()
		{
			return connector.Value.GetCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the record's serial number text.
		/// </summary>
		public string ReadSecondaryNote()
		{
			return connector.Value.GetCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the current record.
		/// </summary>
		public string ReadSecondaryList()
		{
			return connector.Value.GetCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the current record; no exception wrapping applies.
		/// </summary>
		public bool ReadSecondaryFlag()
		{
			return connector.Value.GetCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the record as a string, or null.
		/// </summary>
		public string ReadSecondaryDetail()
		{
			return connector.Value.GetCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the current record.
		/// </summary>
		public string ReadSecondaryTitle()
		{
			return connector.Value.GetCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the key algorithm name of the current record.
		/// </summary>
		public string ReadSecondaryServer()
		{
			return connector.Value.GetCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the current record; ReadSecondaryServer reads
		/// GetKeyAlgorithmName.
		/// </summary>
		public void WriteSecondaryDomain(string value)
		{
			try
			{
				connector.Value.GetCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the record as an int.
		/// </summary>
		public int ReadSecondaryPort()
		{
			return connector.Value.GetCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the record's friendly name.
		/// </summary>
		public string ReadSecondaryUser()
		{
			return connector.Value.GetCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the record.
		/// </summary>
		public string ReadSecondaryPassword()
		{
			return connector.Value.GetCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the record as a byte array, or null.
		/// </summary>
		public byte[] ReadSecondaryKey()
		{
			return connector.Value.GetCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data from bytes, passed through CloneObject when non-null and as null
		/// otherwise.
		/// </summary>
		public void WriteSecondaryKey(byte[] value)
		{
			try
			{
				connector.Value.GetCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 101, 'h') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data to the SliceBytes result for value, offset and size, with no null check
		/// of its own.
		/// </summary>
		public void WriteSecondaryKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data to the EncodeDefault bytes of the string.
		/// </summary>
		public void WriteSecondaryKeyText(string value)
		{
			try
			{
				connector.Value.GetCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the current record.
		/// </summary>
		public string ReadSecondaryAlias()
		{
			return connector.Value.GetCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the current record with value.
		/// </summary>
		public void WriteSecondaryAlias(string value)
		{
			try
			{
				connector.Value.GetCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the raw store type code that ReadSecondaryStoreTypeName turns into a name.
		/// </summary>
		public int ReadSecondaryStoreTypeCode()
		{
			return connector.Value.GetCertificate().GetStoreType();
		}

		/// <summary>
		/// Converts the store type code into a name through a fixed table of 18 entries, 0 to 17.
		/// For example, code 2 gives "PFXFILE" and code 13 gives "SSHPUBLIC_KEY_FILE". Any other
		/// code, such as 18, throws a ConnectionException with the text "The Enum value '18' is
		/// invalid.". The catch turns it into MelmeTroErrorException, as it does for a failure
		/// inside ReadSecondaryStoreTypeCode.
		/// </summary>
		public string ReadSecondaryStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadSecondaryStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		public void WriteSecondaryStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Accepts only the 18 names in the read table. A null value throws before TrimText is
		/// called. Otherwise the TrimText result must exactly equal one of the names, compared
		/// case-sensitively by the switch; for example "PEMKEY_BLOB" stores code 7 through
		/// WriteSecondaryStoreTypeCode.
		/// </summary>
		public void WriteSecondaryStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The switch below compares against the value TrimText returns, not against value
				// itself.
				object parsed = EnumParser.TrimText<string>(value, 139, 130);
				// If TrimText returns anything that is not a string, the switch is skipped and
				// control falls through to the throw.
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WriteSecondaryStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WriteSecondaryStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WriteSecondaryStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WriteSecondaryStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WriteSecondaryStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WriteSecondaryStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WriteSecondaryStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WriteSecondaryStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WriteSecondaryStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WriteSecondaryStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WriteSecondaryStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WriteSecondaryStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WriteSecondaryStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WriteSecondaryStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WriteSecondaryStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WriteSecondaryStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WriteSecondaryStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WriteSecondaryStoreTypeCode(17);
							return;
					}
				}
				// Reached for any name not in the table. The message quotes the original value,
				// not the TrimText result.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the current certificate record.
		/// </summary>
		public string ReadSecondaryFilePath()
		{
			return connector.Value.GetCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Passes value to LoadBySubject on the current record, so the write reloads the record by
		/// subject.
		/// </summary>
		public void WriteSecondaryFilePath(string value)
		{
			try
			{
				connector.Value.GetCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the record.
		/// </summary>
		public string ReadSecondaryPassphrase()
		{
			return connector.Value.GetCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the record's thumbprint text.
		/// </summary>
		public string ReadSecondaryCertificate()
		{
			return connector.Value.GetCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the current record.
		/// </summary>
		public string ReadSecondarySubject()
		{
			return connector.Value.GetCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text that WriteSecondaryIssuer sets.
		/// </summary>
		public string ReadSecondaryIssuer()
		{
			return connector.Value.GetCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text; ReadSecondaryIssuer reads the same property back.
		/// </summary>
		public void WriteSecondaryIssuer(string value)
		{
			try
			{
				connector.Value.GetCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the key usage flags as an int; WriteSecondaryTimeout sets the same flags.
		/// </summary>
		public int ReadSecondaryTimeout()
		{
			return connector.Value.GetCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the int key usage flags on the current record.
		/// </summary>
		public void WriteSecondaryTimeout(int value)
		{
			try
			{
				connector.Value.GetCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the record, or null for a non-string.
		/// </summary>
		public string ReadSecondaryThumbprint()
		{
			return connector.Value.GetCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Removes the element at index from the cookie list. As with the header list, there is no
		/// exception wrapping.
		/// </summary>
		public void RemoveEntryAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, '͑', '̗');
		}

		/// <summary>
		/// Hands the cookie list to ListClearer.ClearList; cached entry indices should not be
		/// reused afterwards.
		/// </summary>
		public void ClearEntries()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(connector.Value.GetCookieList(), 'Ώ', 'Ϝ');
		}

		/// <summary>
		/// Appends an argument-less Cookie; every ReadEntry and WriteEntry member casts elements
		/// back to Cookie.
		/// </summary>
		public void AddEntry()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetCookieList(), new Cookie(), 608, 517);
		}

		/// <summary>
		/// Appends a Cookie built from name and value.
		/// </summary>
		public void AddKeyedEntry(string name, string value)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetCookieList(), new Cookie(name, value), 985, 956);
		}

		/// <summary>
		/// Returns the cookie-list size as computed by Pop3Connection.CountItems.
		/// </summary>
		public int CountEntries()
		{
			return Pop3Connection.CountItems<System.Collections.ArrayList>(connector.Value.GetCookieList(), 114, '>');
		}

		/// <summary>
		/// Returns GetDomain of the Cookie at index. An element of another type makes the cast
		/// throw InvalidCastException.
		/// </summary>
		public string ReadEntryName(int index)
		{
			object retObj = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, '\u0080', 177)).GetDomain();
			return retObj as string;
		}

		/// <summary>
		/// Returns GetExpires of the Cookie at index, with null for a non-string.
		/// </summary>
		public string ReadEntryValue(int index)
		{
			object retObj = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, 'ñ', 192)).GetExpires();
			return retObj as string;
		}

		/// <summary>
		/// Returns the Cookie's name, the value WriteEntryText sets.
		/// </summary>
		public string ReadEntryText(int index)
		{
			object retObj = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, 'H', 121)).GetName();
			return retObj as string;
		}

		/// <summary>
		/// Sets the Cookie's name through SetName. Lookup and cast failures are not wrapped.
		/// </summary>
		public void WriteEntryText(int index, string value)
		{
			try
			{
				((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, 'X', 105)).SetName(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetFrameworkLabel of the Cookie at index; the direct string cast throws for a
		/// non-string result.
		/// </summary>
		public string ReadEntryLabel(int index)
		{
			object retObj = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, '3', 2)).GetFrameworkLabel();
			return (string)retObj;
		}

		/// <summary>
		/// Returns GetSecure of the Cookie at index.
		/// </summary>
		public bool ReadEntryFlag(int index)
		{
			return ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, '˴', 709)).GetSecure();
		}

		/// <summary>
		/// Returns the Cookie's value through a direct string cast, which throws instead of
		/// returning null for a non-string.
		/// </summary>
		public string ReadEntryList(int index)
		{
			object retObj = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, 'Ù', 232)).GetValue();
			return (string)retObj;
		}

		/// <summary>
		/// Sets the Cookie's value, the one ReadEntryList returns.
		/// </summary>
		public void WriteEntryList(int index, string value)
		{
			try
			{
				((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetCookieList(), index, 'ξ', 911)).SetValue(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's sender id, or null for a non-string.
		/// </summary>
		public string ReadConnectionAlias()
		{
			return connector.Value.GetSenderId() as string;
		}

		/// <summary>
		/// Sets the disposition type, which the constructor first set to an empty string.
		/// </summary>
		public void WriteConnectionAlias(string value)
		{
			try
			{
				connector.Value.SetDispositionType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's partner name.
		/// </summary>
		public string ReadConnectionNote()
		{
			return connector.Value.GetPartnerName() as string;
		}

		/// <summary>
		/// Replaces the authentication id, which the constructor set to "3DES".
		/// </summary>
		public void WriteConnectionNote(string value)
		{
			try
			{
				connector.Value.SetAuthenticationId(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetStatusCode from the message as the raw code for ReadEncryptionModeName.
		/// </summary>
		public int ReadEncryptionModeCode()
		{
			return connector.Value.GetStatusCode();
		}

		/// <summary>
		/// Maps 0, 1 and 2 to "NO_ENCRYPTION", "ENCRYPT_SERVICE_CONTENT" and
		/// "ENCRYPT_PAYLOAD_CONTAINER". Code 3 or any other value throws "The Enum value '3' is
		/// invalid.", and the exception reaches the caller as MelmeTroErrorException.
		/// </summary>
		public string ReadEncryptionModeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadEncryptionModeCode();
				switch (value)
				{
					case 0:
						retVal = "NO_ENCRYPTION";
						break;
					case 1:
						retVal = "ENCRYPT_SERVICE_CONTENT";
						break;
					case 2:
						retVal = "ENCRYPT_PAYLOAD_CONTAINER";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Writes value through SetRetryCount; WriteEncryptionModeName stores its codes through
		/// this method.
		/// </summary>
		public void WriteEncryptionModeCode(int value)
		{
			try
			{
				connector.Value.SetRetryCount(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// A null value throws before TrimText. The three accepted names map back to 0, 1 and 2;
		/// for example "ENCRYPT_PAYLOAD_CONTAINER" writes 2. Every other result, including a
		/// non-string from TrimText, reaches the invalid-value throw.
		/// </summary>
		public void WriteEncryptionModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 541, 532);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "NO_ENCRYPTION":
							this.WriteEncryptionModeCode(0);
							return;
						case "ENCRYPT_SERVICE_CONTENT":
							this.WriteEncryptionModeCode(1);
							return;
						case "ENCRYPT_PAYLOAD_CONTAINER":
							this.WriteEncryptionModeCode(2);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Replaces the firewall record with a new FirewallSettings, dropping all earlier proxy
		/// host, port, user and type values at once.
		/// </summary>
		public void ResetProxySettings()
		{
			try
			{
				connector.Value.SetFirewall(new FirewallSettings());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetFrameworkLabel of the current firewall record as a bool.
		/// </summary>
		public bool ReadProxyFlag()
		{
			return connector.Value.GetFirewall().GetFrameworkLabel();
		}

		/// <summary>
		/// Calls SetAutoDetect on the current firewall record.
		/// </summary>
		public void WriteProxyFlag(bool value)
		{
			try
			{
				connector.Value.GetFirewall().SetAutoDetect(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the firewall type code that ReadProxyTypeName maps to a name.
		/// </summary>
		public int ReadProxyTypeCode()
		{
			return connector.Value.GetFirewall().GetFirewallType();
		}

		/// <summary>
		/// Codes 0 to 3 map to "NONE", "TUNNEL", "SOCKS4" and "SOCKS5"; for example 2 gives
		/// "SOCKS4". Any other code throws and comes out wrapped as MelmeTroErrorException.
		/// </summary>
		public string ReadProxyTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadProxyTypeCode();
				switch (value)
				{
					case 0:
						retVal = "NONE";
						break;
					case 1:
						retVal = "TUNNEL";
						break;
					case 2:
						retVal = "SOCKS4";
						break;
					case 3:
						retVal = "SOCKS5";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetFirewallType on the current firewall record.
		/// </summary>
		public void WriteProxyTypeCode(int value)
		{
			try
			{
				connector.Value.GetFirewall().SetFirewallType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The reverse of ReadProxyTypeName: "SOCKS5" writes 3, "NONE" writes 0. A null value or an
		/// unlisted name throws and is wrapped.
		/// </summary>
		public void WriteProxyTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 760, 753);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "NONE":
							this.WriteProxyTypeCode(0);
							return;
						case "TUNNEL":
							this.WriteProxyTypeCode(1);
							return;
						case "SOCKS4":
							this.WriteProxyTypeCode(2);
							return;
						case "SOCKS5":
							this.WriteProxyTypeCode(3);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the firewall host, or null if the result is not a string.
		/// </summary>
		public string ReadProxyHost()
		{
			return connector.Value.GetFirewall().GetHost() as string;
		}

		/// <summary>
		/// Sets the host on the record GetFirewall returns, so ResetProxySettings afterwards
		/// discards it.
		/// </summary>
		public void WriteProxyHost(string value)
		{
			try
			{
				connector.Value.GetFirewall().SetHost(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPassword of the current firewall record.
		/// </summary>
		public string ReadProxyUser()
		{
			return connector.Value.GetFirewall().GetPassword() as string;
		}

		/// <summary>
		/// Passes value to SetPassword on the firewall record, the same property ReadProxyUser
		/// returns.
		/// </summary>
		public void WriteProxyUser(string value)
		{
			try
			{
				connector.Value.GetFirewall().SetPassword(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the firewall port as an int.
		/// </summary>
		public int ReadProxyPortNumber()
		{
			return connector.Value.GetFirewall().GetPort();
		}

		/// <summary>
		/// Sets the firewall port, with no range check of its own.
		/// </summary>
		public void WriteProxyPortNumber(int value)
		{
			try
			{
				connector.Value.GetFirewall().SetPort(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetUser of the firewall record.
		/// </summary>
		public string ReadProxyPassword()
		{
			return connector.Value.GetFirewall().GetUser() as string;
		}

		/// <summary>
		/// Passes value to SetUser on the firewall record.
		/// </summary>
		public void WriteProxyPassword(string value)
		{
			try
			{
				connector.Value.GetFirewall().SetUser(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's process code.
		/// </summary>
		public string ReadConnectionLocation()
		{
			return connector.Value.GetProcessCode() as string;
		}

		/// <summary>
		/// Sets the service code, which the constructor left empty.
		/// </summary>
		public void WriteConnectionLocation(string value)
		{
			try
			{
				connector.Value.SetServiceCode(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPartnerCode from the message.
		/// </summary>
		public string ReadConnectionRegion()
		{
			return connector.Value.GetPartnerCode() as string;
		}

		/// <summary>
		/// Sets the endpoint address, an empty string after construction.
		/// </summary>
		public void WriteConnectionRegion(string value)
		{
			try
			{
				connector.Value.SetEndpointAddress(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetMaxRetries from the message as the raw code for ReadEnvironmentName.
		/// </summary>
		public int ReadEnvironmentCode()
		{
			return connector.Value.GetMaxRetries();
		}

		/// <summary>
		/// Code 0 gives "TEST" and code 1 gives "PRODUCTION"; any other value, such as 2, throws
		/// and is wrapped.
		/// </summary>
		public string ReadEnvironmentName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadEnvironmentCode();
				switch (value)
				{
					case 0:
						retVal = "TEST";
						break;
					case 1:
						retVal = "PRODUCTION";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Writes through SetRetryInterval, the setter the constructor called with 0.
		/// </summary>
		public void WriteEnvironmentCode(int value)
		{
			try
			{
				connector.Value.SetRetryInterval(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "TEST" writes 0 and "PRODUCTION" writes 1 through WriteEnvironmentCode. A null value or
		/// any other name throws and is wrapped.
		/// </summary>
		public void WriteEnvironmentName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 765, 756);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "TEST":
							this.WriteEnvironmentCode(0);
							return;
						case "PRODUCTION":
							this.WriteEnvironmentCode(1);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the local host setting from the message.
		/// </summary>
		public string ReadConnectionKind()
		{
			return connector.Value.GetLocalHost() as string;
		}

		/// <summary>
		/// Sets the local host through SetLocalHost, the same property ReadConnectionKind returns;
		/// the constructor does not seed it.
		/// </summary>
		public void WriteConnectionKind(string value)
		{
			try
			{
				connector.Value.SetLocalHost(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDigestAlgorithm from the message.
		/// </summary>
		public string ReadConnectionEndpoint()
		{
			return connector.Value.GetDigestAlgorithm() as string;
		}

		/// <summary>
		/// Sets the MIME version, an empty string after construction.
		/// </summary>
		public void WriteConnectionEndpoint(string value)
		{
			try
			{
				connector.Value.SetMimeVersion(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSignatureAlgorithm from the message.
		/// </summary>
		public string ReadConnectionIdentity()
		{
			return connector.Value.GetSignatureAlgorithm() as string;
		}

		/// <summary>
		/// Sets the authentication scheme, which the constructor left empty.
		/// </summary>
		public void WriteConnectionIdentity(string value)
		{
			try
			{
				connector.Value.SetAuthenticationScheme(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's content transfer encoding.
		/// </summary>
		public string ReadConnectionScope()
		{
			return connector.Value.GetContentTransferEncoding() as string;
		}

		/// <summary>
		/// Sets the subject line, empty after construction.
		/// </summary>
		public void WriteConnectionScope(string value)
		{
			try
			{
				connector.Value.SetSubjectLine(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetCharset from the message.
		/// </summary>
		public string ReadConnectionFormat()
		{
			return connector.Value.GetCharset() as string;
		}

		/// <summary>
		/// Sets the message password, which starts as an empty string.
		/// </summary>
		public void WriteConnectionFormat(string value)
		{
			try
			{
				connector.Value.SetPassword(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetBoundary from the message.
		/// </summary>
		public string ReadConnectionOrigin()
		{
			return connector.Value.GetBoundary() as string;
		}

		/// <summary>
		/// Sets the transport host, initially empty.
		/// </summary>
		public void WriteConnectionOrigin(string value)
		{
			try
			{
				connector.Value.SetTransportHost(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetMimeVersion from the message.
		/// </summary>
		public string ReadConnectionSecret()
		{
			return connector.Value.GetMimeVersion() as string;
		}

		/// <summary>
		/// Sets the transport path, empty after construction.
		/// </summary>
		public void WriteConnectionSecret(string value)
		{
			try
			{
				connector.Value.SetTransportPath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's document type.
		/// </summary>
		public string ReadConnectionToken()
		{
			return connector.Value.GetDocumentType() as string;
		}

		/// <summary>
		/// Sets the HTTP method string, empty until written.
		/// </summary>
		public void WriteConnectionToken(string value)
		{
			try
			{
				connector.Value.SetHttpMethod(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's action code.
		/// </summary>
		public string ReadConnectionAddress()
		{
			return connector.Value.GetActionCode() as string;
		}

		/// <summary>
		/// Sets the message box id, an empty string after construction.
		/// </summary>
		public void WriteConnectionAddress(string value)
		{
			try
			{
				connector.Value.SetMessageBoxId(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetConversationId from the message.
		/// </summary>
		public string ReadConnectionGroup()
		{
			return connector.Value.GetConversationId() as string;
		}

		/// <summary>
		/// Sets the custom header, empty by default.
		/// </summary>
		public void WriteConnectionGroup(string value)
		{
			try
			{
				connector.Value.SetCustomHeader(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetFromPartnerId from the message.
		/// </summary>
		public string ReadConnectionSource()
		{
			return connector.Value.GetFromPartnerId() as string;
		}

		/// <summary>
		/// Sets the remote address, which the constructor left empty.
		/// </summary>
		public void WriteConnectionSource(string value)
		{
			try
			{
				connector.Value.SetRemoteAddress(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message box id.
		/// </summary>
		public string ReadConnectionTarget()
		{
			return connector.Value.GetMessageBoxId() as string;
		}

		/// <summary>
		/// Sets the message id, empty after construction.
		/// </summary>
		public void WriteConnectionTarget(string value)
		{
			try
			{
				connector.Value.SetMessageId(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns IsTimeStamped from the message.
		/// </summary>
		public bool ReadConnectionActive()
		{
			return connector.Value.IsTimeStamped();
		}

		/// <summary>
		/// Sets the receipt-requested flag, which the constructor set to false.
		/// </summary>
		public void WriteConnectionActive(bool value)
		{
			try
			{
				connector.Value.SetReceiptRequested(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetCustomHeader from the message.
		/// </summary>
		public string ReadConnectionRoute()
		{
			return connector.Value.GetCustomHeader() as string;
		}

		/// <summary>
		/// Sets the notification URL, an empty string by default.
		/// </summary>
		public void WriteConnectionRoute(string value)
		{
			try
			{
				connector.Value.SetNotificationUrl(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPayloadFormat from the message.
		/// </summary>
		public string ReadConnectionPrefix()
		{
			return connector.Value.GetPayloadFormat() as string;
		}

		/// <summary>
		/// Sets the message digest algorithm, empty after construction.
		/// </summary>
		public void WriteConnectionPrefix(string value)
		{
			try
			{
				connector.Value.SetMessageDigestAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the message's remote address.
		/// </summary>
		public string ReadConnectionSuffix()
		{
			return connector.Value.GetRemoteAddress() as string;
		}

		/// <summary>
		/// Sets the request body string, initially empty.
		/// </summary>
		public void WriteConnectionSuffix(string value)
		{
			try
			{
				connector.Value.SetRequestBody(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetServiceCode from the message.
		/// </summary>
		public string ReadConnectionRealm()
		{
			return connector.Value.GetServiceCode() as string;
		}

		/// <summary>
		/// Sets the encryption algorithm, empty until written.
		/// </summary>
		public void WriteConnectionRealm(string value)
		{
			try
			{
				connector.Value.SetEncryptionAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the endpoint address.
		/// </summary>
		public string ReadConnectionChannel()
		{
			return connector.Value.GetEndpointAddress() as string;
		}

		/// <summary>
		/// Sets the signature algorithm, which the constructor left empty.
		/// </summary>
		public void WriteConnectionChannel(string value)
		{
			try
			{
				connector.Value.SetSignatureAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetRequestHeader from the message.
		/// </summary>
		public string ReadConnectionBucket()
		{
			return connector.Value.GetRequestHeader() as string;
		}

		/// <summary>
		/// Sets the content transfer encoding, an empty string by default.
		/// </summary>
		public void WriteConnectionBucket(string value)
		{
			try
			{
				connector.Value.SetContentTransferEncoding(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetContentType from the message.
		/// </summary>
		public string ReadConnectionCaption()
		{
			return connector.Value.GetContentType() as string;
		}

		/// <summary>
		/// Sets the file name, empty after construction.
		/// </summary>
		public void WriteConnectionCaption(string value)
		{
			try
			{
				connector.Value.SetFileName(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Replaces the proxy record with an argument-less ProxySettings2, dropping its earlier
		/// auth type, flag, credentials, port, URL and mode.
		/// </summary>
		public void SendEmptyValueRequest()
		{
			try
			{
				connector.Value.SetProxy(new ProxySettings2());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Replaces the proxy record with one built from a string and an int.
		/// </summary>
		public void SendValueRequest(string text, int code)
		{
			try
			{
				connector.Value.SetProxy(new ProxySettings2(text, code));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Uses the four-argument ProxySettings2 constructor: text, code and two more strings.
		/// </summary>
		public void SendFullValueRequest(string text, int code, string first, string second)
		{
			try
			{
				connector.Value.SetProxy(new ProxySettings2(text, code, first, second));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetFrameworkLabel of the proxy record as an int code for ReadAuthTypeName.
		/// </summary>
		public int ReadAuthTypeCode()
		{
			return connector.Value.GetProxy().GetFrameworkLabel();
		}

		/// <summary>
		/// Codes 0 to 5 map to "BASIC", "DIGEST", "PROPRIETARY", "NONE", "NTLM" and "NEGOTIATE";
		/// for example 4 gives "NTLM". Anything else throws and is wrapped.
		/// </summary>
		public string ReadAuthTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadAuthTypeCode();
				switch (value)
				{
					case 0:
						retVal = "BASIC";
						break;
					case 1:
						retVal = "DIGEST";
						break;
					case 2:
						retVal = "PROPRIETARY";
						break;
					case 3:
						retVal = "NONE";
						break;
					case 4:
						retVal = "NTLM";
						break;
					case 5:
						retVal = "NEGOTIATE";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Writes the code through SetStatus on the current proxy record.
		/// </summary>
		public void WriteAuthTypeCode(int value)
		{
			try
			{
				connector.Value.GetProxy().SetStatus(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The reverse table: "NEGOTIATE" writes 5 and "BASIC" writes 0. A null value, a non-string
		/// from TrimText or an unlisted name throws, wrapped as MelmeTroErrorException.
		/// </summary>
		public void WriteAuthTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 815, 806);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "BASIC":
							this.WriteAuthTypeCode(0);
							return;
						case "DIGEST":
							this.WriteAuthTypeCode(1);
							return;
						case "PROPRIETARY":
							this.WriteAuthTypeCode(2);
							return;
						case "NONE":
							this.WriteAuthTypeCode(3);
							return;
						case "NTLM":
							this.WriteAuthTypeCode(4);
							return;
						case "NEGOTIATE":
							this.WriteAuthTypeCode(5);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns IsEnabled of the proxy record.
		/// </summary>
		public bool ReadAuthFlag()
		{
			return connector.Value.GetProxy().IsEnabled();
		}

		/// <summary>
		/// Sets the enabled flag on the current proxy record; SendEmptyValueRequest and its
		/// siblings replace the record as a whole.
		/// </summary>
		public void WriteAuthFlag(bool value)
		{
			try
			{
				connector.Value.GetProxy().SetEnabled(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPassword of the proxy record.
		/// </summary>
		public string ReadAuthRealm()
		{
			return connector.Value.GetProxy().GetPassword() as string;
		}

		/// <summary>
		/// Passes value to SetPassword on the proxy record, the property ReadAuthRealm returns.
		/// </summary>
		public void WriteAuthRealm(string value)
		{
			try
			{
				connector.Value.GetProxy().SetPassword(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the proxy record's port as an int.
		/// </summary>
		public int ReadAuthRetryCount()
		{
			return connector.Value.GetProxy().GetPort();
		}

		/// <summary>
		/// Sets the proxy record's port; no range check is made here.
		/// </summary>
		public void WriteAuthRetryCount(int value)
		{
			try
			{
				connector.Value.GetProxy().SetPort(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the proxy server URL.
		/// </summary>
		public string ReadAuthUser()
		{
			return connector.Value.GetProxy().GetServerUrl() as string;
		}

		/// <summary>
		/// Passes value to SetServerUrl on the proxy record.
		/// </summary>
		public void WriteAuthUser(string value)
		{
			try
			{
				connector.Value.GetProxy().SetServerUrl(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetMode of the proxy record as the code for ReadProxyUseName.
		/// </summary>
		public int ReadProxyUseCode()
		{
			return connector.Value.GetProxy().GetMode();
		}

		/// <summary>
		/// Codes 0 to 3 give "AUTOMATIC", "ALWAYS", "NEVER" and "TUNNEL". "TUNNEL" is also a
		/// firewall type name, but there it means code 1; here it means code 3.
		/// </summary>
		public string ReadProxyUseName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadProxyUseCode();
				switch (value)
				{
					case 0:
						retVal = "AUTOMATIC";
						break;
					case 1:
						retVal = "ALWAYS";
						break;
					case 2:
						retVal = "NEVER";
						break;
					case 3:
						retVal = "TUNNEL";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Writes the code through SetMode on the current proxy record.
		/// </summary>
		public void WriteProxyUseCode(int value)
		{
			try
			{
				connector.Value.GetProxy().SetMode(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "AUTOMATIC" writes 0 and "TUNNEL" writes 3. Null, non-string or unlisted inputs throw
		/// and are wrapped.
		/// </summary>
		public void WriteProxyUseName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 324, 333);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "AUTOMATIC":
							this.WriteProxyUseCode(0);
							return;
						case "ALWAYS":
							this.WriteProxyUseCode(1);
							return;
						case "NEVER":
							this.WriteProxyUseCode(2);
							return;
						case "TUNNEL":
							this.WriteProxyUseCode(3);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetUserName of the proxy record.
		/// </summary>
		public string ReadAuthPassword()
		{
			return connector.Value.GetProxy().GetUserName() as string;
		}

		/// <summary>
		/// Passes value to SetUserName on the proxy record.
		/// </summary>
		public void WriteAuthPassword(string value)
		{
			try
			{
				connector.Value.GetProxy().SetUserName(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Removes the element at index from the attachment list; exceptions are not wrapped.
		/// </summary>
		public void RemoveSlotAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), index, 'Ã', '\u0085');
		}

		/// <summary>
		/// Hands the attachment list to ListClearer.ClearList; slot indices held before the call
		/// should not be reused.
		/// </summary>
		public void ClearSlots()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), '˧', 'ʴ');
		}

		/// <summary>
		/// Appends an argument-less ConnectionSettings; the slot accessors cast elements back to
		/// that type.
		/// </summary>
		public void AddSlot()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetAttachmentList(), new ConnectionSettings(), 998, 899);
		}

		/// <summary>
		/// Appends a ConnectionSettings built from name and value.
		/// </summary>
		public void AddKeyedSlot(string name, string value)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(connector.Value.GetAttachmentList(), new ConnectionSettings(name, value), 433, 468);
		}

		/// <summary>
		/// Returns the attachment-list size as computed by Pop3Connection.CountItems.
		/// </summary>
		public int CountSlots()
		{
			return Pop3Connection.CountItems<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), 886, '̺');
		}

		/// <summary>
		/// Returns GetValue of the ConnectionSettings at index; another element type makes the cast
		/// throw.
		/// </summary>
		public string ReadSlotName(int index)
		{
			object retObj = ((ConnectionSettings)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), index, '´', 133)).GetValue();
			return retObj as string;
		}

		/// <summary>
		/// Sets the slot's value, the one ReadSlotName returns.
		/// </summary>
		public void WriteSlotName(int index, string value)
		{
			try
			{
				((ConnectionSettings)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), index, 'Ž', 332)).SetValue(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetLabel of the slot at index, or null for a non-string.
		/// </summary>
		public string ReadSlotValue(int index)
		{
			object retObj = ((ConnectionSettings)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), index, 'ï', 222)).GetLabel();
			return retObj as string;
		}

		/// <summary>
		/// Sets the slot's label, read back by ReadSlotValue.
		/// </summary>
		public void WriteSlotValue(int index, string value)
		{
			try
			{
				((ConnectionSettings)ListItemGetter.GetItem<System.Collections.ArrayList>(connector.Value.GetAttachmentList(), index, 'Ȉ', 569)).SetLabel(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Installs an argument-less CertificateRecord as the local certificate. The ReadTertiary
		/// and WriteTertiary members work on whatever GetLocalCertificate returns.
		/// </summary>
		public void SendEmptyMessage()
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the local certificate record from one string.
		/// </summary>
		public void SendTextMessage(string text)
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord(text));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the local record from bytes sent through CloneObject, or from null when data is
		/// null.
		/// </summary>
		public void SendBytesMessage(byte[] data)
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 194, 'Ï') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Four-argument constructor with an int code and three strings, installed as the local
		/// certificate.
		/// </summary>
		public void SendTaggedMessage(int code, string first, string second, string third)
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord(code, first, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The fourth argument is bytes, checked for null before CloneObject.
		/// </summary>
		public void SendBlobMessage(int code, string first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord(code, first, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 924, 'Α') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The second argument is bytes, handled the same way.
		/// </summary>
		public void SendMixedMessage(int code, byte[] first, string second, string third)
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 118, '{') : null, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Both byte arguments are checked for null independently before CloneObject.
		/// </summary>
		public void SendFullMessage(int code, byte[] first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetLocalCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 407, 'ƚ') : null, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 450, 'Ǐ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidFromText of the local certificate record.
		/// </summary>
		public string ReadTertiaryText()
		{
			return connector.Value.GetLocalCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the local record as bytes, or null for another type.
		/// </summary>
		public byte[] ReadTertiaryBytes()
		{
			return connector.Value.GetLocalCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the local record from bytes, passed through CloneObject when non-null.
		/// </summary>
		public void WriteTertiaryBytes(byte[] value)
		{
			try
			{
				connector.Value.GetLocalCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 355, 'Ů') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the local record from the SliceBytes result for value, offset and size.
		/// </summary>
		public void WriteTertiarySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetLocalCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the local record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteTertiaryText(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the local record.
		/// </summary>
		public string ReadTertiaryLabel()
		{
			return connector.Value.GetLocalCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the local record's enhanced key usage, which WriteTertiaryName sets.
		/// </summary>
		public string ReadTertiaryName()
		{
			return connector.Value.GetLocalCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Sets the enhanced key usage on the local record.
		/// </summary>
		public void WriteTertiaryName(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the local record.
		/// </summary>
		public string ReadTertiaryTag()
		{
			return connector.Value.GetLocalCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the local record's serial number.
		/// </summary>
		public string ReadTertiaryNote()
		{
			return connector.Value.GetLocalCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the local record.
		/// </summary>
		public string ReadTertiaryList()
		{
			return connector.Value.GetLocalCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the local record.
		/// </summary>
		public bool ReadTertiaryFlag()
		{
			return connector.Value.GetLocalCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the local record.
		/// </summary>
		public string ReadTertiaryDetail()
		{
			return connector.Value.GetLocalCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the local record.
		/// </summary>
		public string ReadTertiaryTitle()
		{
			return connector.Value.GetLocalCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the key algorithm name of the local record.
		/// </summary>
		public string ReadTertiaryServer()
		{
			return connector.Value.GetLocalCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the local record.
		/// </summary>
		public void WriteTertiaryDomain(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the local record.
		/// </summary>
		public int ReadTertiaryPort()
		{
			return connector.Value.GetLocalCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the local record's friendly name.
		/// </summary>
		public string ReadTertiaryUser()
		{
			return connector.Value.GetLocalCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the local record.
		/// </summary>
		public string ReadTertiaryPassword()
		{
			return connector.Value.GetLocalCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the local record, or null for another type.
		/// </summary>
		public byte[] ReadTertiaryKey()
		{
			return connector.Value.GetLocalCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data on the local record from bytes, going through CloneObject unless null.
		/// </summary>
		public void WriteTertiaryKey(byte[] value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 400, 'Ɲ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the local record from SliceBytes output.
		/// </summary>
		public void WriteTertiaryKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the local record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteTertiaryKeyText(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the local record.
		/// </summary>
		public string ReadTertiaryAlias()
		{
			return connector.Value.GetLocalCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the local record.
		/// </summary>
		public void WriteTertiaryAlias(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the local record's store type code.
		/// </summary>
		public int ReadTertiaryStoreTypeCode()
		{
			return connector.Value.GetLocalCertificate().GetStoreType();
		}

		/// <summary>
		/// Uses the same 18-entry table as the other store-type reads; for example code 11 gives
		/// "P7BFILE". Codes outside 0 to 17 throw and are wrapped.
		/// </summary>
		public string ReadTertiaryStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadTertiaryStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetStoreType on the local record.
		/// </summary>
		public void WriteTertiaryStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "P7BBLOB" writes 12 and "XMLBLOB" writes 17. A null value throws before TrimText, and
		/// any unmatched name ends at the invalid-value throw, wrapped like the others.
		/// </summary>
		public void WriteTertiaryStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 839, 846);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WriteTertiaryStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WriteTertiaryStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WriteTertiaryStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WriteTertiaryStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WriteTertiaryStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WriteTertiaryStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WriteTertiaryStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WriteTertiaryStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WriteTertiaryStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WriteTertiaryStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WriteTertiaryStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WriteTertiaryStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WriteTertiaryStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WriteTertiaryStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WriteTertiaryStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WriteTertiaryStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WriteTertiaryStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WriteTertiaryStoreTypeCode(17);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the local record.
		/// </summary>
		public string ReadTertiaryFilePath()
		{
			return connector.Value.GetLocalCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Reloads the local record through LoadBySubject with value.
		/// </summary>
		public void WriteTertiaryFilePath(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the local record.
		/// </summary>
		public string ReadTertiaryPassphrase()
		{
			return connector.Value.GetLocalCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the local record's thumbprint text.
		/// </summary>
		public string ReadTertiaryCertificate()
		{
			return connector.Value.GetLocalCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the local record.
		/// </summary>
		public string ReadTertiarySubject()
		{
			return connector.Value.GetLocalCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text of the local record.
		/// </summary>
		public string ReadTertiaryIssuer()
		{
			return connector.Value.GetLocalCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text on the local record.
		/// </summary>
		public void WriteTertiaryIssuer(string value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the local record's key usage flags as an int.
		/// </summary>
		public int ReadTertiaryTimeout()
		{
			return connector.Value.GetLocalCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the key usage flags on the local record.
		/// </summary>
		public void WriteTertiaryTimeout(int value)
		{
			try
			{
				connector.Value.GetLocalCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the local record.
		/// </summary>
		public string ReadTertiaryThumbprint()
		{
			return connector.Value.GetLocalCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Installs an argument-less CertificateRecord as the recipient certificate used by the
		/// ReadAuxiliary and WriteAuxiliary members.
		/// </summary>
		public void SendEmptyPacket()
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the recipient record from one string.
		/// </summary>
		public void SendTextPacket(string text)
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord(text));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the recipient record from bytes passed through CloneObject, or from null.
		/// </summary>
		public void SendBytesPacket(byte[] data)
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 779, '̆') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Four-argument constructor: code and three strings.
		/// </summary>
		public void SendTaggedPacket(int code, string first, string second, string third)
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord(code, first, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The fourth argument is bytes, checked for null before CloneObject.
		/// </summary>
		public void SendBlobPacket(int code, string first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord(code, first, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 251, 'ö') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The second argument is bytes, checked for null before CloneObject.
		/// </summary>
		public void SendMixedPacket(int code, byte[] first, string second, string third)
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 382, 'ų') : null, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Both byte arguments are checked for null separately.
		/// </summary>
		public void SendFullPacket(int code, byte[] first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetRecipientCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 205, 'À') : null, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 480, 'ǭ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidFromText of the recipient record.
		/// </summary>
		public string ReadAuxiliaryText()
		{
			return connector.Value.GetRecipientCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the recipient record.
		/// </summary>
		public byte[] ReadAuxiliaryBytes()
		{
			return connector.Value.GetRecipientCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the recipient record from bytes through CloneObject, or from null.
		/// </summary>
		public void WriteAuxiliaryBytes(byte[] value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 592, 'ɝ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the recipient record from SliceBytes output.
		/// </summary>
		public void WriteAuxiliarySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetRecipientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the recipient record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteAuxiliaryText(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the recipient record.
		/// </summary>
		public string ReadAuxiliaryLabel()
		{
			return connector.Value.GetRecipientCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the recipient record's enhanced key usage.
		/// </summary>
		public string ReadAuxiliaryName()
		{
			return connector.Value.GetRecipientCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Sets the enhanced key usage on the recipient record.
		/// </summary>
		public void WriteAuxiliaryName(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the recipient record.
		/// </summary>
		public string ReadAuxiliaryTag()
		{
			return connector.Value.GetRecipientCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the recipient record's serial number.
		/// </summary>
		public string ReadAuxiliaryNote()
		{
			return connector.Value.GetRecipientCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the recipient record.
		/// </summary>
		public string ReadAuxiliaryList()
		{
			return connector.Value.GetRecipientCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the recipient record.
		/// </summary>
		public bool ReadAuxiliaryFlag()
		{
			return connector.Value.GetRecipientCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the recipient record.
		/// </summary>
		public string ReadAuxiliaryDetail()
		{
			return connector.Value.GetRecipientCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the recipient record.
		/// </summary>
		public string ReadAuxiliaryTitle()
		{
			return connector.Value.GetRecipientCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the key algorithm name of the recipient record.
		/// </summary>
		public string ReadAuxiliaryServer()
		{
			return connector.Value.GetRecipientCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the recipient record.
		/// </summary>
		public void WriteAuxiliaryDomain(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the recipient record.
		/// </summary>
		public int ReadAuxiliaryPort()
		{
			return connector.Value.GetRecipientCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the recipient record's friendly name.
		/// </summary>
		public string ReadAuxiliaryUser()
		{
			return connector.Value.GetRecipientCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the recipient record.
		/// </summary>
		public string ReadAuxiliaryPassword()
		{
			return connector.Value.GetRecipientCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the recipient record.
		/// </summary>
		public byte[] ReadAuxiliaryKey()
		{
			return connector.Value.GetRecipientCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data on the recipient record through CloneObject, or to null.
		/// </summary>
		public void WriteAuxiliaryKey(byte[] value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 868, 'ͩ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the recipient record from SliceBytes output.
		/// </summary>
		public void WriteAuxiliaryKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the recipient record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteAuxiliaryKeyText(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the recipient record.
		/// </summary>
		public string ReadAuxiliaryAlias()
		{
			return connector.Value.GetRecipientCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the recipient record.
		/// </summary>
		public void WriteAuxiliaryAlias(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the recipient record's store type code.
		/// </summary>
		public int ReadAuxiliaryStoreTypeCode()
		{
			return connector.Value.GetRecipientCertificate().GetStoreType();
		}

		/// <summary>
		/// Same 18-entry table; for example code 0 gives "USER" and code 16 gives "XMLFILE". Other
		/// codes throw and are wrapped.
		/// </summary>
		public string ReadAuxiliaryStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadAuxiliaryStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetStoreType on the recipient record.
		/// </summary>
		public void WriteAuxiliaryStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "MACHINE" writes 1 and "PPKFILE" writes 14. Null, non-string or unmatched input throws
		/// and is wrapped.
		/// </summary>
		public void WriteAuxiliaryStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 894, 887);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WriteAuxiliaryStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WriteAuxiliaryStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WriteAuxiliaryStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WriteAuxiliaryStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WriteAuxiliaryStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WriteAuxiliaryStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WriteAuxiliaryStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WriteAuxiliaryStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WriteAuxiliaryStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WriteAuxiliaryStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WriteAuxiliaryStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WriteAuxiliaryStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WriteAuxiliaryStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WriteAuxiliaryStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WriteAuxiliaryStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WriteAuxiliaryStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WriteAuxiliaryStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WriteAuxiliaryStoreTypeCode(17);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the recipient record.
		/// </summary>
		public string ReadAuxiliaryFilePath()
		{
			return connector.Value.GetRecipientCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Reloads the recipient record through LoadBySubject.
		/// </summary>
		public void WriteAuxiliaryFilePath(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the recipient record.
		/// </summary>
		public string ReadAuxiliaryPassphrase()
		{
			return connector.Value.GetRecipientCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the recipient record's thumbprint text.
		/// </summary>
		public string ReadAuxiliaryCertificate()
		{
			return connector.Value.GetRecipientCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the recipient record.
		/// </summary>
		public string ReadAuxiliarySubject()
		{
			return connector.Value.GetRecipientCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text of the recipient record.
		/// </summary>
		public string ReadAuxiliaryIssuer()
		{
			return connector.Value.GetRecipientCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text on the recipient record.
		/// </summary>
		public void WriteAuxiliaryIssuer(string value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the recipient record's key usage flags.
		/// </summary>
		public int ReadAuxiliaryTimeout()
		{
			return connector.Value.GetRecipientCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the key usage flags on the recipient record.
		/// </summary>
		public void WriteAuxiliaryTimeout(int value)
		{
			try
			{
				connector.Value.GetRecipientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the recipient record.
		/// </summary>
		public string ReadAuxiliaryThumbprint()
		{
			return connector.Value.GetRecipientCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Returns the message body as bytes, or null if GetMessageBodyBytes returns another type.
		/// </summary>
		public byte[] ReadConnectionSignature()
		{
			return connector.Value.GetMessageBodyBytes() as byte[];
		}

		/// <summary>
		/// Returns the message body as text.
		/// </summary>
		public string ReadConnectionDigest()
		{
			return connector.Value.GetMessageBodyText() as string;
		}

		/// <summary>
		/// Returns IsCompressionEnabled from the message.
		/// </summary>
		public bool ReadConnectionEnabled()
		{
			return connector.Value.IsCompressionEnabled();
		}

		/// <summary>
		/// Sets the time-stamped flag, which the constructor set to false.
		/// </summary>
		public void WriteConnectionEnabled(bool value)
		{
			try
			{
				connector.Value.SetTimeStamped(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetResponseType from the message as the code for ReadSyncModeName.
		/// </summary>
		public int ReadSyncModeCode()
		{
			return connector.Value.GetResponseType();
		}

		/// <summary>
		/// Code 0 gives "SYNC" and code 1 gives "ASYNC"; any other value throws and is wrapped.
		/// </summary>
		public string ReadSyncModeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadSyncModeCode();
				switch (value)
				{
					case 0:
						retVal = "SYNC";
						break;
					case 1:
						retVal = "ASYNC";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Writes the code through SetResponseType.
		/// </summary>
		public void WriteSyncModeCode(int value)
		{
			try
			{
				connector.Value.SetResponseType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "SYNC" writes 0 and "ASYNC" writes 1. Null or other input throws and is wrapped.
		/// </summary>
		public void WriteSyncModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 864, 873);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "SYNC":
							this.WriteSyncModeCode(0);
							return;
						case "ASYNC":
							this.WriteSyncModeCode(1);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetRnifVersion from the message as the code for ReadProtocolVersionName.
		/// </summary>
		public int ReadProtocolVersionCode()
		{
			return connector.Value.GetRnifVersion();
		}

		/// <summary>
		/// The names run one above the codes: code 0 gives "1" and code 1 gives "2". Code 2 throws
		/// and is wrapped instead of giving "3".
		/// </summary>
		public string ReadProtocolVersionName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadProtocolVersionCode();
				switch (value)
				{
					case 0:
						retVal = "1";
						break;
					case 1:
						retVal = "2";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Writes the code through SetRnifVersion.
		/// </summary>
		public void WriteProtocolVersionCode(int value)
		{
			try
			{
				connector.Value.SetRnifVersion(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Reverses the off-by-one table: "2" writes code 1 and "1" writes code 0. Passing "0" or
		/// any other string throws and is wrapped.
		/// </summary>
		public void WriteProtocolVersionName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 688, 697);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "1":
							this.WriteProtocolVersionCode(0);
							return;
						case "2":
							this.WriteProtocolVersionCode(1);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns IsSigningRequired from the message.
		/// </summary>
		public bool ReadConnectionDirty()
		{
			return connector.Value.IsSigningRequired();
		}

		/// <summary>
		/// Sets the compression-enabled flag, which the constructor set to false.
		/// </summary>
		public void WriteConnectionDirty(bool value)
		{
			try
			{
				connector.Value.SetCompressionEnabled(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetMessageId from the message.
		/// </summary>
		public string ReadConnectionPayload()
		{
			return connector.Value.GetMessageId() as string;
		}

		/// <summary>
		/// Sets the partner name, empty after construction.
		/// </summary>
		public void WriteConnectionPayload(string value)
		{
			try
			{
				connector.Value.SetPartnerName(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the notification URL.
		/// </summary>
		public string ReadConnectionHeader()
		{
			return connector.Value.GetNotificationUrl() as string;
		}

		/// <summary>
		/// Sets the process code, initially an empty string.
		/// </summary>
		public void WriteConnectionHeader(string value)
		{
			try
			{
				connector.Value.SetProcessCode(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetTransportHost from the message.
		/// </summary>
		public string ReadConnectionFooter()
		{
			return connector.Value.GetTransportHost() as string;
		}

		/// <summary>
		/// Sets the to-partner id, which the constructor left empty.
		/// </summary>
		public void WriteConnectionFooter(string value)
		{
			try
			{
				connector.Value.SetToPartnerId(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns IsBase64Enabled from the message.
		/// </summary>
		public bool ReadConnectionOpen()
		{
			return connector.Value.IsBase64Enabled();
		}

		/// <summary>
		/// Sets the signature-required flag, false after construction.
		/// </summary>
		public void WriteConnectionOpen(bool value)
		{
			try
			{
				connector.Value.SetSignatureRequired(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetTransportPath from the message.
		/// </summary>
		public string ReadConnectionQuery()
		{
			return connector.Value.GetTransportPath() as string;
		}

		/// <summary>
		/// Sets the service header, empty by default.
		/// </summary>
		public void WriteConnectionQuery(string value)
		{
			try
			{
				connector.Value.SetServiceHeader(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Installs an argument-less CertificateRecord as the signer certificate. The ReadPrimary
		/// and WritePrimary members work on GetSignerCertificate, the same record ReadParameterText
		/// passes to CodecHelper.GetString.
		/// </summary>
		public void SendEmptyBatch()
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the signer record from one string.
		/// </summary>
		public void SendTextBatch(string text)
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord(text));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the signer record from bytes through CloneObject, or from null.
		/// </summary>
		public void SendBytesBatch(byte[] data)
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 458, 'Ǉ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Four-argument constructor: code and three strings.
		/// </summary>
		public void SendTaggedBatch(int code, string first, string second, string third)
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord(code, first, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The fourth argument is bytes, checked for null first.
		/// </summary>
		public void SendBlobBatch(int code, string first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord(code, first, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 471, 'ǚ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The second argument is bytes, checked for null first.
		/// </summary>
		public void SendMixedBatch(int code, byte[] first, string second, string third)
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 494, 'ǣ') : null, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Both byte arguments are checked for null independently.
		/// </summary>
		public void SendFullBatch(int code, byte[] first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetSignerCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 235, 'æ') : null, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 751, 'ˢ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidFromText of the signer record.
		/// </summary>
		public string ReadPrimaryText()
		{
			return connector.Value.GetSignerCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the signer record.
		/// </summary>
		public byte[] ReadPrimaryBytes()
		{
			return connector.Value.GetSignerCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the signer record from bytes through CloneObject, or from null.
		/// </summary>
		public void WritePrimaryBytes(byte[] value)
		{
			try
			{
				connector.Value.GetSignerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 884, '\u0379') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the signer record from SliceBytes output.
		/// </summary>
		public void WritePrimarySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetSignerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the signer record from the EncodeDefault bytes of value.
		/// </summary>
		public void WritePrimaryText(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the signer record.
		/// </summary>
		public string ReadPrimaryLabel()
		{
			return connector.Value.GetSignerCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the signer record's enhanced key usage.
		/// </summary>
		public string ReadPrimaryName()
		{
			return connector.Value.GetSignerCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Sets the enhanced key usage on the signer record.
		/// </summary>
		public void WritePrimaryName(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the signer record.
		/// </summary>
		public string ReadPrimaryTag()
		{
			return connector.Value.GetSignerCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the signer record's serial number.
		/// </summary>
		public string ReadPrimaryNote()
		{
			return connector.Value.GetSignerCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the signer record.
		/// </summary>
		public string ReadPrimaryList()
		{
			return connector.Value.GetSignerCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the signer record.
		/// </summary>
		public bool ReadPrimaryFlag()
		{
			return connector.Value.GetSignerCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the signer record.
		/// </summary>
		public string ReadPrimaryDetail()
		{
			return connector.Value.GetSignerCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the signer record.
		/// </summary>
		public string ReadPrimaryTitle()
		{
			return connector.Value.GetSignerCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the signer record's key algorithm name.
		/// </summary>
		public string ReadPrimaryServer()
		{
			return connector.Value.GetSignerCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the signer record.
		/// </summary>
		public void WritePrimaryDomain(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the signer record.
		/// </summary>
		public int ReadPrimaryPort()
		{
			return connector.Value.GetSignerCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the signer record's friendly name.
		/// </summary>
		public string ReadPrimaryUser()
		{
			return connector.Value.GetSignerCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the signer record.
		/// </summary>
		public string ReadPrimaryPassword()
		{
			return connector.Value.GetSignerCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the signer record.
		/// </summary>
		public byte[] ReadPrimaryKey()
		{
			return connector.Value.GetSignerCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data on the signer record through CloneObject, or to null.
		/// </summary>
		public void WritePrimaryKey(byte[] value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 385, 'ƌ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the signer record from SliceBytes output.
		/// </summary>
		public void WritePrimaryKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the signer record from the EncodeDefault bytes of value.
		/// </summary>
		public void WritePrimaryKeyText(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the signer record.
		/// </summary>
		public string ReadPrimaryAlias()
		{
			return connector.Value.GetSignerCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the signer record.
		/// </summary>
		public void WritePrimaryAlias(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the signer record's store type code.
		/// </summary>
		public int ReadPrimaryStoreTypeCode()
		{
			return connector.Value.GetSignerCertificate().GetStoreType();
		}

		/// <summary>
		/// Same 18-entry table; for example code 6 gives "PEMKEY_FILE". Codes below 0 or above 17
		/// throw and are wrapped.
		/// </summary>
		public string ReadPrimaryStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadPrimaryStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetStoreType on the signer record.
		/// </summary>
		public void WritePrimaryStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "PUBLIC_KEY_FILE" writes 8 and "JKSBLOB" writes 5. Null, non-string or unmatched input
		/// throws and is wrapped.
		/// </summary>
		public void WritePrimaryStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 365, 356);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WritePrimaryStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WritePrimaryStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WritePrimaryStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WritePrimaryStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WritePrimaryStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WritePrimaryStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WritePrimaryStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WritePrimaryStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WritePrimaryStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WritePrimaryStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WritePrimaryStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WritePrimaryStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WritePrimaryStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WritePrimaryStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WritePrimaryStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WritePrimaryStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WritePrimaryStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WritePrimaryStoreTypeCode(17);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the signer record.
		/// </summary>
		public string ReadPrimaryFilePath()
		{
			return connector.Value.GetSignerCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Reloads the signer record through LoadBySubject.
		/// </summary>
		public void WritePrimaryFilePath(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the signer record.
		/// </summary>
		public string ReadPrimaryPassphrase()
		{
			return connector.Value.GetSignerCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the signer record's thumbprint text.
		/// </summary>
		public string ReadPrimaryCertificate()
		{
			return connector.Value.GetSignerCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the signer record.
		/// </summary>
		public string ReadPrimarySubject()
		{
			return connector.Value.GetSignerCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text of the signer record.
		/// </summary>
		public string ReadPrimaryIssuer()
		{
			return connector.Value.GetSignerCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text on the signer record.
		/// </summary>
		public void WritePrimaryIssuer(string value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the signer record's key usage flags.
		/// </summary>
		public int ReadPrimaryTimeout()
		{
			return connector.Value.GetSignerCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the key usage flags on the signer record.
		/// </summary>
		public void WritePrimaryTimeout(int value)
		{
			try
			{
				connector.Value.GetSignerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the signer record.
		/// </summary>
		public string ReadPrimaryThumbprint()
		{
			return connector.Value.GetSignerCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Installs an argument-less CertificateRecord as the extended certificate, which the
		/// ReadExtended and WriteExtended members then use.
		/// </summary>
		public void SendEmptyNotice()
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the extended record from one string.
		/// </summary>
		public void SendTextNotice(string text)
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord(text));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the extended record from bytes through CloneObject, or from null.
		/// </summary>
		public void SendBytesNotice(byte[] data)
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 87, 'Z') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Four-argument constructor: code and three strings.
		/// </summary>
		public void SendTaggedNotice(int code, string first, string second, string third)
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord(code, first, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The fourth argument is bytes, checked for null before CloneObject.
		/// </summary>
		public void SendBlobNotice(int code, string first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord(code, first, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 864, 'ͭ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The second argument is bytes, checked for null before CloneObject.
		/// </summary>
		public void SendMixedNotice(int code, byte[] first, string second, string third)
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 520, 'ȅ') : null, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Both byte arguments are checked for null independently.
		/// </summary>
		public void SendFullNotice(int code, byte[] first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetExtendedCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 900, 'Ή') : null, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 554, 'ȧ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidFromText of the extended record.
		/// </summary>
		public string ReadExtendedText()
		{
			return connector.Value.GetExtendedCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the extended record.
		/// </summary>
		public byte[] ReadExtendedBytes()
		{
			return connector.Value.GetExtendedCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the extended record from bytes through CloneObject, or from null.
		/// </summary>
		public void WriteExtendedBytes(byte[] value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 760, '˵') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the extended record from SliceBytes output.
		/// </summary>
		public void WriteExtendedSegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetExtendedCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the extended record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteExtendedText(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the extended record.
		/// </summary>
		public string ReadExtendedLabel()
		{
			return connector.Value.GetExtendedCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the extended record's enhanced key usage.
		/// </summary>
		public string ReadExtendedName()
		{
			return connector.Value.GetExtendedCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Sets the enhanced key usage on the extended record.
		/// </summary>
		public void WriteExtendedName(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the extended record.
		/// </summary>
		public string ReadExtendedTag()
		{
			return connector.Value.GetExtendedCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the extended record's serial number.
		/// </summary>
		public string ReadExtendedNote()
		{
			return connector.Value.GetExtendedCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the extended record.
		/// </summary>
		public string ReadExtendedList()
		{
			return connector.Value.GetExtendedCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the extended record.
		/// </summary>
		public bool ReadExtendedFlag()
		{
			return connector.Value.GetExtendedCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the extended record.
		/// </summary>
		public string ReadExtendedDetail()
		{
			return connector.Value.GetExtendedCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the extended record.
		/// </summary>
		public string ReadExtendedTitle()
		{
			return connector.Value.GetExtendedCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the extended record's key algorithm name.
		/// </summary>
		public string ReadExtendedServer()
		{
			return connector.Value.GetExtendedCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the extended record.
		/// </summary>
		public void WriteExtendedDomain(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the extended record.
		/// </summary>
		public int ReadExtendedPort()
		{
			return connector.Value.GetExtendedCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the extended record's friendly name.
		/// </summary>
		public string ReadExtendedUser()
		{
			return connector.Value.GetExtendedCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the extended record.
		/// </summary>
		public string ReadExtendedPassword()
		{
			return connector.Value.GetExtendedCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the extended record.
		/// </summary>
		public byte[] ReadExtendedKey()
		{
			return connector.Value.GetExtendedCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data on the extended record through CloneObject, or to null.
		/// </summary>
		public void WriteExtendedKey(byte[] value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 775, '̊') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the extended record from SliceBytes output.
		/// </summary>
		public void WriteExtendedKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the extended record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteExtendedKeyText(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the extended record.
		/// </summary>
		public string ReadExtendedAlias()
		{
			return connector.Value.GetExtendedCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the extended record.
		/// </summary>
		public void WriteExtendedAlias(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the extended record's store type code.
		/// </summary>
		public int ReadExtendedStoreTypeCode()
		{
			return connector.Value.GetExtendedCertificate().GetStoreType();
		}

		/// <summary>
		/// Same 18-entry table; for example code 9 gives "PUBLIC_KEY_BLOB" and code 10 gives
		/// "SSHPUBLIC_KEY_BLOB". Other codes throw and are wrapped.
		/// </summary>
		public string ReadExtendedStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadExtendedStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetStoreType on the extended record.
		/// </summary>
		public void WriteExtendedStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "SSHPUBLIC_KEY_BLOB" writes 10 and "PFXBLOB" writes 3. Null, non-string or unmatched
		/// input throws and is wrapped.
		/// </summary>
		public void WriteExtendedStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 527, 518);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WriteExtendedStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WriteExtendedStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WriteExtendedStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WriteExtendedStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WriteExtendedStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WriteExtendedStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WriteExtendedStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WriteExtendedStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WriteExtendedStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WriteExtendedStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WriteExtendedStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WriteExtendedStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WriteExtendedStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WriteExtendedStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WriteExtendedStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WriteExtendedStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WriteExtendedStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WriteExtendedStoreTypeCode(17);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the extended record.
		/// </summary>
		public string ReadExtendedFilePath()
		{
			return connector.Value.GetExtendedCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Reloads the extended record through LoadBySubject.
		/// </summary>
		public void WriteExtendedFilePath(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the extended record.
		/// </summary>
		public string ReadExtendedPassphrase()
		{
			return connector.Value.GetExtendedCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the extended record's thumbprint text.
		/// </summary>
		public string ReadExtendedCertificate()
		{
			return connector.Value.GetExtendedCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the extended record.
		/// </summary>
		public string ReadExtendedSubject()
		{
			return connector.Value.GetExtendedCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text of the extended record.
		/// </summary>
		public string ReadExtendedIssuer()
		{
			return connector.Value.GetExtendedCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text on the extended record.
		/// </summary>
		public void WriteExtendedIssuer(string value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the extended record's key usage flags.
		/// </summary>
		public int ReadExtendedTimeout()
		{
			return connector.Value.GetExtendedCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the key usage flags on the extended record.
		/// </summary>
		public void WriteExtendedTimeout(int value)
		{
			try
			{
				connector.Value.GetExtendedCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the extended record.
		/// </summary>
		public string ReadExtendedThumbprint()
		{
			return connector.Value.GetExtendedCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Installs an argument-less CertificateRecord as the fallback certificate used by the
		/// ReadFallback and WriteFallback members.
		/// </summary>
		public void SendEmptyUpdate()
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord());
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the fallback record from one string.
		/// </summary>
		public void SendTextUpdate(string text)
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord(text));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Builds the fallback record from bytes through CloneObject, or from null.
		/// </summary>
		public void SendBytesUpdate(byte[] data)
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 17, '\u001C') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Four-argument constructor: code and three strings.
		/// </summary>
		public void SendTaggedUpdate(int code, string first, string second, string third)
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord(code, first, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The fourth argument is bytes, checked for null first.
		/// </summary>
		public void SendBlobUpdate(int code, string first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord(code, first, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 935, 'Ϊ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// The second argument is bytes, checked for null first.
		/// </summary>
		public void SendMixedUpdate(int code, byte[] first, string second, string third)
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 518, 'ȋ') : null, second, third));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Both byte arguments are checked for null independently.
		/// </summary>
		public void SendFullUpdate(int code, byte[] first, string second, byte[] third)
		{
			try
			{
				connector.Value.SetFallbackCertificate(new CertificateRecord(code, first != null ? (byte[])SinkBase.CloneObject<System.Array>(first, 510, 'ǳ') : null, second, third != null ? (byte[])SinkBase.CloneObject<System.Array>(third, 919, 'Κ') : null));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidFromText of the fallback record.
		/// </summary>
		public string ReadFallbackText()
		{
			return connector.Value.GetFallbackCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the fallback record.
		/// </summary>
		public byte[] ReadFallbackBytes()
		{
			return connector.Value.GetFallbackCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the fallback record from bytes through CloneObject, or from null.
		/// </summary>
		public void WriteFallbackBytes(byte[] value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 344, 'ŕ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the fallback record from SliceBytes output.
		/// </summary>
		public void WriteFallbackSegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetFallbackCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the fallback record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteFallbackText(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the fallback record.
		/// </summary>
		public string ReadFallbackLabel()
		{
			return connector.Value.GetFallbackCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the fallback record's enhanced key usage.
		/// </summary>
		public string ReadFallbackName()
		{
			return connector.Value.GetFallbackCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Sets the enhanced key usage on the fallback record.
		/// </summary>
		public void WriteFallbackName(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the fallback record.
		/// </summary>
		public string ReadFallbackTag()
		{
			return connector.Value.GetFallbackCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the fallback record's serial number.
		/// </summary>
		public string ReadFallbackNote()
		{
			return connector.Value.GetFallbackCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the fallback record.
		/// </summary>
		public string ReadFallbackList()
		{
			return connector.Value.GetFallbackCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the fallback record.
		/// </summary>
		public bool ReadFallbackFlag()
		{
			return connector.Value.GetFallbackCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the fallback record.
		/// </summary>
		public string ReadFallbackDetail()
		{
			return connector.Value.GetFallbackCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the fallback record.
		/// </summary>
		public string ReadFallbackTitle()
		{
			return connector.Value.GetFallbackCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the fallback record's key algorithm name.
		/// </summary>
		public string ReadFallbackServer()
		{
			return connector.Value.GetFallbackCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the fallback record.
		/// </summary>
		public void WriteFallbackDomain(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the fallback record.
		/// </summary>
		public int ReadFallbackPort()
		{
			return connector.Value.GetFallbackCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the fallback record's friendly name.
		/// </summary>
		public string ReadFallbackUser()
		{
			return connector.Value.GetFallbackCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the fallback record.
		/// </summary>
		public string ReadFallbackPassword()
		{
			return connector.Value.GetFallbackCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the fallback record.
		/// </summary>
		public byte[] ReadFallbackKey()
		{
			return connector.Value.GetFallbackCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data on the fallback record through CloneObject, or to null.
		/// </summary>
		public void WriteFallbackKey(byte[] value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 617, 'ɤ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the fallback record from SliceBytes output.
		/// </summary>
		public void WriteFallbackKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the fallback record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteFallbackKeyText(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the fallback record.
		/// </summary>
		public string ReadFallbackAlias()
		{
			return connector.Value.GetFallbackCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the fallback record.
		/// </summary>
		public void WriteFallbackAlias(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the fallback record's store type code.
		/// </summary>
		public int ReadFallbackStoreTypeCode()
		{
			return connector.Value.GetFallbackCertificate().GetStoreType();
		}

		/// <summary>
		/// Same 18-entry table; for example code 15 gives "PPKBLOB". Other codes throw and are
		/// wrapped.
		/// </summary>
		public string ReadFallbackStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadFallbackStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetStoreType on the fallback record.
		/// </summary>
		public void WriteFallbackStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "XMLFILE" writes 16 and "USER" writes 0. Null, non-string or unmatched input throws and
		/// is wrapped.
		/// </summary>
		public void WriteFallbackStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 770, 779);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WriteFallbackStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WriteFallbackStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WriteFallbackStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WriteFallbackStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WriteFallbackStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WriteFallbackStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WriteFallbackStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WriteFallbackStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WriteFallbackStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WriteFallbackStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WriteFallbackStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WriteFallbackStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WriteFallbackStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WriteFallbackStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WriteFallbackStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WriteFallbackStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WriteFallbackStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WriteFallbackStoreTypeCode(17);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the fallback record.
		/// </summary>
		public string ReadFallbackFilePath()
		{
			return connector.Value.GetFallbackCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Reloads the fallback record through LoadBySubject.
		/// </summary>
		public void WriteFallbackFilePath(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the fallback record.
		/// </summary>
		public string ReadFallbackPassphrase()
		{
			return connector.Value.GetFallbackCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the fallback record's thumbprint text.
		/// </summary>
		public string ReadFallbackCertificate()
		{
			return connector.Value.GetFallbackCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the fallback record.
		/// </summary>
		public string ReadFallbackSubject()
		{
			return connector.Value.GetFallbackCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text of the fallback record.
		/// </summary>
		public string ReadFallbackIssuer()
		{
			return connector.Value.GetFallbackCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text on the fallback record.
		/// </summary>
		public void WriteFallbackIssuer(string value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the fallback record's key usage flags.
		/// </summary>
		public int ReadFallbackTimeout()
		{
			return connector.Value.GetFallbackCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the key usage flags on the fallback record.
		/// </summary>
		public void WriteFallbackTimeout(int value)
		{
			try
			{
				connector.Value.GetFallbackCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the fallback record.
		/// </summary>
		public string ReadFallbackThumbprint()
		{
			return connector.Value.GetFallbackCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Starts the backup group. It has no Send methods in this class, so these members only act
		/// on the record that GetBackupCertificate already returns.
		/// </summary>
		public string ReadBackupText()
		{
			return connector.Value.GetBackupCertificate().GetValidFromText() as string;
		}

		/// <summary>
		/// Returns GetExportData of the backup record.
		/// </summary>
		public byte[] ReadBackupBytes()
		{
			return connector.Value.GetBackupCertificate().GetExportData() as byte[];
		}

		/// <summary>
		/// Loads the backup record from bytes through CloneObject, or from null.
		/// </summary>
		public void WriteBackupBytes(byte[] value)
		{
			try
			{
				connector.Value.GetBackupCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 682, 'ʧ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the backup record from SliceBytes output.
		/// </summary>
		public void WriteBackupSegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetBackupCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Loads the backup record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteBackupText(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetValidToText of the backup record.
		/// </summary>
		public string ReadBackupLabel()
		{
			return connector.Value.GetBackupCertificate().GetValidToText() as string;
		}

		/// <summary>
		/// Returns the backup record's enhanced key usage.
		/// </summary>
		public string ReadBackupName()
		{
			return connector.Value.GetBackupCertificate().GetEnhancedKeyUsage() as string;
		}

		/// <summary>
		/// Sets the enhanced key usage on the backup record.
		/// </summary>
		public void WriteBackupName(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSshPublicKey of the backup record.
		/// </summary>
		public string ReadBackupTag()
		{
			return connector.Value.GetBackupCertificate().GetSshPublicKey() as string;
		}

		/// <summary>
		/// Returns the backup record's serial number.
		/// </summary>
		public string ReadBackupNote()
		{
			return connector.Value.GetBackupCertificate().GetSerialNumber() as string;
		}

		/// <summary>
		/// Returns GetTextData of the backup record.
		/// </summary>
		public string ReadBackupList()
		{
			return connector.Value.GetBackupCertificate().GetTextData() as string;
		}

		/// <summary>
		/// Returns HasPrivateKey of the backup record.
		/// </summary>
		public bool ReadBackupFlag()
		{
			return connector.Value.GetBackupCertificate().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyContainer of the backup record.
		/// </summary>
		public string ReadBackupDetail()
		{
			return connector.Value.GetBackupCertificate().GetKeyContainer() as string;
		}

		/// <summary>
		/// Returns GetCharData of the backup record.
		/// </summary>
		public string ReadBackupTitle()
		{
			return connector.Value.GetBackupCertificate().GetCharData() as string;
		}

		/// <summary>
		/// Returns the backup record's key algorithm name.
		/// </summary>
		public string ReadBackupServer()
		{
			return connector.Value.GetBackupCertificate().GetKeyAlgorithmName() as string;
		}

		/// <summary>
		/// Calls SetKeyAlgorithm on the backup record.
		/// </summary>
		public void WriteBackupDomain(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetVersion of the backup record.
		/// </summary>
		public int ReadBackupPort()
		{
			return connector.Value.GetBackupCertificate().GetVersion();
		}

		/// <summary>
		/// Returns the backup record's friendly name.
		/// </summary>
		public string ReadBackupUser()
		{
			return connector.Value.GetBackupCertificate().GetFriendlyName() as string;
		}

		/// <summary>
		/// Returns GetSubjectSummary of the backup record.
		/// </summary>
		public string ReadBackupPassword()
		{
			return connector.Value.GetBackupCertificate().GetSubjectSummary() as string;
		}

		/// <summary>
		/// Returns GetStoreBytes of the backup record.
		/// </summary>
		public byte[] ReadBackupKey()
		{
			return connector.Value.GetBackupCertificate().GetStoreBytes() as byte[];
		}

		/// <summary>
		/// Sets store data on the backup record through CloneObject, or to null.
		/// </summary>
		public void WriteBackupKey(byte[] value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 644, 'ʉ') : null);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the backup record from SliceBytes output.
		/// </summary>
		public void WriteBackupKeySegment(byte[] value, int offset, int size)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, size));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Sets store data on the backup record from the EncodeDefault bytes of value.
		/// </summary>
		public void WriteBackupKeyText(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetDotNetLabelText of the backup record.
		/// </summary>
		public string ReadBackupAlias()
		{
			return connector.Value.GetBackupCertificate().GetDotNetLabelText() as string;
		}

		/// <summary>
		/// Calls SetStorePath on the backup record.
		/// </summary>
		public void WriteBackupAlias(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetStorePath(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the backup record's store type code.
		/// </summary>
		public int ReadBackupStoreTypeCode()
		{
			return connector.Value.GetBackupCertificate().GetStoreType();
		}

		/// <summary>
		/// Same 18-entry table; for example code 4 gives "JKSFILE" and code 12 gives "P7BBLOB".
		/// Other codes throw and are wrapped.
		/// </summary>
		public string ReadBackupStoreTypeName()
		{
			int value;
			string retVal = null;
			try
			{
				value = this.ReadBackupStoreTypeCode();
				switch (value)
				{
					case 0:
						retVal = "USER";
						break;
					case 1:
						retVal = "MACHINE";
						break;
					case 2:
						retVal = "PFXFILE";
						break;
					case 3:
						retVal = "PFXBLOB";
						break;
					case 4:
						retVal = "JKSFILE";
						break;
					case 5:
						retVal = "JKSBLOB";
						break;
					case 6:
						retVal = "PEMKEY_FILE";
						break;
					case 7:
						retVal = "PEMKEY_BLOB";
						break;
					case 8:
						retVal = "PUBLIC_KEY_FILE";
						break;
					case 9:
						retVal = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						retVal = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						retVal = "P7BFILE";
						break;
					case 12:
						retVal = "P7BBLOB";
						break;
					case 13:
						retVal = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						retVal = "PPKFILE";
						break;
					case 15:
						retVal = "PPKBLOB";
						break;
					case 16:
						retVal = "XMLFILE";
						break;
					case 17:
						retVal = "XMLBLOB";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return retVal;
		}

		/// <summary>
		/// Passes value to SetStoreType on the backup record.
		/// </summary>
		public void WriteBackupStoreTypeCode(int value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetStoreType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// "JKSFILE" writes 4 and "XMLBLOB" writes 17. Null, non-string or unmatched input throws
		/// and is wrapped.
		/// </summary>
		public void WriteBackupStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object parsed = EnumParser.TrimText<string>(value, 757, 764);
				if (parsed is string)
				{
					switch ((string)parsed)
					{
						case "USER":
							this.WriteBackupStoreTypeCode(0);
							return;
						case "MACHINE":
							this.WriteBackupStoreTypeCode(1);
							return;
						case "PFXFILE":
							this.WriteBackupStoreTypeCode(2);
							return;
						case "PFXBLOB":
							this.WriteBackupStoreTypeCode(3);
							return;
						case "JKSFILE":
							this.WriteBackupStoreTypeCode(4);
							return;
						case "JKSBLOB":
							this.WriteBackupStoreTypeCode(5);
							return;
						case "PEMKEY_FILE":
							this.WriteBackupStoreTypeCode(6);
							return;
						case "PEMKEY_BLOB":
							this.WriteBackupStoreTypeCode(7);
							return;
						case "PUBLIC_KEY_FILE":
							this.WriteBackupStoreTypeCode(8);
							return;
						case "PUBLIC_KEY_BLOB":
							this.WriteBackupStoreTypeCode(9);
							return;
						case "SSHPUBLIC_KEY_BLOB":
							this.WriteBackupStoreTypeCode(10);
							return;
						case "P7BFILE":
							this.WriteBackupStoreTypeCode(11);
							return;
						case "P7BBLOB":
							this.WriteBackupStoreTypeCode(12);
							return;
						case "SSHPUBLIC_KEY_FILE":
							this.WriteBackupStoreTypeCode(13);
							return;
						case "PPKFILE":
							this.WriteBackupStoreTypeCode(14);
							return;
						case "PPKBLOB":
							this.WriteBackupStoreTypeCode(15);
							return;
						case "XMLFILE":
							this.WriteBackupStoreTypeCode(16);
							return;
						case "XMLBLOB":
							this.WriteBackupStoreTypeCode(17);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectName of the backup record.
		/// </summary>
		public string ReadBackupFilePath()
		{
			return connector.Value.GetBackupCertificate().GetSubjectName() as string;
		}

		/// <summary>
		/// Reloads the backup record through LoadBySubject.
		/// </summary>
		public void WriteBackupFilePath(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().LoadBySubject(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetSubjectAltNameText of the backup record.
		/// </summary>
		public string ReadBackupPassphrase()
		{
			return connector.Value.GetBackupCertificate().GetSubjectAltNameText() as string;
		}

		/// <summary>
		/// Returns the backup record's thumbprint text.
		/// </summary>
		public string ReadBackupCertificate()
		{
			return connector.Value.GetBackupCertificate().GetThumbprintText() as string;
		}

		/// <summary>
		/// Returns GetIssuerText of the backup record.
		/// </summary>
		public string ReadBackupSubject()
		{
			return connector.Value.GetBackupCertificate().GetIssuerText() as string;
		}

		/// <summary>
		/// Returns the key usage text of the backup record.
		/// </summary>
		public string ReadBackupIssuer()
		{
			return connector.Value.GetBackupCertificate().GetKeyUsageText() as string;
		}

		/// <summary>
		/// Sets the key usage text on the backup record.
		/// </summary>
		public void WriteBackupIssuer(string value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the backup record's key usage flags.
		/// </summary>
		public int ReadBackupTimeout()
		{
			return connector.Value.GetBackupCertificate().GetKeyUsageFlags();
		}

		/// <summary>
		/// Sets the key usage flags on the backup record.
		/// </summary>
		public void WriteBackupTimeout(int value)
		{
			try
			{
				connector.Value.GetBackupCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetPrivateKeyName of the backup record.
		/// </summary>
		public string ReadBackupThumbprint()
		{
			return connector.Value.GetBackupCertificate().GetPrivateKeyName() as string;
		}

		/// <summary>
		/// Returns GetSubject from the message.
		/// </summary>
		public string ReadRootText()
		{
			return connector.Value.GetSubject() as string;
		}

		/// <summary>
		/// Sets the content type, empty after construction.
		/// </summary>
		public void WriteRootText(string value)
		{
			try
			{
				connector.Value.SetContentType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetFileName from the message.
		/// </summary>
		public string ReadRootLabel()
		{
			return connector.Value.GetFileName() as string;
		}

		/// <summary>
		/// Sets the charset, which the constructor left empty.
		/// </summary>
		public void WriteRootLabel(string value)
		{
			try
			{
				connector.Value.SetCharset(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetTimeoutSeconds; the constructor passed 60 to SetTimeout.
		/// </summary>
		public int ReadSessionState()
		{
			return connector.Value.GetTimeoutSeconds();
		}

		/// <summary>
		/// Replaces the timeout that the constructor set to 60; no range check is made here.
		/// </summary>
		public void WriteSessionTimeout(int value)
		{
			try
			{
				connector.Value.SetTimeout(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetToPartnerId from the message.
		/// </summary>
		public string ReadSessionDigest()
		{
			return connector.Value.GetToPartnerId() as string;
		}

		/// <summary>
		/// Sets the payload format, empty after construction.
		/// </summary>
		public void WriteSessionDigest(string value)
		{
			try
			{
				connector.Value.SetPayloadFormat(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns GetServiceHeader from the message.
		/// </summary>
		public string ReadSessionCookie()
		{
			return connector.Value.GetServiceHeader() as string;
		}

		/// <summary>
		/// Sets the document type, empty by default.
		/// </summary>
		public void WriteSessionCookie(string value)
		{
			try
			{
				connector.Value.SetDocumentType(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Returns the session token, the value WriteSessionToken stores.
		/// </summary>
		public string ReadSessionToken()
		{
			return connector.Value.GetSessionToken() as string;
		}

		/// <summary>
		/// Sets the session token, which the constructor left empty.
		/// </summary>
		public void WriteSessionToken(string value)
		{
			try
			{
				connector.Value.SetSessionToken(value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Looks up name with GetConfigValue after casting the message to SessionBase, and wraps a
		/// ConnectionException. The string cast sits outside the try block, so a non-string result
		/// throws InvalidCastException unwrapped.
		/// </summary>
		public string ResolveConnectionInfo(string name)
		{
			object retVal;
			try
			{
				retVal = ((SessionBase)connector.Value).GetConfigValue(name);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
			return (string)retVal;
		}

		/// <summary>
		/// Calls WriteHeaders on the message, wrapping a ConnectionException.
		/// </summary>
		public void OpenConnection()
		{
			try
			{
				connector.Value.WriteHeaders();
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Calls Initialize on the message, wrapping a ConnectionException.
		/// </summary>
		public void CloseConnection()
		{
			try
			{
				connector.Value.Initialize();
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Resets the message through its ISoapClientEngine interface. A failed cast throws
		/// InvalidCastException, which the ConnectionException handler does not catch.
		/// </summary>
		public void ResetConnection()
		{
			try
			{
				((ISoapClientEngine)connector.Value).Reset();
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Adds a name and value pair through the message's AddHeader, wrapping a
		/// ConnectionException.
		/// </summary>
		public void AuthenticateConnection(string name, string value)
		{
			try
			{
				connector.Value.AddHeader(name, value);
			}
			catch (ConnectionException err)
			{
				throw new MelmeTroErrorException(err);
			}
		}

		/// <summary>
		/// Passes an error code and text to OnErrorReceived; the override Ys routes here. Without a
		/// sink the notification is dropped.
		/// </summary>
		public virtual void ForwardEntryText(int code, string text)
		{
			if (eventSink != null)
				eventSink.OnErrorReceived(code, text);
		}

		/// <summary>
		/// Passes a warning code and text to OnWarningReceived; reached from YC.
		/// </summary>
		public virtual void ForwardEntryName(int code, string text)
		{
			if (eventSink != null)
				eventSink.OnWarningReceived(code, text);
		}

		/// <summary>
		/// Sends a single int to OnProgressChanged. Nothing shown in this class calls it.
		/// </summary>
		public virtual void ForwardEntryCode(int code)
		{
			if (eventSink != null)
				eventSink.OnProgressChanged(code);
		}

		/// <summary>
		/// Passes code and text to OnInfoReceived; reached from YN.
		/// </summary>
		public virtual void ForwardEntryValue(int code, string text)
		{
			if (eventSink != null)
				eventSink.OnInfoReceived(code, text);
		}

		/// <summary>
		/// Passes a name and value pair to OnRecordUpdated, skipping the call when no sink is set.
		/// </summary>
		public virtual void ForwardKeyValue(string name, string value)
		{
			if (eventSink != null)
				eventSink.OnRecordUpdated(name, value);
		}

		/// <summary>
		/// Passes a name and bool array to OnFlagsUpdated; YM routes here. The array is passed on
		/// unchanged, so a sink that writes into it changes what the caller sees.
		/// </summary>
		public virtual void ForwardKeyFlags(string name, bool[] flags)
		{
			if (eventSink != null)
				eventSink.OnFlagsUpdated(name, flags);
		}

		/// <summary>
		/// Passes five strings and a flag to OnDocumentRetrieved. N calls it with name, value,
		/// expires, domain, path and secure in that order.
		/// </summary>
		public virtual void ForwardFullEvent(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if (eventSink != null)
				eventSink.OnDocumentRetrieved(first, second, third, fourth, fifth, flag);
		}

		/// <summary>
		/// Passes bytes, three strings and a bool array to OnBinaryDataReceived; IClientSession.J
		/// routes here.
		/// </summary>
		public virtual void ForwardBytesEvent(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (eventSink != null)
				eventSink.OnBinaryDataReceived(data, first, second, third, flags);
		}

		/// <summary>
		/// Passes a single text to OnStatusReceived; reached from IClientSession.uN.
		/// </summary>
		public virtual void ForwardTextEvent(string text)
		{
			if (eventSink != null)
				eventSink.OnStatusReceived(text);
		}

		/// <summary>
		/// Passes a code to OnCodeReceived when a sink is set.
		/// </summary>
		public virtual void ForwardCodeEvent(int code)
		{
			if (eventSink != null)
				eventSink.OnCodeReceived(code);
		}

		/// <summary>
		/// Passes code, position, length and bytes to OnPacketReceived; uC routes here, with
		/// percentDone arriving as length.
		/// </summary>
		public virtual void ForwardLargeEvent(int code, long position, int length, byte[] data)
		{
			if (eventSink != null)
				eventSink.OnPacketReceived(code, position, length, data);
		}

		/// <summary>
		/// Base-class callback routed to ForwardEntryText, so a subclass override of
		/// ForwardEntryText also sees these calls.
		/// </summary>
		internal override void Ys(int code, string description) { ForwardEntryText(code, description); }
		/// <summary>
		/// Routes to ForwardEntryName and from there to OnWarningReceived.
		/// </summary>
		internal override void YC(int code, string description) { ForwardEntryName(code, description); }
		/// <summary>
		/// Routes to ForwardEntryValue and from there to OnInfoReceived.
		/// </summary>
		internal override void YN(int code, string description) { ForwardEntryValue(code, description); }
		/// <summary>
		/// Routes location and accept to ForwardKeyFlags.
		/// </summary>
		internal override void YM(string location, bool[] accept) { ForwardKeyFlags(location, accept); }
		/// <summary>
		/// Passes all six arguments in order to ForwardFullEvent.
		/// </summary>
		internal override void N(string name, string value, string expires, string domain, string path, bool secure) { ForwardFullEvent(name, value, expires, domain, path, secure); }
		/// <summary>
		/// Passes direction, bytesTransferred, percentDone and text to ForwardLargeEvent in that
		/// order.
		/// </summary>
		internal override void uC(int direction, long bytesTransferred, int percentDone, byte[] text) { ForwardLargeEvent(direction, bytesTransferred, percentDone, text); }

		/// <summary>
		/// Explicit IClientSession member, so it is callable only through that interface; it routes
		/// everything to ForwardBytesEvent.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			ForwardBytesEvent(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit IClientSession member that routes message to ForwardTextEvent.
		/// </summary>
		void IClientSession.uN(string message)
		{
			ForwardTextEvent(message);
		}
		/// <summary>
		/// Static generic overload whose result is ProfileManager.FromRasIpAddr applied to the
		/// entry's ipaddrWins field; T0 is constrained to the RASENTRY type.
		/// </summary>
		internal static int ReadEntryValue<T0>(T0 entry, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { return ProfileManager.FromRasIpAddr(entry.ipaddrWins); }
	}
}
