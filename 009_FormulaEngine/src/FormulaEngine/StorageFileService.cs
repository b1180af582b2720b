using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Maps repository URLs with the mscs/mscss schemes onto blob storage requests. Reads come back
    /// as the HTTP response stream. Writes are buffered into a PUT that is sent only when the
    /// returned stream is disposed.
    /// </summary>
    internal sealed class StorageFileService : RSBFileService
    {
        /// <summary>
        /// Open a file with the given URL and Mode.
        /// </summary>
        /// <param name="url">The fully qualified URL for the file (repository protocol not included).</param>
        /// <param name="mode">The file operating mode for the new file.</param>
        /// <param name="useTemp">Not used by this file service.</param>
        /// <returns>
        /// A System.IO.Stream object that reads or writes the file.
        /// </returns>
        public override Stream Open(string url, string mode, bool useTemp)
        {
            // Rejects modes holding both 'r' and 'w', and any mode holding '+', before any request
            // is built.
            ValidateOpenMode(mode);

            // Build and validate the URI
            StorageLocation azureUri = BuildAndValidateUri(url);

            // Create the container first when requested.
            bool createContainer = mode.IndexOf('f') >= 0;
            // The 'f' flag first tries to create the parent container. Failures there are
            // swallowed, so an existing container does not stop the open.
            if (createContainer)
            {
                EnsureContainer(azureUri.GetParent());
            }

            bool isRead = mode.IndexOf('r') >= 0;
            // A mode with 'r' issues the GET at once, so a missing file fails here rather than on
            // the first Read.
            if (isRead)
            {
                StorageRequest request = new StorageRequest(azureUri);
                return request.OpenRead();
            }

            // Any mode without 'r' is treated as a write. The PUT is not executed until the stream
            // is disposed.
            return new StorageStream(azureUri);
        }

        public override Stream OpenWrite(string uri, string mode, bool useTemp)
        {
            // Appending "w" means a mode that already holds 'r' is rejected by ValidateOpenMode.
            Stream s = Open(uri, mode + "w", useTemp);
            return s;
        }

        /// <summary>
        /// Moves the specified file from the source uri to the destination uri.
        /// </summary>
        /// <param name="sourceUri">The uri of the source file.</param>
        /// <param name="destUri">The destination uri where the source file will be written to.</param>
        public override void Move(string sourceUri, string destUri)
        {
            // Both URIs are parsed before any request is made, so a missing SharedKey on either
            // one throws before the GET.
            StorageLocation azureSrcUri = BuildAndValidateUri(sourceUri);
            StorageLocation azureDstUri = BuildAndValidateUri(destUri);

            StorageRequest request = new StorageRequest(azureSrcUri);
            // The source GET is executed here, outside the try block. If it fails, no destination
            // stream has been opened yet.
            Stream src = request.OpenRead();
            Stream dest = null;

            try
            {
                dest = new StorageStream(azureDstUri);

                // Copy the data.
                byte[] buffer = new byte[4096];
                int read;

                while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dest.Write(buffer, 0, read);
                }
            }
            finally
            {
                // Disposing the destination is what sends the PUT, so its errors surface from this
                // finally block.
                if (dest != null)
                    dest.Dispose();

                if (src != null)
                    src.Dispose();
            }
            Delete(sourceUri);
        }

        /// <summary>
        /// Delete a file at the given uri.
        /// </summary>
        /// <param name="uri">The fully qualified URL of the file to delete.</param>
        public override void Delete(string uri)
        {
            StorageLocation azureUri = BuildAndValidateUri(uri);
            new StorageRequest(azureUri).DeleteResource();
        }

        /// <summary>
        /// Creates the directory specified by uri.
        /// </summary>
        /// <param name="uri">The uri of the directory.</param>
        public override void CreateDir(string uri)
        {
            StorageLocation azureUri = BuildAndValidateUri(uri);
            new StorageRequest(azureUri).CreateContainer();
        }

        /// <summary>
        /// Retrieve the filename portion of a particular fully qualified uri.
        /// </summary>
        /// <param name="uri">The fully qualified uri.</param>
        public override string GetFileName(string uri)
        {
            Uri path = new Uri(uri);
            string file = Path.GetFileName(path.AbsolutePath);
            return file;
        }

        /// <summary>
        /// Gets the last modified date for the file specified by the uri.
        /// </summary>
        /// <param name="uri">May point to resource that is file or folder.</param>
        public override long GetLastModified(string uri)
        {
            // Retrieve the file properties.
            var azureUri = BuildAndValidateUri(uri);
            var metaRequest = new StorageRequest(azureUri);
            using (var res = metaRequest.GetProperties())
            {
                // The value is converted to local time before its ticks are taken, so the result
                // depends on the machine's time zone.
                var dt = res.LastModified.ToLocalTime();
                return UnixTime2.ToUnixMillis(dt.Ticks);
            }
        }

        private void EnsureContainer(StorageLocation location)
        {
            try
            {
                StorageRequest request = new StorageRequest(location);
                request.CreateContainer();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the mscs and mscss schemes are rewritten, to http and https. Other schemes pass
        /// through unchanged. The StorageLocation constructor throws if SharedKey is absent.
        /// </summary>
        private StorageLocation BuildAndValidateUri(string url)
        {
            UriBuilder builder = new UriBuilder(url);
            if (builder.Scheme == "mscs")
            {
                builder.Scheme = Uri.UriSchemeHttp;
            }
            else if (builder.Scheme == "mscss")
            {
                builder.Scheme = Uri.UriSchemeHttps;
            }

            return new StorageLocation(builder.ToString());
        }

        private void ValidateOpenMode(string mode)
        {
            if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0)
                throw new RSBException("mscs:FileService", "Opening a file in Read/Write mode is not supported.");

            if (mode.IndexOf('+') >= 0)
                throw new RSBException("mscs:FileService", "Append mode is not supported at this time.");
        }

        /// <summary>
        /// Parsed form of a storage URL. For an account-style host such as
        /// "acct.blob.core.windows.net", the container field holds "acct". For other hosts it holds
        /// the first path segment.
        /// </summary>
        internal sealed class StorageLocation
        {
            private string host;
            private int port;
            private string scheme;
            private string container;
            private string accessKey;
            private string component;
            private string contentType;
            private bool isAccountHost;
            private string path = "";

            public StorageLocation(string url)
            {
                Uri uri = new Uri(url);
                host = uri.Host;
                port = uri.Port;
                scheme = uri.Scheme;
                ParsePath(uri.AbsolutePath);
                ParseQuery(uri);
            }

            public StorageLocation()
            {
            }

            public string GetContainer()
            {
                return container;
            }

            public string GetAccessKey()
            {
                return accessKey;
            }

            public string GetPath()
            {
                return path;
            }

            public string GetComponent()
            {
                return component;
            }

            public string GetContentType()
            {
                return contentType;
            }

            public string GetCompQuery()
            {
                if (!string.IsNullOrEmpty(component))
                    return "?comp=" + GetComponent();

                return "";
            }

            /// <summary>
            /// Copies the addressing and key but not the component or the content type. For
            /// example, "/c/f.txt" gives "/c", while "/f.txt" (slash at index 0) gives "".
            /// </summary>
            public StorageLocation GetParent()
            {
                StorageLocation parent = new StorageLocation();
                parent.container = container;
                parent.port = port;
                parent.scheme = scheme;
                parent.accessKey = accessKey;
                parent.host = host;

                int slash = path.LastIndexOf('/');
                if (slash > 0)
                    parent.path = path.Substring(0, slash);
                else
                    parent.path = "";

                return parent;
            }

            public Uri ToUri()
            {
                UriBuilder builder = new UriBuilder();
                // Scheme is null only for an instance built with the empty constructor that has
                // not had its scheme copied in. In that case UriBuilder keeps its own default.
                if (scheme != null)
                    builder.Scheme = scheme;
                builder.Host = host;
                builder.Port = port;
                builder.Path = path;
                builder.Query = GetCompQuery();
                return builder.Uri;
            }

            private void ParsePath(string absolutePath)
            {
                // Runs first because it may set container from the host name. The path is then
                // stored whole.
                isAccountHost = ParseAccountHost();
                path = absolutePath;

                if (!isAccountHost)
                {
                    if (absolutePath.StartsWith("/"))
                        absolutePath = absolutePath.Substring(1);

                    // For "/c/f.txt" the container becomes "c". A path with no second slash, such
                    // as "/c", leaves container null.
                    int slash = absolutePath.IndexOf('/');
                    if (slash > 0)
                        container = absolutePath.Substring(0, slash);
                }
            }

            private bool ParseAccountHost()
            {
                if (host.EndsWith(".core.windows.net", StringComparison.CurrentCultureIgnoreCase))
                {
                    // For "acct.blob.core.windows.net" the prefix is "acct.blob" and the part
                    // before the first dot, "acct", is kept. A prefix without a dot is not treated
                    // as an account host.
                    string prefix = host.Substring(0, host.Length - ".core.windows.net".Length);
                    int dot = prefix.IndexOf('.');
                    if (dot > 0)
                    {
                        container = prefix.Substring(0, dot);
                        return true;
                    }
                }

                return false;
            }

            private void ParseQuery(Uri uri)
            {
                ObjectList3 pairs = NameValuePair.Parse(uri.Query, '&');
                foreach (NameValuePair pair in pairs)
                {
                    if (pair.MatchesName("ContentType"))
                        contentType = pair.Value();
                    else if (pair.MatchesName("SharedKey"))
                        accessKey = pair.Value();
                }

                if (string.IsNullOrEmpty(accessKey))
                    throw new RSBException("mscs:FileService", "The Azure SharedKey is required on the query string");

                // The base64 key can contain '+'. A query decode may have turned it into a space,
                // so spaces are mapped back here.
                accessKey = accessKey.Replace(' ', '+');
            }
        }

        /// <summary>
        /// Wraps one HttpWebRequest. Each instance is meant for a single call, because the method,
        /// the headers and the response are stored on it.
        /// </summary>
        private sealed class StorageRequest
        {
            private HttpWebRequest request;
            private HttpWebResponse response;
            private StorageLocation location;

            public StorageRequest(StorageLocation location)
            {
                this.location = location;
                CreateRequest();
            }

            private void CreateRequest()
            {
                request = (HttpWebRequest)WebRequest.Create(location.ToUri());
                // The timeout is in milliseconds: 500000 ms is 500 seconds.
                request.Timeout = 500000;
            }

            public Stream OpenRead()
            {
                request.Method = "GET";
                Execute();
                return response.GetResponseStream();
            }

            public Stream GetWriteStream()
            {
                request.Method = "PUT";
                if (!string.IsNullOrEmpty(location.GetContentType()))
                    request.ContentType = location.GetContentType();

                // Opening the request stream here fixes the method and content type before any
                // body bytes are written. Execute later adds headers and the signature.
                return request.GetRequestStream();
            }

            public HttpWebResponse GetProperties()
            {
                request.Method = "HEAD";
                Execute();
                return response;
            }

            public void DeleteResource()
            {
                request.Method = "DELETE";
                Execute();
            }

            public void CreateContainer()
            {
                request.Method = "PUT";
                request.ContentLength = 0L;
                Execute();
            }

            public void Execute()
            {
                // x-ms-date must be set before Sign, because the signed string includes every
                // x-ms- header. The "R" format gives an RFC 1123 date in GMT.
                request.Headers["x-ms-date"] = DateTime.UtcNow.ToString("R");
                Sign();
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                    // Only GET and HEAD callers use the response afterwards.
                    if (request.Method != "GET" && request.Method != "HEAD")
                        response.Close();
                }
                catch (WebException ex)
                {
                    // Errors with no HTTP response, such as timeouts or DNS failures, are rethrown
                    // unchanged. Only service replies are parsed for a code and message.
                    if (ex.Response == null)
                        throw;

                    throw CreateError(ex.Response);
                }
            }

            private void Sign()
            {
                if (string.IsNullOrEmpty(location.GetAccessKey()))
                    return;

                StringBuilder sb = new StringBuilder();
                // The string to sign is the method, then an empty line, the content type, and
                // another empty line, followed by the canonical headers and resource. The date
                // line stays empty because the date travels in x-ms-date.
                sb.Append(request.Method).Append('\n')
                  .Append('\n')
                  .Append(request.ContentType).Append('\n')
                  .Append('\n')
                  .Append(GetCanonicalHeaders())
                  .Append(GetCanonicalResource());

                // The value after "SharedKey " is the container field, which for account-style
                // hosts holds the account name taken from the host.
                request.Headers["Authorization"] = "SharedKey " + location.GetContainer() + ":" + ComputeSignature(sb.ToString());
            }

            private string GetCanonicalHeaders()
            {
                List<string> names = new List<string>();
                foreach (string name in request.Headers.Keys)
                {
                    if (name.StartsWith("x-ms-"))
                        names.Add(name);
                }

                // Sorting uses the default string comparer, and lowercasing happens afterwards.
                // Names are expected to be lowercase already for the order to match.
                names.Sort();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < names.Count; i++)
                {
                    string value = request.Headers[names[i]];
                    sb.Append(names[i].ToLower()).Append(':');
                    // Leading spaces are trimmed and line breaks are folded to single spaces, so
                    // each header takes exactly one line of the signed string.
                    value = value.TrimStart();
                    value = value.Replace("\r\n", " ");
                    value = value.Replace("\r", " ");
                    value = value.Replace("\n", " ");
                    sb.Append(value).Append('\n');
                }

                return sb.ToString();
            }

            private string GetCanonicalResource()
            {
                // For container "acct" and path "/c/f.txt", the result is "/acct/c/f.txt", plus
                // "?comp=..." when a component is set.
                string resource = "/" + location.GetContainer();
                string path = location.GetPath();
                if (!string.IsNullOrEmpty(path))
                {
                    if (!path.StartsWith("/"))
                        resource += '/';

                    resource += path;
                }

                return resource + location.GetCompQuery();
            }

            private string ComputeSignature(string text)
            {
                // A key that is not valid base64 throws a FormatException here, during signing.
                byte[] key = Convert.FromBase64String(location.GetAccessKey());
                using (HMACSHA256 hmac = new HMACSHA256(key))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(hmac.ComputeHash(data));
                }
            }

            private Exception CreateError(WebResponse errorResponse)
            {
                string code = null;
                string message = null;

                using (Stream stream = errorResponse.GetResponseStream())
                {
                    XmlTextReader textReader = new XmlTextReader(stream);
                    textReader.DtdProcessing = DtdProcessing.Ignore;
                    textReader.XmlResolver = null;

                    using (XmlReader reader = textReader)
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                                continue;

                            // The error body is scanned for a Code element, accepting either case.
                            // The Message is expected to follow it as a sibling.
                            if (reader.LocalName == "code" || reader.LocalName == "Code")
                            {
                                code = reader.ReadElementContentAsString();
                                // ReadElementContentAsString leaves the reader on the node after
                                // Code. If that node is whitespace or text, the reader moves on to
                                // Message.
                                if (reader.NodeType != XmlNodeType.Element)
                                    reader.ReadToNextSibling("Message");

                                message = reader.ReadElementContentAsString();
                            }
                        }
                    }
                }

                return new RSBException("rd:FileService", string.Format("({0}) {1}", code, message));
            }
        }

        /// <summary>
        /// Write-only wrapper around the PUT request body. Disposing it closes the body and then
        /// executes the request, which uploads the blob.
        /// </summary>
        private sealed class StorageStream : Stream
        {
            private StorageRequest request;
            private Stream inner;

            public StorageStream(StorageLocation location)
            {
                request = new StorageRequest(location);
                inner = request.GetWriteStream();
            }

            protected override void Dispose(bool disposing)
            {
                // inner is cleared after the first dispose, so a second Dispose does not send the
                // PUT again.
                if (disposing && inner != null)
                {
                    // The body must be closed before GetResponse, or the request is not complete.
                    inner.Close();
                    request.Execute();
                    inner = null;
                }
            }

            public override int EndRead(IAsyncResult asyncResult)
            {
                return inner.EndRead(asyncResult);
            }

            public override void EndWrite(IAsyncResult asyncResult)
            {
                inner.EndWrite(asyncResult);
            }

            public override void Flush()
            {
                inner.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return inner.Read(buffer, offset, count);
            }

            public override int ReadByte()
            {
                return inner.ReadByte();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return inner.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                inner.SetLength(value);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                inner.Write(buffer, offset, count);
            }

            public override void WriteByte(byte value)
            {
                inner.WriteByte(value);
            }

            public override bool CanRead
            {
                get { return inner.CanRead; }
            }

            public override bool CanSeek
            {
                get { return inner.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return inner.CanWrite; }
            }

            public override long Length
            {
                get { return inner.Length; }
            }

            public override long Position
            {
                get { return inner.Position; }
                set { inner.Position = value; }
            }
        }
    }
}
