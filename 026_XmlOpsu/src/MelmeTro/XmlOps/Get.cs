/*
 * Four XML operations share one shape. Each Info returns its input and output metadata, built from
 * Core's fragments plus its own inputs. Each Exec calls CreateUtilities, runs one query on the
 * returned RssXmlQuery with the item or expression input, and passes the rows to Output; a null
 * query, meaning blank XML text, ends Exec with no output. The XmlOpsu namespace holds interface
 * declarations: writers and sinks for status, headers, cookies and data, a stream codec, a
 * connection handler, an HTTP request builder, a socket property bag, and getters that return
 * KeyInteger values.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;
using XmlOpsu;

namespace MelmeTro.XmlOps
{
/*
 * @hidden Get
 */


public class Get : Core, RSBOperation
{
	// Info() provides a description of this function
  	public String Info()
    {
    	// Inputs ending in # are repeated; attr# declared here is read back by index through
    	// GetInputs(ctx, "attr"), and paramname#/paramvalue# are matched by index in
    	// CreateUtilities. Item is declared required, with DEF_PATH as its default.
    	return "<rsb:info desc='Gets a feed from an XML Document. '> "+NS+COMMOM+OAUTH_INPUTS+DOC+TXT+
                  "<input name=item         desc='The path to the element that you want to use as a row that is repeated in the document. (for example: /rss/channel/item)' required='true' default='"+DEF_PATH+"' />"+
                  "<input name=attr#        desc='The XPath to the sub-element or attribute that you want to specify as attributes or columns within your chosen row. This can be relative to the item (for example: title) or absolute (for example: /rss/@version).' "+
                                            " default='' />"+
                  "<input name=attrname#    desc='The name of the chosen attr. The attrname input can be used to give a name to the XPath chosen in attr.' "+
                                            " default='' />"+
                  "<input name=user         desc='The user name used for authentication.' />"+
				  "<input name=password     desc='The password used for authentication.' />"+
				  "<input name=authscheme   desc='The authorization method to use. Possible values are BASIC, DIGEST and NTLM. Only relevant if user and password are provided and will default to BASIC.' values='BASIC,DIGEST,NTLM' default='BASIC' />"+
				  "<input name=paramname#  desc='The name for each parameter to pass with the request.'/>"+
				  "<input name=paramvalue# desc='The value for each parameter to pass with the request.'/>"+
				  "<input name=cookie:*     desc='Any cookies that should be added to the request.' />"+
				  "<input name=method       desc='The HTTP method to be used.' values='GET, POST, PUT, DELETE, MERGE' default='GET'/>"+
				  "<input name=data         desc='Data to include in the PUT or the POST. To post a file use a  file:// URI.' default='' />"+
				  "<input name=rawxml#      desc='The path to the sub-element for which you want to get the raw XML. This can be relative or absolute to the item.' />"+
				  "<input name=contenttype  desc='The content-type of the post. Only relevant if data is specified.' default='' />"+
                  "<output name='"+CONNECTOR_NAME+":*'    desc='The elements and the attributes found within each item element.' />"+
                "</rsb:info>";

	}
  // Exec() implements the guts of the function
  public void Exec(RSBContext ctx)
  {
    	// This may read a file or send an HTTP request before any query runs; null means the
    	// document or response text was blank.
    	RssXmlQuery utils = CreateUtilities(ctx);
    	if (utils == null)
			return;
    	
    	// get the attributes
    	String[] attrList = GetInputs(ctx, "attr");
    	ObjectList2 results;
    	
    	// check to see if specific attributes were provided
    	if (attrList != null && attrList.Length > 0)
    	{
    		// With attr inputs, QueryWithAttributes builds each row under item from those paths;
    		// without them, QueryRecords works from item alone.
    		results = utils.QueryWithAttributes(ctx.GetInput("item"), attrList);
    	}
    	else
    	{
    		results = utils.QueryRecords(ctx.GetInput("item"));
    	}
    	
    	// Output emits one item per row, in the order results holds them.
    	Output(ctx, results);
  	}

  	// name of this command
    private String OP_NAME = "get";
    
    /// <summary>
    /// Copies refValue into the request's Referer property, which the request sends as its Referer
    /// header.
    /// </summary>
    internal static void SetReferer(HttpWebRequest request, String refValue, int b, int d) {
    	request.Referer = refValue;
    }
    
