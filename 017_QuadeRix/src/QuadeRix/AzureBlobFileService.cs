/*
 * Maps file-service calls onto Azure Blob REST requests. Paths with the mscs or mscss scheme are
 * rewritten to http or https and parsed into a BlobLocation, which holds the host, port, account
 * name, blob path, SharedKey and optional content type. Each operation then builds a BlobRequest,
 * which creates one HttpWebRequest, sets its verb, stamps the x-ms-date header, signs the request
 * with HMAC-SHA256 over a canonical string, and sends it. Error responses are read as XML and
 * turned into an RSBException that carries the service's code and message.
 */
using System;
using System.Net;
using System.Xml;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;


using MelmeTro;


namespace QuadeRix
{
    internal sealed partial class AzureBlobFileService : MelmeTro.RSBFileService
    {
        public const char ReadModeChar = 'r';
        public const char WriteModeChar = 'w';
        public const char AppendModeChar = '+';
        public const char FileModeChar = 'f';
        /// <summary>
        /// Scheme names that ResolveBlobLocation maps to plain http (mscs) and https (mscss); the
        /// match ignores case.
        /// </summary>
        public const string ProviderPrefix = "mscs";
        public const string SecureProviderPrefix = "mscss";

        /// <summary>
        /// Mode letters are tested independently of each other: 'f' first tries to create the
        /// parent container, then 'r' returns the GET response stream, and any other mode returns a
        /// ReadStreamAdapter over the location. ValidateOpenMode runs first, so "rw" and any mode
        /// with '+' throw before any request is made.
        /// </summary>
        public Stream Open(string path, string mode, bool flag)
        {
            ValidateOpenMode(mode);
            AzureBlobFileService.BlobLocation location = ResolveBlobLocation(path);
            if ((mode.IndexOf(FileModeChar)) >= 0)
            {
                // Clone drops the last path segment, so for "/c/b" the PUT goes to "/c", the
                // container that holds the blob.
                EnsureContainerExists(location.Clone());
            }
            if ((mode.IndexOf(ReadModeChar)) >= 0)
            {
                AzureBlobFileService.BlobRequest request = new AzureBlobFileService.BlobRequest(location);
                return request.OpenRead();
            }
            AzureBlobFileService.ReadStreamAdapter stream = new AzureBlobFileService.ReadStreamAdapter(location);
            return stream;
        }
        public Stream OpenWrite(string path, string mode, bool flag)
        {
            // Adding 'w' means a mode that already holds 'r', such as "r", becomes "rw" and is
            // rejected by ValidateOpenMode.
            return Open(path, (mode + WriteModeChar), flag);
        }
        /// <summary>
        /// Copies the source to the target by streaming 4 KB at a time, then deletes the source
        /// blob.
        /// </summary>
        public void Move(string source, string target)
        {
            AzureBlobFileService.BlobLocation sourceLocation = ResolveBlobLocation(source);
            AzureBlobFileService.BlobLocation targetLocation = ResolveBlobLocation(target);
            AzureBlobFileService.BlobRequest request = new AzureBlobFileService.BlobRequest(sourceLocation);
            using (Stream input = request.OpenRead())
            {
                using (Stream output = new AzureBlobFileService.ReadStreamAdapter(targetLocation))
                {
                    byte[] buffer = new byte[4096];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                }
            }
            // Runs only after both streams have closed without error; if the copy throws, the
            // source blob is left in place.
            Delete(source);
        }
        public void Delete(string path)
        {
            AzureBlobFileService.BlobLocation location = ResolveBlobLocation(path);
            AzureBlobFileService.BlobRequest request = new AzureBlobFileService.BlobRequest(location);
            // Sends a signed DELETE for the blob and closes the response; a failure status
            // surfaces as the RSBException built by ParseError.
            request.DeleteBlob();
        }
        public void CreateDir(string path)
        {
            AzureBlobFileService.BlobLocation location = ResolveBlobLocation(path);
            AzureBlobFileService.BlobRequest request = new AzureBlobFileService.BlobRequest(location);
            // Sends a signed PUT to the full resolved path with public access set to "false";
            // unlike Open, the path is not trimmed first.
            request.CreateContainer();
        }
        public string GetFileName(string path)
        {
            return Path.GetFileName(new Uri(path).AbsolutePath);
        }
        public long GetLastModified(string path)
        {
            // Issues a HEAD request; the using block closes the response after the timestamp has
            // been read.
            AzureBlobFileService.BlobLocation location = ResolveBlobLocation(path);
            AzureBlobFileService.BlobRequest request = new AzureBlobFileService.BlobRequest(location);
            using (HttpWebResponse response = request.GetProperties())
            {
                // The Last-Modified header is moved to local time before its ticks are handed to
                // UnixTime.ToUnixMillis.
                return UnixTime.ToUnixMillis(response.LastModified.ToLocalTime().Ticks);
            }
        }
        private void EnsureContainerExists(AzureBlobFileService.BlobLocation location)
        {
            // Any failure of the container PUT is swallowed, so Open goes on to read or write even
            // when the PUT is rejected.
            try
            {
                AzureBlobFileService.BlobRequest request = new AzureBlobFileService.BlobRequest(location);
                request.CreateContainer();
            }
            catch (Exception)
            {
            }
        }
        private AzureBlobFileService.BlobLocation ResolveBlobLocation(string path)
        {
            // Only the scheme changes; host, port, path and query, including the SharedKey
            // parameter, are carried over unchanged into the BlobLocation.
            UriBuilder builder = new UriBuilder(path);
            if (string.Compare(builder.Scheme.ToLower(), ProviderPrefix) == 0)
            {
                builder.Scheme = Uri.UriSchemeHttp;
            }
            else if (string.Compare(builder.Scheme.ToLower(), SecureProviderPrefix) == 0)
            {
                builder.Scheme = Uri.UriSchemeHttps;
            }
            AzureBlobFileService.BlobLocation location = new AzureBlobFileService.BlobLocation(builder.ToString());
            return location;
        }
        private void ValidateOpenMode(string mode)
        {
            // Each letter is looked for anywhere in the mode string, so its order and any other
            // characters do not matter.
            if ((mode.IndexOf(ReadModeChar)) >= 0 && (mode.IndexOf(WriteModeChar)) >= 0)
            {
                throw new RSBException("mscs:FileService", "Opening a file in Read/Write mode is not supported.");
            }
            if ((mode.IndexOf(AppendModeChar)) >= 0)
            {
                throw new RSBException("mscs:FileService", "Append mode is not supported at this time.");
            }
        }
        /// <summary>
        /// Parsed form of a blob address. properties holds the host in First, the account name in
        /// Second, the comp value in Third and the content type in Fourth.
        /// </summary>
        internal sealed class BlobLocation
        {
            private const string AzureDomainSuffix = ".core.windows.net";
            private int Port;
            private string signature;
            private bool UsesAzureHost;
            private SubtractOperator.NameParts properties = new SubtractOperator.NameParts();
            private string blobPath = "";

