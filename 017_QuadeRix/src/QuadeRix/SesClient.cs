/*
 * Drives Amazon SES query actions as signed HTTPS POST requests and keeps each action's results
 * for later reads. Each public action method records an action code and its inputs (the identity
 * in state.fourthSecret, type choices in the inherited ByteOffset, ByteLength and ChunkSize), then
 * calls ExecuteAction, which clears old results, builds the form-encoded query, signs it, sends
 * it, and reads the reply by path into the request id, message id, quota, statistics or identity
 * entries. Message content for SendRawEmail comes from a MimeMessageWriter in state.keyData,
 * reached through the many one-line forwarding accessors. The constructor calls ResetState to set
 * defaults, and listed identities and received messages are also passed to an optional
 * IFileReadSink.
 */
using System.Collections;

namespace QuadeRix
{
	internal sealed class SesClient : SignedQueryRequest
	{
		// The accepted server certificate, as the wrapper calls it.
		public CertificateRecord GetCertificate() { return GetTrustedServerCertificate(); }
		public void SetCertificate(CertificateRecord certificate) { SetTrustedServerCertificate(certificate); }

		/// <summary>
		/// Codes carried by the ConnectionException thrown on bad arguments: 605 for a missing
		/// identity, 606 for an identity type outside 0 to 2, 607 for an attribute type other than
		/// 0 or 1, and 608 for a notification type other than 0 or 1.
		/// </summary>
		private const int FirstErrorCode = 603;
		private const int SecondErrorCode = 604;
		private const int InvalidIdentityError = 605;
		private const int InvalidIdentityTypeError = 606;
		private const int InvalidAttributeTypeError = 607;
		private const int InvalidNotificationTypeError = 608;
		/// <summary>
		/// The action code selects the Action name in GetActionName and both the query pairs and
		/// the reply paths in ExecuteAction; ActionNone, set by ResetState, yields an empty Action
		/// name.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionSendRawEmail = 1;
		private const int ActionDeleteIdentity = 2;
		private const int ActionListIdentities = 3;
		private const int ActionVerifyEmailIdentity = 4;
		private const int ActionVerifyDomainIdentity = 5;
		private const int ActionSetNotificationTopic = 6;
		private const int ActionSetFeedbackForwarding = 7;
		private const int ActionGetIdentityAttributes = 8;
		private const int ActionGetSendQuota = 9;
		private const int ActionGetSendStatistics = 10;

		/// <summary>
		/// Kept in the inherited ChunkSize; ExecuteAction sends 0 as "Bounce" and any other value
		/// as "Complaint".
		/// </summary>
		private const int NotificationTypeBounce = 0;
		private const int NotificationTypeComplaint = 1;

		/// <summary>
		/// Kept in the inherited ByteLength for ListIdentities; IdentityTypeAll makes ExecuteAction
		/// leave out the IdentityType pair.
		/// </summary>
		private const int IdentityTypeEmail = 0;
		private const int IdentityTypeDomain = 1;
		private const int IdentityTypeAll = 2;

		/// <summary>
		/// Kept in the inherited ByteOffset, where it picks both the action name sent and the reply
		/// layout parsed; AttributeNone only tags the entries made by ParseIdentityList.
		/// </summary>
		private const int AttributeNotification = 0;
		private const int AttributeVerification = 1;
		private const int AttributeNone = 2;

		private const string DefaultEndpoint = "https://email.us-east-1.amazonaws.com/";
		private const string DefaultApiVersion = "2010-12-01";

		/// <summary>
		/// Reset by ClearResults at the start of every action and refilled only by GetSendQuota;
		/// GetSendQuotaResult returns this same instance, so a caller's reference shows the reset
		/// after any later action.
		/// </summary>
		private SendQuota sendQuota;

		/// <summary>
		/// One RecordState per statistics data point; filled only by ParseSendStatistics and
		/// cleared again at the start of every action.
		/// </summary>
		private ElementList sendStatistics;
		/// <summary>
		/// nextToken is the paging token carried between ListIdentities calls, snsTopic the topic
		/// for the next SetNotificationTopic, and identities the split list sent by
		/// GetIdentityAttributes.
		/// </summary>
		private TextBuffer2 nextToken;
		private TextBuffer2 snsTopic;
		private StringList identities;

		private int action;

		/// <summary>
		/// Shared per-request state: keyBlob holds identity entries, firstSecret the request id,
		/// secondSecret the message id, thirdSecret the encoded raw message, fourthSecret the
		/// identity argument of the current call, keyData the message writer, isOpen the forwarding
		/// flag and isClosed the paged flag.
		/// </summary>
		private CryptoKeyContext.KeyContextState state;

		private IFileReadSink sink;

