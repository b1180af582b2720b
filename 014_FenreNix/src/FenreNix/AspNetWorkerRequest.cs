/*
 * Adapts one HTTP request, held by a context wrapper, to the ASP.NET hosting runtime by overriding
 * HttpWorkerRequest. Most request data, headers, client certificate parts and body reads are
 * passed straight to the wrapper, while application paths and a few server variables come from the
 * host object. Paths are split at a .torratia/ segment: the part up to the script is the file path
 * and the rest is path info. MapPath turns virtual paths into physical ones under the host's
 * application path. Status, headers, memory buffers and files in 16 KB chunks go out through the
 * wrapper, and EndOfRequest completes and then disposes the wrapper.
 */
using System;
using System.IO;
using System.Web;
using System.Text;

using MelmeTro.core;

namespace FenreNix 
{
	internal class AspNetWorkerRequest : HttpWorkerRequest {

		private CHTTPContextWrapper ctxWrapper;
		private StringComparer comparer;
		private CAspNetHost host;

		#pragma warning disable
		// ********************** Constructor

		public AspNetWorkerRequest(CAspNetHost server, CHTTPContextWrapper c) : base () {
			comparer = StringComparer.OrdinalIgnoreCase;
            ctxWrapper = c;
			host = server;
		}

	    // ********************** Properties

		public override string MachineConfigPath {
			get { return host.MachineConfigPath as string; }
		}

		public override string MachineInstallDirectory {
			get { return host.MachineInstallDirectory as string; }
		}

		public override string RootWebConfigPath {
			get { return host.RootWebConfigPath as string; }
		}

		/// <summary>
		/// virtual path to resource requestor is requesting
		/// </summary>
		public override string GetUriPath() {
			return (string) ctxWrapper.GetUriPath();
		}

		/// <summary>
		/// http verb specified in request
		/// </summary>
		public override string GetHttpVerbName() {
			return (string) ctxWrapper.GetHttpVerbName();
		}

		/// <summary>
		/// version of http string request is using
		/// </summary>
		public override string GetHttpVersion() {
			return (string) ctxWrapper.GetHttpVersion();
		}

		/// <summary>
		/// ip address that requestor is coming from
		/// </summary>
		public override string GetRemoteAddress() {
			return (string) ctxWrapper.GetRemoteAddress();
		}

		/// <summary>
		/// port number requestor is coming from
		/// </summary>
		public override int GetRemotePort() {
			return  ctxWrapper.GetRemotePort();
		}
		
		#region HTTP Server Variables GET and SERVER

		/// <summary>
		/// Names are matched regardless of case by upper-casing them. The listed variables are
		/// answered locally, and any other name is passed to the wrapper in its original case.
		/// </summary>
		public override string GetServerVariable(string name) {
			string upperName = name.ToUpper();

			if (upperName == "APPL_MD_PATH") 
				return "";
			else if (upperName == "APPL_PHYSICAL_PATH")
				return (string) host.ApplicationPath;
			else if (upperName == "SERVER_NAME")
				return (string) this.GetServerName();
			else if (upperName == "SERVER_SOFTWARE")
				return "MelmeTro Web Server";
			else if (upperName == "GATEWAY_INTERFACE")
				return "CGI/1.1";
			else if (upperName == "PATH_TRANSLATED")
				return (string) this.GetFilePathTranslated();
			else if (upperName == "SCRIPT_TRANSLATED")
				return (string) this.GetScriptPathTranslated();
			else
				return (string) ctxWrapper.GetServerVariable(name);
		}

		/// <summary>
		/// A percent sign triggers URL decoding before mapping, so /app/my%20page.aspx maps as
		/// /app/my page.aspx; a path without one is mapped unchanged.
		/// </summary>
		public string GetUriPathTranslated() {
			string path = (string) ctxWrapper.GetUriPath();
			if (path.IndexOf('%') >= 0)
				path = HttpUtility.UrlDecode(path);

			return (string) this.MapPath(path);
		}

