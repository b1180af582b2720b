/*
 * Serves file operations on S3 addresses. A URI with the s3 or s3s scheme is rewritten to http or
 * https and parsed into an S3Connection holding host, port, bucket, path, keys and content type.
 * Each operation then builds one S3Request, which signs and sends a single HTTP call. Open returns
 * either a GET response stream or a FileStreamAdapter for writing. Move, Delete, CreateDir and
 * GetLastModified map onto GET plus write plus DELETE, DELETE, bucket PUT and HEAD respectively.
 * Error responses are parsed for their Code and Message and thrown as RSBException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using MelmeTro;

namespace QuadeRix
{
  internal sealed partial class FileStreamService : MelmeTro.RSBFileService
  {
		/// <summary>Sets the cipher mode; the last two arguments are not used.</summary>
		internal static void A<T0>(T0 algorithm, System.Security.Cryptography.CipherMode mode, char check1, char check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.Mode = mode;
		}

    /// <summary>
    /// Mode strings are tested character by character with IndexOf. For example, "rf" creates the
    /// bucket and then reads, while any mode holding both 'r' and 'w', or any '+', is rejected by
    /// Validate.
    /// </summary>
    public const char ReadModeChar = 'r';
    public const char WriteModeChar = 'w';
    public const char AppendModeChar = '+';
    public const char FormatChar = 'f';
    /// <summary>
    /// ParseUri maps s3s to https and s3 to http; any other scheme passes through unchanged.
    /// </summary>
    public const string SecureProtocolName = "s3s";
    public const string ProtocolName = "s3";
    internal sealed class S3Connection
    {
      internal sealed class DigestState {
        internal TextBuffer2 F;
        internal long k;
      }
      private const string S3_ENDPOINT = ".s3.amazonaws.com";
      private int port;
      private string _bucketName;
      private string _secretKey;
      private string _accessKey;
      private string _path = "";
      /// <summary>
      /// Holds the URL host, which ToUri reuses as the request host and isSigned searches for the
      /// bucket suffix.
      /// </summary>
      private string _signingString = "";
      private string _contentType;
      /// <summary>
      /// True when the bucket name is taken from the host rather than from the first path segment.
      /// </summary>
      private bool _isSigned;
      private string _scheme;
      /// <summary>
      /// Throws RSBException when the query string lacks a SecretKey (or SharedKey) or an
      /// AccessKey.
      /// </summary>
      public S3Connection(string url1) {
        Uri url = new Uri(url1);
        _signingString = url.Host;
        port = url.Port;
        _scheme = url.Scheme;
        // SetPath reads _signingString through isSigned, so the host must be assigned before this
        // call.
        this.SetPath(url.AbsolutePath);
        this.parseQuery(url);
      }
      public S3Connection() {
      }
      public string BucketName => _bucketName;

      public bool VirtualHosted => _isSigned;

      public string SecretKey => _secretKey;

      public string AccessKey => _accessKey;

      public string ObjectPath => _path;

      public string SubResource { get; set; }

      public string ContentType => _contentType;

      public string BuildQuery() {
        // For example, SubResource "acl" gives "?comp=acl"; a null or empty value gives "".
        return string.IsNullOrEmpty(SubResource) ? "" : "?comp=" + this.SubResource;
      }

      /// <summary>
      /// The path is reset to the bucket's root ("/", or "/bucket/" on a path-style address) and the
      /// content type is not copied, so the clone addresses the bucket itself.
      /// </summary>
      public S3Connection Clone() {
        S3Connection result = new S3Connection {_bucketName = _bucketName, port = port, _secretKey = _secretKey};
        result._accessKey = _accessKey;
        result._isSigned = _isSigned;
        result._scheme = _scheme;
        result._path = _isSigned ? "/" : "/" + _bucketName + "/";
        result._signingString = _signingString;
        return result;
      }
      public Uri ToUri()
      {
        UriBuilder builder = new UriBuilder();
        builder.Scheme = _scheme;
        builder.Host = _signingString;
        builder.Port = port;
        builder.Path = _path;
        builder.Query = this.BuildQuery();
        return builder.Uri;
      }
      /// <summary>
      /// On a path-style address the whole path is kept and the bucket is its first segment. For
      /// example, "/photos/a/b.txt" gives bucket "photos". A path like "/photos" with no second
      /// slash leaves the bucket unset.
      /// </summary>
      private void SetPath(string path) {
        this._isSigned = this.isSigned();
        this._path = path;
        if (!this._isSigned) {
          if (path.StartsWith("/")) {
            path = path.Substring(1);
          }
          int indexOfSlash = path.IndexOf('/');
          if (indexOfSlash > 0) {
            _bucketName = path.Substring(0, indexOfSlash);
          }
        }
      }

      private bool isSigned()
      {
        if (_signingString.Contains(".s3.amazonaws.com"))
        {
          // For example, host "photos.s3.amazonaws.com" gives bucket "photos".
          _bucketName = _signingString.Substring(0, _signingString.IndexOf(".s3.amazonaws.com"));
          return true;
        }
        return false;
      }
      private void parseQuery(Uri url)
      {
        // Parameters are split on '&'; when a name appears twice, the later value overwrites the
        // earlier one.
        foreach (ParamEntry data in ParamEntry.ParseParams(url.Query.TrimStart('?'), '&'))
        {
          if (data.MatchesName("ContentType"))
          {
            this._contentType = data.GetValue();
          }
          else if (data.MatchesName("SharedKey") || data.MatchesName("SecretKey"))
          {
            _secretKey = data.GetValue();
          }
          else if (data.MatchesName("AccessKey"))
          {
            _accessKey = data.GetValue();
          }
        }
        if (string.IsNullOrEmpty(_secretKey))
        {
          throw new RSBException(ProtocolName + ":FileService", "The AWS SecretKey is required on the query string");
        }
        if (string.IsNullOrEmpty(_accessKey))
        {
          throw new RSBException(ProtocolName + ":FileService", "The AWS AccessKey is required on the query string");
        }
        if (!string.IsNullOrEmpty(_secretKey))
        {
          // Spaces become '+', so "ab cd" is signed as "ab+cd"; this covers a key whose '+'
          // arrived as a space in the query string.
          _secretKey = _secretKey.Replace(' ', '+');
        }
      }
    }
    /// <summary>
    /// Wraps one HttpWebRequest created for the connection's URI. The method is set by whichever
    /// operation is called, so each instance serves a single call.
    /// </summary>
    internal sealed class S3Request
    {
      internal sealed class DigestState {
        internal TextBuffer2 HashedData;
        internal long ByteCount;
      }
      public const string AuthorizationHeader = "Authorization";
      public const string AwsScheme = "AWS";
      public const string AmzHeaderPrefix = "x-amz-";
      public const string AmzAclHeader = "x-amz-acl";
      public const string AmzDateHeader = "x-amz-date";
      private HttpWebRequest webRequest;
      private HttpWebResponse webResponse;
      private S3Connection s3Item;
      public S3Request(S3Connection item) {
        s3Item = item;
        Init();
      }
      private void Init() {
        webRequest = (HttpWebRequest)WebRequest.Create(s3Item.ToUri());
        // The timeout is in milliseconds, so 500000 is 500 seconds.
        webRequest.Timeout = 500000;
      }
      /// <summary>
      /// The caller owns the returned stream and must dispose it to release the response.
      /// </summary>
      public Stream GetObjectStream() {
        this.webRequest.Method = "GET";
        Execute();
        return webResponse.GetResponseStream();
      }
      public HttpWebResponse GetHeadResponse() {
        this.webRequest.Method = "HEAD";
        Execute();
        return this.webResponse;
      }
      /// <summary>
      /// The caller writes the body into the returned stream; this method reads no response.
      /// </summary>
      public Stream GetWriteStream() {
        this.webRequest.Method = "PUT";
        if (!string.IsNullOrEmpty(s3Item.ContentType)) {
          webRequest.ContentType = s3Item.ContentType;
        }
        // The headers are signed before the body is opened: a request takes no header after that.
        this.webRequest.Headers.Add("x-amz-date", DateTime.UtcNow.ToString("R"));
        this.BuildHeaders();
        Stream requestStream = this.webRequest.GetRequestStream();
        return requestStream;
      }
      public void DeleteObject() {
        this.webRequest.Method = "DELETE";
        Execute();
        this.webResponse.Close();
      }
      /// <summary>
      /// Sends an empty PUT to the connection's address with a private ACL, sending a
      /// Content-Length of 0.
      /// </summary>
      public void CreateBucket() {
        this.webRequest.Method = "PUT";
        this.webRequest.Headers.Add("x-amz-acl", "private");
        this.webRequest.ContentLength = 0;
        Execute();
        this.webResponse.Close();
      }
      /// <summary>
      /// Headers are signed only when x-amz-date is absent, so a request already signed elsewhere
      /// is not signed twice. A WebException without a response, such as a timeout, is rethrown as
      /// is; one with a response becomes an RSBException built from its XML body.
      /// </summary>
      public void Execute() {
        DateTime now = DateTime.UtcNow;
        if (this.webRequest.Headers["x-amz-date"] == null) {
          this.webRequest.Headers.Add("x-amz-date", now.ToString("R"));
          this.BuildHeaders();
        }
        try {
          this.webResponse = this.webRequest.GetResponse() as HttpWebResponse;
        } catch (WebException ex) {
          if (ex.Response == null) throw;
          throw this.GetError(ex.Response);
        }
      }

      /// <summary>
      /// Builds the string to sign as "METHOD\n\nContent-Type\n\n", then the canonical x-amz-
      /// headers, then the resource. The empty lines stand for Content-MD5 and Date, which is left
      /// blank because x-amz-date carries the time. For example:
      /// "PUT\n\ntext/plain\n\nx-amz-date:...\n/photos/a.txt".
      /// </summary>
      private void BuildHeaders() {
        if (!string.IsNullOrEmpty(s3Item.SecretKey)) {
          StringBuilder authStr = new StringBuilder();
          string s1 = webRequest.Method;
          authStr.Append(s1).Append('\n');
          authStr.Append('\n');
          authStr.Append(webRequest.ContentType).Append('\n');
          authStr.Append('\n');
          authStr.Append(this.CanonicalizedAmzHeaders()).Append(this.CanonicalizedResource());
          this.webRequest.Headers["Authorization"]
            = "AWS " + this.s3Item.AccessKey + ":" 
                     + this.GetAuthString(authStr.ToString());
        }
      }
      /// <summary>
      /// Only header names starting exactly with "x-amz-" are collected, and they are sorted before
      /// output so the signature does not depend on insertion order.
      /// </summary>
      private String CanonicalizedAmzHeaders() {
        List<string> amzHeaders = new List<string>();
        foreach (string key in webRequest.Headers.AllKeys) {
          if (key.StartsWith(AmzHeaderPrefix)) {
            amzHeaders.Add(key);
          }
        }
        amzHeaders.Sort();
        StringBuilder sb = new StringBuilder();
        for (int i = 0, len = amzHeaders.Count; i < len; i++) {
          string key = webRequest.Headers.Get(amzHeaders[i]);
          // Each header becomes "name:value\n" with the value trimmed and line breaks turned into
          // spaces, e.g. "x-amz-acl:private\n".
          sb.Append(amzHeaders[i].ToLower()).Append(':');
          key = key.Trim();
          key = key.Replace("\r\n", " ");
          key = key.Replace("\r", " ");
          key = key.Replace("\n", " ");
          sb.Append(key).Append('\n');
        }
        return sb.ToString();
      }

      private string CanonicalizedResource() {
        // For bucket "photos" and path "/a/b.txt" this gives "/photos/a/b.txt", plus any "?comp="
        // query. A path-style path already holds the bucket.
        string resource = s3Item.VirtualHosted ? "/" + s3Item.BucketName : "";
        string path = s3Item.ObjectPath;
        if (!string.IsNullOrEmpty(path)) {
          if (!path.StartsWith("/")) {
            resource = resource + '/';
          }
          resource = resource + path;
        }
        return resource + s3Item.BuildQuery();
      }
      /// <summary>
      /// HMAC-SHA1 yields 20 bytes, so the Base64 signature is always 28 characters. Both the key
      /// and the signed text are encoded as UTF-8.
      /// </summary>
      private string GetAuthString(string valueToSign) {
        string authStr;
        KeyedHashAlgorithm hasher = new HMACSHA1(Encoding.UTF8.GetBytes(s3Item.SecretKey));
        using (hasher) {
          byte[] data = Encoding.UTF8.GetBytes(valueToSign);
          authStr = Convert.ToBase64String(hasher.ComputeHash(data));
        }
        return authStr;
      }
      /// <summary>
      /// Takes the text of the first "code" or "Code" element, then the following Message element's
      /// text. For example, this yields "(NoSuchKey) The specified key does not exist." When
      /// neither element is found, the message is "() ".
      /// </summary>
      private Exception GetError(WebResponse response) {
        string code = null;
        string message = null;
        using (Stream stream = response.GetResponseStream()) {
          using (XmlReader reader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }) {
            while (reader.Read()) {
              if (reader.NodeType == XmlNodeType.Element) {
                object name = reader.Name;
                if (name is string) {
                  if ((((string)name).Equals("code")) || (((string)name).Equals("Code"))) {
                    code = reader.ReadString();
                    if (reader.NodeType != XmlNodeType.Element) {
                      reader.ReadToFollowing("Message");
                    }
                    message = reader.ReadString();
                  }
                }
              }
            }
          }
        }
        Exception exception = new RSBException(ProtocolName + ":FileService", string.Format("({0}) {1}", code, message));
        return exception;
      }
    }
    /// <summary>
    /// The bucket is created through a clone, so the request addresses the bucket root rather than
    /// the object. A mode without 'r' returns a FileStreamAdapter for writing.
    /// </summary>
    public Stream Open(string uri, string mode, bool useIncludePath) {
      Validate(mode);
      var item = ParseUri(uri);
      Stream stream;
      if (mode.IndexOf(FormatChar) >= 0) {
        CreateUri(item.Clone());
      }
      if (mode.IndexOf(ReadModeChar) >= 0) {
        S3Request conn = new S3Request(item);
        stream = conn.GetObjectStream();
      } else {
        stream = new FileStreamAdapter(item);
      }
      
      return stream;
    }

    public Stream OpenWrite(string uri, string mode, bool useIncludePath) {
      // Appending 'w' means a mode that already holds 'r' fails in Validate.
      return this.Open(uri, mode + WriteModeChar, useIncludePath);
    }
    /// <summary>
    /// Copies in 4096-byte chunks, then deletes the source object.
    /// </summary>
    public void Move(string source, string target) {
      S3Connection sourceItem = ParseUri(source);      
      S3Connection targetItem = ParseUri(target);
      S3Request conn = new S3Request(sourceItem);
      Stream readStream = conn.GetObjectStream();
      using (readStream) {
        using (Stream writeStream = new FileStreamAdapter(targetItem)) {
          byte[] bytes = new byte[4096];
          int len;
          while ((len = readStream.Read(bytes, 0, bytes.Length)) > 0) {
            writeStream.Write(bytes, 0, len);
          }
        }
      }
      // The delete runs only after the write stream has been disposed. If reading or writing
      // throws, the source object stays in place.
      new S3Request(sourceItem).DeleteObject();
    }
      
    public void Delete(string uri) {
      S3Connection item = ParseUri(uri);
      S3Request conn = new S3Request(item);
      conn.DeleteObject();
    }
      
    public void CreateDir(string uri) {
      S3Connection item = ParseUri(uri);
      S3Request conn = new S3Request(item);
      conn.CreateBucket();
    }
      
    public string GetFileName(string uri) {
      Uri url = new Uri(uri);
      string key = Path.GetFileName(url.AbsolutePath);
      return key;
    }
      
    /// <summary>
    /// Reads Last-Modified from a HEAD response, converts it to local time and passes its ticks to
    /// UnixTime.ToUnixMillis. The using block disposes the response.
    /// </summary>
    public long GetLastModified(string uri) {
      S3Connection item = ParseUri(uri);
      S3Request conn = new S3Request(item);
      using (HttpWebResponse response = conn.GetHeadResponse()) {
        DateTime modified = response.LastModified;
        modified = modified.ToLocalTime();
        long timestamp = UnixTime.ToUnixMillis(modified.Ticks);
        return timestamp;
      }
    }

    /// <summary>
    /// Every exception is discarded, so an existing or uncreatable bucket does not stop Open; the
    /// request that follows reports any real error.
    /// </summary>
    private void CreateUri(S3Connection item) {
      try {
        S3Request conn = new S3Request(item);
        conn.CreateBucket();
      } catch (Exception) {
      }
    }
    private S3Connection ParseUri(string uri) {
      UriBuilder builder = new UriBuilder(uri);
      if (builder.Scheme.Equals(ProtocolName)) {
        builder.Scheme = Uri.UriSchemeHttp;
      }
      else if (builder.Scheme.Equals(SecureProtocolName)) {
        builder.Scheme = Uri.UriSchemeHttps;
      }
      S3Connection item = new S3Connection(builder.ToString());
      return item;
    }
    /// <summary>
    /// Validation happens before the URI is parsed, so a bad mode fails without any request being
    /// sent.
    /// </summary>
    private void Validate(string mode) {
      if (mode.IndexOf(ReadModeChar) >= 0 && mode.IndexOf(WriteModeChar) >= 0) {
        throw new RSBException(ProtocolName + ":FileService", "Opening a file in Read/Write mode is not supported");
      }
      if (mode.IndexOf(AppendModeChar) >= 0) {
        throw new RSBException(ProtocolName + ":FileService", "Append mode not supported at this time");
      }
    }

      /// <summary>
      /// Creates the instance through the type's public parameterless constructor.
      /// </summary>
      internal static object y<T0>(T0 type, int key1, int key2) where T0 : System.Type
      {
          return System.Activator.CreateInstance(type);
      }

      /// <summary>
      /// Creates the instance through the type's public parameterless constructor; Activator throws
      /// if the type has none.
      /// </summary>
      internal static object CreateInstance<T0>(T0 type, int key1, int key2) where T0 : System.Type
      {
          return System.Activator.CreateInstance(type);
      }
  }
}
