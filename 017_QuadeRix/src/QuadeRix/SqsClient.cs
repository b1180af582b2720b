using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using MelmeTro;

namespace QuadeRix {
/// <summary>
/// Holds queue settings. Strings default to empty, the timeout to 0 and both flags to false.
/// </summary>
internal sealed class QueueOptions : System.ICloneable {

	public const int StatusUnknown = 0;

	public const int StatusPending = 1;

	public const int StatusActive = 2;

	public const int StatusSuspended = 3;

	public const int StatusClosed = 4;

	public const int StatusDeleted = 5;

	private TransportOptions.TransportState state;

	public QueueOptions () {
		state = new TransportOptions.TransportState();
		state.Header = new TextBuffer2();
		state.Body = new TextBuffer2();
		state.Trailer = new TextBuffer2();
		state.Footer = new TextBuffer2();
		state.Extra = new TextBuffer2();
		state.Tail = new TextBuffer2();
		state.Header.Set("");
		state.Body.Set("");
		state.Trailer.Set("");
		state.Footer.Set("");
		state.Extra.Set("");
		state.Tail.Set("");
		state.Length = 0;
		state.IsChunked = false;
		state.IsFinal = false;
	}

	public QueueOptions (string name, string url, string arn, string region, int timeout, bool enabled, string label, string tag, bool hidden) {
		state = new TransportOptions.TransportState();
		state.Header = new TextBuffer2();
		state.Body = new TextBuffer2();
		state.Trailer = new TextBuffer2();
		state.Footer = new TextBuffer2();
		state.Extra = new TextBuffer2();
		state.Tail = new TextBuffer2();
		state.Header.Set(name);
		state.Body.Set(url);
		state.Trailer.Set(arn);
		state.Footer.Set(region);
		state.Extra.Set(label);
		state.Tail.Set(tag);
		state.Length = timeout;
		state.IsChunked = enabled;
		state.IsFinal = hidden;
	}

	public string GetLabel () {
		return state.Extra.GetText() as string;
	}

	public string GetTag () {
		return (string)state.Tail.GetText();
	}

	public string GetRegion () {
		return state.Footer.GetText() as string;
	}

	public string GetArn () {
		return state.Trailer.GetText() as string;
	}

	public string GetName () {
		return state.Header.GetText() as string;
	}

	public string GetUrl () {
		return state.Body.GetText() as string;
	}

	public int GetTimeout () {
		return state.Length;
	}

	public bool IsEnabled () {
		return state.IsChunked;
	}

	public bool IsHidden () {
		return state.IsFinal;
	}

	public void SetLabel (string value) {
		state.Extra.Set(value);
	}

	public void SetTag (string value) {
		state.Tail.Set(value);
	}

	public void SetRegion (string value) {
		state.Footer.Set(value);
	}

	public void SetArn (string value) {
		state.Trailer.Set(value);
	}

	public void SetName (string value) {
		state.Header.Set(value);
	}

	public void SetUrl (string value) {
		state.Body.Set(value);
	}

	public void SetTimeout (int value) {
		state.Length = value;
	}

	public void SetEnabled (bool value) {
		state.IsChunked = value;
	}

	public void SetHidden (bool value) {
		state.IsFinal = value;
	}

	/// <summary>
	/// Builds a new instance from the current values, so the copy gets its own buffers.
	/// </summary>
	public object Clone () {
		return new QueueOptions(state.Header.GetText(), state.Body.GetText(), state.Trailer.GetText(), state.Footer.GetText(), state.Length, state.IsChunked, state.Extra.GetText(), state.Tail.GetText(), state.IsFinal);
	}
}

/// <summary>
/// Holds MDN receipt settings. Strings default to empty and numbers to 0.
/// </summary>
internal sealed class ReceiveMdnSettings : System.ICloneable {

	private TextBuffer2 messageId;

	private TextBuffer2 originator;

	private TextBuffer2 disposition;

	private int retryCount;

	private MelmeTro.As2portOps.ReceiveMDN.ParseBuffer details;

	public ReceiveMdnSettings () {
		messageId = new TextBuffer2();
		originator = new TextBuffer2();
		details.k = new TextBuffer2();
		details.V = new TextBuffer2();
		details.E = new TextBuffer2();
		disposition = new TextBuffer2();
		messageId.Set("");
		originator.Set("");
		details.k.Set("");
		details.V.Set("");
		details.E.Set("");
		disposition.Set("");
		details.p = 0;
		details.j = 0;
		retryCount = 0;
		details.q = false;
	}