		public string GetScriptPathTranslated() {
			string path = (string) ctxWrapper.GetFilePath();
			if (path.IndexOf('%') >= 0)
				path = HttpUtility.UrlDecode(path);

			return (string) this.MapPath(path);
		}

		/// <summary>
		/// the name of the the requested file, including the query string denoted by ?
		/// </summary>
		/// <returns></returns>
		public override string GetFilePath() {
			string result = (string) ctxWrapper.GetFilePath();

			// A path such as /app/api.torratia/ports is cut after the script name to
			// /app/api.torratia; a path without .torratia/ is returned as it is.
			if (result.Contains(".torratia/")) 
				result = (string) result.Substring(0, result.IndexOf(".torratia/") + ".torratia".Length);

			return result;
		}

		/// <summary>
		/// what follows the .torratia script in the path (the API's resource, e.g. /ports)
		/// </summary>
		public override string GetPathInfo() {
			string path = (string) ctxWrapper.GetFilePath();
			// For /app/api.torratia/ports this yields /ports, keeping the leading slash; without a
			// .torratia/ segment the path info is empty.
			return path.Contains(".torratia/") ? path.Substring(path.IndexOf(".torratia/") + ".torratia".Length) : "";
		}

		/// <summary>
		/// full file system path where requested file is
		/// </summary>
		/// <returns></returns>
		public override string GetFilePathTranslated() {
			// This maps the full URI path, not the script path, so only MapPath's own .torratia
			// cut shortens it.
			return (string) GetUriPathTranslated();
		}

		/// <summary>
		/// The full directory path where our DLL is 
		/// </summary>
		public override string GetAppPathTranslated() {
			return (string) host.ApplicationPath;
		}

		/// <summary>
		/// the virtual directory path where our DLL is like
		/// /melmetro/enginestudio/ or /, etc
		/// </summary>
		public override string GetAppPath() {
			return (string) host.VirtualDir;
		}

		/// <summary>
		/// processes our mapped path, returns full mapped path to
		/// resource based on path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public override string MapPath(string path) {	

			// The comparison with the virtual directory ignores case. With VirtualDir /app and
			// ApplicationPath C:\srv\app, /app/x.aspx maps to C:\srv\app\x.aspx. An empty path, /
			// or /app alone maps to the application path itself, and any other path is appended
			// whole.
			string virtualDir = ((string) host.VirtualDir).ToLower();
			string result = "";

			if (path.Length == 0 || path == "/") {
				result = (string) host.ApplicationPath;
			}
			else if (virtualDir == path.ToLower()) {
				result = (string) host.ApplicationPath;
			}
			else if (path.ToLower().StartsWith(virtualDir)) {
				result = host.ApplicationPath + path.Substring(virtualDir.Length);
			}
			else {
				result = host.ApplicationPath + path;
			}

			// Slashes become the platform separator before the .torratia check, which is why that
			// check looks for the separator and not a slash.
			result = result.Replace('/', Path.DirectorySeparatorChar);

			if (result.Contains(".torratia" + Path.DirectorySeparatorChar)) {
				result = (string) result.Substring(0, result.IndexOf(".torratia" + Path.DirectorySeparatorChar) + ".torratia".Length);
			}

			return result;
		}
	
		#endregion

		#region Request Headers

		public override string GetUnknownRequestHeader(string name) {
			return (string) ctxWrapper.GetUnknownRequestHeader(name);
		}

		#endregion

        public override byte[] GetQueryStringRawBytes() {
			// The query string is encoded as US-ASCII, so characters outside ASCII are replaced
			// and not kept.
			Encoding ASCII = Encoding.GetEncoding("US-ASCII");
			return ASCII.GetBytes(this.GetQueryString());
		}

		public override string GetServerName() {
			return System.Net.Dns.GetHostName();
		}

		public override string[][] GetUnknownRequestHeaders() {
			return ctxWrapper.GetUnknownRequestHeaders();
		}

		public override IntPtr GetUserToken() {
			return ctxWrapper.GetUserToken();
		}