    /// <summary>
    /// Indexes the collection directly, so an index outside 0 to Count-1 throws instead of
    /// returning null.
    /// </summary>
    internal static X509Certificate2 SelectCertificate(X509Certificate2Collection collection, int index, int a, int c) {
    	return collection[index];
    }
}

/*
 * @hidden ListAttributes
 */

public class ListAttributes : Core, RSBOperation
{
  // Info() provides a description of this function
  public String Info()
    {
    // Same shared inputs as Get; leaving attr# empty lists every attribute of item, while giving
    // values lists only those.
    return "<rsb:info desc='Get, put, post xml documents using the specified url. '> "+NS+COMMOM+OAUTH_INPUTS+DOC+TXT+
                  "<input name=item         desc='The path to the element whose attributes will be listed.' required='true' default='"+DEF_PATH+"' />"+
                  "<input name=attr#        desc='The attributes that you wish to list. If none is specified all the attributes of the specified item will be listed.' "+
                                            " default='' />"+
                  "<output name='"+CONNECTOR_NAME+":*'    desc='Elements and/or attributes found.' />"+
                "</rsb:info>";
  }
  // Exec() implements the guts of the function
  public void Exec(RSBContext ctx)
  {
    RssXmlQuery utils = CreateUtilities(ctx);
    if (utils == null)
		return;
    
    // get the attributes
    String[] attrList = GetInputs(ctx, "attr");
    ObjectList2 results;

    // check to see if specific attributes were provided
    if (attrList != null && attrList.Length > 0)
    {
    	// SelectRecords takes the attr list and SelectPaths takes item alone, the same two-way
    	// choice Get makes with its own query methods.
    	results = utils.SelectRecords(ctx.GetInput("item"), attrList);
    }
    else
    {
    	results = utils.SelectPaths(ctx.GetInput("item"));
    }
    
    Output(ctx, results);
  }

  // name of this command
  private String OP_NAME = "listattributes";
}

/*
 * @hidden ListChildren
 */

public class ListChildren : Core, RSBOperation
{
  // Info() provides a description of this function
  public String Info()
    {
    // Only item is added to the shared inputs; no attr inputs are declared, and Exec reads none.
    return "<rsb:info desc='Lists the child elements of the specified element. '> "+NS+COMMOM+OAUTH_INPUTS+DOC+TXT+
                  "<input name=item         desc='The path to the element whose children you wish to list.' required='true' default='"+DEF_PATH+"' />"+
                  "<output name='"+CONNECTOR_NAME+":*'    desc='Elements and/or attributes found.' />"+
                "</rsb:info>";
  }
  // Exec() implements the guts of the function
  public void Exec(RSBContext ctx)
  {
    RssXmlQuery utils = CreateUtilities(ctx);
    if (utils == null)
		return;
    
    ObjectList2 results;

    // get the children of specified item
    results = utils.GetRecordsByPath(ctx.GetInput("item"));
    
    // One query, GetRecordsByPath on item, with no branch on other inputs.
    Output(ctx, results);
  }

  // name of this command
  private String OP_NAME = "listchildren";
}

/*
 * @hidden XPath
 */

public class XPath : Core, RSBOperation
{
	// Info() provides a description of this function
	public String Info()
  	{
    	// Unlike the other three operations, the outputs are the fixed names nodetype, title and
    	// value rather than a wildcard.
    	return "<rsb:info desc='Evaluates an XPath expression. '> "+NS+COMMOM+OAUTH_INPUTS+DOC+TXT+
                  "<input name=expression         desc='An XPath expression to evaluate.' default='' />"+
                  "<output name='"+CONNECTOR_NAME+":nodetype'   desc='The type of node (Attribute, Element).' />"+
                  "<output name='"+CONNECTOR_NAME+":title'      desc='The title of the node.' />"+
                  "<output name='"+CONNECTOR_NAME+":value'      desc='The value of the node.' />"+
                "</rsb:info>";
  	}

  	/// <summary>
  	/// Reads no item input: the expression input alone drives GetNodeDetails, and its declared
  	/// default is an empty string.
  	/// </summary>
  	public void Exec(RSBContext ctx)
  	{
    	RssXmlQuery utils = CreateUtilities(ctx);
    	if (utils == null)
			return;
    	ObjectList2 results = utils.GetNodeDetails(ctx.GetInput("expression"));
    	Output(ctx, results);
  	}