	public ReceiveMdnSettings (string messageIdValue, string originatorValue, string recipient, string subject, string address, string dispositionValue, int timeoutSeconds, int port, int retries, bool signed) {
		messageId = new TextBuffer2();
		originator = new TextBuffer2();
		details.k = new TextBuffer2();
		details.V = new TextBuffer2();
		details.E = new TextBuffer2();
		disposition = new TextBuffer2();
		messageId.Set(messageIdValue);
		originator.Set(originatorValue);
		details.k.Set(recipient);
		details.V.Set(subject);
		details.E.Set(address);
		disposition.Set(dispositionValue);
		details.p = timeoutSeconds;
		details.j = port;
		retryCount = retries;
		details.q = signed;
	}

	public string GetMessageId () {
		return messageId.GetText() as string;
	}

	public string GetAddress () {
		return (string)details.E.GetText();
	}

	public string GetRecipient () {
		return (string)details.k.GetText();
	}

	public string GetDisposition () {
		return (string)disposition.GetText();
	}

	public string GetOriginator () {
		return (string)originator.GetText();
	}

	public string GetSubject () {
		return details.V.GetText() as string;
	}

	public int GetPort () {
		return details.j;
	}

	public int GetRetryCount () {
		return retryCount;
	}

	public int GetTimeoutSeconds () {
		return details.p;
	}

	public bool IsSigned () {
		return details.q;
	}

	public void SetMessageId (string value) {
		messageId.Set(value);
	}

	public void SetAddress (string value) {
		details.E.Set(value);
	}

	public void SetRecipient (string value) {
		details.k.Set(value);
	}

	public void SetDisposition (string value) {
		disposition.Set(value);
	}

	public void SetOriginator (string value) {
		originator.Set(value);
	}

	public void SetSubject (string value) {
		details.V.Set(value);
	}

	public void SetPort (int value) {
		details.j = value;
	}

	public void SetRetryCount (int value) {
		retryCount = value;
	}

	public void SetTimeoutSeconds (int value) {
		details.p = value;
	}

	public void SetSigned (bool value) {
		details.q = value;
	}

	/// <summary>
	/// Builds a new instance from the current values, so the copy gets its own buffers.
	/// </summary>
	public object Clone () {
		return new ReceiveMdnSettings(messageId.GetText(), originator.GetText(), details.k.GetText(), details.V.GetText(), details.E.GetText(), disposition.GetText(), details.p, details.j, retryCount, details.q);
	}
}

internal sealed class SqsClient : SignedQueryRequest {

	private const string HttpUrl = "http://queue.amazonaws.com/";

	private const string HttpsUrl = "https://queue.amazonaws.com/";

	private ElementList messages;

	private ElementList messageAttributes;

	private TextBuffer2 buffer;

	private int visibilityTimeout;

	internal TextBuffer2 requestId;

	private Encryptor.EncryptionInfo settings;

	public SqsClient (object listener, object context) : base(listener, context) {
		settings = new Encryptor.EncryptionInfo();
		messages = new ElementList();
		settings.KeyCertificate = new ElementList();
		ArgumentItems = new ElementList();
		messageAttributes = new ElementList();
		buffer = new TextBuffer2();
		settings.CipherData = new TextBuffer2();
		settings.DigestData = new TextBuffer2();
		settings.EncryptionMethod = new TextBuffer2();
		settings.KeyValue = new TextBuffer2();
		settings.Nonce = new TextBuffer2();
		settings.Signature = null;
		requestId = new TextBuffer2();
		if (listener is IFileTransferEvents)
		{
			settings.Signature = (IFileTransferEvents)listener;
		}
		((ProxyClient)this).hasListener = true;
		// The signing version must be set before GetAccessKeyId runs, because PrepareRequest
		// inside it branches on this value.
		SigningVersion.Set("4");
		// A ConnectionException during the initial reset is swallowed, so construction always
		// completes.
		try
		{
			GetAccessKeyId();
		}
		catch (ConnectionException)
		{
		}
	}

	public ElementList GetMessages () {
		return ArgumentItems;
	}

	public void SetMessages (ElementList list) {
		ArgumentItems = list;
	}

	public int SetQueueNamePrefix (string prefix) {
		return settings.CipherData.Set(prefix);
	}

	public int IndexOfAction (string value) {
		return buffer.Set(value);
	}

	public int SetVisibilityTimeout (int timeout) {
		visibilityTimeout = timeout;
		return 0;
	}

	public int SetMaxMessages (int count) {
		settings.KeySize = count;
		return 0;
	}