            /// <summary>
            /// Order matters: the host must be in properties before ParsePath, because the account
            /// name may be taken from it. LoadConnectionProperties throws when no SharedKey is
            /// present.
            /// </summary>
            public BlobLocation(string address)
            {
                Uri uri = new Uri(address);
                properties.First = uri.Host;
                Port = uri.Port;
                ParsePath(uri.AbsolutePath);
                LoadConnectionProperties(uri);
            }
            /// <summary>
            /// Empty instance, filled field by field by Clone.
            /// </summary>
            public BlobLocation()
            {
            }
            public string AccountName
            {
                get
                {
                    return properties.Second;
                }
            }
            public string Signature
            {
                get
                {
                    return signature;
                }
            }
            public string BlobPath
            {
                get
                {
                    return blobPath;
                }
            }
            public string Component
            {
                get
                {
                    return properties.Third;
                }
                set
                {
                    properties.Third = value;
                }
            }
            public string ContentType
            {
                get
                {
                    return properties.Fourth;
                }
            }
            /// <summary>
            /// Produces "?comp=x" when Component is "x", and an empty string otherwise; ToUri and
            /// the canonical resource both use it, so the signed string and the sent URI agree.
            /// </summary>
            public string BuildQuery()
            {
                if (!string.IsNullOrEmpty(properties.Third))
                {
                    return "?comp=" + Component;
                }
                return "";
            }
            /// <summary>
            /// Copies host, port, account and key, but not content type or comp. The blob path is
            /// cut at its last '/' when that slash is past index 0: "/c/b" becomes "/c", while "/c"
            /// or "c" becomes "".
            /// </summary>
            public AzureBlobFileService.BlobLocation Clone()
            {
                AzureBlobFileService.BlobLocation copy = new AzureBlobFileService.BlobLocation();
                copy.properties.Second = properties.Second;
                copy.Port = Port;
                copy.signature = signature;
                copy.properties.First = properties.First;
                int index = blobPath.LastIndexOf('/');
                if (index > 0)
                {
                    copy.blobPath = blobPath.Substring(0, index);
                }
                else
                {
                    copy.blobPath = "";
                }
                return copy;
            }
            /// <summary>
            /// Builds the request URI from host, port, blob path and comp query; the SharedKey and
            /// ContentType query parameters are not carried over.
            /// </summary>
            public Uri ToUri()
            {
                UriBuilder builder = new UriBuilder();
                builder.Host = properties.First;
                builder.Port = Port;
                builder.Path = blobPath;
                builder.Query = BuildQuery();
                return builder.Uri;
            }
            /// <summary>
            /// blobPath always keeps the full absolute path. The account name comes from the host
            /// when it is an Azure host, otherwise from the first path segment: "/acct/c/b" gives
            /// "acct", while "/acct" with no second slash leaves it unset.
            /// </summary>
            private void ParsePath(string path)
            {
                UsesAzureHost = CheckAzureHost();
                blobPath = path;
                if (!UsesAzureHost)
                {
                    if (path.StartsWith("/"))
                    {
                        path = path.Substring(1);
                    }
                    int index = path.IndexOf('/');
                    if (index > 0)
                    {
                        properties.Second = path.Substring(0, index);
                    }
                }
            }
            /// <summary>
            /// For "acct.blob.core.windows.net" the prefix is "acct.blob" and the account is
            /// "acct". A host that is exactly the suffix, or whose prefix has no dot past index 0,
            /// returns false and leaves the account to ParsePath.
            /// </summary>
            private bool CheckAzureHost()
            {
                if (properties.First.EndsWith(AzureDomainSuffix, StringComparison.CurrentCultureIgnoreCase))
                {
                    string prefix = properties.First.Substring(0, properties.First.Length - AzureDomainSuffix.Length);
                    int index = prefix.IndexOf('.');
                    if (index > 0)
                    {
                        properties.Second = prefix.Substring(0, index);
                        return true;
                    }
                }
                return false;
            }
            private void LoadConnectionProperties(Uri uri)
            {
                // Reads the query without its leading '?', split on '&'; only ContentType and
                // SharedKey are used, and a repeated name keeps its last value.
                IEnumerator enumerator = ParamEntry.ParseParams(uri.Query.TrimStart('?'), '&').GetEnumerator();
                while (((IEnumerator)enumerator).MoveNext())
                {
                    ParamEntry pair = (ParamEntry)enumerator.Current;
                    if (pair.MatchesName("ContentType"))
                    {
                        properties.Fourth = pair.GetValue();
                    }
                    else if (pair.MatchesName("SharedKey"))
                    {
                        signature = pair.GetValue();
                    }
                }
                // A missing or empty SharedKey stops construction, since every request is signed
                // with it.
                if (string.IsNullOrEmpty(signature))
                {
                    throw new RSBException("mscs:FileService", "The Azure SharedKey is required on the query string");
                }
                // The key is base64, and a '+' in it can arrive as a space after query decoding;
                // putting '+' back keeps Convert.FromBase64String in ComputeSignature from failing
                // or yielding another key.
                signature = signature.Replace(' ', '+');
            }
        }
        /// <summary>
        /// Wraps a single HttpWebRequest made in the constructor, so each instance serves one
        /// operation; callers create a new BlobRequest for every call.
        /// </summary>
        private sealed class BlobRequest
        {
            public const string AuthorizationHeader = "Authorization";
            public const string SharedKeyScheme = "SharedKey";
            public const string MsHeaderPrefix = "x-ms-";
            public const string PublicAccessHeader = "x-ms-prop-publicaccess";
            public const string DateHeader = "x-ms-date";