	private String OP_NAME = "xpath";
	
	/// <summary>
	/// BitConverter follows the machine's byte order and returns four bytes for a uint, so 1
	/// becomes 01 00 00 00 on a little-endian machine.
	/// </summary>
	internal static byte[] ToBytes(uint v, int a, int b) {
		return BitConverter.GetBytes(v);
	}
} 

}

namespace XmlOpsu
{
using System;
using System.IO;
// the library types these interfaces name stand in 017 QuadeRix (and 027) under these names
using KeyInteger = QuadeRix.BigIntegerValue;
using KeyParameters = QuadeRix.IPrivateKey;
using AsymmetricKey = QuadeRix.ICertificate;
using Command = QuadeRix.ConnectionException;
using CertificateStore = QuadeRix.CertificateStore;
using SecurityRecord = QuadeRix.CertificateRecord;
using ObjectList = ZipOpsc.ObjectList;
using CertificateRequestSettings = QuadeRix.CertificateManager;
using CertificateCache = QuadeRix.EntryCache;

	/// <summary>
	/// Exposes a set of strings and whether any exist.
	/// </summary>
	internal interface IValueSet
  	{
    	String[] GetValues();
    	bool HasValues();
  	}

  	/// <summary>
  	/// Paired getters and setters for name, port, timeout, retry count and enabled flag, plus
  	/// read-only secure and connected state and the CertificateStore in use.
  	/// </summary>
  	internal interface IOptionStore
  	{
    	void SetName(String value);
    	String GetName();
    	void SetPort(int value);
    	int GetPort();
    	void SetTimeout(int value);
    	int GetTimeout();
    	void SetRetryCount(int value);
    	int GetRetryCount();
    	void SetEnabled(bool value);
    	bool IsEnabled();
    	bool IsSecure();
    	bool IsConnected();
    	void SetCertificate(CertificateStore value);
    	CertificateStore GetCertificate();
  	}

	/// <summary>
	/// Public callback surface for status, headers, cookies and data; the bool[] cancel parameters
	/// are arrays, so an implementation can set an element and the caller sees the change after the
	/// call returns.
	/// </summary>
	public interface IResultWriter
  	{
    	void SetStatus(int code, String text);
    	void ForwardConnect(String host, int port, String text);
    	void ForwardError(int code, String text);
    	void FlushLog(int level);
    	void SetStatusIfEnabled(int code, String text);
    	void AddHeader2(String name, String value);
    	void MarkCancelable(String text, bool[] cancel);
    	void AddCookie(String name, String value, String expires, String domain, String path, bool secure);
    	void SetResponseData(byte[] data, String first, String second, String third, bool[] cancel);
    	void AddRawHeader(String header);
    	void LogDirection(int direction);
    	void SetVersionStatus(String version, int code, String text);
    	void AppendData(int direction, long bytesTransferred, int percentDone, byte[] data);
  	}

	/// <summary>
	/// Extends IResultWriter, so an implementer supplies WriteDefault and every IResultWriter
	/// member.
	/// </summary>
	public interface IDefaultResultWriter : IResultWriter
  	{
    	void WriteDefault(String name, String value);
  	}
	
	internal interface IPayloadWriter
  	{
    	void WriteText(String text);
    	void WriteData(byte[] data, String first, String second, String third, bool[] flags);
  	}

  	/// <summary>
  	/// Moves byte ranges given as buffer, offset and count in both directions, and declares setters
  	/// for certificate name, expected host, verification, certificate selection, protocol, session
  	/// reuse, revocation and renegotiation. OpenRecordStream takes an IStreamReader, and
  	/// SetTraceLogger takes an IPayloadWriter.
  	/// </summary>
  	internal interface IStreamCodec
  	{
    	bool CanRead();
    	int ReadDecrypted(byte[] buffer, int offset, int count);
    	void AppendReceivedData(byte[] buffer, int offset, int count);
    	void EncryptAndSend(byte[] buffer, int offset, int count, int flags);
    	Object GetSecurityContext();
    	void OpenRecordStream(IStreamReader reader);
    	void SetCertificateName(String name);
    	void SetExpectedHost(String host);
    	void SetVerifyCertificate(bool value);
    	void SetCertificateSelector(CertificateStore store);
    	void SetSecurityContext(Object context);
    	void SetSecurityProtocol(int protocol);
    	void SetOptions(CertificateCache cache);
    	void SetReuseSession(bool value);
    	void SetCheckRevocation(bool value);
    	void SetTraceLogger(IPayloadWriter logger);
    	void SafeShutdown();
    	void SetAllowRenegotiation(bool value);
  	}