	/// <summary>
	/// Rewrites the endpoint URL each time it is called, replacing any URL set through the "Url"
	/// property.
	/// </summary>
	public int SetUseHttps (bool useHttps) {
		settings.IsOaep = useHttps;
		if (settings.IsOaep)
		{
			settings.KeyValue.Set("https://queue.amazonaws.com/");
		}
		else
		{
			settings.KeyValue.Set("http://queue.amazonaws.com/");
		}
		return 0;
	}

	public string ResetRequest () {
		return settings.CipherData.GetText() as string;
	}

	public string GetBuffer () {
		return (string)buffer.GetText();
	}

	public int GetPath () {
		return visibilityTimeout;
	}

	public int GetMaxMessages () {
		return settings.KeySize;
	}

	public ElementList GetServiceName () {
		return messages;
	}

	public ElementList GetRegion () {
		return (ElementList)settings.KeyCertificate;
	}

	/// <summary>
	/// Restores defaults: clears the message attributes, uses the plain HTTP endpoint, API version
	/// "2009-02-01", error paths for code and message, service "sqs", one message per receive and a
	/// visibility timeout of 0.
	/// </summary>
	public int GetAccessKeyId () {
		ListClearer.ClearList<ArrayList>(messageAttributes, '\u027B', '\u0228');
		settings.KeyValue.Set("http://queue.amazonaws.com/");
		IndexOfApiVersion("2009-02-01");
		IndexOfUrl(settings.KeyValue.GetText());
		base.IndexOfAction("/ErrorResponse/Error/Code");
		IndexOfEndpoint("/ErrorResponse/Error/Message");
		SetServiceName("sqs");
		IndexOfApiVersion("2009-02-01");
		base.ResetRequest();
		PrepareRequest();
		// The flag is cleared first, and then SetUseHttps(false) rewrites the endpoint URL to
		// match it.
		settings.IsOaep = false;
		SetUseHttps(false);
		settings.KeySize = 1;
		visibilityTimeout = 0;
		return 0;
	}

	public void CheckInterrupted () {
		((ISoapClientEngine)this).ResetRequest();
	}

	private int SendAction (string queuePath) {
		TextBuffer2 url = new TextBuffer2();
		TextBuffer2 path = new TextBuffer2();
		url.Set(settings.KeyValue.GetText());
		// A trailing slash is guaranteed so the queue path appended or set afterwards joins the
		// endpoint as one segment.
		if (!url.dy("/"))
		{
			url.Append("/");
		}
		if (queuePath != null)
		{
			path.Set(queuePath);
		}
		// Signing version "4" sets the path, region and headers separately before building the
		// query URL. Any other version appends the path to the endpoint and sends a plain GET.
		if (SigningVersion.dn("4"))
		{
			SetPath(path.GetText());
			IndexOfUrl(url.GetText());
			ResolveRegion();
			UseGetMethod();
			AddVersionHeader();
			// The payload hash must be computed before ApplySigV4Headers, because that call reads
			// the hash back from settings.Nonce.
			AddPayloadHashHeader();
			ApplySigV4Headers(settings.Nonce.GetText());
			BuildQueryUrl();
		}
		else
		{
			url.b(path.ToArray());
			IndexOfUrl(url.GetText());
			SendGetRequest();
		}
		return 0;
	}

	private void PrepareRequest () {
		if (SigningVersion.dn("4"))
		{
			ResetV4Request();
		}
		else
		{
			AddSignatureParameters();
		}
	}

	private void AddParameter (string name, string value) {
		if (SigningVersion.dn("4"))
		{
			base.AddStringParam(name, value, "");
		}
		else
		{
			signer.V(name, value);
		}
	}

	private void AddIntValue (string name, int value) {
		if (SigningVersion.dn("4"))
		{
			AddIntParam(name, value, 0);
		}
		else
		{
			signer.E(name, value);
		}
	}

	private int AddAttributeList (string name, ElementList attributes, bool namesOnly) {
		int result;
		if (SigningVersion.dn("4"))
		{
			result = AddMessageAttributes(name, attributes, namesOnly);
		}
		else
		{
			result = signer.f(name, attributes, namesOnly);
		}
		return result;
	}

	private void ResetV4Request () {
		ClearQueryState();
		SetPath("");
	}

	private void UseGetMethod () {
		SetHttpMethod("GET");
	}

	private void AddVersionHeader () {
		TextBuffer2 header = new TextBuffer2();
		ClearParams();
		// With service name "sqs" this builds the header name "x-amz-sqs-version".
		header.Append("x-amz-");
		header.Append(base.GetServiceName());
		header.Append("-version");
		AddHeader(header.GetText(), base.GetApiVersion());
	}

