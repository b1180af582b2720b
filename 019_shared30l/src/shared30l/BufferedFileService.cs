using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Xml;
using MelmeTro;

namespace shared30l
{
	internal sealed partial class BufferedFileService : RSBFileService
	{
		/// <summary>
		/// Holds what is needed to address and sign one object: scheme, host, port, bucket, path,
		/// keys, content type and an optional subresource. It is either parsed from a URL, or
		/// created empty by WithRootPath, which then fills the fields itself.
		/// </summary>
		internal sealed class BufferSource
		{
			private const string S3HostSuffix = ".s3.amazonaws.com";
			private string hostName;
			private int port;
			private string bucket;
			private string secretKey;
			private string accessKey;
			private string subresource;
			private string contentType;
			/// <summary>
			/// True when the host itself names the bucket; in that case the path holds only the
			/// key, and the signed resource gets "/bucket" added in front.
			/// </summary>
			private bool isVirtualHost;
			private string scheme;
			/// <summary>
			/// Order matters: ParsePath reads hostName, so host, port and scheme are set first.
			/// ParseQuery throws when either key is missing, so a source built from a URL always
			/// ends up with a non-empty secret and access key.
			/// </summary>
			public BufferSource(string url)
			{
				path = "";
				Uri uri = new Uri(url);
				this.hostName = uri.Host;
				this.port = uri.Port;
				this.scheme = uri.Scheme;
				this.ParsePath(RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(uri, 787, 798));
				this.ParseQuery(uri);
			}
			private string path = "";
			public BufferSource()
			{
			}
			/// <summary>
			/// Returns the bucket, not the network host. For a path-style URL such as "/photos"
			/// with no second '/', it stays null.
			/// </summary>
			public string Host
			{
				get
				{
					string value = this.bucket;
					return value;
				}
			}
			public bool VirtualHost
			{
				get
				{
					return this.isVirtualHost;
				}
			}
			public string SecretKey
			{
				get
				{
					string value = this.secretKey;
					return value;
				}
			}
			public string AccessKey
			{
				get
				{
					string value = this.accessKey;
					return value;
				}
			}
			public string BasePath
			{
				get
				{
					string value = this.path;
					return value;
				}
			}
			/// <summary>
			/// The only settable property. A non-empty value adds "?comp=" plus the value to both
			/// the request URI and the signed resource.
			/// </summary>
			public string Subresource
			{
				get
				{
					string value = this.subresource;
					return value;
				}
				set
				{
					this.subresource = value;
				}
			}
			public string ContentType
			{
				get
				{
					string value = this.contentType;
					return value;
				}
			}
			/// <summary>
			/// Shared by BuildUri and GetCanonicalizedResource, so the URI and the string that is
			/// signed carry the same query. Subresource "list" gives "?comp=list"; null or empty
			/// gives "".
			/// </summary>
			public string QueryString()
			{
				string query;
				bool isEmpty = string.IsNullOrEmpty(this.subresource);
				if (!isEmpty)
				{
					query = "?comp=" + this.Subresource;
				}
				else
				{
					query = "";
				}
				return query;
			}
			/// <summary>
			/// Copies scheme, host, port, bucket and keys but not content type or subresource, and
			/// points the path at the bucket root ("/", or "/bucket/" for a path-style URL).
			/// </summary>
			public BufferedFileService.BufferSource WithRootPath()
			{
				BufferedFileService.BufferSource root = new BufferedFileService.BufferSource();
				root.bucket = this.bucket;
				root.port = this.port;
				root.secretKey = this.secretKey;
				root.accessKey = this.AccessKey;
				root.hostName = this.hostName;
				root.scheme = this.scheme;
				root.isVirtualHost = this.isVirtualHost;
				root.path = this.isVirtualHost ? "/" : "/" + this.bucket + "/";
				BufferedFileService.BufferSource result = root;
				return result;
			}
			/// <summary>
			/// Rebuilds the URI from the parsed parts. The only query it carries is the one from
			/// QueryString, so the key pairs read by ParseQuery are not part of the request URI.
			/// </summary>
			public Uri BuildUri()
			{
				UriBuilder builder = new UriBuilder();
				builder.Scheme = this.scheme;
				builder.Host = this.hostName;
				builder.Port = this.port;
				builder.Path = this.path;
				builder.Query = this.QueryString();
				Uri uri = builder.Uri;
				return uri;
			}
			/// <summary>
			/// The path is stored whole in both styles. For path-style URLs the bucket is the first
			/// segment: "/photos/a.jpg" gives bucket "photos" and path "/photos/a.jpg".
			/// </summary>
			private void ParsePath(string value)
			{
				this.isVirtualHost = this.TryParseVirtualHost();
				this.path = value;
				int slash;
				bool skip = this.isVirtualHost;
				if (!skip)
				{
					skip = !value.StartsWith("/");
					if (!skip)
					{
						value = value.Substring(1);
					}
					slash = value.IndexOf('/');
					// A slash at index 0 means an empty first segment, as in "//a.jpg", and -1
					// means only one segment; in both cases no bucket is taken.
					skip = slash <= 0;
					if (!skip)
					{
						this.bucket = value.Substring(0, slash);
					}
				}
			}
			/// <summary>
			/// The suffix test ignores case: host "Photos.s3.amazonaws.com" gives bucket "Photos"
			/// and returns true. The bare endpoint "s3.amazonaws.com" lacks the leading dot, so it
			/// counts as path-style.
			/// </summary>
			private bool TryParseVirtualHost()
			{
				bool result;
				bool notVirtual = !this.hostName.EndsWith(".s3.amazonaws.com", StringComparison.CurrentCultureIgnoreCase);
				if (!notVirtual)
				{
					string name = this.hostName.Substring(0, this.hostName.Length - ".s3.amazonaws.com".Length);
					this.bucket = name;
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			}
			/// <summary>
			/// Reads ContentType, AccessKey and the secret, which may be named SharedKey or
			/// SecretKey. If a name repeats, the last value wins. Other names are ignored.
			/// </summary>
			private void ParseQuery(Uri uri)
			{
				StringList pairs = NameValuePair2.Parse(RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(uri, 753, 767), '&');
				foreach (NameValuePair2 pair in pairs)
				{
					bool skip = !pair.MatchesName("ContentType");
					if (!skip)
					{
						this.contentType = pair.GetValue();
					}
					else
					{
						skip = !pair.MatchesName("SharedKey") && !pair.MatchesName("SecretKey");
						if (!skip)
						{
							this.secretKey = pair.GetValue();
						}
						else
						{
							skip = !pair.MatchesName("AccessKey");
							if (!skip)
							{
								this.accessKey = pair.GetValue();
							}
						}
					}
				}
				if (string.IsNullOrEmpty(this.secretKey))
				{
					throw new RSBException("s3:FileService", "The AWS SecretKey is required on the query string");
				}
				bool hasAccessKey = !string.IsNullOrEmpty(this.accessKey);
				if (!hasAccessKey)
				{
					throw new RSBException("s3:FileService", "The AWS AccessKey is required on the query string");
				}
				// Every space in the secret becomes '+' before the secret is used as the HMAC key.
				// In a query string, a '+' is commonly read back as a space.
				if (!string.IsNullOrEmpty(this.secretKey))
				{
					this.secretKey = this.secretKey.Replace(' ', '+');
				}
			}
			internal static void AddCertToStore(IntPtr store, byte[] data, int length, ref IntPtr context, int key1, int key2)
			{
				nsoftware.Sys.Internal.Public.CertLib.AddEncodedCertToStore(store, data, length, ref context);
			}
		}
		/// <summary>
		/// Wraps a single HttpWebRequest for one source, and a request can only be sent once. For
		/// that reason Move builds a fresh reader for its DELETE after the GET.
		/// </summary>
		private sealed class BufferReader
		{
			public const string AuthorizationHeader = "Authorization";
			public const string AwsScheme = "AWS";
			public const string AmzHeaderPrefix = "x-amz-";
			public const string AmzAclHeader = "x-amz-acl";
			public const string AmzDateHeader = "x-amz-date";
			private HttpWebRequest request;
			private HttpWebResponse response;
			private BufferedFileService.BufferSource source;
			public BufferReader(BufferedFileService.BufferSource source)
			{
				this.source = source;
				this.CreateRequest();
			}
			private void CreateRequest()
			{
				this.request = (HttpWebRequest)WebRequest.Create(this.source.BuildUri());
				// Timeout is in milliseconds, so 500000 means 500 seconds, or 8 minutes 20
				// seconds.
				this.request.Timeout = 500000;
			}
			/// <summary>
			/// The caller owns the returned stream. The response behind it stays open until that
			/// stream is closed.
			/// </summary>
			public Stream GetStream()
			{
				this.request.Method = "GET";
				this.Send();
				Stream stream = this.response.GetResponseStream();
				return stream;
			}
			/// <summary>
			/// HEAD returns only headers. The caller disposes the response, as GetLastModified does
			/// with using.
			/// </summary>
			public HttpWebResponse GetMetadata()
			{
				this.request.Method = "HEAD";
				this.Send();
				HttpWebResponse result = this.response;
				return result;
			}
			/// <summary>
			/// The content type is set before GetRequestStream because HttpWebRequest does not
			/// allow header changes once the body stream is open. The response is not read here.
			/// </summary>
			public Stream GetWriteStream()
			{
				this.request.Method = "PUT";
				Stream stream;
				bool noType = string.IsNullOrEmpty(this.source.ContentType);
				if (!noType)
				{
					this.request.ContentType = this.source.ContentType;
				}
				stream = this.request.GetRequestStream();
				return stream;
			}
			/// <summary>
			/// The response is closed at once because only success matters. A failure has already
			/// surfaced from Send as an exception.
			/// </summary>
			public void DeleteObject()
			{
				this.request.Method = "DELETE";
				this.Send();
				this.response.Close();
			}
			/// <summary>
			/// Zero-length PUT with a private ACL. The ACL header is set before Send so it is
			/// part of the signed headers.
			/// </summary>
			public void CreateEmptyObject()
			{
				this.request.Method = "PUT";
				this.request.Headers.Set(BufferedFileService.BufferReader.AmzAclHeader, "private");
				this.request.ContentLength = 0L;
				this.Send();
				this.response.Close();
			}
			/// <summary>
			/// x-amz-date is set before Sign because Sign hashes every x-amz- header. A
			/// WebException that carries a response, meaning an HTTP error status, is turned into
			/// an RSBException built from its XML body. One without a response, such as a timeout,
			/// is rethrown unchanged.
			/// </summary>
			public void Send()
			{
				// "R" is the RFC 1123 format in GMT.
				this.request.Headers.Set(BufferedFileService.BufferReader.AmzDateHeader, DateTime.UtcNow.ToString("R"));
				this.Sign();
				try
				{
					this.response = (HttpWebResponse)this.request.GetResponse();
				}
				catch (WebException ex)
				{
					if (ex.Response == null)
					{
						throw;
					}
					throw this.CreateException(ex.Response);
				}
			}
			/// <summary>
			/// The string to sign is: method, empty Content-MD5 line, content type, empty Date line
			/// (x-amz-date goes in as a canonical header instead), then headers and resource. For a
			/// DELETE of "/a.jpg" on virtual-host bucket "photos" it is
			/// "DELETE\n\n\n\nx-amz-date:…\n/photos/a.jpg". The header becomes "AWS
			/// access:signature".
			/// </summary>
			private void Sign()
			{
				StringBuilder text;
				bool noKey = string.IsNullOrEmpty(this.source.SecretKey);
				if (!noKey)
				{
					text = new StringBuilder();
					text.Append(this.request.Method).Append('\n').Append('\n').Append(this.request.ContentType).Append('\n').Append('\n').Append(this.GetCanonicalizedHeaders()).Append(this.GetCanonicalizedResource());
					this.request.Headers["Authorization"] = "AWS " + this.source.AccessKey + ":" + this.ComputeSignature(text.ToString());
				}
			}
			/// <summary>
			/// Only headers whose names start with lower-case "x-amz-" are signed. Each one is
			/// emitted as a lower-cased "name:value" line, sorted, with the value trimmed and line
			/// breaks folded to spaces. Example: "x-amz-acl:private\n".
			/// </summary>
			private string GetCanonicalizedHeaders()
			{
				List<string> names = new List<string>();
				foreach (string name in this.request.Headers.Keys)
				{
					bool skip = !name.StartsWith("x-amz-");
					if (!skip)
					{
						names.Add(name);
					}
				}
				// Names are sorted before they are lower-cased. The only headers this class sets
				// are already lower case.
				names.Sort();
				StringBuilder builder = new StringBuilder();
				int index = 0;
				while (index < names.Count)
				{
					string value = this.request.Headers.Get(names[index]);
					builder.Append(names[index].ToLower()).Append(':');
					value = value.Trim();
					value = value.Replace("\r\n", " ");
					value = value.Replace("\r", " ");
					value = value.Replace("\n", " ");
					builder.Append(value).Append('\n');
					index++;
				}
				string result = builder.ToString();
				return result;
			}
			/// <summary>
			/// "/" + bucket + path, with a '/' inserted when the path lacks one, plus the same
			/// query the URI carries. Example: bucket "photos" and path "/a.jpg" give
			/// "/photos/a.jpg". A path-style path already holds the bucket.
			/// </summary>
			private string GetCanonicalizedResource()
			{
				string resource = this.source.VirtualHost ? "/" + this.source.Host : "";
				string path = this.source.BasePath;
				bool isEmpty = string.IsNullOrEmpty(path);
				if (!isEmpty)
				{
					bool rooted = path.StartsWith("/");
					if (!rooted)
					{
						resource = resource + '/';
					}
					resource += path;
				}
				string result = resource + this.source.QueryString();
				return result;
			}
			/// <summary>
			/// Computes HMAC-SHA1 over the UTF-8 bytes of the text, keyed with the UTF-8 secret.
			/// The 20-byte digest comes back as 28 base64 characters.
			/// </summary>
			private string ComputeSignature(string text)
			{
				Ms.x(text, 870, 814);
				byte[] key = Encoding.UTF8.GetBytes(this.source.SecretKey);
				using (HMACSHA1 hmac = new HMACSHA1(key))
				{
					byte[] data = Encoding.UTF8.GetBytes(text);
					return Convert.ToBase64String(hmac.ComputeHash(data));
				}
			}
			/// <summary>
			/// Walks the XML error body. When an element named Code or code is met, the code is
			/// read, then the message, moving to the next Message sibling first if the reader is no
			/// longer on an element. A body like NoSuchKey with its message gives "(NoSuchKey)
			/// message"; if no Code element appears, the text is "() ".
			/// </summary>
			private Exception CreateException(WebResponse errorResponse)
			{
				string code = null;
				string message = null;
				using (Stream stream = errorResponse.GetResponseStream())
				{
					using (XmlTextReader reader = new XmlTextReader(stream))
					{
						// No DTD is processed and no external resource is fetched while the error
						// body is read.
						reader.DtdProcessing = DtdProcessing.Ignore;
						reader.XmlResolver = null;
						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								string name = reader.LocalName;
								if (name != null && (name.Equals("code") || name.Equals("Code")))
								{
									code = OutputBuffer.M(reader, 878, 806);
									if (reader.NodeType != XmlNodeType.Element)
									{
										reader.ReadToNextSibling("Message");
									}
									message = OutputBuffer.M(reader, 490, 418);
								}
							}
						}
					}
				}
				Exception exception = new RSBException("s3:FileService", string.Format("({0}) {1}", code, message));
				return exception;
			}
		}
		/// <summary>
		/// Mode letters, which Open and CheckMode test as literal characters rather than through
		/// these constants.
		/// </summary>
		public const char ReadMode = 'r';
		public const char WriteMode = 'w';
		public const char AppendMode = '+';
		public const char FileFlag = 'f';
		/// <summary>
		/// Custom URI schemes that CreateSource maps to http and https.
		/// </summary>
		public const string ServiceName = "s3";
		public const string SecureServiceName = "s3s";
		/// <summary>
		/// CheckMode runs first, so "rw" and any '+' are rejected before a request is sent. With
		/// 'f', the bucket root is created first, and its failures are ignored. A mode containing
		/// 'r' returns the GET body; any other mode returns a write stream. Example: "wf" gives
		/// root creation, then a BufferedStream.
		/// </summary>
		public Stream Open(string path, string mode, bool flag)
		{
			this.CheckMode(mode);
			BufferedFileService.BufferSource source = this.CreateSource(path);
			Stream stream;
			bool noCreate = mode.IndexOf('f') < 0;
			if (!noCreate)
			{
				this.CreateRoot(source.WithRootPath());
			}
			bool notRead = mode.IndexOf('r') < 0;
			if (!notRead)
			{
				BufferedFileService.BufferReader reader = new BufferedFileService.BufferReader(source);
				stream = reader.GetStream();
			}
			else
			{
				stream = new BufferedFileService.BufferedStream(source);
			}
			return stream;
		}
		/// <summary>
		/// Appends 'w', so "r" becomes "rw" and is rejected by CheckMode, while "" becomes "w" and
		/// opens a write stream.
		/// </summary>
		public Stream OpenWrite(string path, string mode, bool flag)
		{
			Stream stream = this.Open(path, mode + 'w', flag);
			return stream;
		}
		/// <summary>
		/// Copies then deletes. The source is streamed in 4096-byte chunks into a write stream for
		/// the target, and the DELETE is sent only after both streams are disposed. An exception
		/// during the copy leaves the source in place.
		/// </summary>
		public void Move(string sourcePath, string targetPath)
		{
			BufferedFileService.BufferSource source = this.CreateSource(sourcePath);
			BufferedFileService.BufferSource target = this.CreateSource(targetPath);
			BufferedFileService.BufferReader reader = new BufferedFileService.BufferReader(source);
			using (Stream input = reader.GetStream())
			{
				using (Stream output = new BufferedFileService.BufferedStream(target))
				{
					byte[] buffer = new byte[4096];
					int count;
					while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
					}
				}
			}
			new BufferedFileService.BufferReader(source).DeleteObject();
		}
		public void Delete(string path)
		{
			BufferedFileService.BufferSource source = this.CreateSource(path);
			BufferedFileService.BufferReader reader = new BufferedFileService.BufferReader(source);
			reader.DeleteObject();
		}
		/// <summary>
		/// Stores a zero-length object at exactly the given path. No trailing '/' is added here.
		/// </summary>
		public void CreateDir(string path)
		{
			BufferedFileService.BufferSource source = this.CreateSource(path);
			BufferedFileService.BufferReader reader = new BufferedFileService.BufferReader(source);
			reader.CreateEmptyObject();
		}
		/// <summary>
		/// Works on the raw path without CreateSource, so no keys are required and no request is
		/// sent.
		/// </summary>
		public string GetFileName(string path)
		{
			Uri uri = new Uri(path);
			string name = OperationEntry.ExtractFileName(RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(uri, 433, 444), 948, 1007);
			return name;
		}
		/// <summary>
		/// Reads Last-Modified from a HEAD response and converts it to local time. The response is
		/// disposed before the result is returned.
		/// </summary>
		public long GetLastModified(string path)
		{
			BufferedFileService.BufferSource source = this.CreateSource(path);
			BufferedFileService.BufferReader reader = new BufferedFileService.BufferReader(source);
			long result;
			using (HttpWebResponse response = reader.GetMetadata())
			{
				DateTime modified = response.LastModified;
				modified = modified.ToLocalTime();
				result = ll.m(modified.Ticks);
			}
			return result;
		}
		/// <summary>
		/// Swallows every exception, including an HTTP error for a root that already exists. Open
		/// then goes on to the read or write either way.
		/// </summary>
		private void CreateRoot(BufferedFileService.BufferSource source)
		{
			try
			{
				BufferedFileService.BufferReader reader = new BufferedFileService.BufferReader(source);
				reader.CreateEmptyObject();
			}
			catch (Exception)
			{
			}
		}
		private BufferedFileService.BufferSource CreateSource(string path)
		{
			UriBuilder builder = new UriBuilder(path);
			BufferedFileService.BufferSource source;
			bool notPlain = !builder.Scheme.Equals("s3");
			if (!notPlain)
			{
				builder.Scheme = Uri.UriSchemeHttp;
			}
			else
			{
				bool notSecure = !builder.Scheme.Equals("s3s");
				if (!notSecure)
				{
					builder.Scheme = Uri.UriSchemeHttps;
				}
			}
			source = new BufferedFileService.BufferSource(builder.ToString());
			return source;
		}
		/// <summary>
		/// Rejects a mode holding both 'r' and 'w' in any order, and any mode containing '+'.
		/// Everything else passes, including "" and "f".
		/// </summary>
		private void CheckMode(string mode)
		{
			bool allowed = mode.IndexOf('r') < 0 || mode.IndexOf('w') < 0;
			if (!allowed)
			{
				throw new RSBException("s3:FileService", "Opening a file in Read/Write mode is not supported");
			}
			allowed = mode.IndexOf('+') < 0;
			if (!allowed)
			{
				throw new RSBException("s3:FileService", "Append mode not supported at this time");
			}
		}
		internal static bool IsAbstractType(Type type, int key1, int key2)
		{
			return type.IsAbstract;
		}
	}
}

