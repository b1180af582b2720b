using System.Data.Common;
using System.Data.SqlTypes;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix
{
	/// <summary>
	/// Base for trace writers; holds the connection that receives the forwarded trace data.
	/// </summary>
	internal class TraceWriterBase : ISoapClientEngine
	{
		// The accepted server certificate, the cookies and the attachments, as the wrapper calls them.
		public CertificateRecord GetDataCertificate() { return HM(); }
		public void SetDataCertificate(CertificateRecord certificate) { Uf(certificate); }
		public System.Collections.ArrayList GetParameterList() { return fX(); }
		public System.Collections.ArrayList GetFormFieldList() { return VE(); }
		// The other settings ConnectionFacade reads and sets, under its names (in the order of its calls).
		public string GetUserName() { return UT(); }
		public void SetUserName(string value) { QR(value); }
		public string GetToken() { return Uk(); }
		public void SetToken(string value) { QL(value); }
		public int GetAuthSchemeCode() { return Ul(); }
		public void SetAuthSchemeCode(int value) { Qc(value); }
		public bool IsAuthRequired() { return TH(); }
		public void SetAuthRequired(bool value) { Uj(value); }
		public string GetDomain() { return Uo(); }
		public void SetDomain(string value) { Qd(value); }
		public int GetRedirectCode() { return fw(); }
		public void SetRedirectCode(int value) { QK(value); }
		public bool IsSslEnabled() { return UD(); }
		public string GetSslCertPassword() { return fq(); }
		public void SetSslCertPassword(string value) { Qe(value); }
		public string GetSslCertStore() { return uK(); }
		public void SetSslCertStore(string value) { uM(value); }
		public string GetSslCertFile() { return D(); }
		public System.Collections.ArrayList GetHeaderList() { return Vk(); }
		public string GetCookies() { return fD(); }
		public void SetCookies(string value) { Qj(value); }
		public System.Collections.ArrayList GetFileList() { return fo(); }
		public string GetRequestBody() { return Ur(); }
		public void SetRequestBody(string value) { Qp(value); }
		public string GetRequestText() { return ff(); }
		public void SetRequestText(string value) { QV(value); }
		public string GetClientCertFile() { return fU(); }
		public void SetClientCertFile(string value) { Qw(value); }
		public string GetStorePath() { return Vq(); }
		public void SetStorePath(string value) { I(value); }
		public string GetStoreName() { return VW(); }
		public void SetStoreName(string value) { WG(value); }
		public string GetStoreLocation() { return VI(); }
		public void SetStoreLocation(string value) { WW(value); }
		public string GetTlsFingerprint() { return fp(); }
		public byte[] GetTlsKeyBytes() { return fj(); }
		public long GetTlsCacheSize() { return fa(); }
		public void SetTlsCacheSize(long value) { Qs(value); }
		public string GetTlsSessionId() { return fg(); }
		public string GetTlsCipher() { return Up(); }
		public void SetTlsCipher(string value) { yf(value); }
		public string GetTlsCipherText() { return Ue(); }
		public void SetTlsCipherText(string value) { Qa(value); }
		public int GetOutputFormatCode() { return VN(); }
		public void SetOutputFormatCode(int value) { WJ(value); }
		public System.Collections.ArrayList GetResponseList() { return Vu(); }
		public string GetSessionId() { return VL(); }
		public void SetSessionId(string value) { Wq(value); }
		public void SetNamedValue(string name, string value) { h(name, value); }
		public void SetNamedPair(string name, string value) { b(name, value); }
		public void SetNamedEntry(string name, string value) { F(name, value); }
		public string GetNamedValue(string name) { return (string)F(name); }
		public string GetServerName() { return EE(); }
		public string GetClientCertPath() { return Ek(); }
		public string GetSslCertName() { return EV(); }
		public string GetTempFolder() { return Vj(); }
		public int GetRetryCount() { return Vo(); }
		public string GetPrefix() { return Vf(); }
		public string GetLocalPath() { return Vg(); }
		public string GetTempName() { return VH(); }
		public string GetEncoding() { return VD(); }
		public string GetResponseMessage() { return Vc(); }
		public string GetOptionValue(string name) { return b(name); }

		internal RfcConnection2 Sink;

		public TraceWriterBase(object owner, object context)
			: base(owner, context)
		{
		}
	}
}