	private void AddPayloadHashHeader () {
		TextBuffer2 payload = new TextBuffer2();
		// settings.Nonce is emptied and then refilled with the SHA-256 of the payload. It holds
		// that value until the next request.
		settings.Nonce.Reset();
		ParseResponseStream(payload);
		HashSha256(payload, settings.Nonce);
		AddHeader("x-amz-content-sha256", settings.Nonce.GetText());
	}

	private void ResolveRegion () {
		TextBuffer2 host = new TextBuffer2();
		host.P(settings.KeyValue.ToArray());
		host.z();
		// The legacy host and the named regional hosts each map to a fixed region. For any other
		// host, "us-east-1" is used only when the check on the current region returns 0; otherwise
		// the region already set stays.
		if (host.bd("queue.amazonaws.com"))
		{
			SetRegion("us-east-1");
		}
		else if (host.bd("sqs.us-east-1.amazonaws.com"))
		{
			SetRegion("us-east-1");
		}
		else if (host.bd("sqs.us-west-1.amazonaws.com"))
		{
			SetRegion("us-west-1");
		}
		else if (host.bd("sqs.us-west-2.amazonaws.com"))
		{
			SetRegion("us-west-2");
		}
		else if (host.bd("sqs.eu-west-1.amazonaws.com"))
		{
			SetRegion("eu-west-1");
		}
		else if (host.bd("sqs.eu-central-1.amazonaws.com"))
		{
			SetRegion("eu-central-1");
		}
		else if (host.bd("sqs.ap-southeast-1.amazonaws.com"))
		{
			SetRegion("ap-southeast-1");
		}
		else if (host.bd("sqs.ap-northeast-1.amazonaws.com"))
		{
			SetRegion("ap-northeast-1");
		}
		else if (host.bd("sqs.ap-southeast-2.amazonaws.com"))
		{
			SetRegion("ap-southeast-2");
		}
		else if (host.bd("sqs.ap-northeast-2.amazonaws.com"))
		{
			SetRegion("ap-northeast-2");
		}
		else if (host.bd("sqs.sa-east-1.amazonaws.com"))
		{
			SetRegion("sa-east-1");
		}
		else if (host.bd("sqs.cn-north-1.amazonaws.com"))
		{
			SetRegion("cn-north-1");
		}
		else if (((SessionBase)this).AddSignedElementId(base.GetRegion()) == 0)
		{
			SetRegion("us-east-1");
		}
	}

	public int GetUrl () {
		PrepareRequest();
		// The queue list is rebuilt on every call; results from earlier listings are discarded.
		ListClearer.ClearList<ArrayList>(settings.KeyCertificate, '\u0246', '\u0215');
		AddParameter("Action", "ListQueues");
		// An empty prefix leaves QueueNamePrefix out, so all queues are listed.
		if (settings.CipherData.GetLength() > 0)
		{
			AddParameter("QueueNamePrefix", settings.CipherData.GetText());
		}
		SendAction(null);
		cache.wf("/ListQueuesResponse/ListQueuesResult");
		int count = cache.Od();
		// Result children are addressed by 1-based index.
		int index = 1;
		while (index <= count)
		{
			TextBuffer2 path = new TextBuffer2();
			TextBuffer2 url = new TextBuffer2();
			TextBuffer2 name = new TextBuffer2();
			QueueAttribute queue = new QueueAttribute();
			path.Set("/ListQueuesResponse/ListQueuesResult/[");
			path.v(index);
			path.Append("]");
			cache.wf(path.GetText());
			url.Set(cache.Os());
			name.Set(url.GetText());
			// The name is the text after the position Nb returns; the +1 drops the slash itself.
			name.db(url.Nb('/', 8) + 1);
			FireQueue(name.GetText(), url.GetText());
			queue.SetName(name.GetText());
			queue.SetValue(url.GetText());
			SessionHandler.CollectState<ArrayList, object>(settings.KeyCertificate, queue, 638, 539);
			index++;
		}
		return 0;
	}

	public string CreateQueue (string queueName) {
		PrepareRequest();
		AddParameter("Action", "CreateQueue");
		AddParameter("QueueName", queueName);
		// Any value below 0 omits DefaultVisibilityTimeout, so the queue default applies. After a
		// reset the value is 0, and 0 is sent.
		if (visibilityTimeout > -1)
		{
			TextBuffer2 timeout = new TextBuffer2();
			timeout.v(visibilityTimeout);
			AddParameter("DefaultVisibilityTimeout", timeout.GetText());
		}
		SendAction(null);
		cache.wf("/CreateQueueResponse/CreateQueueResult/QueueUrl");
		settings.DigestData.Set(cache.Os());
		// The queue URL is cut the same way as in the listing, so the returned value is the name
		// part, not the full URL.
		settings.DigestData.db(settings.DigestData.Nb('/', 8) + 1);
		return (string)settings.DigestData.GetText();
	}

