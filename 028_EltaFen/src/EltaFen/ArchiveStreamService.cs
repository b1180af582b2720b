/*
 * Gives file-style access to blobs in Azure Blob Storage over HTTP. Each public method turns its
 * URL into a StorageUri: the mscs and mscss schemes become http and https, and the host,
 * container, blob path and the ContentType and SharedKey query values are parsed out. It then
 * builds a fresh StorageRequest. That request sets the HTTP verb, stamps an x-ms-date header,
 * signs itself with an HMAC-SHA256 Shared Key header and sends. An error reply is turned into an
 * RSBException built from its XML body. Reads return the response stream, writes hand the URI to
 * ArchiveEntryStream, and Move chains a read, a write and a delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using MelmeTro;

namespace EltaFen
{
	internal sealed partial class ArchiveStreamService : RSBFileService
	{
		/// <summary>
		/// Mode letters are matched anywhere in the fileMode string, so their order does not
		/// matter. For example, "fr" and "rf" both make sure the container exists and then open for
		/// reading.
		/// </summary>
		public const char ReadMode = 'r';
		public const char WriteMode = 'w';
		public const char AppendMode = '+';
		public const char FormatFlag = 'f';
		/// <summary>
		/// These custom schemes are rewritten by ToBlobUri: mscs becomes http and mscss becomes
		/// https. Any other scheme is passed through unchanged.
		/// </summary>
		public const string MscsScheme = "mscs";
		public const string MscssScheme = "mscss";

		#region RSBFileService Implementation
		/// <summary>
		/// Any mode without 'r' opens for writing, including an empty mode or just "f".
		/// ValidateMode runs first, so a mode with both 'r' and 'w', or one containing '+', throws
		/// before any request is made.
		/// </summary>
		public Stream Open(string storageUrl, string fileMode, bool sync)
		{
			ValidateMode(fileMode);
			StorageUri storageUri = ToBlobUri(storageUrl);
			if (fileMode.IndexOf(FormatFlag) >= 0)
			{
				// The parent is the blob path cut at its last '/'. For "/c/dir/a.bin" the PUT goes
				// to "/c/dir".
				EnsureContainer(storageUri.GetParent());
			}
			Stream stream;
			if (fileMode.IndexOf(ReadMode) >= 0)
			{
				StorageRequest request = new StorageRequest(storageUri);
				stream = request.OpenReadStream();
			}
			else
			{
				stream = new ArchiveEntryStream(storageUri);
			}
			return stream;
		}

		public Stream OpenWrite(string storageUrl, string fileMode, bool sync)
		{
			// Appending 'w' means a fileMode that already holds 'r' fails in ValidateMode rather
			// than opening for reading.
			return this.Open(storageUrl, fileMode + "w", sync);
		}

		/// <summary>
		/// Move copies the bytes into the destination in 4096-byte chunks, then deletes the source
		/// blob.
		/// </summary>
		public void Move(string srcUrl, string destUrl)
		{
			StorageUri source = ToBlobUri(srcUrl);
			StorageUri destination = ToBlobUri(destUrl);
			StorageRequest request = new StorageRequest(source);
			using (Stream stream = request.OpenReadStream())
			{
				using (Stream stream2 = new ArchiveEntryStream(destination))
				{
					byte[] array = new byte[4096];
					int num;
					while ((num = stream.Read(array, 0, array.Length)) > 0)
					{
						stream2.Write(array, 0, num);
					}
				}
			}
			// The using blocks close the destination stream before Delete runs, so the source is
			// removed only after the copy loop has finished. If the copy throws, the source is
			// kept.
			Delete(srcUrl);
		}

		public void Delete(string storageUrl)
		{
			StorageUri storageUri = ToBlobUri(storageUrl);
			StorageRequest request = new StorageRequest(storageUri);
			request.DeleteBlob();
		}

		public void CreateDir(string storageUrl)
		{
			StorageUri storageUri = ToBlobUri(storageUrl);
			StorageRequest request = new StorageRequest(storageUri);
			request.CreateContainer();
		}

		public string GetFileName(string storageUrl)
		{
			Uri uri = new Uri(storageUrl);
			return PathNormalizer.NormalizePath<string>(uri.AbsolutePath, 360, 'ŵ');
		}

		public long GetLastModified(string storageUrl)
		{
			StorageUri storageUri = ToBlobUri(storageUrl);
			StorageRequest request = new StorageRequest(storageUri);
			DateTime lastModified;
			// A HEAD request returns headers only. The response is disposed as soon as
			// Last-Modified has been read.
			using (HttpWebResponse response = request.GetProperties())
			{
				lastModified = response.LastModified;
			}
			lastModified = ZipFileWriter.ConvertTime(ref lastModified, 'Ô', 230);
			return DosTimeConverter.d(lastModified.Ticks);
		}
		#endregion

		/// <summary>
		/// Any exception from the PUT is discarded, so Open goes on even if the container already
		/// exists or cannot be created.
		/// </summary>
		private void EnsureContainer(StorageUri sURL)
		{
			try
			{
				StorageRequest request = new StorageRequest(sURL);
				request.CreateContainer();
			}
			catch (Exception)
			{
			}
		}

		private StorageUri ToBlobUri(string storageUrl)
		{
			UriBuilder builder = new UriBuilder(storageUrl);
			if (builder.Scheme == MscsScheme)
			{
				builder.Scheme = Uri.UriSchemeHttp;
			}
			else
			{
				if (builder.Scheme == MscssScheme)
				{
					builder.Scheme = Uri.UriSchemeHttps;
				}
			}
			return new StorageUri(builder.ToString());
		}

		private void ValidateMode(string fileMode)
		{
			if (fileMode.IndexOf(ReadMode) >= 0 && fileMode.IndexOf(WriteMode) >= 0)
			{
				throw new RSBException("mscs:FileService", "Opening a file in Read/Write mode is not supported.");
			}
			if (fileMode.IndexOf(AppendMode) >= 0)
			{
				throw new RSBException("mscs:FileService", "Append mode is not supported at this time.");
			}
		}

		/// <summary>
		/// Holds the parsed parts of a blob URL. It supplies both the request URI (ToUri) and the
		/// values that StorageRequest signs with (Container, Path, SharedKey, BuildCompQuery).
		/// </summary>
		internal sealed class StorageUri
		{
			private const string StorageDomain = ".core.windows.net";

			private string host;

			private int port;

			private string containerName;

			private string sharedKeyValue;

			private string contentTypeHeader;

			private bool isPathStyle;

			private string blobPath = "";

			private string scheme;

			/// <summary>
			/// Holds the optional comp value. It is never filled from the URL query, only through
			/// the Component setter.
			/// </summary>
			private Utf8StringValue.ContentHolder queryParams = new Utf8StringValue.ContentHolder();

			public StorageUri(string url)
			{
				Uri uri = new Uri(url);
				scheme = uri.Scheme;
				host = uri.Host;
				port = uri.Port;
				ParsePath(uri.AbsolutePath);
				ParseQuery(uri);
			}

			public StorageUri()
			{
			}

			public string Container
			{
				get
				{
					return this.containerName;
				}
			}

			public string SharedKey
			{
				get
				{
					return this.sharedKeyValue;
				}
			}

			public string Path
			{
				get
				{
					return this.blobPath;
				}
			}

			public string Component
			{
				get
				{
					return this.queryParams.Content;
				}
				set
				{
					this.queryParams.Content = value;
				}
			}

			public string ContentType
			{
				get
				{
					return this.contentTypeHeader;
				}
			}

			/// <summary>
			/// The query is "?comp=" plus the value when one is set, and empty otherwise. It is
			/// used both in the request URI and in the signed resource, so the two always match.
			/// </summary>
			public string BuildCompQuery()
			{
				if (!string.IsNullOrEmpty(this.queryParams.Content))
				{
					return "?comp=" + Component;
				}
				return "";
			}

			/// <summary>
			/// Copies the connection and key fields, not ContentType. The path is cut at its last
			/// '/'. "/c/b" gives "/c", while "/b" (slash at index 0) or a path with no slash gives
			/// "".
			/// </summary>
			public StorageUri GetParent()
			{
				StorageUri parent = new StorageUri();
				parent.containerName = this.containerName;
				parent.port = this.port;
				parent.sharedKeyValue = this.sharedKeyValue;
				parent.host = this.host;
				parent.scheme = this.scheme;
				int num = this.blobPath.LastIndexOf('/');
				if (num > 0)
				{
					parent.blobPath = this.blobPath.Substring(0, num);
				}
				else
				{
					parent.blobPath = "";
				}
				return parent;
			}

			/// <summary>
			/// scheme is null only for a StorageUri built with the empty constructor, which leaves
			/// the UriBuilder's default scheme in place.
			/// </summary>
			public Uri ToUri()
			{
				UriBuilder uriBuilder = new UriBuilder();
				if (scheme != null)
				{
					uriBuilder.Scheme = scheme;
				}
				uriBuilder.Host = host;
				uriBuilder.Port = port;
				uriBuilder.Path = this.blobPath;
				uriBuilder.Query = BuildCompQuery();
				return uriBuilder.Uri;
			}

			/// <summary>
			/// blobPath always keeps the full path, including its leading '/'. For a non-storage
			/// host the container is the first segment: "/photos/a.jpg" gives "photos". "/photos"
			/// alone has no second '/', so containerName stays null.
			/// </summary>
			private void ParsePath(string path)
			{
				this.isPathStyle = TryParseAccountHost();
				this.blobPath = path;
				if (!this.isPathStyle)
				{
					if (path.StartsWith("/"))
					{
						path = path.Substring(1);
					}
					int num = path.IndexOf('/');
					if (num > 0)
					{
						containerName = path.Substring(0, num);
					}
				}
			}

			/// <summary>
			/// For "acct.blob.core.windows.net" the prefix is "acct.blob". The text before its
			/// first '.' is "acct", and that is stored as containerName. A bare
			/// "acct.core.windows.net" has no '.' in "acct", so the method returns false.
			/// </summary>
			private bool TryParseAccountHost()
			{
				if (host.EndsWith(StorageDomain, StringComparison.CurrentCultureIgnoreCase))
				{
					string account = host.Substring(0, host.Length - StorageDomain.Length);
					int num = account.IndexOf('.');
					if (num > 0)
					{
						containerName = account.Substring(0, num);
						return true;
					}
				}
				return false;
			}

			private void ParseQuery(Uri uri)
			{
				foreach (NameValuePair pair in NameValuePair.ParseLine(uri.Query, '&'))
				{
					if (pair.MatchesName("ContentType"))
					{
						contentTypeHeader = pair.GetValue();
					}
					else
					{
						if (pair.MatchesName("SharedKey"))
						{
							sharedKeyValue = pair.GetValue();
						}
					}
				}
				// Base64 keys can contain '+', which URL decoding may turn into a space. Spaces
				// are mapped back to '+' before the key is decoded for signing. A missing or empty
				// key throws.
				if (!string.IsNullOrEmpty(this.sharedKeyValue))
				{
					this.sharedKeyValue = this.sharedKeyValue.Replace(' ', '+');
					return;
				}
				throw new RSBException("mscs:FileService", "The Azure SharedKey is required on the query string");
			}
		}

		private sealed class StorageRequest
		{
			public const string AuthorizationHeader = "Authorization";

			public const string SharedKeyScheme = "SharedKey";

			public const string MsHeaderPrefix = "x-ms-";

			public const string PublicAccessHeader = "x-ms-prop-publicaccess";

			public const string DateHeader = "x-ms-date";

			private StorageUri blobUri;

			private ArgumentExpression.RequestState request = new ArgumentExpression.RequestState();

			public StorageRequest(StorageUri uri)
			{
				blobUri = uri;
				InitializeRequest();
			}

			private void InitializeRequest()
			{
				request.s = (HttpWebRequest)WebRequest.Create(blobUri.ToUri());
				// HttpWebRequest.Timeout is in milliseconds, so each call may wait up to 500
				// seconds.
				request.s.Timeout = 500000;
			}

			public Stream OpenReadStream()
			{
				request.s.Method = "GET";
				Execute();
				return request.j.GetResponseStream();
			}

			public Stream OpenWriteStream()
			{
				request.s.Method = "PUT";
				if (!string.IsNullOrEmpty(blobUri.ContentType))
				{
					request.s.ContentType = blobUri.ContentType;
				}
				// Sets the verb and content type but does not call Execute. The caller writes the
				// body to the returned stream.
				return request.s.GetRequestStream();
			}

			public HttpWebResponse GetProperties()
			{
				request.s.Method = "HEAD";
				Execute();
				return request.j;
			}

			public void DeleteBlob()
			{
				request.s.Method = "DELETE";
				Execute();
				request.j.Close();
			}

			public void CreateContainer()
			{
				request.s.Method = "PUT";
				request.s.ContentLength = 0L;
				Execute();
				request.j.Close();
			}

			public void Execute()
			{
				DateTime now = Tokenizer.A(657, 'ʒ');
				// The date must be set before SignRequest, because BuildCanonicalHeaders includes
				// every x-ms- header in the signed string.
				request.s.Headers[DateHeader] = now.ToString("R");
				this.SignRequest();
				try
				{
					request.j = (HttpWebResponse)request.s.GetResponse();
				}
				catch (WebException ex)
				{
					// A WebException with a reply is turned into an RSBException built from the XML
					// error body; one without a reply, e.g. on timeout, is rethrown as is.
					if (ex.Response == null)
					{
						throw;
					}
					throw this.ParseError(ex.Response);
				}
			}

			private void SignRequest()
			{
				if (!string.IsNullOrEmpty(blobUri.SharedKey))
				{
					StringBuilder stringBuilder = new StringBuilder();
					// The string to sign is the method, an empty line, the content type, another
					// empty line, then the canonical headers and the canonical resource, joined by
					// '\n'. When SharedKey is empty no Authorization header is added.
					stringBuilder.Append(request.s.Method).Append('\n').Append('\n').Append(request.s.ContentType).Append('\n').Append('\n').Append(this.BuildCanonicalHeaders()).Append(this.BuildCanonicalResource());
					request.s.Headers[AuthorizationHeader] = string.Concat("SharedKey ", blobUri.Container, ":", this.ComputeSignature(stringBuilder.ToString()));
				}
			}

			private string BuildCanonicalHeaders()
			{
				List<string> list = new List<string>();
				foreach (string text in request.s.Headers.Keys)
				{
					// The match is case-sensitive, so only header names written in lowercase
					// "x-ms-" are included and signed.
					if (text.StartsWith(MsHeaderPrefix))
					{
						list.Add(text);
					}
				}
				list.Sort();
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < list.Count; i++)
				{
					string s = request.s.Headers[list[i]];
					stringBuilder.Append(list[i].ToLower()).Append(':');
					// An empty char array makes TrimStart remove leading white space. Line breaks
					// inside a value become single spaces, so each header stays on one
					// "name:value" line.
					s = s.TrimStart(new char[0]);
					s = s.Replace("\r\n", " ");
					s = s.Replace("\r", " ");
					s = s.Replace("\n", " ");
					stringBuilder.Append(s).Append('\n');
				}
				return stringBuilder.ToString();
			}

			private string BuildCanonicalResource()
			{
				// For container "acct" and path "/c/b" the resource is "/acct/c/b". A path without
				// a leading '/' gets one inserted, and an empty path gives just "/acct".
				string resource = "/" + blobUri.Container;
				string text = blobUri.Path;
				if (!string.IsNullOrEmpty(text))
				{
					if (!text.StartsWith("/"))
					{
						resource = resource + '/';
					}
					resource = resource + text;
				}
				return resource + blobUri.BuildCompQuery();
			}

			private string ComputeSignature(string stringToSign)
			{
				// The key is the base64-decoded SharedKey. The HMAC-SHA256 of the encoded string
				// is returned in base64, and the HMAC is disposed in the finally block even if
				// hashing throws.
				byte[] key = Convert.FromBase64String(blobUri.SharedKey);
				HMACSHA256 hmac = new HMACSHA256(key);
				string result;
				try
				{
					byte[] bytes = WildcardMatcher.GetEncoding(837, 826).GetBytes(stringToSign);
					result = Convert.ToBase64String(hmac.ComputeHash(bytes));
				}
				finally
				{
					if (hmac != null)
					{
						((IDisposable)hmac).Dispose();
					}
				}
				return result;
			}

			private Exception ParseError(WebResponse response)
			{
				string code = null;
				string message = null;
				using (Stream stream = response.GetResponseStream())
				{
					using (XmlTextReader xmlReader = new XmlTextReader(stream))
					{
						xmlReader.DtdProcessing = DtdProcessing.Ignore;
						xmlReader.XmlResolver = null;
						while (xmlReader.Read())
						{
							if (xmlReader.NodeType == XmlNodeType.Element)
							{
								string localName = xmlReader.LocalName;
								// After reading the code text, the reader may not be on an
								// element; it then skips ahead to a sibling named "Message". If no
								// code element appears, both values stay null and the text is "()
								// ".
								if (localName == "code" || localName == "Code")
								{
									code = xmlReader.ReadElementContentAsString();
									if (xmlReader.NodeType != XmlNodeType.Element)
									{
										xmlReader.ReadToNextSibling("Message");
									}
									message = xmlReader.ReadElementContentAsString();
								}
							}
						}
					}
				}
				return new RSBException("rd:FileService", string.Format("({0}) {1}", code, message));
			}
		}

		/// <summary>
		/// Pairs a source stream with a target stream. Nothing else in this class reads or sets
		/// these fields.
		/// </summary>
		internal sealed class TransferState
		{
			internal SourceStream Source;

			internal TargetStream Destination;

			internal TransferState()
			{
			}
		}
	}
}