	/// <summary>
	/// Write carries a last flag with each block, and Close ends the writer.
	/// </summary>
	internal interface IRowWriter
  	{
    	void SetStatus(int code, String text);
    	void Connect(String host, int port, String text);
    	void Write(byte[] data, bool last);
    	void SetError(int code, String text);
    	void SetWarning(int code, String text);
    	void Close();
  	}

	internal interface IIndexedWriter
  	{
    	void WriteAt(int index, String value);
    	void RemoveAt(int index);
  	}

 	/// <summary>
 	/// Read fills a caller-supplied buffer range, while ReadAll returns a new array and GetLength
 	/// reports the size as a long.
 	/// </summary>
 	internal interface IBinaryReader
  	{
    	void Read(byte[] buffer, int offset, int count);
    	byte[] ReadAll();
    	long GetLength();
  	}

  	/// <summary>
  	/// Declares the same five members as IMessageSink in a different order; the two are unrelated
  	/// types, so an object must declare both to be used as either.
  	/// </summary>
  	internal interface IBodyWriter
  	{
    	void WriteBlock(byte[] data, String first, String second, String third, int offset, int count);
    	void WriteFlagged(byte[] data, String first, String second, String third, bool flag);
    	void WriteEntry(String name, int code, String text, int level);
    	void WriteStatus(int code, String text);
    	void WriteText(String text);
  	}

  	internal interface IMessageSink
  	{
    	void WriteBlock(byte[] data, String first, String second, String third, int offset, int count);
    	void WriteFlagged(byte[] data, String first, String second, String third, bool flag);
    	void WriteStatus(int code, String text);
    	void WriteEntry(String name, int code, String text, int level);
    	void WriteText(String text);
  	}

  	/// <summary>
  	/// Open and Reopen take the same nine parameters. ParseRecord is overloaded for byte[] and
  	/// String data, and GetHandle and Attach exchange an IntPtr.
  	/// </summary>
  	internal interface IConnectionHandler
  	{
    	void Open(String host, int port, int flags, CertificateStore certificate, SecurityRecord record, ObjectList items, String first, int value, String second);
    	void ApplySettings(CertificateRequestSettings settings);
    	void SetTarget(String target);
    	SecurityRecord ParseRecord(String name, byte[] data);
    	SecurityRecord ParseRecord(String name, String data);
    	void Store(String name, String value);
    	CertificateStore[] FindCertificates(String filter);
    	IntPtr GetHandle();
    	int GetErrorCode();
    	String Lookup(String name, String defaultValue);
    	bool Contains(String name);
    	String Resolve(String name);
    	KeyParameters ParseKeyParameters(String name, String data);
    	String EncodeText(String name, byte[] data);
    	AsymmetricKey ParseKey(String name, byte[] data);
    	void Write(String first, String second, String third, int value);
    	void WriteBytes(byte[] data, String first, String second, int value);
    	void Reopen(String host, int port, int flags, CertificateStore certificate, SecurityRecord record, ObjectList items, String first, int value, String second);
    	void Send(int code, byte[] data, String text);
    	void Close();
    	void Attach(IntPtr handle);
    	String Format(byte[] data, long offset, int count);
  	}

  	/// <summary>
  	/// Shares many member signatures with IResultWriter and IFieldSink, but no inheritance links
  	/// them, so each must be implemented separately.
  	/// </summary>
  	internal interface IFieldWriter
  	{
    	void SetStatus(int code, String text);
    	void ForwardConnect(String host, int port, String text);
    	void ForwardError(int code, String text);
    	void SetStatusIfEnabled(int code, String text);
    	void AddHeader(String name, String value);
    	void MarkCancelable(String text, bool[] cancel);
    	void AddCookie(String name, String value, String expires, String domain, String path, bool secure);
    	void SetVersionStatus(String version, int code, String text);
    	void WriteBytes(byte[] data);
    	void AddRawHeader(String header);
    	void WriteLine(String text);
    	void WriteComment(String text);
  	}

