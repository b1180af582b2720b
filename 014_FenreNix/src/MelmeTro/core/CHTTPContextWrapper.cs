using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace MelmeTro.core
{
	/// <summary>
	/// Holds one HttpListener request in the server's domain; AspNetWorkerRequest, in the ASP.NET
	/// domain, reads the request and writes the response through it.
	/// </summary>
	internal class CHTTPContextWrapper : MarshalByRefObject
	{
		private HttpListenerContext context;
		private HttpListenerRequest request;
		private HttpListenerResponse response;
		private X509Certificate2 clientCertificate;
		private long bytesRead;
		private bool closed;

		internal static System.Security.Cryptography.ICryptoTransform j<T0>(T0 algorithm, byte[] key, byte[] iv, int key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
			return algorithm.CreateDecryptor(key, iv);
		}

		internal static System.Security.Cryptography.ICryptoTransform CreateDecryptor<T0>(T0 algorithm, byte[] key, byte[] iv, int key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
			return j(algorithm, key, iv, key1, key2);
		}

		public CHTTPContextWrapper(HttpListenerContext context, int authSchemes, string appName, bool requestClientCert) {
			this.context = context;
			this.request = context.Request;
			this.response = context.Response;
			if (requestClientCert && request.IsSecureConnection) {
				clientCertificate = request.GetClientCertificate();
			}
		}

		public override object InitializeLifetimeService() {
			return null;
		}

		public string GetUriPath() {
			return request.Url.AbsolutePath;
		}

		public string GetFilePath() {
			return request.Url.AbsolutePath;
		}

		public string GetHttpVerbName() {
			return request.HttpMethod;
		}

		public string GetHttpVersion() {
			return "HTTP/" + request.ProtocolVersion.ToString(2);
		}

		public string GetRemoteAddress() {
			return request.RemoteEndPoint.Address.ToString();
		}

		public int GetRemotePort() {
			return request.RemoteEndPoint.Port;
		}

		public string GetLocalAddress() {
			return request.LocalEndPoint.Address.ToString();
		}

		public int GetLocalPort() {
			return request.LocalEndPoint.Port;
		}

		public string GetQueryString() {
			string query = request.Url.Query;
			return query.StartsWith("?") ? query.Substring(1) : query;
		}

		public string GetRawUrl() {
			return request.RawUrl;
		}

		public bool IsSecure() {
			return request.IsSecureConnection;
		}

		public IntPtr GetUserToken() {
			return IntPtr.Zero;
		}

		public string GetServerVariable(string name) {
			switch (name.ToUpper()) {
				case "AUTH_USER":
				case "LOGON_USER":
				case "REMOTE_USER":
					return context.User == null ? "" : context.User.Identity.Name;
				case "AUTH_TYPE":
					return context.User == null ? "" : context.User.Identity.AuthenticationType;
				case "HTTPS":
					return request.IsSecureConnection ? "on" : "off";
				case "REMOTE_HOST":
					return GetRemoteAddress();
				default:
					return null;
			}
		}

		public string GetUnknownRequestHeader(string name) {
			return request.Headers[name];
		}

		public string[][] GetUnknownRequestHeaders() {
			List<string[]> headers = new List<string[]>();
			foreach (string name in request.Headers.AllKeys) {
				if (HttpWorkerRequest.GetKnownRequestHeaderIndex(name) < 0) {
					headers.Add(new string[] { name, request.Headers[name] });
				}
			}
			return headers.ToArray();
		}

		public long GetBytesRead() {
			return bytesRead;
		}

		/// <summary>
		/// Reads the request body; the array is passed by reference because it crosses the domain
		/// boundary as a copy.
		/// </summary>
		public int Read(ref byte[] buffer, int offset, int count) {
			if (!request.HasEntityBody) {
				return 0;
			}
			int read = request.InputStream.Read(buffer, offset, count);
			bytesRead += read;
			return read;
		}

		public byte[] GetClientCertificate() {
			return clientCertificate == null ? new byte[0] : clientCertificate.GetRawCertData();
		}

		public byte[] GetClientCertificateBinaryIssuer() {
			return clientCertificate == null ? new byte[0] : clientCertificate.IssuerName.RawData;
		}

		public byte[] GetClientCertificatePublicKey() {
			return clientCertificate == null ? new byte[0] : clientCertificate.GetPublicKey();
		}

		public DateTime GetClientCertificateValidFrom() {
			return clientCertificate == null ? DateTime.Now : clientCertificate.NotBefore;
		}

		public DateTime GetClientCertificateValidUntil() {
			return clientCertificate == null ? DateTime.Now : clientCertificate.NotAfter;
		}

		public void SendStatus(int statusCode, string statusDescription) {
			response.StatusCode = statusCode;
			response.StatusDescription = statusDescription;
		}

		/// <summary>
		/// Sets the content type of the response.
		/// </summary>
		public void AddHeader(string contentType) {
			response.ContentType = contentType;
		}

		/// <summary>
		/// Headers that HttpListenerResponse keeps as properties are set through them.
		/// </summary>
		public void AddResponseHeader(string name, string value) {
			switch (name.ToLower()) {
				case "content-length":
					response.ContentLength64 = long.Parse(value);
					break;
				case "content-type":
					response.ContentType = value;
					break;
				case "transfer-encoding":
					response.SendChunked = value.ToLower().Contains("chunked");
					break;
				case "connection":
					response.KeepAlive = !value.ToLower().Contains("close");
					break;
				case "keep-alive":
					break;
				case "location":
					response.RedirectLocation = value;
					break;
				case "set-cookie":
					response.Headers.Add(name, value);
					break;
				default:
					response.Headers[name] = value;
					break;
			}
		}

		public void Write(byte[] buffer, int offset, int count) {
			response.OutputStream.Write(buffer, offset, count);
		}

		public void Flush() {
			response.OutputStream.Flush();
		}

		public void CompleteRequest() {
			Close();
		}

		public void Close() {
			if (!closed) {
				closed = true;
				try {
					response.Close();
				} catch (Exception) { }
			}
		}

		public void Dispose() {
			Close();
		}
	}
}