	/// <summary>
	/// The queue of the given name (GetQueueUrl), cut like CreateQueue's result to the path part
	/// the other actions take.
	/// </summary>
	public string GetQueueUrl (string queueName) {
		PrepareRequest();
		AddParameter("Action", "GetQueueUrl");
		AddParameter("QueueName", queueName);
		SendAction(null);
		cache.wf("/GetQueueUrlResponse/GetQueueUrlResult/QueueUrl");
		TextBuffer2 queue = new TextBuffer2();
		queue.Set(cache.Os());
		queue.db(queue.Nb('/', 8) + 1);
		return (string)queue.GetText();
	}

	public string SendMessage (string queuePath, string body) {
		PrepareRequest();
		AddParameter("Action", "SendMessage");
		AddParameter("MessageBody", body);
		// namesOnly is false here, so attribute names, types and values are sent with the message.
		AddAttributeList("MessageAttribute", messageAttributes, false);
		SendAction(queuePath);
		cache.wf("/SendMessageResponse/SendMessageResult/MessageId");
		settings.EncryptionMethod.Set(cache.Os());
		return settings.EncryptionMethod.GetText() as string;
	}

	public string ChangeMessageVisibility (string queuePath, string receiptHandle, int timeout) {
		PrepareRequest();
		AddParameter("Action", "ChangeMessageVisibility");
		AddIntValue("VisibilityTimeout", timeout);
		AddParameter("ReceiptHandle", receiptHandle);
		SendAction(queuePath);
		cache.wf("/ChangeMessageVisibilityResponse/ResponseMetadata/RequestId");
		requestId.Set(cache.Os());
		return requestId.GetText() as string;
	}

	public string AddStringParam (string queuePath, string attributeName, string attributeValue) {
		PrepareRequest();
		AddParameter("Action", "SetQueueAttributes");
		// Only one attribute is set per call, always as entry 1.
		AddParameter("Attribute.1.Name", attributeName);
		AddParameter("Attribute.1.Value", attributeValue);
		SendAction(queuePath);
		cache.wf("/SetQueueAttributesResponse/ResponseMetadata/RequestId");
		requestId.Set(cache.Os());
		return requestId.GetText() as string;
	}

	public string GetQueueAttributes (string queuePath) {
		PrepareRequest();
		AddParameter("Action", "GetQueueAttributes");
		AddParameter("AttributeName", "All");
		SendAction(queuePath);
		cache.wf("/GetQueueAttributesResponse/ResponseMetadata/RequestId");
		requestId.Set(cache.Os());
		cache.wf("/GetQueueAttributesResponse/GetQueueAttributesResult");
		int count = cache.Od();
		int index = 1;
		while (index <= count)
		{
			// Each attribute is read relative to the result node: "[i]/Name", then "../Value",
			// then "../../" to return for the next index.
			object path = Asn1BitString.JoinValues<object, object, object>("[", (object)index, "]/Name", 185, 217);
			cache.wf((string)path);
			string name = cache.Os();
			cache.wf("../Value");
			string value = cache.Os();
			cache.wf("../../");
			// Attributes are appended and never cleared here, so repeated calls add to the entries
			// already in the list.
			if (ArgumentItems == null)
			{
				ArgumentItems = new ElementList();
			}
			SolviTiaion6 attribute = new SolviTiaion6();
			attribute.SetName(name);
			attribute.SetValue(value);
			ArgumentItems.AddItem(attribute);
			index++;
		}
		return (string)requestId.GetText();
	}

	public string AddPermission (string queuePath, string label, string accountId, string actionName) {
		PrepareRequest();
		AddParameter("Action", "AddPermission");
		AddParameter("Label", label);
		// Grants a single account a single action per call.
		AddParameter("AWSAccountId.1", accountId);
		AddParameter("ActionName.1", actionName);
		SendAction(queuePath);
		cache.wf("/AddPermissionResponse/ResponseMetadata/RequestId");
		requestId.Set(cache.Os());
		return (string)requestId.GetText();
	}

	public string RemovePermission (string queuePath, string label) {
		PrepareRequest();
		AddParameter("Action", "RemovePermission");
		AddParameter("Label", label);
		SendAction(queuePath);
		cache.wf("/RemovePermissionResponse/ResponseMetadata/RequestId");
		requestId.Set(cache.Os());
		return requestId.GetText() as string;
	}