		public override bool IsSecure() {
			return ctxWrapper.IsSecure();
		}

		public override long GetBytesRead() {
			return ctxWrapper.GetBytesRead();
		}

		/// <summary>
		/// The wrapper gets the buffer by reference and may hand back a different array. The bytes
		/// it read are then copied into the caller's buffer at the same offset, and the returned
		/// count is what the runtime sees.
		/// </summary>
		public override int ReadEntityBody(byte[] buffer, int offset, int count) {
			byte[] data = buffer;
			int read = ctxWrapper.Read(ref data, offset, count);

			Array.Copy(data, offset, buffer, offset, read);

			return read;
		}

		public override int ReadEntityBody(byte[] buffer, int size) {
			return this.ReadEntityBody(buffer, 0, size);
		}

		public override byte[] GetClientCertificate() {
			return (byte[]) ctxWrapper.GetClientCertificate();
		}

		public override byte[] GetClientCertificateBinaryIssuer() {
			return (byte[]) ctxWrapper.GetClientCertificateBinaryIssuer();
		}

		/// <summary>
		/// No encoding comes from the wrapper; the result is always 0.
		/// </summary>
		public override int GetClientCertificateEncoding() {
			int result = 0;
			return result;
		}

		public override byte[] GetClientCertificatePublicKey() {
			return (byte[]) ctxWrapper.GetClientCertificatePublicKey();
		}

		public override DateTime GetClientCertificateValidFrom() {
			return (DateTime) ctxWrapper.GetClientCertificateValidFrom();
		}

		public override DateTime GetClientCertificateValidUntil() {
			return (DateTime) ctxWrapper.GetClientCertificateValidUntil();
		}

		public override string GetKnownRequestHeader(int index) {
			// Known headers are looked up by name: the runtime's index is turned into its standard
			// header name and fetched through the same lookup as unknown headers.
			return (string) ctxWrapper.GetUnknownRequestHeader(HttpWorkerRequest.GetKnownRequestHeaderName(index));
		}

		/// <summary>
		/// port number of requested resource
		/// </summary>
		public override int GetLocalPort() {
			return ctxWrapper.GetLocalPort();
		}

		/// <summary>
		/// ip address of requested resource
		/// </summary>
		public override string GetLocalAddress() {
			return (string) ctxWrapper.GetLocalAddress();
		}

		/// <summary>
		/// the query from the uri: www.foo.com/bar.html?id=1 the query is
		/// id=1
		/// </summary>
		public override string GetQueryString() {
			return (string) ctxWrapper.GetQueryString();
		}

		/// <summary>
		/// request url
		/// </summary>
		public override string GetRawUrl() {
			return (string) ctxWrapper.GetRawUrl();
		}