namespace MelmeTro
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// A new RSBEngine is created on every call. The directory built from the executing
		/// assembly's CodeBase path is used as the bin directory, and its parent as the root. Every
		/// Hashtable value is cast to string, so a non-string value throws InvalidCastException.
		/// </summary>
		protected static void CallEvent(string eventName, Hashtable args)
		{
			string codeBase = Assembly.GetExecutingAssembly().CodeBase;
			UriBuilder builder = new UriBuilder(codeBase);
			string assemblyPath = shared30l.EncodedSettingsSequence.TransformText(builder.Path, 567, 578);
			DirectoryInfo binDirectory = new DirectoryInfo(shared30l.HttpFileService.NormalizePath(assemblyPath, 571, 536));
			DirectoryInfo rootDirectory = binDirectory.Parent;
			RSBEngine engine = new RSBEngine(rootDirectory.FullName, binDirectory.FullName);
			RSBItem item = engine.CreateItem();
			bool noArgs = args == null;
			if (!noArgs)
			{
				foreach (string key in args.Keys)
				{
					item.SetAttr(key, (string)args[key]);
				}
			}
			engine.CallEventAsync(eventName, item);
		}
		/// <summary>
		/// Only forms-authenticated users get roles. The getRoles event runs synchronously with the
		/// username, each result's "role" attribute becomes one role, and the user is replaced by a
		/// GenericPrincipal holding those roles. Any exception leaves the original user unchanged.
		/// </summary>
		protected void Application_AuthenticateRequest(object sender, EventArgs e)
		{
			RSBEngine engine;
			RSBItem item;
			string[] roles;
			int index;
			bool skip = HttpContext.Current.User == null;
			if (!skip)
			{
				skip = !HttpContext.Current.User.Identity.IsAuthenticated;
				if (!skip)
				{
					skip = !(HttpContext.Current.User.Identity is FormsIdentity);
					if (!skip)
					{
						try
						{
							engine = new RSBEngine(HttpContext.Current.Server.MapPath("~"), HttpContext.Current.Server.MapPath("~/bin"));
							item = engine.CreateItem();
							item.SetAttr("username", HttpContext.Current.User.Identity.Name);
							engine.CallEventSync("getRoles", item);
							roles = new string[engine.GetLastResult().Length];
							index = 0;
							while (index < engine.GetLastResult().Length)
							{
								roles[index] = engine.GetLastResult()[index].GetAttr("role");
								index++;
							}
							HttpContext.Current.User = new GenericPrincipal(HttpContext.Current.User.Identity, roles);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}
		protected void Application_Start(object sender, EventArgs e)
		{
			CallEvent("webstart", null);
		}
		protected void Application_End(object sender, EventArgs e)
		{
			CallEvent("webend", null);
		}
		/// <summary>
		/// Raises the log event only when a last error exists. It carries type "error", the message
		/// and a UTC timestamp.
		/// </summary>
		protected void Application_Error(object sender, EventArgs e)
		{
			Exception error = this.Context.Server.GetLastError();
			Hashtable args;
			bool noError = error == null;
			if (!noError)
			{
				args = new Hashtable();
				args["type"] = "error";
				args["message"] = error.Message;
				args["timestamp"] = shared30l.WebUtils.UtcTimestamp();
				CallEvent("log", args);
			}
		}
		protected void Session_Start(object sender, EventArgs e)
		{
			Hashtable args = new Hashtable();
			args["sessionid"] = this.Session.SessionID;
			CallEvent("sessionstart", args);
		}
		protected void Session_End(object sender, EventArgs e)
		{
			Hashtable args = new Hashtable();
			args["sessionid"] = this.Session.SessionID;
			CallEvent("sessionend", args);
		}
		internal static string GetCertificateSerial(X509Certificate2 certificate, int key1, int key2)
		{
			return certificate.SerialNumber;
		}
		/// <summary>
		/// Returns CurrentExecutionFilePath when key1 XOR key2 is 16, for example 3 and 19 (00011 ^
		/// 10011 = 10000), and RawUrl otherwise.
		/// </summary>
		internal static string GetRequestPath(HttpRequest request, int key1, int key2)
		{
			if ((key2 ^ key1) == 16)
			{
				return request.CurrentExecutionFilePath;
			}
			return request.RawUrl;
		}
	}
}