	public int ReceiveMessage (string queuePath) {
		TextBuffer2 maxMessages = new TextBuffer2();
		PrepareRequest();
		// The received-message list is cleared on every call, so it holds only the latest batch.
		ListClearer.ClearList<ArrayList>(messages, '\u02A8', '\u02FB');
		AddParameter("Action", "ReceiveMessage");
		maxMessages.v(settings.KeySize);
		AddParameter("MaxNumberOfMessages", maxMessages.GetText());
		// namesOnly is true here, so only attribute names are sent, selecting which attributes the
		// service returns.
		AddAttributeList("MessageAttributeName", messageAttributes, true);
		// As in CreateQueue, a negative timeout leaves VisibilityTimeout out of the request.
		if (visibilityTimeout > -1)
		{
			TextBuffer2 timeout = new TextBuffer2();
			timeout.v(visibilityTimeout);
			AddParameter("VisibilityTimeout", timeout.GetText());
		}
		SendAction(queuePath);
		cache.wf("/ReceiveMessageResponse/ReceiveMessageResult");
		int count = cache.Od();
		int index = 1;
		while (index <= count)
		{
			TextBuffer2 messageId = new TextBuffer2();
			TextBuffer2 receiptHandle = new TextBuffer2();
			TextBuffer2 body = new TextBuffer2();
			TextBuffer2 md5 = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			SqsMessage message = new SqsMessage();
			path.Set("/ReceiveMessageResponse/ReceiveMessageResult/[");
			path.v(index);
			path.Append("]/MessageId");
			cache.wf(path.GetText());
			messageId.Set(cache.Os());
			path.Set("/ReceiveMessageResponse/ReceiveMessageResult/[");
			path.v(index);
			path.Append("]/ReceiptHandle");
			cache.wf(path.GetText());
			receiptHandle.Set(cache.Os());
			path.Set("/ReceiveMessageResponse/ReceiveMessageResult/[");
			path.v(index);
			path.Append("]/Body");
			cache.wf(path.GetText());
			body.Set(cache.Os());
			path.Set("/ReceiveMessageResponse/ReceiveMessageResult/[");
			path.v(index);
			path.Append("]/MD5OfBody");
			cache.wf(path.GetText());
			md5.Set(cache.Os());
			path.Set("/ReceiveMessageResponse/ReceiveMessageResult/[");
			path.v(index);
			path.Append("]/MessageAttribute");
			// Attributes are walked by 1-based index until no element exists at the next index, so
			// a message without MessageAttribute skips this block entirely.
			if (cache.wt(path.GetText()))
			{
				int attributeIndex = 1;
				path.Append("[");
				// prefixLength marks the path just after "[", so each pass cuts back to it and
				// appends the next index. For example, ".../MessageAttribute[" plus 2 plus "]".
				int prefixLength = path.GetLength();
				path.v(attributeIndex);
				path.Append("]");
				while (cache.wt(path.GetText()))
				{
					TextBuffer2 name = new TextBuffer2();
					TextBuffer2 dataType = new TextBuffer2();
					TextBuffer2 value = new TextBuffer2();
					// baseLength marks ".../MessageAttribute[n]", so each child path (Name,
					// Value/DataType, value) is built from the same base rather than stacked on
					// the previous one.
					int baseLength = path.GetLength();
					path.Append("/Name");
					cache.wf(path.GetText());
					name.Set(cache.Os());
					path.bt(baseLength);
					path.Append("/Value/DataType");
					cache.wf(path.GetText());
					dataType.Set(cache.Os());
					// A type index of 2 selects the BinaryValue element; every other data type is
					// read from StringValue.
					path.bt(baseLength);
					int typeIndex = FieldValue.GetTypeIndex(dataType.GetText());
					if (typeIndex == 2)
					{
						path.Append("/Value/BinaryValue");
					}
					else
					{
						path.Append("/Value/StringValue");
					}
					cache.wf(path.GetText());
					value.Set(cache.Os());
					// Only attributes already present in messageAttributes by name receive the
					// returned type and value. Names the response carries that are not in the list
					// are dropped, and with duplicate names only the first match is updated.
					for (int i = 0; i < messageAttributes.GetCount(); i++)
					{
						FieldValue attribute = (FieldValue)messageAttributes.GetItem(i);
						if (((SessionBase)this).CompareOrdinal(attribute.GetName(), name.GetText()) == 0)
						{
							attribute.SetDataType(typeIndex);
							attribute.SetValueText(value.GetText());
							break;
						}
					}
					attributeIndex++;
					path.bt(prefixLength);
					path.v(attributeIndex);
					path.Append("]");
				}
			}
			FireMessage(messageId.GetText(), receiptHandle.GetText(), body.GetText(), md5.GetText());
			message.SetReceiptHandle(body.GetText());
			message.SetMessageId(messageId.GetText());
			message.SetMd5(md5.GetText());
			message.SetBody(receiptHandle.GetText());
			SessionHandler.CollectState<ArrayList, object>(messages, message, 908, 1001);
			index++;
		}
		return 0;
	}