            private HttpWebResponse response;
            private AzureBlobFileService.BlobLocation location;
            /// <summary>
            /// state only carries the HttpWebRequest, through its WebRequest property.
            /// </summary>
            private MelmeTro.OpenpgpportOps.ListPGPKey.ListClosure state = new MelmeTro.OpenpgpportOps.ListPGPKey.ListClosure();
            public BlobRequest(AzureBlobFileService.BlobLocation location)
            {
                this.location = location;
                InitializeRequest();
            }
            private void InitializeRequest()
            {
                state.WebRequest = (HttpWebRequest)WebRequest.Create(location.ToUri());
                // Timeout is in milliseconds, so 500000 allows about 8.3 minutes for the response.
                state.WebRequest.Timeout = 500000;
            }
            public Stream OpenRead()
            {
                state.WebRequest.Method = "GET";
                SendRequest();
                // The caller owns the returned stream and must dispose of it to release the
                // connection.
                return response.GetResponseStream();
            }
            /// <summary>
            /// Sets PUT and the location's content type, if any, and hands back the request body
            /// stream.
            /// </summary>
            public Stream OpenWrite2()
            {
                state.WebRequest.Method = "PUT";
                if (!string.IsNullOrEmpty(location.ContentType))
                {
                    state.WebRequest.ContentType = location.ContentType;
                }
                return (Stream)state.WebRequest.GetRequestStream();
            }
            public HttpWebResponse GetProperties()
            {
                state.WebRequest.Method = WebRequestMethods.Http.Head;
                SendRequest();
                // The caller owns the response and must dispose of it, as GetLastModified does
                // with using.
                return response;
            }
            public void DeleteBlob()
            {
                state.WebRequest.Method = "DELETE";
                SendRequest();
                response.Close();
            }
            public void CreateContainer()
            {
                state.WebRequest.Method = WebRequestMethods.Http.Put;
                // Set before SendRequest, so this x-ms- header becomes part of the signed
                // canonical headers.
                state.WebRequest.Headers.Set(AzureBlobFileService.BlobRequest.PublicAccessHeader, "false");
                state.WebRequest.ContentLength = 0L;
                SendRequest();
                response.Close();
            }
            public void SendRequest()
            {
                // The date must be set before SignRequest, since it is one of the x-ms- headers
                // that are signed; format "R" gives the RFC 1123 form in GMT.
                state.WebRequest.Headers.Set(AzureBlobFileService.BlobRequest.DateHeader, DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture));
                SignRequest();
                try
                {
                    response = (HttpWebResponse)state.WebRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    // With no HTTP response, as on a timeout or a DNS failure, the original
                    // WebException is rethrown; otherwise the XML error body is turned into an
                    // RSBException.
                    if (ex.Response == null)
                    {
                        throw;
                    }
                    throw ParseError(ex.Response);
                }
            }
            private void SignRequest()
            {
                if (!string.IsNullOrEmpty(location.Signature))
                {
                    StringBuilder builder = new StringBuilder();
                    // String to sign: method, an empty field, content type, another empty field,
                    // then the canonical headers and resource, each field ended by '\n'. For a
                    // DELETE this starts "DELETE\n\n\n\n".
                    builder.Append(state.WebRequest.Method).Append('\n').Append('\n');
                    builder.Append(state.WebRequest.ContentType).Append('\n').Append('\n').Append(BuildCanonicalizedHeaders()).Append(BuildCanonicalizedResource());
                    state.WebRequest.Headers[AzureBlobFileService.BlobRequest.AuthorizationHeader] = ("SharedKey " + location.AccountName + ":" + ComputeSignature(builder.ToString()));
                }
            }
            /// <summary>
            /// Keeps headers whose names start with "x-ms-", sorts them, and writes each as
            /// "lowercased-name:value\n", for example
            /// "x-ms-date:...\nx-ms-prop-publicaccess:false\n".
            /// </summary>
            private string BuildCanonicalizedHeaders()
            {
                List<string> names = new List<string>();
                IEnumerator enumerator = state.WebRequest.Headers.AllKeys.GetEnumerator();
                while (((IEnumerator)enumerator).MoveNext())
                {
                    string name = (string)enumerator.Current;
                    if (name.StartsWith(MsHeaderPrefix))
                    {
                        names.Add(name);
                    }
                }
                names.Sort();
                StringBuilder builder = new StringBuilder();
                for (int index = 0; (index < names.Count); index++)
                {
                    string value = state.WebRequest.Headers[names[index]];
                    builder.Append(names[index].ToLower()).Append(':');
                    // An empty char array makes Trim remove whitespace; line breaks inside the
                    // value become single spaces so each header stays on one line.
                    value = value.Trim(new char[0]).Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                    builder.Append(value).Append('\n');
                }
                string result = builder.ToString();
                return result;
            }
            /// <summary>
            /// Gives "/account" plus the blob path, adding a '/' when the path lacks one, plus any
            /// comp query. For host "acct.blob.core.windows.net" and path "/c/b" the result is
            /// "/acct/c/b".
            /// </summary>
            private string BuildCanonicalizedResource()
            {
                string resource = ("/" + location.AccountName);
                string path = location.BlobPath;
                if (!string.IsNullOrEmpty(path))
                {
                    if (!path.StartsWith("/"))
                    {
                        resource = resource + '/';
                    }
                    resource = resource + path;
                }
                resource = resource + location.BuildQuery();
                return resource;
            }
            private string ComputeSignature(string text)
            {
                // The SharedKey is the base64 account key; the HMAC-SHA256 of the UTF-8 string to
                // sign is returned in base64 for the Authorization header.
                byte[] key = Convert.FromBase64String(location.Signature);
                using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(key))
                {
                    string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
                    return signature;
                }
            }
            /// <summary>
            /// Scans the XML error body for a "code" or "Code" element and reads its text, then the
            /// text of the "Message" element that follows it.
            /// </summary>
            private Exception ParseError(WebResponse errorResponse)
            {
                string code = null;
                string message = null;
                using (Stream stream = errorResponse.GetResponseStream())
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        reader.DtdProcessing = DtdProcessing.Ignore;
                        reader.XmlResolver = null;
                        while ((reader.Read()))
                        {
                            if ((reader.NodeType) == XmlNodeType.Element)
                            {
                                string name = reader.Name;
                                if (name != null && (string.Equals(name, "code") || string.Equals(name, "Code")))
                                {
                                    code = reader.ReadString();
                                    // If ReadString stopped on an element it is taken to be the
                                    // message; otherwise the reader skips ahead to the next
                                    // "Message" element.
                                    if ((reader.NodeType) != XmlNodeType.Element)
                                    {
                                        reader.ReadToFollowing("Message");
                                    }
                                    message = reader.ReadString();
                                }
                            }
                        }
                    }
                }
                // Gives text such as "(BlobNotFound) The specified blob does not exist."; when
                // neither element is found, both parts are empty.
                Exception error = new RSBException("rd:FileService", String.Format("({0}) {1}", code, message));
                return error;
            }
        }

        /// <summary>
        /// Returns ContentLength after casting request with as to System.Web.HttpRequest; key1 and
        /// key2 take no part in the result.
        /// </summary>
        internal static int V<T0>(T0 request, int key1, int key2) where T0 : class
        {
            return (request as System.Web.HttpRequest).ContentLength;
        }
    }
}