  	internal interface IFieldSink
  	{
    	void SetStatus(int code, String text);
    	void ForwardConnect(String host, int port, String text);
    	void ForwardError(int code, String text);
    	void FlushLog(int level);
    	void SetStatusIfEnabled(int code, String text);
    	void AddHeader(String name, String value);
    	void MarkCancelable(String text, bool[] cancel);
    	void AddCookie(String name, String value, String expires, String domain, String path, bool secure);
    	void SetVersionStatus(String version, int code, String text);
    	void LogDirection(int direction);
    	void AppendData(int direction, long bytesTransferred, int percentDone, byte[] data);
  	}

	/// <summary>
	/// Single-method sink for a byte range.
	/// </summary>
	internal interface IByteSink
  	{
    	void Write(byte[] buffer, int offset, int count);
  	}

	/// <summary>
	/// Public request builder in which each HTTP verb has a no-argument form and a form taking a
	/// URL, all returning String. The response can be read as text, bytes or a Stream, and proxy
	/// and server credentials have separate getter/setter pairs. GetRereferer pairs with SetReferer
	/// under its name as it stands.
	/// </summary>
	public interface IHttpRequestBuilder
  	{
    	void SetSink(IResultWriter sink);
    	void AddFormField(String name, String value);
    	void SetHeader(String name, String value);
    	void AddHeader(String name, String value);
    	String Get();
    	String GetFromUrl(String url);
    	String Post();
    	String PostUrl(String url);
    	String Put();
    	String PutUrl(String url);
    	String Delete();
    	String DeleteUrl(String url);
    	String Head();
    	String HeadUrl(String url);
    	String Upload(String url);
    	void Reset();
    	String GetResponseContentType();
    	int GetStatusCode();
    	String GetCharset();
    	String GetStatusText();
    	String ReadResponseText();
    	byte[] ReadResponseBytes();
    	Stream ReadResponseStream();
    	PropertyTable GetExtraHeaders();
    	PropertyTable GetExtraFields();
    	String GetContentEncoding();
    	String GetAccept();
    	String GetHttpVersion();
    	void SetHttpVersion(String value);
    	String GetUrl();
    	void SetUrl(String value);
    	PropertyTable GetHeaders();
    	void SetHeaders(PropertyTable value);
    	String GetUser();
    	void SetUser(String value);
    	String GetPassword();
    	void SetPassword(String value);
    	String GetAuthScheme();
    	void SetAuthScheme(String value);
    	String GetBody();
    	void SetBody(String value);
    	int GetProxyPort();
    	void SetProxyPort(int value);
    	String GetProxyUser();
    	void SetProxyUser(String value);
    	String GetProxyPassword();
    	void SetProxyPassword(String value);
    	String GetProxyDomain();
    	void SetProxyDomain(String value);
    	String GetProxyAuthScheme();
    	void SetProxyAuthScheme(String value);
    	void SetProxyAuthType(String value);
    	String GetProxyAuthType();
    	String GetServerHost();
    	void SetServerHost(String value);
    	int GetServerPort();
    	void SetServerPort(int value);
    	void SetServerUser(String value);
    	String GetServerUser();
    	void SetServerPassword(String value);
    	String GetServerPassword();
    	String GetServerDomain();
    	void SetServerDomain(String value);
    	PropertyTable GetCookies();
    	void SetCookies(PropertyTable value);
    	void AddCookie(String name, String value);
    	int GetTimeout();
    	void SetTimeout(int value);
    	String GetContentType();
    	void SetData(String value);
    	String GetPayload();
    	void SetPayload(String value);
    	String BuildRequestBody();
    	void SetIfModifiedSince(String value);
    	String GetIfModifiedSince();
    	bool GetFollowRedirects();
    	void SetFollowRedirects(bool value);
    	String GetRereferer();
    	void SetReferer(String value);
  	}

 	/// <summary>
 	/// Sends binary data, a node, a file path or markup, with OnStatus for code and text.
 	/// </summary>
 	internal interface ITextWriter
  	{
    	void SendBinary(byte[] data);
    	void SendNode(String node);
    	void OnStatus(int code, String text);
    	void SendFile(String path);
    	void SendMarkup(String markup);
  	}
  