		public SesClient(object p_webps, object p_daemon)
			: base(p_webps, p_daemon)
		{
			state = new CryptoKeyContext.KeyContextState();

			sendQuota = new SendQuota();
			sendStatistics = new ElementList();
			state.keyBlob = new ElementList();
			ResponseBuffer = new TextBuffer2();
			state.firstSecret = new TextBuffer2();
			nextToken = new TextBuffer2();
			state.secondSecret = new TextBuffer2();
			state.thirdSecret = new TextBuffer2();
			state.fourthSecret = new TextBuffer2();
			snsTopic = new TextBuffer2();
			identities = new StringList();
			sink = null;
			// Events go to p_webps only when it implements IFileReadSink; otherwise sink stays
			// null and the forwarding in RaiseIdentity, OnMessage and OnReceive is skipped.
			if (p_webps is IFileReadSink)
			{
				sink = (IFileReadSink)p_webps;
			}
			((ProxyClient)this).hasListener = true;
			// A ConnectionException from creating the writer or from ResetState is caught, so
			// construction still completes.
			try
			{
				state.keyData = new MimeMessageWriter(p_webps, p_daemon);
				this.ResetState();
			}
			catch (ConnectionException)
			{
			}
		}
		/// <summary>
		/// Returns the paging token left by the last ListIdentities reply or set through
		/// SetNextToken.
		/// </summary>
		public string ResetRequest()
		{
			return nextToken.GetText();
		}
		/// <summary>
		/// The accessors from here through ReadParseHtml return whatever the writer getter named in
		/// their body returns; the wrapper names do not match the writer fields they read.
		/// </summary>
		public string SendGetRequest()
		{
			return state.keyData.GetBccAddress() as string;
		}
		public string GetRegion()
		{
			return state.keyData.GetCcAddress() as string;
		}
		public string GetApiVersion()
		{
			return state.keyData.GetReturnReceipt() as string;
		}
		public string ReadErrorMessage()
		{
			return state.keyData.GetFrom() as string;
		}
		public int IsConnected2()
		{
			return state.keyData.GetImportance();
		}
		public string ReadSnsTopic()
		{
			return state.keyData.ClearStatus() as string;
		}
		public string CheckInterrupted()
		{
			return state.keyData.GetRecipientList() as string;
		}
		public string ReadDomain()
		{
			return state.keyData.GetMessageText() as string;
		}
		public string ReadEmailAddress()
		{
			return state.keyData.GetDispositionTo() as string;
		}
		public string AddSignatureParameters()
		{
			return state.keyData.GetReplyTo() as string;
		}
		public string ReadVerificationToken()
		{
			return state.keyData.GetToAddress() as string;
		}
		public string ReadAccessKey()
		{
			return state.keyData.GetSubject() as string;
		}
		public string ReadMessageDate()
		{
			return state.keyData.GetDate() as string;
		}
		public int ReadPriority()
		{
			return state.keyData.GetPriority();
		}
		public bool ReadParseHtml()
		{
			return state.keyData.GetAuthUser();
		}
		/// <summary>True while a list call left a token for a further page.</summary>
		public bool HasMoreResults()
		{
			return nextToken.GetLength() > 0;
		}

		/// <summary>
		/// An empty token also makes the next ListIdentities clear the stored identity entries
		/// before collecting.
		/// </summary>
		public void SetNextToken(string value)
		{
			nextToken.Set(value);
		}
		/// <summary>
		/// The setters from here through SetParseHtml each write one writer field, the source of
		/// the raw message built for SendRawEmail; ResetState calls every one of them to restore
		/// the writer defaults.
		/// </summary>
		public void SetIdentity(string value)
		{
			state.keyData.SetBccAddress(value);
		}
		public void IndexOfAction(string value)
		{
			state.keyData.SetCcAddress(value);
		}
		public void GetResponseHeader(string value)
		{
			state.keyData.SetFrom(value);
		}
		public void SetAccessKey(string value)
		{
			state.keyData.SetReturnReceipt(value);
		}
		public void SetPriority(int value)
		{
			state.keyData.SetImportance(value);
		}
		public void IndexOfUrl(string value)
		{
			state.keyData.SetContentText(value);
		}
		public void CountParams(string value)
		{
			state.keyData.SetToAddress(value);
		}
		public void ParseResponseText(string value)
		{
			state.keyData.SetOtherHeaders(value);
		}
		public void SetVersion(string value)
		{
			state.keyData.SetDispositionTo(value);
		}
		public void SetSnsTopic(string value)
		{
			((SmtpSession)state.keyData).SetReplyTo(value);
		}
		public void SetVerificationToken(string value)
		{
			((SmtpSession)state.keyData).SetToAddress(value);
		}
		public void SetEmailAddress(string value)
		{
			state.keyData.SetSubject(value);
		}
		public void ParseQueryString(string value)
		{
			state.keyData.SetDate(value);
		}
		public void SetMaxItems(int value)
		{
			state.keyData.SetPriority(value);
		}
		public void SetParseHtml(bool value)
		{
			state.keyData.SetBypassHtmlConverter(value);
		}

