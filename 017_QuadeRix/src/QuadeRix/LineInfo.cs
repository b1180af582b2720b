namespace QuadeRix
{
	internal partial class LineInfo
	{
		/// <summary>
		/// The request and response state of an HTTP client: url, request type, form
		/// fields, headers to send, response headers, cookies, boundary and
		/// its bytes, response body, status line, certificate (SslCert, CertSubject), test file,
		/// verbosity and whether the connection is pooled.
		/// </summary>
		internal sealed class RequestState
		{
			internal string StatusLine;
			internal byte[] BoundaryBytes;
			internal byte[] ResponseBody;
			internal ObjectTable RequestHeaders;
			internal int Verbosity;
			internal string SslCert;
			internal ObjectTable Cookies;
			internal string TestFile;
			internal string Boundary;
			internal string RequestType;
			internal string CertSubject;
			internal byte[] j;
			internal ObjectTable ResponseHeaders;
			internal ObjectTable FormFields;
			internal bool Pooled;
			internal string Url;
		}
	}
}
