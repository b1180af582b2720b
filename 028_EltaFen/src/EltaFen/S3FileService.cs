/*
 * Maps s3 and s3s URIs onto signed HTTP and HTTPS requests against Amazon S3 buckets, to open,
 * move, delete and create objects and to read their last-modified time. Every public method except
 * GetFileName turns the name into an S3Location, which splits the bucket host, path, port and
 * credentials out of the URI, and then builds a new S3Request around it. S3Request sets the HTTP
 * verb and adds an x-amz-date header. It signs the request with an HMAC-SHA1 Authorization header
 * and turns error responses into RSBException. Every call site here creates a fresh S3Request for
 * each request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using MelmeTro;

namespace EltaFen
{
  internal sealed partial class S3FileService : RSBFileService
  {
    /// <summary>
    /// Mode letters checked by Open and ValidateOpenMode. A mode string may combine several of
    /// them, such as "rf".
    /// </summary>
    public const char ReadModeChar = 'r';
    public const char WriteModeChar = 'w';
    public const char AppendModeChar = '+';
    public const char FileModeChar = 'f';
    /// <summary>
    /// URI schemes that ToS3Location replaces with http and https.
    /// </summary>
    public const string ProviderPrefix = "s3";
    public const string SecureProviderPrefix = "s3s";

    /// <summary>
    /// The mode is validated first, so "rw" or any '+' throws before any network call. A mode
    /// containing 'r' returns the body of a signed GET. Every other mode, including an empty one,
    /// returns a ZipEntryStream on the location, the same type Move writes through.
    /// </summary>
    public Stream Open(string fileName, string mode, bool useCache)
    {
      ValidateOpenMode(mode);
      S3Location s3o = ToS3Location(fileName);

      // With 'f', a zero-length private object is first put at the bucket root. Any failure
      // there is swallowed so the open itself can continue.
      if (mode.IndexOf('f') >= 0)
      {
        CreateDirectoryIgnoringErrors(s3o.Clone());
      }

      if (mode.IndexOf('r') >= 0)
      {
        return (new S3Request(s3o)).GetStream();
      }
      else
        return new ZipEntryStream(s3o);
    }

    /// <summary>
    /// Appends 'w' to the mode, so passing "r" becomes "rw" and ValidateOpenMode rejects it.
    /// useCache is passed on, and Open does not read it.
    /// </summary>
    public Stream OpenWrite(string fileName, string mode, bool useCache)
    {
      return Open(fileName, mode + "w", useCache) as Stream;
    }

    public void Move(string src, string dst)
    {
      S3Location s3oSrc = ToS3Location(src);
      S3Location s3oDst = ToS3Location(dst);

      // A move is a copy of the bytes through this process in 4096-byte chunks. The source is
      // deleted after it.
      using (Stream input = new S3Request(s3oSrc).GetStream())
      {
        using (Stream output = new ZipEntryStream(s3oDst))
        {
          byte[] data = new byte[4096];
          int len;
          while((len = input.Read(data, 0, data.Length)) > 0)
            output.Write(data, 0, len);
        }
      }
      // This runs only after both using blocks end, so the destination stream is disposed before
      // the source is removed. An exception while copying skips the delete and leaves the source
      // in place.
      new S3Request(s3oSrc).DeleteObject();
    }

    public void Delete(string fileName)
    {
      S3Location s3o = ToS3Location(fileName);
      S3Request _request = new S3Request(s3o);
      _request.DeleteObject();
    }

    /// <summary>
    /// Puts a zero-length object at the path with x-amz-acl set to private. Errors reach the
    /// caller, unlike the 'f' path in Open.
    /// </summary>
    public void CreateDir(string fileName)
    {
      S3Location s3o = ToS3Location(fileName);
      S3Request _request = new S3Request(s3o);
      _request.CreatePublicObject();
    }

    /// <summary>
    /// Uses only the path part of the URI, so the bucket host, port and query, including the keys,
    /// are dropped before normalizing. A name that is not an absolute URI makes the Uri constructor
    /// throw.
    /// </summary>
    public string GetFileName(string path)
    {
      Uri uri = new Uri(path);
      return PathNormalizer.NormalizePath(uri.AbsolutePath, 124, 'a');
    }

    /// <summary>
    /// Sends a signed HEAD and reads its Last-Modified header. The using block disposes the
    /// response once the value has been converted.
    /// </summary>
    public long GetLastModified(string fileName)
    {
      S3Location s3o = ToS3Location(fileName);
      S3Request _request = new S3Request(s3o);
      using (HttpWebResponse resp = _request.GetHeadResponse())
      {
        DateTime lastModified = resp.LastModified;
        lastModified = ZipFileWriter.ConvertTime(ref lastModified, '\u027B', 585);
        return TickConverter.d(lastModified.Ticks);
      }
    }

    /// <summary>
    /// Used by Open for the 'f' mode. A failing PUT, including an error that Execute turns into
    /// RSBException, is discarded.
    /// </summary>
    private void CreateDirectoryIgnoringErrors(S3Location s3o)
    {
      try
      {
        S3Request _request = new S3Request(s3o);
    
        _request.CreatePublicObject();
      }
      catch (Exception e)
      {
      }
    }

    private S3Location ToS3Location(string name)
    {
      UriBuilder uriBuilder = new UriBuilder(name);
      if (uriBuilder.Scheme == ProviderPrefix)
      {
        uriBuilder.Scheme = Uri.UriSchemeHttp;
      }
      else if (uriBuilder.Scheme == SecureProviderPrefix)
      {
        uriBuilder.Scheme = Uri.UriSchemeHttps;
      }

      return new S3Location(uriBuilder.ToString());
    }

    /// <summary>
    /// Letters are found anywhere in the string, so "wr" is rejected like "rw" and "w+" throws for
    /// append. A mode with neither case passes.
    /// </summary>
    private void ValidateOpenMode(string mode)
    {
      if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0)
      {
        throw new RSBException("s3:FileService", "Opening a file in Read/Write mode is not supported");
      }

      if (mode.IndexOf('+') >= 0)
      {
        throw new RSBException("s3:FileService", "Append mode not supported at this time");
      }
    }

    internal sealed class S3Location
    {
      private const string HostSuffix = ".s3.amazonaws.com";

      /// <summary>
      /// Holds the whole URI host, for example "mybucket.s3.amazonaws.com", not only the bucket
      /// name.
      /// </summary>
      private string bucket;
      private string secretKey;
      private string accessKey;
      private string queryString;
      /// <summary>
      /// Here Name holds the container (bucket) name, Version the port, IsValid whether the address
      /// is host-style, and Issuer the content type.
      /// </summary>
      private CertificateCodec2.CertificateRecord properties;
      private string path = "";
      private string scheme;

      /// <summary>
      /// Order matters: ParsePath decides host-style from the host already stored in bucket.
      /// ParseQuery throws if either key is missing, so a location built from a URI always carries
      /// both keys.
      /// </summary>
      public S3Location(string rawName)
      {
        Uri uri = new Uri(rawName);

        bucket = uri.Host;
        properties.Version = uri.Port;
        scheme = uri.Scheme;

        ParsePath(uri.AbsolutePath);
        ParseQuery(uri);
      }

      /// <summary>
      /// Used only by Clone, which fills the fields itself.
      /// </summary>
      public S3Location() { }

      public string Container
      {
        get { return properties.Name; }
      }

      public bool HostStyle
      {
        get { return properties.IsValid; }
      }

      public string SecretKey
      {
        get { return secretKey; }
      }

      public string AccessKey
      {
        get { return accessKey; }
      }

      public string Path
      {
        get { return path; }
      }

      public string Query
      {
        get { return queryString; }
        set { queryString = value; }
      }

      public string ContentType
      {
        get { return properties.Issuer; }
      }

      /// <summary>
      /// Empty when no query is set, otherwise "?comp=" plus the value. For example, Query "acl"
      /// gives "?comp=acl". ToUri and BuildCanonicalResource both use it, so the URL sent and the
      /// string signed carry the same suffix.
      /// </summary>
      public string BuildQuery()
      {
        string qs = "";
        if (!String.IsNullOrEmpty(queryString))
        {
          qs = "?comp=" + Query;
        }

        return qs;
      }

      /// <summary>
      /// The copy points at the root of the same bucket and endpoint ("/", or "/bucket/" for a
      /// path-style address). The query and content type are not copied, so creating it sends no
      /// comp parameter.
      /// </summary>
      public S3Location Clone()
      {
        S3Location s3o = new S3Location();

        s3o.properties.Name = properties.Name;
        s3o.properties.Version = properties.Version;
        s3o.properties.IsValid = properties.IsValid;
        s3o.scheme = scheme;
        s3o.secretKey = secretKey;
        s3o.accessKey = AccessKey;
        s3o.bucket = bucket;
        s3o.path = properties.IsValid ? "/" : "/" + properties.Name + "/";

        return s3o;
      }

      /// <summary>
      /// Rebuilds the URL from the stored parts. The keys and content type parsed from the original
      /// query are left out, because the query here is only BuildQuery's comp part.
      /// </summary>
      public Uri ToUri()
      {
        UriBuilder uriBuilder = new UriBuilder();
        uriBuilder.Scheme = scheme;
        uriBuilder.Host = bucket;
        uriBuilder.Port = properties.Version;
        uriBuilder.Path = path;
        uriBuilder.Query = BuildQuery();

        return uriBuilder.Uri;
      }

      private void ParsePath(string path)
      {
        properties.IsValid = IsBucketHostStyle();
        this.path = path;
        if (!properties.IsValid)
        {
          if (path.StartsWith("/"))
          {
            path = path.Substring(1);
          }

          int i = path.IndexOf('/');
          if (i > 0)
          {
            properties.Name = path.Substring(0, i);
          }
        }
      }

      /// <summary>
      /// The suffix test ignores case. For "mybucket.s3.amazonaws.com" it also stores "mybucket" as
      /// the container before returning true.
      /// </summary>
      private bool IsBucketHostStyle()
      {
        if (bucket.EndsWith(HostSuffix, StringComparison.CurrentCultureIgnoreCase))
        {
          properties.Name = bucket.Substring(0, (bucket.Length - HostSuffix.Length));
          return true;
        }

        return false;
      }


      /// <summary>
      /// SharedKey and SecretKey both fill the secret key, and a later pair overwrites an earlier
      /// one. Pairs with other names are ignored.
      /// </summary>
      private void ParseQuery(Uri uri)
      {
        ArrayList keyValuePairs = NameValuePair.ParseLine(uri.Query, '&');
        foreach (NameValuePair kvp in keyValuePairs)
        {
          if (kvp.MatchesName("ContentType"))
          {
            properties.Issuer = kvp.GetValue();
          }
          else if (kvp.MatchesName("SharedKey") || kvp.MatchesName("SecretKey"))
          {
            secretKey = kvp.GetValue();
          }
          else if (kvp.MatchesName("AccessKey"))
          {
            accessKey = kvp.GetValue();
          }
        }

        if (String.IsNullOrEmpty(secretKey))
        {
          throw new RSBException("s3:FileService", "The AWS SecretKey is required on the query string");
        }

        if (String.IsNullOrEmpty(accessKey))
        {
          throw new RSBException("s3:FileService", "The AWS AccessKey is required on the query string");
        }

        if (!string.IsNullOrEmpty(secretKey))
        {
          // Any space in the secret key becomes '+', which puts back a '+' that query decoding
          // turned into a space before the key is used for signing.
          secretKey = secretKey.Replace(' ', '+');
        }
      }    
    }

    /// <summary>
    /// Wraps one HttpWebRequest created for the location's URI at construction. Each public method
    /// sets the verb, and Execute stores the response in responseHolder for the caller to read or
    /// close.
    /// </summary>
    private sealed class S3Request
    {
      public const string AuthorizationHeader = "Authorization";
      public const string AwsPrefix = "AWS";
      public const string AmzHeaderPrefix = "x-amz-";
      public const string AclHeader = "x-amz-acl";
      public const string DateHeader = "x-amz-date";

      private HttpWebRequest webRequest;
      private S3Location location;
      private AboutProvider.ResponseHolder responseHolder = new AboutProvider.ResponseHolder();

      public S3Request(S3Location s3o)
      {
        location = s3o;
        Initialize();
      }

      private void Initialize()
      {
        webRequest = (HttpWebRequest)WebRequest.Create(location.ToUri());
        // Timeout is in milliseconds, so the response may take up to 500 seconds.
        webRequest.Timeout = 500000;
      }

      /// <summary>
      /// Creates a GET request
      /// </summary>
      /// <returns>Stream for object data</returns>
      public Stream GetStream()
      {
        // The caller owns the returned body stream and must close it to release the connection.
        webRequest.Method = "GET";
        Execute();
        return responseHolder.L.GetResponseStream() as Stream;
      }

      /// <summary>
      /// Creates a HEAD request
      /// </summary>
      /// <returns>HttpWebResponse with header information</returns>
      public HttpWebResponse GetHeadResponse()
      {
        // The caller disposes the returned response, as GetLastModified does.
        webRequest.Method = "HEAD";
        Execute();
        return responseHolder.L as HttpWebResponse;
      }

      /// <summary>
      /// Creates a PUT request
      /// </summary>
      /// <returns>Stream for writing object data</returns>
      public Stream OpenWriteStream()
      {
        webRequest.Method = "PUT";

        if (!String.IsNullOrEmpty(location.ContentType))
        {
          webRequest.ContentType = location.ContentType;
        }

        return webRequest.GetRequestStream();
      }

      /// <summary>
      /// Creates a DELETE request
      /// </summary>
      public void DeleteObject()
      {
        webRequest.Method = "DELETE";
        Execute();
        responseHolder.L.Close();
      }

      /// <summary>
      /// Creates a PUT request with a private ACL
      /// </summary>
      public void CreatePublicObject()
      {
        webRequest.Method = "PUT";
        // The header name starts with x-amz-, so BuildCanonicalAmzHeaders includes it in the
        // signed string.
        webRequest.Headers.Add(AclHeader, "private");
        // An explicit zero length sends the PUT with no body, so GetResponse can be called without
        // opening the request stream.
        webRequest.ContentLength = 0;
        Execute();
        responseHolder.L.Close();
      }

      /// <summary>
      /// Gets a response for the last requests
      /// </summary>
      public void Execute()
      {
        // The date goes in x-amz-date rather than Date. It must be added before SignRequest so it
        // is among the signed headers, and the Date line of the string to sign stays empty.
        webRequest.Headers.Add(DateHeader, DateTime.UtcNow.ToString("R"));
        SignRequest();
        try
        {
          responseHolder.L = webRequest.GetResponse() as HttpWebResponse;
        }
        catch (WebException webException)
        {
          // With no response, such as after a timeout or name-resolution failure, the original
          // WebException is rethrown. Otherwise the XML error body becomes an RSBException.
          if (webException.Response == null)
            throw;
          throw BuildException(webException.Response);
        }
      }    

      /// <summary>
      /// Generates the Authrozation header
      /// </summary>
      private void SignRequest()
      {
        // Builds the AWS signature version 2 string: verb, empty Content-MD5, content type, empty
        // Date, the x-amz- headers, then the resource. Example: a DELETE of "/a.txt" in host-style
        // "mybucket" signs "DELETE\n\n\n\nx-amz-date:<date>\n/mybucket/a.txt". With no secret key,
        // no Authorization header is set.
        if (!String.IsNullOrEmpty(location.SecretKey))
        {
          StringBuilder auth = new StringBuilder();
          auth.Append(webRequest.Method).Append('\n')
              .Append('\n')
              .Append(webRequest.ContentType).Append('\n')
              .Append('\n')
              .Append(BuildCanonicalAmzHeaders())
              .Append(BuildCanonicalResource());

          webRequest.Headers[AuthorizationHeader] = AwsPrefix + " " + location.AccessKey + ":" +
            ComputeSignature(auth.ToString());
        }
      }

      /// <summary>
      /// Gets the Amazon headers for the canonicallized string
      /// </summary>
      /// <returns>String with Amazon headers</returns>
      private string BuildCanonicalAmzHeaders()
      {
        // Collects header names that start with lowercase "x-amz-", comparing case-sensitively,
        // and sorts them. Each is written as lowercased name, colon, value and newline.
        List<string> amazonHeaders = new List<string>();

        foreach (string key in webRequest.Headers)
        {
          if (key.StartsWith(AmzHeaderPrefix))
          {
            amazonHeaders.Add(key);
          }
        }

        amazonHeaders.Sort();

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < amazonHeaders.Count; i++)
        {
          string val = webRequest.Headers[amazonHeaders[i]];
          sb.Append(amazonHeaders[i].ToLower()).Append(':');

          // TrimStart with an empty array strips leading white space, and line breaks inside a
          // value are folded to single spaces.
          string x = val.TrimStart(new char[0]).Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
          sb.Append(x).Append('\n');
        }

        return sb.ToString();
      }

      /// <summary>
      /// Gets the canonicallized resource for Amazon auth
      /// </summary>
      /// <returns>Canonicallized resource</returns>
      private string BuildCanonicalResource()
      {
        // The resource starts with the bucket name. For a host such as "mybucket.s3.amazonaws.com"
        // that is "mybucket", taken from the host. A path-style path already holds the bucket as
        // its first segment, so nothing is put in front of it.
        string canonicalizedResource = location.HostStyle ? "/" + location.Container : "";

        // Path already comes from Uri.AbsolutePath, so it normally starts with "/".
        if (!String.IsNullOrEmpty(location.Path))
        {
          if (!location.Path.StartsWith("/"))
          {
            canonicalizedResource = canonicalizedResource + '/';
          }

          canonicalizedResource = canonicalizedResource + location.Path;
        }

        // The same "?comp=" suffix that ToUri puts on the URL.
        canonicalizedResource = canonicalizedResource + location.BuildQuery();
        return canonicalizedResource;
      }

      /// <summary>
      /// Generates the signature for the Authrozation header
      /// </summary>
      /// <param name="strToSign">String to be encoded</param>
      /// <returns>Signature as Base64</returns>
      private string ComputeSignature(string strToSign)
      {
        CachedFeedSource.DebugLog(strToSign, 515, 626);

        // HMAC-SHA1 keyed with the UTF-8 secret key over the UTF-8 string to sign. The Base64
        // result follows "AWS accessKey:" in the header.
        byte[] secret = Encoding.UTF8.GetBytes(location.SecretKey);
        using (HMACSHA1 signer = new HMACSHA1(secret))
        {
          byte[] toSign = Encoding.UTF8.GetBytes(strToSign);
          return Convert.ToBase64String(signer.ComputeHash(toSign));
        }
      }

      /// <summary>
      /// Constructs an exception from the body of a web response
      /// </summary>
      private Exception BuildException(WebResponse resp)
      {
       // Scans the XML error body for a "Code" or "code" element, reads its text, then moves to
       // the following Message sibling and reads that. DTDs are ignored and no resolver is set. If
       // no such element appears, both stay null and the message reads "() ".
       string code = null, message = null;
        using (Stream stream = resp.GetResponseStream())
        {
          using (XmlTextReader r = new XmlTextReader(stream))
          {
            r.DtdProcessing = DtdProcessing.Ignore;
            r.XmlResolver = null;
            while (r.Read())
            {
              if (r.NodeType == XmlNodeType.Element)
              {
                switch (r.Name)
                {
                  case "code":
                  case "Code":
                    code = r.ReadString();
                    if (r.NodeType != XmlNodeType.Element)
                      r.ReadToNextSibling("Message");
                    message = r.ReadString();
                    break;
                }
              }
            }
          }
        }

        return new RSBException("s3:FileService", String.Format("({0}) {1}", code, message));
      }
    }
  }
}