		/// <summary>
		/// Hands the signed header block to the base as the request's extra headers.
		/// </summary>
		private void ApplyHeaders(string p_string)
		{
			SetExtraHeaders(p_string);
		}

		/// <summary>
		/// The Date header repeats the same date text that was passed to the signer along with the
		/// secret key; under the AWS3-HTTPS scheme that header value is what the signature covers,
		/// so the two must come from one timestamp. The headers are joined with SessionBase.NewLine
		/// before being applied.
		/// </summary>
		private void SignRequestHeaders()
		{
			TextBuffer2 date = new TextBuffer2();
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 signature = new TextBuffer2();
			RequestSigner.SetUnixTimestamp(date, 0);
			key.Set(GetSecretKey());
			signer.y(key, date, "SHA-256", signature);
			TextBuffer2 header = new TextBuffer2();
			header.Set("X-Amzn-Authorization: AWS3-HTTPS AWSAccessKeyId=");
			header.Append(GetAccessKeyId());
			header.Append(", Algorithm=HmacSHA256, Signature=");
			header.Append(signature.GetText());
			header.Append(SessionBase.NewLine);
			header.Append("Date: ");
			header.Append(date.GetText());
			this.ApplyHeaders(header.GetText());
		}

		/// <summary>
		/// SendSoml runs on the writer before its headers and body bytes are read; the result is
		/// the headers, a line break, then the body bytes, handed with their length to thirdSecret,
		/// whose text ExecuteAction sends as RawMessage.Data.
		/// </summary>
		private void BuildRawMessage()
		{
			TextBuffer2 message = new TextBuffer2();
			state.thirdSecret.Reset();
			state.keyData.SendSoml();
			message.Append(((SmtpSession)state.keyData).GetHeaders());
			message.Append(SessionBase.NewLine);
			message.b(state.keyData.GetBodyBytes());
			state.thirdSecret.ND(message.ToArray(), message.GetLength());
		}

		private string GetActionName()
		{
			switch (action)
			{
				default:
					return "";
				case ActionSendRawEmail:
					return "SendRawEmail";
				case ActionDeleteIdentity:
					return "DeleteIdentity";
				case ActionListIdentities:
					return "ListIdentities";
				case ActionVerifyEmailIdentity:
					return "VerifyEmailIdentity";
				case ActionVerifyDomainIdentity:
					return "VerifyDomainIdentity";
				case ActionSetNotificationTopic:
					return "SetIdentityNotificationTopic";
				case ActionSetFeedbackForwarding:
					return "SetIdentityFeedbackForwardingEnabled";
				case ActionGetIdentityAttributes:
					// ByteOffset must be set before this runs, as GetIdentityAttributes does; 0
					// selects the notification form and any other value the verification form.
					return ByteOffset == AttributeNotification ? "GetIdentityNotificationAttributes" : "GetIdentityVerificationAttributes";
				case ActionGetSendQuota:
					return "GetSendQuota";
				case ActionGetSendStatistics:
					return "GetSendStatistics";
			}
		}

		/// <summary>
		/// Runs first in every ExecuteAction so results of an earlier action are not read as this
		/// one's; identity entries in keyBlob are left alone here, as the list and attribute
		/// actions decide when to clear them.
		/// </summary>
		private void ClearResults()
		{
			state.firstSecret.Reset();
			sendQuota.Reset();
			ListClearer.ClearList<ArrayList>(sendStatistics, '\u0017', 'D');
			ResponseBuffer.Reset();
			state.secondSecret.Reset();
		}

		/// <summary>
		/// A null identity and one for which AddSignedElementId returns 0 both fail with code 605;
		/// only for IdentityTypeEmail is the text also checked for '@', failing with "Invalid Email
		/// address.".
		/// </summary>
		private void ValidateIdentity(string p_identity, int p_identityType)
		{
			if (p_identity == null)
			{
				throw new ConnectionException(InvalidIdentityError, "The identity can not be empty.");
			}
			if (((SessionBase)this).AddSignedElementId(p_identity) == 0)
			{
				throw new ConnectionException(InvalidIdentityError, "The identity can not be empty.");
			}
			if (p_identityType == IdentityTypeEmail)
			{
				TextBuffer2 address = new TextBuffer2();
				address.Set(p_identity);
				if (address.dj('@') < 0)
				{
					throw new ConnectionException(InvalidIdentityError, "Invalid Email address.");
				}
			}
		}