	public int DeleteQueue (string queuePath) {
		PrepareRequest();
		AddParameter("Action", "DeleteQueue");
		// No response element is read; the return value is always 0.
		SendAction(queuePath);
		return 0;
	}

	public int DeleteMessage (string queuePath, string receiptHandle) {
		PrepareRequest();
		AddParameter("Action", "DeleteMessage");
		AddParameter("ReceiptHandle", receiptHandle);
		SendAction(queuePath);
		return 0;
	}

	public int PurgeQueue (string queuePath) {
		PrepareRequest();
		AddParameter("Action", "PurgeQueue");
		SendAction(queuePath);
		return 0;
	}

	protected internal override string ApplyConfigProperty (OptionSet options) {
		if (options.Is("Url"))
		{
			if (options.IsValueRequest())
			{
				return settings.KeyValue.GetText();
			}
			settings.KeyValue.Set(options.AsRawText());
			return "";
		}
		if (options.Is("MessageAttributeCount"))
		{
			if (options.IsValueRequest())
			{
				return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)messageAttributes.GetCount(), 173, 160);
			}
			// Shrinking trims the list, and growing appends empty FieldValue entries. The count is
			// re-read after each append so the loop stops at newCount.
			int count = messageAttributes.GetCount();
			int newCount = options.AsInt();
			if (count > newCount)
			{
				messageAttributes.TrimTo(newCount);
			}
			else
			{
				while (count < newCount)
				{
					FieldValue attribute = new FieldValue();
					SessionHandler.CollectState<ArrayList, object>(messageAttributes, attribute, 840, 813);
					count = messageAttributes.GetCount();
				}
			}
			return "";
		}
		if (options.Is("MessageAttributeName"))
		{
			int index = options.AsIndex();
			// An index past the end returns an empty string and changes nothing.
			if (index >= messageAttributes.GetCount())
			{
				return "";
			}
			FieldValue attribute = (FieldValue)messageAttributes.GetItem(index);
			if (options.IsValueRequest())
			{
				return attribute.GetName();
			}
			attribute.SetName(options.AsString());
			return "";
		}
		if (options.Is("MessageAttributeDataType"))
		{
			int index = options.AsIndex();
			if (index >= messageAttributes.GetCount())
			{
				return "";
			}
			FieldValue attribute = (FieldValue)messageAttributes.GetItem(index);
			if (options.IsValueRequest())
			{
				return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)attribute.GetDataType(), 97, 108);
			}
			attribute.SetDataType(options.AsInt());
			return "";
		}
		if (options.Is("MessageAttributeValue"))
		{
			int index = options.AsIndex();
			if (index >= messageAttributes.GetCount())
			{
				return "";
			}
			FieldValue attribute = (FieldValue)messageAttributes.GetItem(index);
			if (options.IsValueRequest())
			{
				return attribute.GetValueText();
			}
			attribute.SetValueText(options.AsString());
			return "";
		}
		// PurgeQueue acts only when the property is set, and the value is taken as the queue path.
		// Reading it falls through to the base class.
		if (options.Is("PurgeQueue"))
		{
			if (!options.IsValueRequest())
			{
				PurgeQueue(options.AsString());
				return "";
			}
		}
		// Any property not handled above is passed to the base class.
		return base.ApplyConfigProperty(options);
	}

	/// <summary>
	/// The base handler runs first. The listener is notified only if it implemented
	/// IFileTransferEvents at construction.
	/// </summary>
	public override void OnError (int code, string text) {
		base.OnError(code, text);
		if (settings.Signature != null)
		{
			settings.Signature.OnWarning(code, text);
		}
	}

	private void FireMessage (string messageId, string receiptHandle, string body, string md5) {
		if (settings.Signature != null)
		{
			settings.Signature.OnDetails(messageId, receiptHandle, body, md5);
		}
	}

	private void FireQueue (string name, string url) {
		if (settings.Signature != null)
		{
			settings.Signature.OnPair(name, url);
		}
	}

	public override void OnClosed (int code, string text) {
		base.OnClosed(code, text);
		if (settings.Signature != null)
		{
			settings.Signature.OnStatus(code, text);
		}
	}

	public override void OnResult (int code, string text) {
		base.OnResult(code, text);
		if (settings.Signature != null)
		{
			settings.Signature.OnError(code, text);
		}
	}

	public override void OnHeader (string name, string value) {
		base.OnHeader(name, value);
		if (settings.Signature != null)
		{
			settings.Signature.OnHeader(name, value);
		}
	}

	public override void OnFinished (int value) {
		base.OnFinished(value);
		if (settings.Signature != null)
		{
			settings.Signature.OnEnded(value);
		}
	}

	public override void OnTransferStart (int value) {
		base.OnTransferStart(value);
		if (settings.Signature != null)
		{
			settings.Signature.OnStarted(value);
		}
	}

	public override void OnTransfer (int direction, long total, int percent, byte[] data) {
		base.OnTransfer(direction, total, percent, data);
		if (settings.Signature != null)
		{
			settings.Signature.OnDataChunk(direction, total, percent, data);
		}
	}

	public override void OnStatus (string tag, int code, string text) {
		base.OnStatus(tag, code, text);
		if (settings.Signature != null)
		{
			settings.Signature.OnLog(tag, code, text);
		}
	}

	public override void OnMessage (string text) {
		base.OnMessage(text);
		if (settings.Signature != null)
		{
			settings.Signature.OnMessage(text);
		}
	}

	public override void OnReceive (byte[] data, string first, string second, string third, bool[] flags) {
		base.OnReceive(data, first, second, third, flags);
		if (settings.Signature != null)
		{
			settings.Signature.OnBinaryData(data, first, second, third, flags);
		}
	}
}

