using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.XPath;

using MelmeTro;


namespace FormulaEngine
{
	#region FileSystemService
	/// <summary>
	/// Implementation of the MelmeTro File Service interface for Amazon S3
	/// </summary>
	internal sealed class S3FileService : MelmeTro.RSBFileService
	{
		public Stream Open(string path, string mode, bool truncate)
		{
			// The mode is checked before the URI is parsed, so r together with w, or any +, fails
			// before any network call is made.
			ValidateMode(mode);

			//parse and validate the uri - exceptions will be thrown on failure
			S3Target target = ParseTarget(path);

			//if the mode includes f, try to create the bucket first; failures are ignored
			if (mode.IndexOf('f') >= 0) EnsureBucket(target.ToRootTarget());

			Stream stream;		//the response stream

			// Any r selects a GET whose response body is returned directly. Every other mode,
			// including an empty one, opens a PUT. truncate is not consulted.
			if (mode.IndexOf('r') >= 0) 
			{
				S3Request request = new S3Request(target);
				stream = request.ReadStream();
			}
			else
			{
				stream = new S3WriteStream(target);
			}

			return stream;
		}

		public Stream OpenWrite(string path, string mode, bool truncate)
		{
			// Appending w means that a caller mode containing r makes ValidateMode throw, because
			// r and w together are rejected.
			return Open(path, mode + "w", truncate);
		}

		public void Move(string source, string destination)
		{
			// Both URIs are parsed before any transfer, so a malformed destination fails before
			// the source is read.
			S3Target sourceTarget = ParseTarget(source);
			S3Target destinationTarget = ParseTarget(destination);

			//copy the objects to the destination
			S3Request reader = new S3Request(sourceTarget);
			using (Stream input = reader.ReadStream())
			using (Stream output = new S3WriteStream(destinationTarget))
			{
				// The object is streamed in 4 KB chunks. Disposing the output at the end of the
				// using block is what sends the PUT, so the delete below runs only after the
				// upload has returned without an exception.
				byte[] buffer = new byte[4096];
				int read;

				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
				}
			}
			// A fresh S3Request is built because each instance wraps a single HttpWebRequest,
			// which can be sent only once.
			new S3Request(sourceTarget).SendDelete();
		}

		public void Delete(string path)
		{
			S3Target target = ParseTarget(path);
			S3Request request = new S3Request(target);
			request.SendDelete();
		}

		public void CreateDir(string path)
		{
			S3Target target = ParseTarget(path);

			S3Request request = new S3Request(target);
			request.CreateFolder();
		}

		public string GetFileName(string path)
		{
			Uri uri = new Uri(path);
			return Path.GetFileName(uri.AbsolutePath);
		}

		public long GetLastModified(string path)
		{
			S3Target target = ParseTarget(path);

			S3Request request = new S3Request(target);
			// HEAD fetches the headers without a body, and the response is disposed once the
			// timestamp has been read.
			using (HttpWebResponse response = request.SendHead())
			{
				// Last-Modified is converted to local time before its ticks are handed to
				// UnixTime2.ToUnixMillis.
				long modified = UnixTime2.ToUnixMillis(response.LastModified.ToLocalTime().Ticks);
				return modified;
			}
		}

		private void EnsureBucket(S3Target target)
		{
			try
			{
				S3Request request = new S3Request(target);
				request.CreateFolder();
			}
			catch (Exception)
			{
			}
		}

		private S3Target ParseTarget(string path)
		{
			// s3 maps to http and s3s maps to https so that Uri and HttpWebRequest accept the
			// result. Any other scheme passes through unchanged.
			UriBuilder builder = new UriBuilder(path);

			if (builder.Scheme == "s3")
			{
				builder.Scheme = Uri.UriSchemeHttp;
			}
			else if (builder.Scheme == "s3s")
			{
				builder.Scheme = Uri.UriSchemeHttps;
			}

			return new S3Target(builder.ToString());
		}