  	/// <summary>
  	/// Lists IResultSource together with that interface's own bases; C# accepts the repeat. An
  	/// implementer exposes GetModulus, GetPrivateExponent, Encode and the six getters here, every
  	/// getter returning KeyInteger.
  	/// </summary>
  	internal interface INodeQuery : IResultSource, KeyParameters, IByteProvider, IResultNodeProvider
  	{
    	KeyInteger GetPublicExponent();
    	KeyInteger GetPrimeP();
    	KeyInteger GetPrimeQ();         
    	KeyInteger GetExponentP();         
    	KeyInteger GetExponentQ();         
    	KeyInteger GetCrtCoefficient();         
  	}

	/// <summary>
	/// Three KeyInteger getters; this is the type INodeSetProvider.GetParameters returns.
	/// </summary>
	internal interface IResultNodeSet
  	{
    	KeyInteger GetPrime();         
    	KeyInteger GetSubprime();         
    	KeyInteger GetGenerator();         
  	}

	/// <summary>
	/// Combines AsymmetricKey with Encode and GetModulus, adding GetExponent.
	/// </summary>
	internal interface INodeSource : AsymmetricKey, IByteProvider, IResultNodeProvider
  	{
    	KeyInteger GetExponent();         
  	}

	/// <summary>
	/// Through INodeSetProvider, an implementer also returns an IResultNodeSet from GetParameters.
	/// </summary>
	internal interface INodeResolver : INodeSetProvider, AsymmetricKey, IByteProvider
  	{
    	KeyInteger GetPublicValue();                
  	}

	/// <summary>
	/// Base of INodeQuery; combines KeyParameters with Encode and GetModulus and adds
	/// GetPrivateExponent.
	/// </summary>
	internal interface IResultSource : KeyParameters, IByteProvider, IResultNodeProvider
  	{
    	KeyInteger GetPrivateExponent();         
  	}

	internal interface IResultNodeProvider
  	{
    	KeyInteger GetModulus();
  	}

	internal interface IByteProvider
  	{
    	byte[] Encode();
  	}

	internal interface INodeSetProvider
  	{
    	IResultNodeSet GetParameters();
  	}

	/// <summary>
	/// Has the same member list as IUrlWriter, but they are separate types with no inheritance
	/// link.
	/// </summary>
	internal interface IMessageWriter
  	{
    	void WriteBytes(byte[] data);
    	void WriteText(String text);
    	void WriteElement(String name, String ns, String value, bool flag);
    	void WriteComment(String text);
    	void WriteStatus(int code, String text);
    	void WriteList(String name, String[] values);
    	void BeginSection(String name);
    	void EndSection(String name);
    	void WriteRaw(String text);
    	void WriteAttribute(String name, String value);
    	void WriteEmptyElement(String name, String ns, String value, bool flag);
    	void WriteNamespace(String prefix, String uri);
  	}

   	/// <summary>
   	/// Declares the same members as INodeResolver, but inherits KeyParameters where INodeResolver
   	/// inherits AsymmetricKey.
   	/// </summary>
   	internal interface IResultSourceExtended : INodeSetProvider, KeyParameters, IByteProvider
	{
    	KeyInteger GetPublicValue();                
  	}

