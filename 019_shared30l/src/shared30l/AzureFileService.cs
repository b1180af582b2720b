/*
 * Provides a file service over Azure Blob storage: names using the mscs or mscss scheme are mapped
 * to http or https locations, and blobs are read, written, moved and deleted, and containers
 * created, through HTTP requests signed with the shared key from the name's query string.
 * AzureBlobLocation parses a name into host, port, account, path and query options.
 * AzureBlobRequest wraps one HttpWebRequest for one operation: it sets the verb and the date
 * header, signs, sends, and turns error responses into RSBException. Each operation builds its own
 * location and request objects, so calls share no state beyond the constants.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MelmeTro;

namespace shared30l
{
 sealed partial class AzureFileService : RSBFileService
  {
    /// <summary>
    /// Mode letters are matched anywhere in the mode string, so 'rf' means create the container
    /// first, then read.
    /// </summary>
    public const char ReadMode = 'r'; 
    public const char WriteMode = 'w'; 
    public const char AppendMode = '+'; 
    public const char CreateMode = 'f'; 

    /// <summary>
    /// Custom schemes that ToBlobLocation maps to http and https.
    /// </summary>
    public const string AzureScheme = "mscs";
    public const string AzureSecureScheme = "mscss";

    /// <summary>
    /// ValidateMode runs first, so read-write and append modes throw before any request is sent. A
    /// mode containing 'r' returns the GET response stream, and any other mode returns a
    /// ChunkedStream on the same location. bUseCache is not consulted.
    /// </summary>
    public Stream Open(string name, string mode, bool bUseCache) 
    {
      ValidateMode(mode);

      AzureBlobLocation uri = ToBlobLocation(name);
      Stream rs;

      if(mode.IndexOf(CreateMode) >= 0)
      {
        // Creates the parent container through CloneWithoutPath and ignores any failure from that
        // request.
        CreateDirQuietly(uri.CloneWithoutPath());
      }

      if(mode.IndexOf(ReadMode) >= 0)
      {
        AzureBlobRequest get = new AzureBlobRequest(uri);
        rs = get.OpenReadStream(); 
      }
      else
      {
        rs = new ChunkedStream(uri);
      }
      return rs;
    }

    /// <summary>
    /// Appends the write letter to the given mode, so a mode that already contains 'r' makes
    /// ValidateMode throw.
    /// </summary>
    public Stream OpenWrite(string name, string mode, bool bUseCache) 
    {
      Stream rs = Open(name, mode + WriteMode, bUseCache); 
      return rs;
    }

    /// <summary>
    /// Copies the blob to the destination in 4 KB chunks, then deletes the source.
    /// </summary>
    public void Move(string src, string dst) 
    {
      AzureBlobLocation rsURI = ToBlobLocation(src);
      AzureBlobLocation wsURI = ToBlobLocation(dst);
      AzureBlobRequest get = new AzureBlobRequest(rsURI);
      using(Stream rs = get.OpenReadStream())
      {
        using(Stream ws = new ChunkedStream(wsURI))
        {
          byte[] buf = new byte[4096];
          int len;
          while((len = rs.Read(buf, 0, buf.Length)) > 0)
            ws.Write(buf, 0, len);
        }
      }
      // Delete runs only after both using blocks have closed the streams, so a copy that throws
      // leaves the source in place.
      Delete(src);
    }

    public void Delete(string name) 
    {
      AzureBlobLocation uri = ToBlobLocation(name);
      AzureBlobRequest del = new AzureBlobRequest(uri);
      del.DeleteBlob();
    }

    public void CreateDir(string name) 
    {
      AzureBlobLocation uri = ToBlobLocation(name);
      AzureBlobRequest create = new AzureBlobRequest(uri);
      create.CreateContainer();
    }

    /// <summary>
    /// Only parses the name as a URI and extracts the file name; no request is made and the scheme
    /// is not mapped.
    /// </summary>
    public string GetFileName(string name) 
    {
      Uri uri = new Uri(name);
      string file = OperationEntry.ExtractFileName(RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(uri));
      return file;
    }

    public long GetLastModified(string name) 
    {
      AzureBlobLocation uri = ToBlobLocation(name);
      AzureBlobRequest request = new AzureBlobRequest(uri);
      // Sends a HEAD request; the finally block closes the response even if reading LastModified
      // throws.
      HttpWebResponse response = request.GetHeadResponse();
      DateTime dt;
      try {
        dt = response.LastModified;
      }
      finally {
        response.Close();
      }
      // The time is converted to local time before TimeConverter.FromTicks turns its ticks into
      // the returned long.
      dt = dt.ToLocalTime();
      long rc = TimeConverter.FromTicks(dt.Ticks);
      return rc;
    }

    /// <summary>
    /// Used before writes; every exception from the container request is swallowed.
    /// </summary>
    void CreateDirQuietly(AzureBlobLocation uri) 
    {
      try {
        AzureBlobRequest create = new AzureBlobRequest(uri);
        create.CreateContainer();
      }
      catch(Exception) {
      }
    }

    /// <summary>
    /// The scheme match ignores case, and a name with any other scheme keeps it. The rebuilt string
    /// is then parsed by AzureBlobLocation, which requires a SharedKey in the query.
    /// </summary>
    AzureBlobLocation ToBlobLocation(string name)
    {
      UriBuilder ub = new UriBuilder(name);

      if(string.Compare(ub.Scheme, AzureScheme, true) == 0)
      {
        ub.Scheme = Uri.UriSchemeHttp;
      }
      else if(string.Compare(ub.Scheme, AzureSecureScheme, true) == 0)
      {
        ub.Scheme = Uri.UriSchemeHttps;
      }
      AzureBlobLocation rc = new AzureBlobLocation(ub.ToString());
      return rc;
    }

    /// <summary>
    /// Rejects a mode containing both 'r' and 'w', and any mode containing '+'; every other
    /// combination of letters passes.
    /// </summary>
    void ValidateMode(string mode)
    {
      if((mode.IndexOf(ReadMode) >= 0) && (mode.IndexOf(WriteMode) >= 0))
      {
        throw new RSBException(AzureScheme + ":FileService", "Opening a file in Read/Write mode is not supported.");
      }
      if(mode.IndexOf(AppendMode) >= 0)
      {
        throw new RSBException(AzureScheme + ":FileService", "Append mode is not supported at this time.");
      }
    }

    /// <summary>
    /// Holds the parts of one blob address needed both to build the request URI and to sign the
    /// request.
    /// </summary>
    internal sealed class AzureBlobLocation
    {
      private const string StorageHostSuffix = @".core.windows.net";
                                      
      private string storageHost;
      private int port;

      private string accountName;
      private string sharedKey;
      private string componentValue;
      private string contentTypeValue;
      private bool usesPathStyle;

      private string blobPath = "";

      /// <summary>
      /// Reads the host and port, then the account and path, then the query options; the last step
      /// throws when no SharedKey is given, so every location built from a string carries a key.
      /// </summary>
      public AzureBlobLocation(string uri)
      {
        this.blobPath="";
        Uri u = new Uri(uri);
        storageHost = u.Host;
        port = u.Port;

        ParseAccountName(RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(u));
        ParseQueryOptions(u);

      }

      /// <summary>
      /// Empty instance that CloneWithoutPath fills field by field.
      /// </summary>
      public AzureBlobLocation()
      {
      }

      public string AccountName
      {
        get
        {
          {
            return accountName;
          }
        }
      }

      public string SharedKey
      {
        get
        {
          {
            return sharedKey;
          }
        }
      }

      public string BlobPath
      {
        get
        {
          {
            return this.blobPath;
          }
        }
      }

      /// <summary>
      /// Feeds the comp query parameter, which goes into both the request URI and the canonicalized
      /// resource.
      /// </summary>
      public string Component
      {
        get
        {
          {
            return componentValue;
          }
        }
        set
        {
          componentValue = value;
        }
      }

      public string ContentType
      {
        get
        {
          {
            return contentTypeValue;
          }
        }
      }

      /// <summary>
      /// Example: a Component of 'list' gives '?comp=list'; a null or empty one gives an empty
      /// string.
      /// </summary>
      public string GetQueryString()
      {
        string rc;
        if(!String.IsNullOrEmpty(this.componentValue))
        {
          rc = "?comp=" + this.Component;
        }
        else
        {
          rc = "";
        }
        return rc;
      }

      /// <summary>
      /// Copies host, port, account and key, but not Component, ContentType or usesPathStyle, and
      /// cuts the path at its last slash: '/cont/dir/file' becomes '/cont/dir', while '/cont',
      /// whose only slash is at index 0, becomes empty.
      /// </summary>
      public AzureBlobLocation CloneWithoutPath()
      {
        AzureBlobLocation rc = new AzureBlobLocation();
        rc.accountName = this.accountName;
        rc.port = port;
        rc.sharedKey = this.sharedKey;
        rc.storageHost = this.storageHost;
        int sl = this.blobPath.LastIndexOf('/');
        if(sl > 0)
          rc.blobPath = this.blobPath.Substring(0, sl);
        else
          rc.blobPath = "";
        return rc;
      }


      /// <summary>
      /// Built from host, port, path and the comp query only; the SharedKey and ContentType options
      /// are not carried in the request URI.
      /// </summary>
      public Uri ToUri()
      {
        UriBuilder ub = new UriBuilder();
        ub.Host = storageHost;
        ub.Port = port;
        ub.Path = blobPath;
        ub.Query = GetQueryString();
        Uri u = ub.Uri;

        return u;
      }

      /// <summary>
      /// The full path is kept as blobPath in both cases. When the host does not yield the account,
      /// it is taken from the first path segment, so '/acct/cont/blob' gives 'acct'. A path with no
      /// second slash leaves accountName unset.
      /// </summary>
      void ParseAccountName(string path)
      {
        usesPathStyle = TryParseStorageHost();
        blobPath = path;

        if(!usesPathStyle)
        {
          if(path.StartsWith("/"))
          {
            path = path.Substring(1);
          }

          int sep = path.IndexOf('/');
          if(sep > 0)
          {
            accountName = path.Substring(0, sep);
          }
        }
      }

      /// <summary>
      /// Succeeds only for a host that ends in .core.windows.net, ignoring case, and has a dot
      /// before that suffix; the account is the first label, so 'acct.blob.core.windows.net' gives
      /// 'acct'. For 'blob.core.windows.net', no dot is left once the suffix is removed, so it
      /// returns false.
      /// </summary>
      bool TryParseStorageHost()
      {
        if(storageHost.EndsWith(StorageHostSuffix, StringComparison.CurrentCultureIgnoreCase))
        {
          string sub = storageHost.Substring(0, storageHost.Length - StorageHostSuffix.Length);
          int pos = sub.IndexOf('.');
          if(pos > 0)
          {
            accountName = sub.Substring(0, pos);
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Option names are matched through MatchesName, and a later duplicate replaces an earlier
      /// value.
      /// </summary>
      void ParseQueryOptions(Uri u)
      {
        StringList nv = NameValuePair2.Parse(u.Query.TrimStart('?'), '&');
        
        foreach(NameValuePair2 q in nv)
        {
          if(q.MatchesName("ContentType"))
          {
            this.contentTypeValue = q.GetValue();
          }
          else if(q.MatchesName("SharedKey"))
          {
            this.sharedKey = q.GetValue();
          }
        }

        if(!String.IsNullOrEmpty(this.sharedKey))
        {
          // A '+' in the Base64 key can come through query-string decoding as a space; restoring
          // it lets Convert.FromBase64String in ComputeSignature read the key.
          this.sharedKey = this.sharedKey.Replace(' ', '+');
        }
        else
        {
          throw new RSBException(AzureScheme + ":FileService", "The Azure SharedKey is required on the query string");
        }
      }
    }

    /// <summary>
    /// Each instance wraps a single HttpWebRequest, and in the shown code each instance is created
    /// for one call.
    /// </summary>
    private sealed class AzureBlobRequest
    {
      //## Azure specifics
      public const string AuthorizationHeader = "Authorization";
      public const string SharedKeyScheme = "SharedKey";
      public const string MsHeaderPrefix = "x-ms-";
      public const string PublicAccessHeader = "x-ms-prop-publicaccess";
      public const string DateHeader = "x-ms-date";

      private HttpWebRequest request;
      private HttpWebResponse response;

      private AzureBlobLocation location;

      public AzureBlobRequest(AzureBlobLocation u)
      {
        this.location = u;
        CreateRequest();
      }

      private void CreateRequest()
      {
        this.request = (HttpWebRequest)WebRequest.Create(location.ToUri());
        // The timeout is in milliseconds, so 500,000 is 500 seconds.
        request.Timeout = 500000;
      }

      /// <summary>
      /// The caller owns the returned stream; the response is not closed here.
      /// </summary>
      public Stream OpenReadStream()
      {
        this.request.Method = "GET";

        this.Send();

        Stream rs = response.GetResponseStream();
        return rs;
      }

      /// <summary>
      /// Sets the verb and, when one is given, the content type, then returns the request body
      /// stream without calling Send.
      /// </summary>
      public Stream OpenWriteStream()
      {
        this.request.Method = "PUT";
        Stream rs;
        if(!String.IsNullOrEmpty(location.ContentType))
        {
          request.ContentType = location.ContentType;
        }

        rs = request.GetRequestStream();
        return rs;
      }

      /// <summary>
      /// The caller must close the returned response, as GetLastModified does.
      /// </summary>
      public HttpWebResponse GetHeadResponse()
      {
        this.request.Method = "HEAD";
        this.Send();

        return response;
      }


      public void DeleteBlob()
      {
        this.request.Method = "DELETE";

        this.Send();
        this.response.Close();
      }

      public void CreateContainer()
      {
        this.request.Method = "PUT";

        // New containers are made with public access off.
        this.request.Headers[PublicAccessHeader] = "false";
        // Declares an empty body, so GetResponse can be called without first writing to a request
        // stream.
        this.request.ContentLength = 0L;

        this.Send();
        this.response.Close();
      }

      /// <summary>
      /// The date header is set before signing because every x-ms-* header is part of the string to
      /// sign. A WebException that carries an error response is replaced by an RSBException built
      /// from its body; one without a response, such as a connection failure, is rethrown
      /// unchanged.
      /// </summary>
      public void Send()
      {
        this.request.Headers[DateHeader] = DateTime.UtcNow.ToString("R");
        this.SignRequest();
        try {
          this.response = (HttpWebResponse)request.GetResponse();
        }
        catch(WebException we) {
          if(we.Response == null)
            throw;
          throw this.ToServiceException(we.Response);
        }
      }

      /// <summary>
      /// The string to sign is the verb, an empty line, the content type (nothing when it is null),
      /// an empty line, the canonicalized x-ms-* headers and the canonicalized resource. The
      /// Authorization header then reads 'SharedKey account:signature'. With no SharedKey the
      /// request is sent unsigned.
      /// </summary>
      private void SignRequest()
      {
        StringBuilder buf;
        if(!String.IsNullOrEmpty(location.SharedKey))
        {
          buf = new StringBuilder();
          buf.Append(request.Method).Append('\n').Append('\n');
          buf.Append(request.ContentType).Append('\n').Append('\n');

          buf.Append(BuildCanonicalizedHeaders()).Append(BuildCanonicalizedResource()); 

          this.request.Headers[AuthorizationHeader] = SharedKeyScheme + " " + location.AccountName + ":"+ ComputeSignature(buf.ToString());
        }
      }

      /// <summary>
      /// Picks header names that start with the lowercase x-ms- prefix, compared case-sensitively,
      /// sorts them, and writes each as a lowercased name, a colon, and the value trimmed with its
      /// line breaks replaced by spaces, ending with a newline. For example, x-ms-date and
      /// x-ms-prop-publicaccess give two lines, the second being 'x-ms-prop-publicaccess:false'.
      /// </summary>
      string BuildCanonicalizedHeaders()
      {
        List<string> sh = new List<string>();
        foreach(string name in this.request.Headers.Keys)
          if(name.StartsWith(MsHeaderPrefix))
            sh.Add(name);

        sh.Sort();

        StringBuilder sb = new StringBuilder();
        for(int i = 0; i < sh.Count; i++)
        {
          string val = this.request.Headers[sh[i]];
          sb.Append(sh[i].ToLower()).Append(':');

          val = val.Trim();
          val = val.Replace("\r\n", " ");
          val = val.Replace("\r", " ");
          val = val.Replace("\n"," ");
          sb.Append(val).Append('\n');
        }

        return sb.ToString();
      }

      /// <summary>
      /// Example: account 'acct' with path '/cont/file' gives '/acct/cont/file'; a path of
      /// 'cont/file' gets the slash added between the two; a set Component appends '?comp=' and its
      /// value.
      /// </summary>
      string BuildCanonicalizedResource()
      {
        string path = "/" + location.AccountName;
        string blob = location.BlobPath;
        if(!String.IsNullOrEmpty(blob))
        {
          if(!blob.StartsWith("/"))
          {
            path = path + '/';
          }
          path += blob;
        }
        return path + location.GetQueryString();
      }

      /// <summary>
      /// Computes HMAC-SHA256 over the UTF-8 bytes of the string, keyed with the Base64-decoded
      /// shared key, and returns the hash as Base64; a key that is not valid Base64 makes
      /// FromBase64String throw.
      /// </summary>
      string ComputeSignature(string value)
      {
        byte[] k = Convert.FromBase64String(location.SharedKey);
        HMACSHA256 mac = new HMACSHA256(k);
        try {
          byte[] bv = Encoding.UTF8.GetBytes(value);
          byte[] b = mac.ComputeHash(bv);
          return Convert.ToBase64String(b);
        }
        finally
        {
          if (mac != null) ((IDisposable)mac).Dispose ();
        }
      }

      /// <summary>
      /// Scans the error body for an element named Code or code and reads its text; if the reader
      /// is then not on an element, it moves to a sibling Message, then reads the message text.
      /// DTDs are ignored and no resolver is set. Either value stays null when it is absent, and
      /// the stream is closed in the finally block.
      /// </summary>
      private Exception ToServiceException(WebResponse response)
      {
        string code = null, message = null;
        Stream rs = response.GetResponseStream();
        try {
          XmlTextReader textReader = new XmlTextReader (rs);
          textReader.DtdProcessing = DtdProcessing.Ignore;
          textReader.XmlResolver = null;
          using (XmlReader reader = textReader) {
            while (reader.Read())
            {
              if (reader.NodeType == XmlNodeType.Element)
              {
                switch (reader.LocalName)
                {
                  case "Code":
                  case "code":
                    code = reader.ReadString();
                    if(reader.NodeType != XmlNodeType.Element)
                    {
                      reader.ReadToNextSibling("Message");
                    }
                    message = reader.ReadString();
                    break;
                }
              }
            }

          }

        } finally
        {
          if(rs != null)rs.Close();
        }
        return new RSBException ("rd:FileService", String.Format("({0}) {1}", code, message));
      }
    }
  }
}