		private void ValidateMode(string mode)
		{
			if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0) throw new RSBException("s3:FileService", "Opening a file in Read/Write mode is not supported");
			if (mode.IndexOf('+') >= 0) throw new RSBException("s3:FileService", "Append mode not supported at this time");
		}

		#region Utility Classes

		/// <summary>
		/// Holds the parsed parts of one request URI. For virtual-hosted names ending in
		/// .s3.amazonaws.com the bucket comes from the host. Otherwise it comes from the first path
		/// segment. In both cases the whole path is kept as the request path.
		/// </summary>
		internal sealed class S3Target
		{
			public S3Target(string uri)
			{
				Uri parsed = new Uri(uri);

				this.host = parsed.Host;
				this.port = parsed.Port;
				this.scheme = parsed.Scheme;

				this.SetPath(parsed.AbsolutePath);

				// ParseQuery runs last and throws when either key is missing, so this constructor
				// never yields a target without credentials. The parameterless constructor is used
				// by ToRootTarget, which copies the keys.
				this.ParseQuery(parsed);
			}

			public S3Target()
			{
			}

			public string GetBucket()
			{
				return this.bucket;
			}

			public bool IsBucketInHost()
			{
				return this.bucketInHost;
			}

			public string GetSecretKey()
			{
				return this.secretKey;
			}

			public string GetAccessKey()
			{
				return this.accessKey;
			}

			public string GetPath()
			{
				return this.path;
			}

			public string GetComponent()
			{
				return this.component;
			}

			public string GetContentType()
			{
				return this.contentType;
			}

			public string BuildQuery()
			{
				// A null or empty component gives an empty query. A component of acl would give
				// ?comp=acl, and that same string is also appended to the signed resource.
				return (!string.IsNullOrEmpty(component)) ? "?comp=" + GetComponent() : "";
			}

			/// <summary>
			/// Only the scheme, host, port, bucket and keys are copied. The path becomes the bucket's
			/// root ("/", or "/bucket/" when the bucket is in the path), so the request addresses
			/// the bucket rather than an object.
			/// </summary>
			public S3Target ToRootTarget()
			{
				S3Target root = new S3Target();
				root.bucket = this.bucket;
				root.port = this.port;
				root.secretKey = this.secretKey;
				root.accessKey = this.GetAccessKey();
				root.host = this.host;
				root.scheme = this.scheme;
				root.bucketInHost = this.bucketInHost;

				//reset the path to the root
				root.path = this.bucketInHost ? "/" : "/" + this.bucket + "/";
				return root;
			}

			public Uri ToUri()
			{
				UriBuilder builder = new UriBuilder();
				builder.Scheme = this.scheme;
				builder.Host = this.host;
				builder.Port = port;
				// The path, not the bucket, decides where the request goes, so a path-style target
				// keeps the bucket as its first segment.
				builder.Path = path;
				builder.Query = BuildQuery();
				return builder.Uri;
			}

			private void SetPath(string value)
			{
				bucketInHost = ParseBucketFromHost();
				path = value;

				if (!bucketInHost)
				{
					// For a path-style host, /photos/a.txt gives the bucket photos. /photos has no
					// second slash, so i is -1 and the bucket stays null.
					if (value.StartsWith("/")) value = value.Substring(1);

					int i = value.IndexOf('/');
					if (i > 0)
					{
						this.bucket = value.Substring(0, i);
					}
				}
			}

			private bool ParseBucketFromHost()
			{
				string key = this.host;
				const string str = ".s3.amazonaws.com";
				// photos.s3.amazonaws.com gives the bucket photos. A bare s3.amazonaws.com lacks
				// the leading dot, so it is treated as path-style.
				if (key.EndsWith(str, StringComparison.CurrentCultureIgnoreCase))
				{
					this.bucket = key.Substring(0, key.Length - str.Length);
					return true;
				}
				return false;
			}

			private void ParseQuery(Uri uri)
			{
				// SharedKey and SecretKey both fill the secret key. When a name repeats, the later
				// value overwrites the earlier one.
				foreach (NameValuePair current in NameValuePair.Parse(uri.Query, '&'))
				{
					if (current.MatchesName("ContentType"))
					{
						this.contentType = current.Value();
					}
					else if (current.MatchesName("SharedKey") || current.MatchesName("SecretKey"))
					{
						//secret key
						this.secretKey = current.Value();
					}
					else if (current.MatchesName("AccessKey"))
					{
						//access key
						this.accessKey = current.Value();
					}
				}

				if (string.IsNullOrEmpty(this.secretKey)) throw new RSBException("s3:FileService", "The AWS SecretKey is required on the query string");
				if (string.IsNullOrEmpty(this.accessKey)) throw new RSBException("s3:FileService", "The AWS AccessKey is required on the query string");
				// Spaces in the secret key are turned back into plus signs before signing, so a b
				// becomes a+b.
				if (!string.IsNullOrEmpty(this.secretKey)) this.secretKey = this.secretKey.Replace(' ', '+');
			}

			private string host;
			private int port;
			private string bucket;
			private string secretKey;
			private string accessKey;
			private string component;
			private string contentType;
			private bool bucketInHost;
			private string scheme;
			private string path = "";
		}


		/// <summary>
		/// Sign all web calls to Amazon S3
		/// </summary>
		private sealed class S3Request
		{
			/// <summary>
			/// Each instance wraps one HttpWebRequest, created here from the target URI. The
			/// response from its single send is kept in a field.
			/// </summary>
			public S3Request(S3Target target)
			{
				this.target = target;
				this.Initialize();
			}

			private void Initialize()
			{
				request = (HttpWebRequest)WebRequest.Create(target.ToUri());
				// Timeout is in milliseconds, so this allows 500 seconds.
				request.Timeout = 500000;
			}

			public Stream ReadStream()
			{
				this.request.Method = "GET";
				this.SendRequest();
				// The response is not closed here, because closing it would end the returned
				// stream. The caller owns that stream.
				Stream stream = this.response.GetResponseStream();
				return stream;
			}

			public HttpWebResponse SendHead()
			{
				request.Method = "HEAD";
				SendRequest();
				return response;
			}

			public Stream OpenWriteStream()
			{
				this.request.Method = "PUT";
				if (!string.IsNullOrEmpty(target.GetContentType()))
				{
					request.ContentType = target.GetContentType();
				}

				// The request stream is opened before SendRequest. The body is therefore written
				// first, and the date header and signature are added when S3WriteStream is
				// disposed.
				Stream stream = this.request.GetRequestStream();
				return stream;
			}

			public void SendDelete()
			{
				this.request.Method = "DELETE";
				this.SendRequest();
				this.response.Close();
			}

			public void CreateFolder()
			{
				request.Method = "PUT";
				this.request.Headers["x-amz-acl"] = "private";
				// This is a zero-length PUT with a private ACL. For a root target it addresses the
				// bucket, and for a deeper path it writes an empty object at that key.
				this.request.ContentLength = 0L;
				this.SendRequest();
				this.response.Close();
			}

			public void SendRequest()
			{
				// The date travels in x-amz-date, so CanonicalizeAmzHeaders includes it and the
				// Date line of the string to sign stays empty.
				request.Headers["x-amz-date"] = DateTime.UtcNow.ToString("R");
				this.Sign();
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException exception)
				{
					// A failure with no response, such as a timeout, is rethrown unchanged. A
					// failure that has an error body is parsed into an RSBException.
					if (exception.Response == null) throw;
					throw ParseError(exception.Response);
				}
			}

			private void Sign()
			{
				// Without a secret key, no Authorization header is added.
				if (!string.IsNullOrEmpty(this.target.GetSecretKey()))
				{
					StringBuilder builder = new StringBuilder();
					// Follows the S3 signature version 2 layout: method, empty Content-MD5,
					// content type, empty Date, then the canonical headers and the resource. A GET
					// with no content type starts GET\n\n\n\n.
					builder.Append(request.Method).Append('\n').Append('\n').Append(request.ContentType).Append('\n').Append('\n').Append(CanonicalizeAmzHeaders()).Append(this.CanonicalizeResource());

					// The header takes the form AWS accesskey:signature.
					request.Headers["Authorization"] = "AWS " + this.target.GetAccessKey() + ":" + this.ComputeSignature(builder.ToString());
				}
			}

			/// <summary>
			/// Only header names that start with lowercase "x-amz-" are used, sorted and
			/// lowercased, one "name:value\n" per header. Leading whitespace is trimmed and line
			/// breaks are folded to spaces. For example:
			/// "x-amz-acl:private\nx-amz-date:&lt;value&gt;\n".
			/// </summary>
			private string CanonicalizeAmzHeaders()
			{
				List<string> keys = new List<string>();
				foreach (string str in this.request.Headers.Keys)
				{
					if (str.StartsWith("x-amz-"))
					{
						keys.Add(str);
					}
				}
				keys.Sort();

				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < keys.Count; i++)
				{
					string str2 = this.request.Headers[keys[i]];
					builder.Append(keys[i].ToLower()).Append(':');

					str2 = str2.TrimStart(new char[0]);
					str2 = str2.Replace("\r\n", " ");
					str2 = str2.Replace("\r", " ");
					str2 = str2.Replace("\n", " ");

					builder.Append(str2).Append('\n');
				}

				string str3 = builder.ToString();
				return str3;
			}

			/// <summary>
			/// The resource is "/" + bucket + path + query. For example, host
			/// "photos.s3.amazonaws.com" with path "/a.txt" gives "/photos/a.txt". A null bucket
			/// contributes nothing, leaving "/" + path. A path-style path already holds the bucket.
			/// </summary>
			private string CanonicalizeResource()
			{
				string str = this.target.IsBucketInHost() ? "/" + this.target.GetBucket() : "";

				string path = this.target.GetPath();
				if (!string.IsNullOrEmpty(path))
				{
					if (!path.StartsWith("/"))
					{
						// A path without a leading slash gets one, so bucket photos and path a.txt
						// give /photos/a.txt.
						str = str + '/';
					}
					str = str + path;
				}

				string str3 = str + this.target.BuildQuery();
				return str3;
			}

			private string ComputeSignature(string value)
			{
				Console.WriteLine(value);

				// The UTF-8 bytes of the secret key are the HMAC key, and the signature is the
				// base64 form of the 20-byte SHA-1 MAC.
				byte[] bytes = Encoding.UTF8.GetBytes(this.target.GetSecretKey());
				using (HMACSHA1 shahmac = new HMACSHA1(bytes))
				{
					byte[] buffer2 = Encoding.UTF8.GetBytes(value);
					return Convert.ToBase64String(shahmac.ComputeHash(buffer2));
				}
			}

			private Exception ParseError(WebResponse errorResponse)
			{
				string str = null;
				string str2 = null;
				using (Stream stream = errorResponse.GetResponseStream())
				using (XmlTextReader reader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })
				{
					while (reader.Read())
					{
						// Each Code or code element is read, then the element after it is read as
						// the message. A later Code overwrites an earlier one. With no Code
						// element both parts stay null, and the message reads "() ".
						if (reader.NodeType != XmlNodeType.Element) continue;

						switch (reader.LocalName)
						{
							case "code":
							case "Code":
								str = reader.ReadElementContentAsString();
								// ReadElementContentAsString leaves the reader on the next node.
								// If that node is not an element, such as whitespace, the reader
								// moves to the Message sibling.
								if (reader.NodeType != XmlNodeType.Element) reader.ReadToNextSibling("Message");
								str2 = reader.ReadElementContentAsString();
								break;
						}
					}
				}
				var error = new RSBException("s3:FileService", string.Format("({0}) {1}", str, str2));
				return error;
			}

			private HttpWebRequest request;
			private HttpWebResponse response;
			private S3Target target;
		}

		private sealed class S3WriteStream : System.IO.Stream
		{
			/// <summary>
			/// The PUT request stream is opened here, so everything written goes into the request
			/// body.
			/// </summary>
			public S3WriteStream(S3Target target)
			{
				this.request = new S3Request(target);
				inner = this.request.OpenWriteStream();
			}

			protected override void Dispose(bool disposing)
			{
				// A second Dispose, or a Close after disposal, returns here because inner is null.
				// A finalizer call with disposing false sends nothing.
				if (!disposing || inner == null) return;
				inner.Close();

				// Signing and sending happen only now. An S3 error surfaces as an RSBException
				// from Close or from the end of a using block.
				this.request.SendRequest();
				inner = null;
			}

			public override int EndRead(IAsyncResult asyncResult)
			{
				return this.inner.EndRead(asyncResult);
			}

			public override void EndWrite(IAsyncResult asyncResult)
			{
				this.inner.EndWrite(asyncResult);
			}

			public override void Flush()
			{
				this.inner.Flush();
			}

			/// <summary>
			/// Read, Seek and the length members pass straight through to the request stream, so
			/// that stream decides whether they succeed.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				return this.inner.Read(buffer, offset, count);
			}

			public override int ReadByte()
			{
				return this.inner.ReadByte();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				return this.inner.Seek(offset, origin);
			}

			public override void SetLength(long value)
			{
				this.inner.SetLength(value);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				this.inner.Write(buffer, offset, count);
			}

			public override void WriteByte(byte value)
			{
				this.inner.WriteByte(value);
			}

			public override bool CanRead
			{
				get { return this.inner.CanRead; }
			}

			public override bool CanSeek
			{
				get { return this.inner.CanSeek; }
			}

			public override bool CanWrite
			{
				get { return this.inner.CanWrite; }
			}

			public override long Length
			{
				get { return this.inner.Length; }
			}

			public override long Position
			{
				get { return this.inner.Position; }
				set { this.inner.Position = value; }
			}

			private S3Request request;
			private Stream inner;
		}

		#endregion
	}

	#endregion

}
