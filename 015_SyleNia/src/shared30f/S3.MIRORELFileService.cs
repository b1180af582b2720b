/*
 * Exposes S3 storage as a file service, taking paths with the s3 or s3s scheme and with the access
 * and secret keys on the query string. Each public operation turns the path into an S3Resource,
 * which works out host, bucket and path, and then builds a fresh S3Request for one HTTP call.
 * S3Request sets the method, adds an x-amz-date header, signs the request with HMAC-SHA1 and sends
 * it. It turns S3 XML error bodies into RSBException. Reads return the response stream, and other
 * opens return an Eu built on the resource.
 */
using System.IO;
using MelmeTro;
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Globalization;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace shared30f
{
    internal sealed partial class S3FileService : RSBFileService
    {
        /// <summary>
        /// Mode flags are single characters tested with IndexOf, so their order in the mode string
        /// does not matter: "fr" and "rf" act the same.
        /// </summary>
        public const char ReadFlag = 'r';
        public const char WriteFlag = 'w';
        public const char AppendFlag = '+';
        public const char CreateBucketFlag = 'f';
        /// <summary>
        /// GetResource maps these custom schemes: s3 becomes http and s3s becomes https.
        /// </summary>
        public const string S3Scheme = "s3";
        public const string S3SecureScheme = "s3s";
        /// <summary>
        /// The mode is checked before anything is sent. A mode with 'f' creates the bucket first,
        /// and one with 'r' returns the GET response body. Any other valid mode, including "" or
        /// "w", returns an Eu over the resource. useCache is not read here.
        /// </summary>
        public Stream Open(string path, string mode, bool useCache)
        {
            ValidateMode(mode);
            object resource = GetResource(path);
            if (mode.IndexOf(CreateBucketFlag) >= 0)
            {
                // Bucket creation targets the root resource, so the PUT goes to the bucket rather
                // than to the object path.
                EnsureBucket((resource as S3FileService.S3Resource).GetRoot());
            }
            if (mode.IndexOf(ReadFlag) >= 0)
            {
                S3FileService.S3Request request = new S3FileService.S3Request((S3FileService.S3Resource)resource);
                return (Stream)(request.Get() as Stream);
            }
            return
                (Stream)(new Eu(resource as S3FileService.S3Resource) as Stream);
        }
        /// <summary>
        /// Appends 'w' to the caller's mode, so any mode holding 'r' becomes read/write and
        /// ValidateMode rejects it; for example "r" becomes "rw" and throws.
        /// </summary>
        public Stream OpenWrite(string path, string mode, bool useCache)
        {
            return (Stream)Open(path, mode + WriteFlag, useCache);
        }
        /// <summary>
        /// Copies the object and then deletes the source. If the copy throws, the using blocks
        /// dispose both streams and the delete is never reached, so the source remains.
        /// </summary>
        public void Move(string sourceUri, string destinationUri)
        {
            S3FileService.S3Resource source = GetResource(sourceUri);
            S3FileService.S3Resource destination = GetResource(destinationUri);
            using (Stream input = new S3FileService.S3Request(source).Get())
            using (Stream dest = new Eu(destination))
            {
                // Copies in 4096-byte chunks until Read returns 0 at end of stream.
                byte[] buf = new byte[4096];
                for (int n; (n = input.Read(buf, 0, buf.Length)) > 0; )
                    dest.Write(buf, 0, n);
            }
            // A new S3Request is built because each one wraps a single HttpWebRequest, which can
            // be sent only once, and the request above was already used for the GET.
            new S3FileService.S3Request(source).Delete();
        }
        public void Delete(string uri)
        {
            new S3FileService.S3Request(GetResource(uri)).Delete();
        }
        public void CreateDir(string uri)
        {
            (new S3FileService.S3Request(GetResource(uri)) as S3FileService.S3Request).CreateDirectory();
        }
        public string GetFileName(string uri)
        {
            return Path.GetFileName(new Uri(uri).AbsolutePath);
        }
        /// <summary>
        /// Returns the object's Last-Modified header from a HEAD request as UTC ticks, in
        /// 100-nanosecond units since 0001-01-01.
        /// </summary>
        public long GetLastModified(string uri)
        {
            var request = new S3FileService.S3Request(GetResource(uri) as S3FileService.S3Resource);
            // Head hands back the live response; disposing it here releases the connection.
            using (HttpWebResponse head = request.Head())
            {
                DateTime lastModf = head.LastModified.ToUniversalTime();
                return (long)(lastModf.Ticks);
            }
        }
        /// <summary>
        /// Failures are swallowed, so an error from the PUT, such as one for a bucket that already
        /// exists, does not stop the open that asked for it.
        /// </summary>
        private void EnsureBucket(S3FileService.S3Resource resource)
        {
            try
            {
                new S3FileService.S3Request(resource).CreateDirectory();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only the scheme is rewritten; host, path and query pass through, and other schemes such
        /// as https are kept as given.
        /// </summary>
        private S3FileService.S3Resource GetResource(string uri)
        {
            var builder = new UriBuilder(uri);
            if (builder.Scheme == S3Scheme){
                builder.Scheme = Uri.UriSchemeHttp;
            }
            else if (builder.Scheme == S3SecureScheme)
            {
                builder.Scheme = Uri.UriSchemeHttps;
            }
            return (new S3FileService.S3Resource(builder.ToString()));
        }
        /// <summary>
        /// Read combined with write is refused, and so is any append mode. A null mode throws from
        /// IndexOf before either check runs.
        /// </summary>
        private void ValidateMode(string mode)
        {
            if (mode.IndexOf(ReadFlag) >= 0 && mode.IndexOf(WriteFlag) >= 0)
                throw new RSBException("s3:FileService", "Opening a file in Read/Write mode is not supported");
            if (mode.IndexOf(AppendFlag) >= 0)
                throw new RSBException("s3:FileService", "Append mode not supported at this time");
        }
        /// <summary>
        /// Holds the parts of one S3 address: keys and content type from the query, bucket from the
        /// host or the path, and the comp query value.
        /// </summary>
        internal sealed class S3Resource
        {
            private const string AmazonHostSuffix = ".s3.amazonaws.com";
            private string secretKey;
            private string accessKey;
            /// <summary>
            /// True when the bucket comes from a host ending in .s3.amazonaws.com; false for
            /// path-style addresses, where the bucket is the first path segment.
            /// </summary>
            private bool virtualHosted;
            /// <summary>
            /// Full absolute path as given, which for path-style addresses still begins with the
            /// bucket.
            /// </summary>
            private string path;
            private string host;
            private int port;
            private string bucket;
            private string comp;
            private string contentType;
            private string scheme;
            public S3Resource(string uri)
            {
                this.path = "";
                Uri uriUri = new Uri(uri);
                this.host = uriUri.Host;
                this.port = uriUri.Port;
                this.scheme = uriUri.Scheme;
                this.ParsePath(uriUri.AbsolutePath);
                ParseQuery(uriUri as Uri);
            }
            /// <summary>
            /// Leaves every field but path unset; GetRoot uses this constructor and fills the
            /// fields itself.
            /// </summary>
            public S3Resource()
            {
                this.path = "";
            }
            public string Bucket
            {
                get
                {
                    return this.bucket as string;
                }
            }
            public bool VirtualHosted
            {
                get
                {
                    return this.virtualHosted;
                }
            }
            public string SecretKey
            {
                get
                {
                    return this.secretKey;
                }
            }
            public string AccessKey
            {
                get
                {
                    return this.accessKey as string;
                }
            }
            public string ResourcePath
            {
                get
                {
                    return this.path as string;
                }
            }
            public string Comp
            {
                get
                {
                    return this.comp;
                }
                set {
                    this.comp = value;
                }
            }
            public string ContentType
            {
                get
                {
                    return this.contentType as string;
                }
            }
            /// <summary>
            /// Only comp goes into built URIs; the keys and ContentType from the original query are
            /// not part of any URI made here.
            /// </summary>
            public string GetQuery()
            {
                if (!string.IsNullOrEmpty(this.comp))
                {
                    return ("?comp=" + this.Comp);
                }
                else
                {
                    return "";
                }
            }
            /// <summary>
            /// Copies the address and keys, but not comp or contentType. Path is "/" when
            /// virtual-hosted, otherwise "/" + bucket + "/", so a path-style bucket "photos" gives
            /// "/photos/".
            /// </summary>
            public S3FileService.S3Resource GetRoot()
            {
                var obj = new S3FileService.S3Resource();
                obj.bucket = this.bucket;
                obj.port = this.port;
                obj.secretKey = this.secretKey;
                obj.accessKey = AccessKey;
                obj.host = this.host;
                obj.scheme = this.scheme;
                obj.virtualHosted = this.virtualHosted;
                obj.path = this.virtualHosted ? "/" : "/" + this.bucket + "/";
                return obj;
            }
            /// <summary>
            /// Rebuilds the request URI with the resolved http or https scheme and only the comp
            /// query.
            /// </summary>
            public Uri GetUri()
            {
                var ub = new UriBuilder();
                ub.Scheme = this.scheme;
                ub.Host = this.host;
                ub.Port = this.port;
                ub.Path = this.path;
                ub.Query = GetQuery();
                return (
                    (ub as UriBuilder).Uri
                    );
            }
            /// <summary>
            /// For path-style addresses the first segment is the bucket: "/photos/a.jpg" becomes
            /// "photos/a.jpg", '/' sits at index 6, and the bucket is "photos". A path with no
            /// second slash, such as "/photos", leaves bucket null.
            /// </summary>
            private void ParsePath(string absolutePath)
            {
                this.virtualHosted = ParseBucketFromHost();
                this.path = absolutePath;
                if (!virtualHosted)
                {
                    if (absolutePath.StartsWith("/"))
                    {
                        absolutePath = absolutePath.Substring(1);
                    }
                    int num = absolutePath.IndexOf('/');
                    if (num > 0)
                    {
                        this.bucket = absolutePath.Substring(0, num);
                    }
                }
            }
            /// <summary>
            /// Case-insensitive suffix test: "photos.s3.amazonaws.com" has 23 characters, and
            /// removing the 17-character suffix leaves "photos" as the bucket.
            /// </summary>
            private bool ParseBucketFromHost()
            {
                if (this.host.EndsWith(AmazonHostSuffix, StringComparison.CurrentCultureIgnoreCase))
                {
                    int num = this.host.Length - AmazonHostSuffix.Length;
                    string str = this.host.Substring(0, num);
                    this.bucket = str;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Scans the query pairs, where SharedKey and SecretKey fill the same field. When a
            /// name repeats, the last pair wins because each match overwrites the field.
            /// </summary>
            private void ParseQuery(Uri uri)
            {
                var content = (Gu)WT.l(uri.Query, '&');

                var qs = content.GetEnumerator() as IEnumerator;
                try
                {
                    while (qs.MoveNext())
                    {
                        WT keyValue = (WT)qs.Current;
                        if (keyValue.f("ContentType"))
                        {
                            this.contentType = keyValue.Y() as string;
                        }
                        else if (keyValue.f("SharedKey") || keyValue.f("SecretKey"))
                        {
                            this.secretKey = keyValue.Y() as string;
                        }
                        else if (keyValue.f("AccessKey"))
                        {
                            this.accessKey = keyValue.Y() as string;
                        }
                    }
                }
                finally
                {
                    // Disposes the enumerator when it supports IDisposable, as foreach would.
                    var qsAsIDisp = qs as IEnumerator as IDisposable;
                    if (qsAsIDisp != null)
                        qsAsIDisp.Dispose();
                }
                // Both keys are required, and a URI missing either throws here, so every resource
                // built from a URI has keys to sign with.
                if (string.IsNullOrEmpty(this.secretKey))
                {
                    throw new RSBException("s3:FileService", "The AWS SecretKey is required on the query string");
                }
                if (string.IsNullOrEmpty(this.accessKey))
                {
                    throw new RSBException("s3:FileService", "The AWS AccessKey is required on the query string");
                }
                if (!string.IsNullOrEmpty(secretKey))
                {
                    // Each space in the secret key becomes '+'; for example "ab cd" gives "ab+cd".
                    this.secretKey = this.secretKey.Replace(' ', '+');
                }
            }
        }
        /// <summary>
        /// Wraps one HttpWebRequest for one call. Get, Head, Put, Delete or CreateDirectory choose
        /// the method, and all but Put send through Send.
        /// </summary>
        private sealed class S3Request
        {
            public const string AuthorizationHeader = "Authorization";
            public const string AuthScheme = "AWS";
            public const string AmzHeaderPrefix = "x-amz-";
            public const string AclHeader = "x-amz-acl";
            public const string DateHeader = "x-amz-date";
            private S3FileService.S3Resource resource;
            /// <summary>
            /// Set by Send. Get and Head pass it on to the caller, while Delete and CreateDirectory
            /// close it.
            /// </summary>
            private HttpWebRequest request;
            private HttpWebResponse response;
            public S3Request(S3FileService.S3Resource resource) { this.resource = resource; this.CreateRequest(); }
            private void CreateRequest()
            {
                this.request = (HttpWebRequest)WebRequest.Create(this.resource.GetUri());
                // Timeout is in milliseconds, so a request waits up to 500 seconds.
                request.Timeout = 500000;
            }
            /// <summary>
            /// The caller owns the returned stream and must dispose it to release the response.
            /// </summary>
            public Stream Get()
            {
                request.Method = "GET";
                this.Send();
                return (response.GetResponseStream() as Stream);
            }
            public HttpWebResponse Head()
            {
                request.Method = "HEAD";
                this.Send();
                return response;
            }
            /// <summary>
            /// Returns the request body stream for the caller to write into; no date or signature
            /// headers are added here.
            /// </summary>
            public Stream Put()
            {
                request.Method = "PUT";
                if (!string.IsNullOrEmpty(this.resource.ContentType))
                {
                    request.ContentType = this.resource.ContentType;
                }
                return (request.GetRequestStream() as Stream);
            }
            public void Delete()
            {
                request.Method = "DELETE";
                this.Send();
                this.response.Close();
            }
            public void CreateDirectory()
            {
                request.Method = "PUT";
                // Empty PUT with a private ACL. The x-amz-acl header becomes part of the
                // signed string.
                request.Headers.Add(S3FileService.S3Request.AclHeader, "private");
                request.ContentLength = 0L;
                this.Send();
                this.response.Close();
            }
            /// <summary>
            /// The date header is added before AddAuthorization because the signature covers every
            /// x-amz- header; a header added afterwards would be left out of the signature.
            /// </summary>
            public void Send()
            {
                this.request.Headers.Add(S3FileService.S3Request.DateHeader, DateTime.UtcNow.ToString("R", DateTimeFormatInfo.InvariantInfo));
                this.AddAuthorization();

                try
                {
                    response = (HttpWebResponse)(this.request.GetResponse());
                }
                catch (WebException webException)
                {
                    // A failure with no response, such as DNS or timeout, is rethrown as is. A
                    // failure with a response body becomes a RSBException built from S3's XML
                    // error.
                    if (webException.Response == null)
                        throw;
                    throw this.CreateException(webException.Response);
                }
            }
            /// <summary>
            /// Builds the string to sign by joining with newlines the method, an empty Content-MD5,
            /// the content type, an empty Date (x-amz-date stands in for it), the x-amz- header
            /// lines and the canonical resource. The header becomes "AWS accesskey:signature". When
            /// the secret key is empty, no header is set.
            /// </summary>
            private void AddAuthorization()
            {
                if (!string.IsNullOrEmpty(this.resource.SecretKey))
                {
                    string str = new StringBuilder().Append(this.request.Method).Append('\n').Append('\n').Append(this.request.ContentType).Append('\n').Append('\n').Append(GetAmzHeaders()).Append(GetCanonicalResource()).ToString();
                    ((NameValueCollection)this.request.Headers)[S3FileService.S3Request.AuthorizationHeader] = string.Concat(S3FileService.S3Request.AuthScheme, " ", this.resource.AccessKey, ":", ComputeSignature(str));
                }
            }
            /// <summary>
            /// Picks headers whose names start with x-amz- and sorts them. Each becomes a lowercase
            /// name, a colon and the trimmed value with line breaks turned to spaces, ending in a
            /// newline. An ACL and a date header give "x-amz-acl:private\nx-amz-date:...\n".
            /// </summary>
            private string GetAmzHeaders()
            {
                var directAccessHeaders = new List<string>();
                foreach (string key in ((NameObjectCollectionBase)request.Headers).Keys)
                {
                    if (key.StartsWith(S3FileService.S3Request.AmzHeaderPrefix))
                    {
                        directAccessHeaders.Add(key);
                    }
                }
                directAccessHeaders.Sort();
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < directAccessHeaders.Count; i++)
                {
                    string str = ((NameValueCollection)request.Headers)[directAccessHeaders[i]];
                    stringBuilder.Append(directAccessHeaders[i].ToLowerInvariant()).Append(':');
                    str = str.Trim();
                    str = str.Replace("\r\n", " ");
                    str = str.Replace("\r", " ");
                    str = str.Replace("\n", " ");
                    stringBuilder.Append(str).Append('\n');
                }
                return (stringBuilder.ToString());
            }
            private string GetCanonicalResource()
            {
                // Canonical resource is "/" + bucket + path + comp query; a path-style path already
                // holds the bucket. For example, bucket
                // "photos" and path "/a.jpg" give "/photos/a.jpg".
                string path = this.resource.VirtualHosted ? "/" + this.resource.Bucket : "";
                string resourcePath = this.resource.ResourcePath;
                if (!string.IsNullOrEmpty(resourcePath))
                {
                    if (!resourcePath.StartsWith("/"))
                    {
                        path = path + '/';
                    }
                    path = path + resourcePath;
                }
                // The comp query is part of the signed resource; a path-style bucket root with
                // comp "acl" gives "/photos/?comp=acl".
                return (path + this.resource.GetQuery());
            }
            /// <summary>
            /// Computes HMAC-SHA1 keyed by the ASCII bytes of the secret key over the ASCII bytes
            /// of the string, and returns it as Base64.
            /// </summary>
            private string ComputeSignature(string signString)
            {
                if (signString == null)
                {
                    throw new ArgumentNullException("signString");
                }
                byte[] key = (ASCIIEncoding.ASCII).GetBytes(this.resource.SecretKey);
                using (HMACSHA1 sha1 = new HMACSHA1(key))
                {
                    byte[] hash = sha1.ComputeHash((ASCIIEncoding.ASCII).GetBytes(signString));
                    return Convert.ToBase64String(hash);
                }
            }
            /// <summary>
            /// Scans S3's XML error body for a Code element and reads its text, moves on to the
            /// following Message element if needed, and reads that as well. With no Code element
            /// both values stay null and the message is "() ".
            /// </summary>
            private Exception CreateException(WebResponse errorResponse)
            {
                string code = null;
                string message = null;
                using (Stream content = errorResponse.GetResponseStream())
                using (var reader = new XmlTextReader(content))
                {
                    // DTDs in the error body are ignored rather than processed.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string elementName = reader.Name;
                            if (elementName is string)
                            {
                                if (elementName == "code" || elementName == "Code")
                                {
                                    code = reader.ReadString();
                                    if (reader.NodeType != XmlNodeType.Element)
                                    {
                                        reader.ReadToFollowing("Message");
                                    }
                                    message = reader.ReadString();
                                }
                            }
                        }
                    }
                }
                // Produces text such as "(NoSuchKey) The specified key does not exist."
                return new RSBException("s3:FileService", string.Format("({0}) {1}", code, message));
            }
        }
    }
}
