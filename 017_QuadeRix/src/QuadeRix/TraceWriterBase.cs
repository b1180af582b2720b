/*
 * Exposes the engine's settings under another set of names: every public member here is a one-line
 * call to a single base-engine member, which does the work. The pairs match by call, not by
 * meaning, so a name can point at an unrelated setting; for example, GetUserName reads
 * GetRequestAccept and IsSslEnabled reads IsRequestIdle. Any change must follow the target member,
 * not the name. The Sink field holds the RfcConnection2 that TraceWriter assigns in its
 * constructor and to which it sends trace lines, messages and received data.
 */
using System.Data.Common;
using System.Data.SqlTypes;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix
{
	internal class TraceWriterBase : ISoapClientEngine
	{
		// The accepted server certificate, the cookies and the attachments, as the wrapper calls them.
		public CertificateRecord GetDataCertificate() { return GetTrustedServerCertificate(); }
		/// <summary>
		/// Counterpart of GetDataCertificate; it writes through SetTrustedServerCertificate.
		/// </summary>
		public void SetDataCertificate(CertificateRecord certificate) { SetTrustedServerCertificate(certificate); }
		/// <summary>
		/// Returns the cookie list under the name ParameterList, whereas GetFileList below reads
		/// GetParameters.
		/// </summary>
		public System.Collections.ArrayList GetParameterList() { return GetRequestCookies(); }
		public System.Collections.ArrayList GetFormFieldList() { return GetRequestAttachments(); }
		// The other settings ConnectionFacade reads and sets, under its names (in the order of its calls).
		public string GetUserName() { return GetRequestAccept(); }
		public void SetUserName(string value) { SetRequestAccept(value); }
		public string GetToken() { return GetRequestAuthorization(); }
		public void SetToken(string value) { SetRequestAuthorization(value); }
		public int GetAuthSchemeCode() { return GetRequestAuthScheme(); }
		public void SetAuthSchemeCode(int value) { SetRequestAuthScheme(value); }
		/// <summary>
		/// Reads IsSessionConnected, while the setter writes through SetRequestConnected, a
		/// different member.
		/// </summary>
		public bool IsAuthRequired() { return IsSessionConnected(); }
		public void SetAuthRequired(bool value) { SetRequestConnected(value); }
		public string GetDomain() { return Uo(); }
		public void SetDomain(string value) { Qd(value); }
		public int GetRedirectCode() { return GetRedirectPolicy(); }
		public void SetRedirectCode(int value) { SetRedirectPolicy(value); }
		/// <summary>
		/// Read-only, with no setter beside it.
		/// </summary>
		public bool IsSslEnabled() { return IsRequestIdle(); }
		public string GetSslCertPassword() { return GetRequestIfModifiedSince(); }
		public void SetSslCertPassword(string value) { SetRequestIfModifiedSince(value); }
		public string GetSslCertStore() { return GetRangeHeader(); }
		public void SetSslCertStore(string value) { SetRangeHeader(value); }
		/// <summary>
		/// Also read-only.
		/// </summary>
		public string GetSslCertFile() { return D(); }
		public System.Collections.ArrayList GetHeaderList() { return GetHeaders(); }
		public string GetCookies() { return GetExtraHeaders(); }
		public void SetCookies(string value) { SetExtraHeaders(value); }
		public System.Collections.ArrayList GetFileList() { return GetParameters(); }
		public string GetRequestBody() { return GetRequestPassword(); }
		public void SetRequestBody(string value) { SetRequestPassword(value); }
		public string GetRequestText() { return GetPragma(); }
		public void SetRequestText(string value) { SetPragma(value); }
		public string GetClientCertFile() { return GetRequestReferer(); }
		public void SetClientCertFile(string value) { SetRequestReferer(value); }
		public string GetStorePath() { return Vq(); }
		public void SetStorePath(string value) { I(value); }
		public string GetStoreName() { return VW(); }
		public void SetStoreName(string value) { WG(value); }
		public string GetStoreLocation() { return VI(); }
		public void SetStoreLocation(string value) { WW(value); }
		public string GetTlsFingerprint() { return GetStatusLine(); }
		/// <summary>
		/// Returns GetReceivedBytes, the same bytes TraceWriter.PostRequest parses as the SOAP
		/// reply.
		/// </summary>
		public byte[] GetTlsKeyBytes() { return GetReceivedBytes(); }
		public long GetTlsCacheSize() { return GetStartOffset(); }
		public void SetTlsCacheSize(long value) { SetStartOffset(value); }
		public string GetTlsSessionId() { return GetResponseHeaderText(); }
		public string GetTlsCipher() { return GetTargetUrl(); }
		public void SetTlsCipher(string value) { SetTargetUrl(value); }
		public string GetTlsCipherText() { return GetRequestUser(); }
		public void SetTlsCipherText(string value) { SetRequestUser(value); }
		public int GetOutputFormatCode() { return VN(); }
		public void SetOutputFormatCode(int value) { WJ(value); }
		public System.Collections.ArrayList GetResponseList() { return GetXPathEntries(); }
		public string GetSessionId() { return GetXPath(); }
		public void SetSessionId(string value) { SetXPath(value); }
		public void SetNamedValue(string name, string value) { h(name, value); }
		public void SetNamedPair(string name, string value) { b(name, value); }
		public void SetNamedEntry(string name, string value) { F(name, value); }
		/// <summary>
		/// The object returned by F is cast to string, so a value that is not a string throws
		/// InvalidCastException, while null passes through.
		/// </summary>
		public string GetNamedValue(string name) { return (string)F(name); }
		/// <summary>
		/// This and the next two read the base engine's fault actor, fault code and fault string.
		/// </summary>
		public string GetServerName() { return GetFaultActor(); }
		public string GetClientCertPath() { return GetFaultCode(); }
		public string GetSslCertName() { return GetFaultString(); }
		public string GetTempFolder() { return GetReturnValue(); }
		/// <summary>
		/// This member and the next five read the base engine's X accessors: child count, element
		/// name, namespace, parent name, subtree and text.
		/// </summary>
		public int GetRetryCount() { return GetXChildCount(); }
		public string GetPrefix() { return GetXElementName(); }
		public string GetLocalPath() { return GetXNamespace(); }
		public string GetTempName() { return GetXParentName(); }
		public string GetEncoding() { return GetXSubtree(); }
		public string GetResponseMessage() { return GetXText(); }
		public string GetOptionValue(string name) { return b(name); }

		/// <summary>
		/// TraceWriter's constructor sets it and its callbacks use it; it stays null until a
		/// subclass assigns it.
		/// </summary>
		internal RfcConnection2 Sink;

		/// <summary>
		/// Both arguments go straight to the base constructor, and Sink is left unset.
		/// </summary>
		public TraceWriterBase(object owner, object context)
			: base(owner, context)
		{
		}
	}
}