		/// <summary>
		/// The switch matches the lower-cased extension with its leading dot, as FileInfo.Extension
		/// gives it; an unknown extension, or none, adds no header.
		/// </summary>
		private void ProcessMime(string sFilePath) {
			string sExt = sFilePath.ToLower();
			if (sExt != null) {
			
				switch(sExt) {
					case ".avi": ctxWrapper.AddHeader("video/avi"); break;
					case ".bmp": ctxWrapper.AddHeader("image/bmp"); break;

					case ".com":
					case ".exe": ctxWrapper.AddHeader("application/octet-stream"); break;

					case ".css": ctxWrapper.AddHeader("text/css"); break;

					case ".doc": ctxWrapper.AddHeader("application/msword"); break;
					case ".gif": ctxWrapper.AddHeader("image/gif"); break;

					case ".htm":
					case ".html": ctxWrapper.AddHeader("text/html"); break;
					case ".jpg":
					case ".jpeg": ctxWrapper.AddHeader("image/jpeg"); break;
					case ".mid":
					case ".midi": ctxWrapper.AddHeader("audio/midi"); break;
					case ".mjpg": ctxWrapper.AddHeader("video/x-motion-jpeg"); break;
					case ".mov": ctxWrapper.AddHeader("video/quicktime"); break;
					case ".mp2":
					case ".mp3": ctxWrapper.AddHeader("audio/mpeg"); break;
					case ".mpg":
					case ".mpeg": ctxWrapper.AddHeader("video/mpeg"); break;

					case ".pdf": ctxWrapper.AddHeader("application/pdf"); break;
					case ".png": ctxWrapper.AddHeader("image/png"); break;
					case ".ppt": ctxWrapper.AddHeader("application/mspowerpoint"); break;

					case ".sgm":
					case ".sgml": ctxWrapper.AddHeader("text/sgml"); break;

					case ".swf": ctxWrapper.AddHeader("application/x-shockwave-flash"); break;

					case ".tar": ctxWrapper.AddHeader("application/x-tar"); break;
					case ".tif":
					case ".tiff": ctxWrapper.AddHeader("image/tiff"); break;

					case ".txt": ctxWrapper.AddHeader("text/plain"); break;
					
					case ".wav": ctxWrapper.AddHeader("audio/wav"); break;
					case ".wma": ctxWrapper.AddHeader("audio/x-ms-wma"); break;
					case ".wmv": ctxWrapper.AddHeader("video/xms-wmv"); break;

					case ".xml": ctxWrapper.AddHeader("text/xml"); break;
					case ".zip": ctxWrapper.AddHeader("application/x-compressed"); break;
				}
			}
		}

		public override void SendResponseFromFile(string filename, long offset, long length) {
			this.ProcessMime((new FileInfo(filename)).Extension);

			FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

			try {
				f.Seek(offset, SeekOrigin.Begin);

				length = SendFile(length, f);
			}
			finally {
				if (f != null)
					((IDisposable) (f as FileStream)).Dispose();
			}
		}

		private long SendFile(long length, FileStream f) {

			byte[] bytes = new byte[16384];		//16k?
			int count = 0;

			while (length > 0) {
				// Each pass reads at most 16 KB or whatever is left, so 40000 bytes go out as
				// 16384, 16384 and 7232. An early end of file stops the loop, and the unsent
				// remainder is returned.
				count = (int) Math.Min(bytes.Length, length);

				count = f.Read(bytes as byte[], 0, count);

				if (count <= 0) break;

				this.ctxWrapper.Write(bytes as byte[], 0, count);

				length -= count;
			}

			return length;
		}


		public override void SendResponseFromFile(IntPtr handle, long offset, long length) {
			// ownsHandle is false, so disposing the stream below leaves the caller's handle open.
			FileStream f = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read);

			try {
				f.Seek(offset, SeekOrigin.Begin);
				length = SendFile(length, f);
			}
			finally {
				if (f != null)
					((IDisposable) (f as FileStream)).Dispose();
			}
		}

		public override void SendResponseFromMemory(byte[] data, int length) {
			this.ctxWrapper.Write(data, 0, length);
		}

		public override void FlushResponse(bool finalFlush) {
			// A flush that throws is treated as final, so the wrapper is closed either way.
			try {
				this.ctxWrapper.Flush();
			}
			catch {
				finalFlush = true;
			}

			if (finalFlush)
				ctxWrapper.Close();
		}

		public override void SendStatus(int statusCode, string statusDescription) {
			ctxWrapper.SendStatus(statusCode, statusDescription);
		}

		/// <summary>
		/// Send back headers
		/// </summary>
		public override void SendKnownResponseHeader(int index, string value) {
			this.ctxWrapper.AddResponseHeader(HttpWorkerRequest.GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value) {
			ctxWrapper.AddResponseHeader(name, value);
		}

		public override void CloseConnection() {
			ctxWrapper.Close();
		}

		public override void EndOfRequest() {
			// The request is completed before the wrapper is disposed; after this call the wrapper
			// of this instance is no longer usable.
			ctxWrapper.CompleteRequest();
			ctxWrapper.Dispose();
		}

		internal sealed class NodeContainer {
			internal ObjectStack stack;

			internal NodeContainer() {
			}
		}
	}
}