internal sealed class SqsMessage : System.ICloneable {

	private TextBuffer2 body;

	private StreamAdapter.StreamBuffers fields;

	public SqsMessage () {
		fields = new StreamAdapter.StreamBuffers();
		fields.Primary = new TextBuffer2();
		fields.Secondary = new TextBuffer2();
		fields.Tertiary = new TextBuffer2();
		body = new TextBuffer2();
	}

	public SqsMessage (string messageId, string bodyValue, string receiptHandle, string md5) {
		fields = new StreamAdapter.StreamBuffers();
		fields.Primary = new TextBuffer2();
		fields.Secondary = new TextBuffer2();
		fields.Tertiary = new TextBuffer2();
		body = new TextBuffer2();
		fields.Secondary.Set(messageId);
		body.Set(bodyValue);
		fields.Primary.Set(receiptHandle);
		fields.Tertiary.Set(md5);
	}

	public string GetReceiptHandle () {
		return fields.Primary.GetText() as string;
	}

	public string GetMessageId () {
		return (string)fields.Secondary.GetText();
	}

	public string GetMd5 () {
		return fields.Tertiary.GetText() as string;
	}

	public string GetBody () {
		return (string)body.GetText();
	}

	public void SetReceiptHandle (string value) {
		fields.Primary.Set(value);
	}

	public void SetMessageId (string value) {
		fields.Secondary.Set(value);
	}

	public void SetMd5 (string value) {
		fields.Tertiary.Set(value);
	}

	public void SetBody (string value) {
		body.Set(value);
	}

	/// <summary>
	/// MemberwiseClone copies the buffer references, so the clone shares its buffers with the
	/// source.
	/// </summary>
	public object Clone () {
		return MemberwiseClone();
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct MessageBatch {
		internal string Token;
		internal IList<FormatterEntry> Items;
	}
}

internal sealed class QueueAttribute : System.ICloneable {

	private TextBuffer2 name;

	private BusMessageBase.ConnectionHolder holder;

	public QueueAttribute () {
		holder = new BusMessageBase.ConnectionHolder();
		name = new TextBuffer2();
		holder.d = new TextBuffer2();
	}

	public QueueAttribute (string nameValue, string value) {
		holder = new BusMessageBase.ConnectionHolder();
		name = new TextBuffer2();
		holder.d = new TextBuffer2();
		name.Set(nameValue);
		holder.d.Set(value);
	}

	public string GetName () {
		return (string)name.GetText();
	}

	public string GetValue () {
		return holder.d.GetText() as string;
	}

	public void SetName (string value) {
		name.Set(value);
	}

	public void SetValue (string value) {
		holder.d.Set(value);
	}

	/// <summary>
	/// MemberwiseClone copies the buffer references, so the clone shares its buffers with the
	/// source.
	/// </summary>
	public object Clone () {
		return MemberwiseClone();
	}

	internal sealed class AttributeParts {
		internal string[] parts;
		internal long totalSize;
		internal string prefix;
		internal string suffix;

		internal AttributeParts () {
		}
	}
}
}