	/// <summary>
	/// Socket-style state as getter/setter pairs, plus actions for connecting, sending, TLS start
	/// and event handling. GetKeepAlive pairs with ApplyKeepAlive instead of a setter, and Send is
	/// overloaded with an extra flags argument.
	/// </summary>
	internal interface IPropertyBag
  	{
    	Object GetUserState();
    	void SetUserState(Object value);
    	String GetLocalHost();
    	void SetLocalHost(String value);
    	int GetLocalPort();
    	void SetLocalPort(int value);
    	String GetRemoteHost();
    	void SetRemoteHost(String value);
    	int GetRemotePort();
    	void SetRemotePort(int value);
    	bool HasPendingSend();
    	bool GetConnected();
    	void SetConnected(bool value);
    	bool GetNoDelay();
    	void SetNoDelay(bool value);
    	long GetTotalBytes();
    	void SetTotalBytes(long value);
    	bool GetReuseAddress();
    	void SetReuseAddress(bool value);
    	bool GetBlocking();
    	void SetBlocking(bool value);
    	bool GetUseIPv6();
    	void SetUseIPv6(bool value);
    	bool GetAcceptData();
    	void SetAcceptData(bool value);
    	int GetMaxLineLength();
    	void SetMaxLineLength(int value);
    	bool GetSingleLineMode();
    	void SetSingleLineMode(bool value);
    	bool GetLingerEnabled();
    	void SetLingerEnabled(bool value);
    	int GetLingerTime();
    	void SetLingerTime(int value);
    	bool GetOutOfBandInline();
    	void SetOutOfBandInline(bool value);
    	bool GetDebug();
    	void SetDebug(bool value);
    	bool GetKeepAlive();
    	void ApplyKeepAlive(bool value);
    	int GetKeepAliveTime();
    	void SetKeepAliveTime(int value);
    	int GetKeepAliveInterval();
    	void SetKeepAliveInterval(int value);
    	int GetReceiveBufferSize();
    	void SetReceiveBufferSize(int value);
    	int GetSendBufferSize();
    	void SetSendBufferSize(int value);
    	byte[] GetEndOfLine();
    	void SetEndOfLine(byte[] value);
    	int GetTimeout();
    	void SetTimeout(int value);
    	bool GetUseSsl();
    	void SetUseSsl(bool value);
    	void SetClosing(bool value);
    	bool GetAutoFlush();
    	void SetAutoFlush(bool value);
    	bool GetSslStarted();
    	void SetSslStarted(bool value);
    	bool GetReadPaused();
    	void SetReadPaused(bool value);
    	void Disconnect();
    	void Shutdown(bool force);
    	void Open(bool useSsl, bool blocking);
    	void SendUrgentData(byte[] data);
    	void Send(byte[] buffer, int offset, int count);
    	void Send(byte[] buffer, int offset, int count, int flags);
    	int GetPendingBytes();
    	void SendBytes(byte[] data);
    	void StartSsl();
    	void SetCodec(IStreamCodec codec);
    	IStreamCodec GetCodec();
    	void SendNextChunk();
    	void HandleError(Command command);
    	void HandleFatalError(Command command);
    	void HandleReceived(byte[] data, bool last);
    	void ReportError(Command command);
    	void HandleDisconnect();
    	void HandleSent(int count, byte[] data);
  	}

	/// <summary>
	/// Read returns an int, while ReadBlock takes flags and a timeout and returns nothing.
	/// </summary>
	internal interface IStreamReader
  	{
    	int Read(byte[] buffer, int offset, int count);
    	void ReadBlock(byte[] buffer, int offset, int count, int flags, int timeout);
    	void Write(byte[] data);
    	void ReportError(Command command);
    	void Open();
    	void SetBlocking(bool value);
    	void Close();
  	}

	internal interface IUrlWriter
  	{
    	void WriteBytes(byte[] data);
    	void WriteText(String text);
    	void WriteElement(String name, String ns, String value, bool flag);
    	void WriteComment(String text);
    	void WriteStatus(int code, String text);
    	void WriteList(String name, String[] values);
    	void BeginSection(String name);
    	void EndSection(String name);
    	void WriteRaw(String text);
    	void WriteAttribute(String name, String value);
    	void WriteEmptyElement(String name, String ns, String value, bool flag);
    	void WriteNamespace(String prefix, String uri);
  	}

	/// <summary>
	/// Combines byte and text writes with the status, header, cookie and response-data members that
	/// also appear in IResultWriter.
	/// </summary>
	internal interface IStringWriter
  	{
    	void WriteBytes(byte[] data);
    	void SetStatus(int code, String text);
    	void ForwardConnect(String host, int port, String text);
    	void ForwardError(int code, String text);
    	void WriteLine(String text);
    	void SetStatusIfEnabled(int code, String text);
    	void AddHeader(String name, String value);
    	void AddRawHeader(String header);
    	void MarkCancelable(String text, bool[] cancel);
    	void AddCookie(String name, String value, String expires, String domain, String path, bool secure);
    	void SetResponseData(byte[] data, String first, String second, String third, bool[] cancel);
    	void WriteText(String text);
    	void WriteComment(String text);
    	void SetVersionStatus(String version, int code, String text);
  	}
}