		/// <summary>
		/// Callers set action and its inputs before calling. The order is fixed: clear results,
		/// build the query with AWSAccessKeyId and Action first, store it as the POST body, sign,
		/// send, then read the reply paths for the same action.
		/// </summary>
		private void ExecuteAction()
		{
			TextBuffer2 query = new TextBuffer2();
			TextBuffer2 value = new TextBuffer2();
			this.ClearResults();
			AppendQueryPair("AWSAccessKeyId", GetAccessKeyId(), query);
			AppendQueryPair("Action", this.GetActionName(), query);
			switch (action)
			{
				case ActionSendRawEmail:
					this.BuildRawMessage();
					AppendQueryPair("RawMessage.Data", state.thirdSecret.GetText(), query);
					AppendTimestamp(query);
					break;
				case ActionDeleteIdentity:
					AppendQueryPair("Identity", state.fourthSecret.GetText(), query);
					AppendTimestamp(query);
					AppendQueryPair("Version", base.GetApiVersion(), query);
					break;
				case ActionListIdentities:
					// Only a first page, with no token, clears the stored entries; with a token,
					// the new page's entries are collected into the same list.
					if (nextToken.GetLength() == 0)
					{
						ListClearer.ClearList<ArrayList>(state.keyBlob, '`', '3');
					}
					if (ByteLength != IdentityTypeAll)
					{
						AppendQueryPair("IdentityType", ByteLength == IdentityTypeEmail ? "EmailAddress" : "Domain", query);
					}
					// TotalBytes is the page size, 100 after ResetState and changed through the
					// MaxListIdentityResults property.
					this.AppendIntQueryPair("MaxItems", TotalBytes, query);
					AppendQueryPair("NextToken", nextToken.GetText(), query);
					AppendTimestamp(query);
					AppendQueryPair("Version", base.GetApiVersion(), query);
					break;
				case ActionVerifyEmailIdentity:
					AppendQueryPair("EmailAddress", state.fourthSecret.GetText(), query);
					AppendTimestamp(query);
					AppendQueryPair("Version", base.GetApiVersion(), query);
					break;
				case ActionVerifyDomainIdentity:
					AppendQueryPair("Domain", state.fourthSecret.GetText(), query);
					AppendTimestamp(query);
					AppendQueryPair("Version", base.GetApiVersion(), query);
					break;
				case ActionSetNotificationTopic:
					AppendQueryPair("Identity", state.fourthSecret.GetText(), query);
					AppendQueryPair("SnsTopic", snsTopic.GetText(), query);
					AppendQueryPair("NotificationType", ChunkSize == NotificationTypeBounce ? "Bounce" : "Complaint", query);
					AppendTimestamp(query);
					break;
				case ActionSetFeedbackForwarding:
					// isOpen holds the flag stored by SetForwardingEnabled.
					AppendQueryPair("ForwardingEnabled", state.isOpen ? "true" : "false", query);
					AppendQueryPair("Identity", state.fourthSecret.GetText(), query);
					AppendTimestamp(query);
					AppendQueryPair("Version", base.GetApiVersion(), query);
					break;
				case ActionGetIdentityAttributes:
					// Attribute entries from any earlier call are cleared before each request.
					ListClearer.ClearList<ArrayList>(state.keyBlob, 'ô', '§');
					// Pair names are built from "Identities.member." and index + 1, one pair per
					// entry of identities.
					for (int index = 0; index < identities.S(); index++)
					{
						value.Set("Identities.member.");
						value.v(index + 1);
						AppendQueryPair(value.GetText(), identities.G(index), query);
					}
					AppendTimestamp(query);
					AppendQueryPair("Version", base.GetApiVersion(), query);
					break;
				case ActionGetSendQuota:
					AppendTimestamp(query);
					break;
				case ActionGetSendStatistics:
					AppendTimestamp(query);
					break;
			}
			SetRequestPostData(query.ToArray());
			// Signing runs after SetRequestPostData sets the body and just before the send, so the timestamp is
			// fresh.
			this.SignRequestHeaders();
			SendRequest("POST", false, false);
			// Every action's reply path set ends with the request id in state.firstSecret, which
			// the RequestId property returns.
			switch (action)
			{
				case ActionSendRawEmail:
					this.AppendParamValue("/SendRawEmailResponse/SendRawEmailResult/MessageId", state.secondSecret);
					this.AppendParamValue("/SendRawEmailResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionDeleteIdentity:
					this.AppendParamValue("/DeleteIdentityResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionListIdentities:
					this.ParseIdentityList();
					break;
				case ActionVerifyEmailIdentity:
					this.AppendParamValue("/VerifyEmailIdentityResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionVerifyDomainIdentity:
					this.AppendParamValue("/VerifyDomainIdentityResponse/VerifyDomainIdentityResult/VerificationToken", ResponseBuffer);
					this.AppendParamValue("/VerifyDomainIdentityResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionSetNotificationTopic:
					this.AppendParamValue("/SetIdentityNotificationTopicResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionSetFeedbackForwarding:
					this.AppendParamValue("/SetIdentityFeedbackForwardingEnabledResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionGetIdentityAttributes:
					this.ParseIdentityAttributes();
					break;
				case ActionGetSendQuota:
					// The value buffer is reused for the three figures; each is copied into
					// sendQuota right after it is read.
					sendQuota.Reset();
					this.AppendParamValue("/GetSendQuotaResponse/GetSendQuotaResult/SentLast24Hours", value);
					sendQuota.SetSentLast24Hours(value.GetText());
					this.AppendParamValue("/GetSendQuotaResponse/GetSendQuotaResult/Max24HourSend", value);
					sendQuota.SetMax24HourSend(value.GetText());
					this.AppendParamValue("/GetSendQuotaResponse/GetSendQuotaResult/MaxSendRate", value);
					sendQuota.SetMaxSendRate(value.GetText());
					this.AppendParamValue("/GetSendQuotaResponse/ResponseMetadata/RequestId", state.firstSecret);
					break;
				case ActionGetSendStatistics:
					this.ParseSendStatistics();
					break;
			}
		}

		/// <summary>
		/// Converts p_tagValue to text through a fresh buffer before adding the pair; used for
		/// MaxItems.
		/// </summary>
		private void AppendIntQueryPair(string p_tagName, int p_tagValue, TextBuffer2 p_tmpSB)
		{
			TextBuffer2 text = new TextBuffer2();
			text.v(p_tagValue);
			AppendQueryPair(p_tagName, text.GetText(), p_tmpSB);
		}

		/// <summary>
		/// Tokenizes p_identities on commas and hands each token to identities in order, after
		/// identities is emptied.
		/// </summary>
		private void SplitIdentities(string p_identities)
		{
			identities.w();
			StringTokenizer2 tokenizer = new StringTokenizer2(p_identities, ",", false);
			while (tokenizer.HasMoreTokens())
			{
				identities.q(tokenizer.NextToken() as string);
			}
		}

		/// <summary>
		/// Reads count members under the SendDataPoints path, converting five fields of each into
		/// one RecordState collected into sendStatistics, then reads the request id.
		/// </summary>
		private void ParseSendStatistics()
		{
			string memberPath = "/GetSendStatisticsResponse/GetSendStatisticsResult/SendDataPoints/member";
			ListClearer.ClearList<ArrayList>(sendStatistics, 'ê', '¹');
			cache.wf("/GetSendStatisticsResponse/GetSendStatisticsResult/SendDataPoints");
			int count = cache.Od();
			TextBuffer2 bounces = new TextBuffer2();
			TextBuffer2 complaints = new TextBuffer2();
			TextBuffer2 rejects = new TextBuffer2();
			TextBuffer2 deliveryAttempts = new TextBuffer2();
			TextBuffer2 timestamp = new TextBuffer2();
			for (int index = 0; index < count; index++)
			{
				this.AppendIndexedParam(memberPath, index, "DeliveryAttempts", deliveryAttempts);
				this.AppendIndexedParam(memberPath, index, "Timestamp", timestamp);
				this.AppendIndexedParam(memberPath, index, "Rejects", rejects);
				this.AppendIndexedParam(memberPath, index, "Bounces", bounces);
				this.AppendIndexedParam(memberPath, index, "Complaints", complaints);
				// Bounces goes to SetCreated, Complaints to SetModified, DeliveryAttempts to
				// SetAccessed, Rejects to SetVersion, and the Timestamp text to SetKeyText.
				RecordState dataPoint = new RecordState();
				dataPoint.SetCreated(bounces.ii());
				dataPoint.SetModified(complaints.ii());
				dataPoint.SetAccessed(deliveryAttempts.ii());
				dataPoint.SetVersion(rejects.ii());
				dataPoint.SetKeyText(timestamp.GetText());
				SessionHandler.CollectState<ArrayList, object>(sendStatistics, dataPoint, 119, 18);
			}
			this.AppendParamValue("/GetSendStatisticsResponse/ResponseMetadata/RequestId", state.firstSecret);
		}

		/// <summary>
		/// ByteOffset, set by GetIdentityAttributes, picks the branch, matching the action name
		/// that was sent. Each entry becomes a new IdentityAttributes tagged with ByteOffset and
		/// collected into state.keyBlob, which ExecuteAction cleared before the request.
		/// </summary>
		private void ParseIdentityAttributes()
		{
			string entryPath;
			int count;
			TextBuffer2 key;
			TextBuffer2 firstValue;
			TextBuffer2 secondValue;
			bool isVerification = ByteOffset == AttributeVerification;
			if (isVerification)
			{
				entryPath = "/GetIdentityVerificationAttributesResponse/GetIdentityVerificationAttributesResult/VerificationAttributes/entry";
				cache.wf("/GetIdentityVerificationAttributesResponse/GetIdentityVerificationAttributesResult/VerificationAttributes");
				count = cache.Od();
				key = new TextBuffer2();
				firstValue = new TextBuffer2();
				secondValue = new TextBuffer2();
				for (int index = 0; index < count; index++)
				{
					this.AppendIndexedParam(entryPath, index, "key", key);
					this.AppendIndexedParam(entryPath, index, "value/VerificationStatus", firstValue);
					this.AppendIndexedParam(entryPath, index, "value/VerificationToken", secondValue);
					IdentityAttributes attributes = new IdentityAttributes();
					attributes.SetIdentity(key.GetText());
					attributes.SetAttributeType(ByteOffset);
					attributes.SetVerificationToken(firstValue.GetText());
					attributes.SetVerificationStatus(secondValue.GetText());
					SessionHandler.CollectState<ArrayList, object>(state.keyBlob, attributes, 1002, 911);
				}
				this.AppendParamValue("/GetIdentityVerificationAttributesResponse/ResponseMetadata/RequestId", state.firstSecret);
			}
			else
			{
				entryPath = "/GetIdentityNotificationAttributesResponse/GetIdentityNotificationAttributesResult/NotificationAttributes/entry";
				cache.wf("/GetIdentityNotificationAttributesResponse/GetIdentityNotificationAttributesResult/NotificationAttributes");
				count = cache.Od();
				key = new TextBuffer2();
				TextBuffer2 forwarding = new TextBuffer2();
				firstValue = new TextBuffer2();
				secondValue = new TextBuffer2();
				for (int index = 0; index < count; index++)
				{
					this.AppendIndexedParam(entryPath, index, "key", key);
					this.AppendIndexedParam(entryPath, index, "value/ForwardingEnabled", forwarding);
					this.AppendIndexedParam(entryPath, index, "value/BounceTopic", firstValue);
					this.AppendIndexedParam(entryPath, index, "value/ComplaintTopic", secondValue);
					IdentityAttributes attributes = new IdentityAttributes();
					attributes.SetIdentity(key.GetText());
					attributes.SetAttributeType(ByteOffset);
					attributes.SetSnsTopic(firstValue.GetText());
					attributes.SetBounceTopic(secondValue.GetText());
					attributes.SetForwardingEnabled(forwarding.dv("true"));
					SessionHandler.CollectState<ArrayList, object>(state.keyBlob, attributes, 809, 844);
				}
				this.AppendParamValue("/GetIdentityNotificationAttributesResponse/ResponseMetadata/RequestId", state.firstSecret);
			}
		}

		/// <summary>
		/// Adds each listed identity and raises it to the sink. A non-empty NextToken in the reply
		/// sets isClosed, which ApplyConfigProperty reports as "IsPaged", and is also kept for the next
		/// call to continue from.
		/// </summary>
		private void ParseIdentityList()
		{
			string memberPath = "/ListIdentitiesResponse/ListIdentitiesResult/Identities/member";
			cache.wf("/ListIdentitiesResponse/ListIdentitiesResult/Identities");
			int count = cache.Od();
			TextBuffer2 identity = new TextBuffer2();
			for (int index = 0; index < count; index++)
			{
				this.AppendIndexedParam(memberPath, index, "", identity);
				IdentityAttributes attributes = new IdentityAttributes();
				attributes.SetIdentity(identity.GetText());
				// AttributeNone marks these entries as carrying only the identity text.
				attributes.SetAttributeType(AttributeNone);
				SessionHandler.CollectState<ArrayList, object>(state.keyBlob, attributes, 610, 519);
				this.RaiseIdentity(identity.GetText());
			}
			this.AppendParamValue("/ListIdentitiesResponse/ListIdentitiesResult/NextToken", nextToken);
			this.AppendParamValue("/ListIdentitiesResponse/ResponseMetadata/RequestId", state.firstSecret);
			this.state.isClosed = nextToken.GetLength() > 0;
		}

		public void SetSourceIdentity(string value)
		{
			state.keyData.AddAttachment(value);
		}

		/// <summary>
		/// Each single-identity action validates with IdentityTypeAll, so only the null and
		/// AddSignedElementId checks apply, then stores the identity in state.fourthSecret for
		/// ExecuteAction to send.
		/// </summary>
		public void DeleteIdentity(string p_identity)
		{
			action = ActionDeleteIdentity;
			ValidateIdentity(p_identity, IdentityTypeAll);
			state.fourthSecret.Set(p_identity);
			this.ExecuteAction();
		}

		/// <summary>
		/// p_identities is one comma-separated string; it is validated as a whole, then split so
		/// each part becomes its own Identities.member pair.
		/// </summary>
		public void GetIdentityAttributes(string p_identities, int p_attributeType)
		{
			if (p_attributeType != AttributeNotification && p_attributeType != AttributeVerification)
			{
				throw new ConnectionException(InvalidAttributeTypeError, "The attribute type value is invalid.");
			}
			action = ActionGetIdentityAttributes;
			ByteOffset = p_attributeType;
			ValidateIdentity(p_identities, IdentityTypeAll);
			this.SplitIdentities(p_identities);
			this.ExecuteAction();
		}

		/// <summary>
		/// The type is checked before any state changes; isClosed is cleared so IsPaged reflects
		/// only this reply.
		/// </summary>
		public void ListIdentities(int p_identityType)
		{
			if (p_identityType != IdentityTypeEmail && p_identityType != IdentityTypeDomain && p_identityType != IdentityTypeAll)
			{
				throw new ConnectionException(InvalidIdentityTypeError, "The identity type value is invalid.");
			}
			action = ActionListIdentities;
			this.ByteLength = p_identityType;
			this.state.isClosed = false;
			this.ExecuteAction();
		}

		/// <summary>
		/// Restores every default: notification type Bounce, attribute type Notification, identity
		/// type Email, page size 100, an empty token, cleared results and flags, a blanked writer,
		/// then the endpoint, API version, form content type and the two ErrorResponse paths given
		/// to the base.
		/// </summary>
		public void ResetState()
		{
			state.keyData.SetUseTempFile(false);
			nextToken.Reset();
			sendQuota.Reset();

			ListClearer.ClearList<ArrayList>(sendStatistics, 'ɮ', 'Ƚ');

			ListClearer.ClearList<ArrayList>(state.keyBlob, 'Ή', 'Ϛ');
			ResponseBuffer.Reset();
			state.firstSecret.Reset();
			identities.w();
			state.secondSecret.Reset();
			state.fourthSecret.Reset();
			snsTopic.Reset();
			ChunkSize = NotificationTypeBounce;
			ByteOffset = AttributeNotification;
			this.ByteLength = IdentityTypeEmail;
			this.state.isOpen = false;
			this.state.isClosed = false;
			action = ActionNone;
			TotalBytes = 100;
			this.SetIdentity("");
			this.IndexOfAction("");
			this.GetResponseHeader("");
			this.SetAccessKey("");
			SetPriority(0);
			IndexOfUrl("");
			CountParams("");
			ParseResponseText("");
			SetVersion("");
			SetSnsTopic("");
			SetVerificationToken("");
			SetEmailAddress("");
			ParseQueryString("*");
			SetMaxItems(0);
			SetParseHtml(true);
			base.IndexOfUrl("https://email.us-east-1.amazonaws.com/");
			IndexOfApiVersion("2010-12-01");
			Qd("application/x-www-form-urlencoded");
			base.IndexOfAction("/ErrorResponse/Error/Code");
			IndexOfEndpoint("/ErrorResponse/Error/Message");
		}

		/// <summary>
		/// The forwarding flag goes into state.isOpen, which ExecuteAction sends as "true" or
		/// "false".
		/// </summary>
		public void SetForwardingEnabled(string p_identityToMonitor, bool p_feedbackForwardingEnabled)
		{
			action = ActionSetFeedbackForwarding;
			this.state.isOpen = p_feedbackForwardingEnabled;
			ValidateIdentity(p_identityToMonitor, IdentityTypeAll);
			state.fourthSecret.Set(p_identityToMonitor);
			this.ExecuteAction();
		}

		/// <summary>
		/// The notification type is checked first and kept in ChunkSize; p_topic is stored
		/// unchecked as SnsTopic.
		/// </summary>
		public void SetNotificationTopic(string p_identityToMonitor, int p_notificationType, string p_topic)
		{
			if (p_notificationType != NotificationTypeBounce && p_notificationType != NotificationTypeComplaint)
			{
				throw new ConnectionException(InvalidNotificationTypeError, "The notification type is invalid.");
			}
			action = ActionSetNotificationTopic;
			ChunkSize = p_notificationType;
			ValidateIdentity(p_identityToMonitor, IdentityTypeAll);
			state.fourthSecret.Set(p_identityToMonitor);
			snsTopic.Set(p_topic);
			this.ExecuteAction();
		}

		/// <summary>
		/// GetSendQuota takes no arguments; results are read afterward through GetSendQuotaResult,
		/// and GetSendStatistics results through GetSendStatisticsList.
		/// </summary>
		public void GetSendQuota()
		{
			action = ActionGetSendQuota;
			this.ExecuteAction();
		}

		public void GetSendStatistics()
		{
			action = ActionGetSendStatistics;
			this.ExecuteAction();
		}

		public void VerifyEmailIdentity(string p_emailAddress)
		{
			action = ActionVerifyEmailIdentity;
			ValidateIdentity(p_emailAddress, IdentityTypeAll);
			state.fourthSecret.Set(p_emailAddress);
			this.ExecuteAction();
		}

		/// <summary>
		/// No validation runs here; the message comes from the writer fields set beforehand.
		/// </summary>
		public void SendRawEmail()
		{
			action = ActionSendRawEmail;
			this.ExecuteAction();
		}

		/// <summary>
		/// ExecuteAction reads the reply's VerificationToken into ResponseBuffer, which this
		/// returns; it is empty if the reply lacks one.
		/// </summary>
		public string VerifyDomainIdentity(string p_domain)
		{
			string var_token = "";
			action = ActionVerifyDomainIdentity;
			ValidateIdentity(p_domain, IdentityTypeAll);
			ResponseBuffer.Reset();
			state.fourthSecret.Set(p_domain);
			this.ExecuteAction();
			var_token = ResponseBuffer.GetText();
			return var_token;
		}

		public SendQuota GetSendQuotaResult()
		{
			return sendQuota;
		}

		public ElementList GetSendStatisticsList()
		{
			return sendStatistics;
		}

		/// <summary>
		/// Holds entries from the most recent list or attribute call, or from several
		/// ListIdentities pages when a token was carried between them.
		/// </summary>
		public ElementList GetIdentityEntries()
		{
			return (ElementList)state.keyBlob;
		}

		/// <summary>
		/// These three return writer lists cast to ElementList, so any other kind of object comes
		/// back as null.
		/// </summary>
		public ElementList GetResponseItems()
		{
			return state.keyData.GetRecipients() as ElementList;
		}

		public ElementList GetWarnings()
		{
			return state.keyData.GetImages() as ElementList;
		}

		public ElementList GetRecipientsList()
		{
			return ((SmtpSession)state.keyData).GetRecipientList() as ElementList;
		}

		public void SetCredentials(StreamWrapper value)
		{
			state.keyData.SetBodyStream(value);
		}

		/// <summary>
		/// Called once per listed identity from ParseIdentityList.
		/// </summary>
		private void RaiseIdentity(string identity)
		{
			if (sink != null)
			{
				sink.OnNameChanged(identity);
			}
		}

		private void RaiseAttribute(int p_attType, string p_attValue)
		{
			if (sink != null)
			{
				sink.OnEntrySet(p_attType, p_attValue);
			}
		}

		/// <summary>
		/// The base handling runs before the sink is told, here and in OnReceive.
		/// </summary>
		public override void OnMessage(string p_strOutput)
		{
			base.OnMessage(p_strOutput);
			if (sink != null)
			{
				sink.OnMessageReceived(p_strOutput);
			}
		}

		public override void OnReceive(byte[] p_objOutput, string p_strContentType, string p_strOriginalPath, string p_strStaticPath, bool[] p_objCacheOnDisk)
		{
			base.OnReceive(p_objOutput, p_strContentType, p_strOriginalPath, p_strStaticPath, p_objCacheOnDisk);
			if (sink != null)
			{
				sink.OnDataReceived(p_objOutput, p_strContentType, p_strOriginalPath, p_strStaticPath, p_objCacheOnDisk);
			}
		}

		/// <summary>
		/// Properties not handled here go to the base. RequestId, MessageId and IsPaged are only
		/// answered for value requests; setting them falls through to the base.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet attributes)
		{
			if (attributes.Is("RequestId") && attributes.IsValueRequest())
			{
				return state.firstSecret.GetText();
			}
			if (attributes.Is("MaxListIdentityResults"))
			{
				if (attributes.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", TotalBytes, 812, 801);
				}
				else
				{
					TotalBytes = attributes.AsInt();
					return "";
				}

			}
			if (attributes.Is("MessageId") && attributes.IsValueRequest())
			{
				return state.secondSecret.GetText();
			}
			if (attributes.Is("IsPaged") && attributes.IsValueRequest())
			{
				return state.isClosed ? "True" : "False";
			}
			if (attributes.Is("MessageDate"))
			{
				if (attributes.IsValueRequest())
				{
					return this.ReadMessageDate();
				}
				else
				{
					ParseQueryString(attributes.AsString());
					return "";
				}
			}
			if (attributes.Is("Priority"))
			{
				if (attributes.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.ReadPriority(), 707, 718);
				}
				else
				{
					// Priority is written through SetMaxItems, which forwards to the writer's
					// SetPriority, and read back by ReadPriority from the writer's GetPriority.
					SetMaxItems(attributes.AsInt());
					return "";
				}

			}
			if (attributes.Is("ParseHTML"))
			{
				if (attributes.IsValueRequest())
				{
					return this.ReadParseHtml() ? "True" : "False";
				}
				else
				{
					SetParseHtml(attributes.AsBool());
					return "";
				}
			}
			return base.ApplyConfigProperty(attributes);
		}
	}
}
