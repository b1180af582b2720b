/*
 * Builds, signs and sends query-style HTTP requests, then loads each reply into an XML or a JSON
 * parser so values can be read by path. Settings arrive through ApplyConfigProperty and the
 * setters, and SetServiceName, SetRegion and SetSecure rebuild the endpoint URL held in
 * SecondaryChannel. ProcessRequest picks one of three routes: a plain dispatch, a version 2 route
 * that fills signer pairs before ExecuteRequest signs the URL, or a version 4 route that gathers
 * query pairs and headers, lets ApplySigV4Headers add an Authorization header and sends through
 * BuildQueryUrl. Header names and values sit in the parallel lists Requests and Batches, and query
 * names and values in state.ParameterNames and queryValues, which must stay index-aligned. After
 * ExecuteRequest, state.IsJson tells AppendParamValue and CountParams which parser to read.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal class SignedQueryRequest : ISoapClientEngine
	{
		/// <summary>
		/// Same value as the literal 601 that ProcessRequest, ExecuteRequest, ComputeHash and
		/// ApplyConfigProperty pass to ConnectionException.
		/// </summary>
		public const int ErrorInvalidRequest = 601;
		public const int ErrorAuthorization = 602;

		/// <summary>
		/// ProcessRequest compares SigningVersion only against "4"; AddSignatureParameters writes
		/// its own literal "2".
		/// </summary>
		protected internal const string SignatureVersionTwo = "2";

		protected internal const string SignatureVersionThree = "3";

		protected internal const string SignatureVersionFour = "4";
		/// <summary>
		/// XML parser that holds the last reply whenever state.IsJson is false; base.Transport is
		/// its JSON counterpart.
		/// </summary>
		protected internal XmlParser cache;
		private TextBuffer2 accessKeyId;
		private TextBuffer2 secretKey;

		private bool interrupted;

		/// <summary>
		/// Exposed as the SignCustomRequest option. While true, ProcessRequest signs URLs that
		/// carry no "Signature=" and rejects request bodies.
		/// </summary>
		protected internal bool GetOnly;

		/// <summary>
		/// Verb from the HTTPMethod option, used only by ProcessRequest for dispatch; the verb used
		/// for version 4 signing is kept separately in CloseChannel.
		/// </summary>
		protected internal TextBuffer2 HttpMethod;
		/// <summary>
		/// Only the text "4" selects SendSignedV4; any other value, empty included, leads to
		/// SendSignedV2.
		/// </summary>
		protected internal TextBuffer2 SigningVersion;
		protected internal RequestSigner signer;
		/// <summary>
		/// Query values, index-aligned with state.ParameterNames; every add, clear and swap must
		/// touch both lists.
		/// </summary>
		private StringList queryValues;

		private BZip2Stream.SignedQueryState state;
		internal string[] ExcludedParams;
		internal TextBuffer2 CanonicalRequest;
		internal TextBuffer2 PayloadBuffer;
		internal TextBuffer2 HostName;
		internal TextBuffer2 ServiceName;
		internal TextBuffer2 RegionName;
		internal int RetryCount2;
		internal bool IsSecureTransport;
		internal bool IsJsonResponse;
		internal ElementList ParameterList;
		internal HeaderCollection ResponseReader;
		internal TextBuffer2 TimestampText;
		internal TextBuffer2 AmzDate;
		internal TextBuffer2 DateStamp;
		internal TextBuffer2 PayloadHash;
		internal TextBuffer2 QueryString;
		internal TextBuffer2 CanonicalHeaders;
		internal TextBuffer2 SignedHeaderList;
		internal StringList HeaderValues;
		internal int MaxRetries;
		internal int ConnectTimeout;
		internal int ReadTimeout;
		internal int BufferSize2;
		internal int PageSize;
		internal int PageNumber;
		internal TextBuffer2 EndpointHost;
		internal TextBuffer2 EndpointPath;
		internal int MaxResults;
		internal TextBuffer2 NextToken2;
		internal TextBuffer2 Marker;
		internal TextBuffer2 Prefix;
		internal TextBuffer2 Delimiter;
		internal TextBuffer2 Bucket;
		internal TextBuffer2 ObjectKey;
		internal TextBuffer2 ContentMd5;
		internal TextBuffer2 Owner;
		internal TextBuffer2 Grantee;
		internal TextBuffer2 Location;
		internal TextBuffer2 ByteRange;
		internal TextBuffer2 Etag;
		internal TextBuffer2 LastModified;
		internal int StatusCode;
		internal int ErrorCount;
		internal TextBuffer2 ResponseBuffer;
		internal int ChunkSize;
		internal int ByteOffset;
		internal int ByteLength;
		internal int TotalBytes;
		// The error text of the last request and the batch entries, under the names the code uses.
		protected internal TextBuffer2 ErrorChannel;
		/// <summary>
		/// Header values, one per AddHeader call, aligned by index with the names in base.Requests.
		/// </summary>
		protected internal StringList Batches;
		internal string[] AllowedHosts;
		internal TextBuffer2 QueryPrefix;
		internal bool HasBody;
		internal TextBuffer2 ErrorMessage;
		internal int Attempts2;
		internal int ElapsedMs;
		internal TextBuffer2 RegionSuffix;
		internal TextBuffer2 Service;
		internal TextBuffer2 Operation;
		internal TextBuffer2 Nonce;
		internal TextBuffer2 IdentityPool;
		internal TextBuffer2 SessionToken;
		internal int Sequence;
		internal int Generation;
		internal ElementList ArgumentItems;

		/// <summary>
		/// Creates all buffers and both parsers with this object as owner. GetOnly starts true, so
		/// a new instance signs GETs and refuses request bodies until SignCustomRequest is turned
		/// off.
		/// </summary>
		public SignedQueryRequest(object handler, object options) : base(handler, options)
		{
			state = new BZip2Stream.SignedQueryState();
			accessKeyId = new TextBuffer2();
			secretKey = new TextBuffer2();
			base.PrimaryChannel = new TextBuffer2();
			base.SecondaryChannel = new TextBuffer2();
			base.MessageChannel = new TextBuffer2();
			base.ReplyChannel = new TextBuffer2();
			HttpMethod = new TextBuffer2();
			SigningVersion = new TextBuffer2();
			signer = new RequestSigner();
			base.Handler = null;

			state.ServiceName = new TextBuffer2();
			state.Region = new TextBuffer2();
			ErrorChannel = new TextBuffer2();
			base.CloseChannel = new TextBuffer2();
			base.Requests = new StringList();
			Batches = new StringList();
			state.ParameterNames = new StringList();
			queryValues = new StringList();
			state.ValueBuffer = new TextBuffer2();
			// Handler stays null unless the handler argument implements IHttpEventSink.
			if (handler is IHttpEventSink)
			{
				base.Handler = (IHttpEventSink)handler;
			}
			cache = new XmlParser(null, this);
			base.Transport = new JsonParser2(null, this);

			GetOnly = true;
			interrupted = false;
			state.IsJson = false;
		}

		/// <summary>
		/// Hands the header text to SetTargetFilePath and always returns 0.
		/// </summary>
		protected internal int ApplyResult(HeaderCollection result)
		{
			((TransferConnection)this).SetTargetFilePath(result.GetText());
			return 0;
		}

		protected internal string GetUrl()
		{
			return base.SecondaryChannel.GetText();
		}

		protected internal string GetApiVersion()
		{
			return base.PrimaryChannel.GetText();
		}

		public string GetAccessKeyId()
		{
			return accessKeyId.GetText();
		}

		public string GetSecretKey()
		{
			return secretKey.GetText();
		}

		/// <summary>
		/// Despite the name, no search happens: the value is stored in PrimaryChannel, which holds
		/// the API version, and the result of Set is returned. The three methods below follow the
		/// same pattern for their channels.
		/// </summary>
		protected internal int IndexOfApiVersion(string value)
		{
			return base.PrimaryChannel.Set(value);
		}

		/// <summary>
		/// SecondaryChannel is the endpoint URL that GetUrl, ExecuteRequest, AppendHost and
		/// BuildQueryUrl read.
		/// </summary>
		protected internal int IndexOfUrl(string value)
		{
			return base.SecondaryChannel.Set(value);
		}

		/// <summary>
		/// MessageChannel holds the path of the error-code node that ExecuteRequest reads from a
		/// failed reply.
		/// </summary>
		protected internal int IndexOfAction(string value)
		{
			return base.MessageChannel.Set(value);
		}

		/// <summary>
		/// ReplyChannel holds the path of the error-text node that ExecuteRequest appends after the
		/// code.
		/// </summary>
		protected internal int IndexOfEndpoint(string value)
		{
			return base.ReplyChannel.Set(value);
		}

		/// <summary>
		/// Always returns 0. The stored text is read back by GetSecretKey during version 2 and
		/// version 4 signing.
		/// </summary>
		public int SetSecretKey(string value)
		{
			secretKey.Set(value);
			secretKey.b();
			return 0;
		}

		public int SetAccessKeyId(string value)
		{
			accessKeyId.Set(value);
			accessKeyId.b();
			return 0;
		}

		/// <summary>
		/// Loads the signer with the fixed version 2 pairs: the access key, the API version from
		/// PrimaryChannel, version "2", HmacSHA1 and a timestamp, and then the secret. Nothing is
		/// signed here; ExecuteRequest calls signer.SignRequest later.
		/// </summary>
		protected internal int AddSignatureParameters()
		{
			signer.ResetAll();
			signer.AddPair("AWSAccessKeyId", accessKeyId.GetText());
			signer.AddPair("Version", base.PrimaryChannel.GetText());
			signer.AddPair("SignatureVersion", "2");
			signer.AddPair("SignatureMethod", "HmacSHA1");
			signer.AddTimestamp();
			signer.SetSecretKey(GetSecretKey());
			return 0;
		}

		/// <summary>
		/// Restores per-request defaults: verb GET, start offset 0, keep limit 64000 and redirect
		/// policy 1. It then runs the base reset and clears both parsers with DOM building switched
		/// back on.
		/// </summary>
		protected internal int ResetRequest()
		{
			Qd("");
			RunRequestAction(4);
			SetStartOffset(0L);
			SetResponseKeepLimit(64000);
			SetRedirectPolicy(1);
			this.SetHttpVerb("GET");
			base.ResetRequest();
			cache.FinalizeParser();
			cache.SetBuildDom(true);
			base.Transport.Reinitialize();
			base.Transport.SetBuildDom(true);
			return 0;
		}

		/// <summary>
		/// The flag table is handed to NL together with the value. EncodeValue calls this for every
		/// query name and value added through AddIntParam and AddStringParam.
		/// </summary>
		protected internal void EncodeUnreserved(string value, TextBuffer2 output)
		{
			bool[] unreserved = new bool[]{false, false, false, false, false, false, false, false, false, false, false, false, false, true, true, false, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, true, false};
			output.NL(value, unreserved);
		}

		/// <summary>
		/// The value must give a nonzero AddSignedElementId result. Once it does, "&amp;" is added
		/// whenever output already has text, and the name=value pair follows only if the name's
		/// result is above zero.
		/// </summary>
		protected internal void AppendQueryPair(string name, string value, TextBuffer2 output)
		{
			if (((SessionBase)this).AddSignedElementId(value) != 0)
			{
				if (output.GetLength() > 0)
				{
					output.Append("&");
				}
				if (((SessionBase)this).AddSignedElementId(name) > 0)
				{
					output.Append(name);
					output.Append('=');
					EncodeUnreserved(value, output);
				}
			}
		}

		/// <summary>
		/// A fresh ISO timestamp from RequestSigner is added as the "Timestamp" pair.
		/// </summary>
		protected internal void AppendTimestamp(TextBuffer2 output)
		{
			TextBuffer2 timestamp = new TextBuffer2();
			RequestSigner.SetIsoTimestamp(timestamp);
			AppendQueryPair("Timestamp", timestamp.GetText(), output);
		}

		/// <summary>
		/// The path and name are joined with no separator, so the caller must end path with "/" or
		/// "." as the parser expects.
		/// </summary>
		protected internal void AppendParameter(string path, string name, TextBuffer2 value)
		{
			TextBuffer2 fullPath = new TextBuffer2();
			fullPath.Append(path);
			fullPath.Append(name);
			AppendParamValue(fullPath.GetText(), value);
		}

		/// <summary>
		/// value is cleared first, so a path that is missing from the chosen parser returns empty
		/// text instead of a leftover value.
		/// </summary>
		protected internal void AppendParamValue(string path, TextBuffer2 value)
		{
			value.Reset();
			if (state.IsJson)
			{
				if (base.Transport.AddSignedElementId(path))
				{
					base.Transport.ValidatePath(path);
					value.Set(base.Transport.GetSelectedTypeName());
					// A JSON value for which dn("null") holds comes back empty.
					if (value.dn("null"))
					{
						value.Reset();
					}
					if (value.dE("\"") && value.dy("\""))
					{
						// A value that both dE and dy report against a double quote is cut with H
						// from index 1 to one before its end.
						value.H(1, value.GetLength() - 1);
					}
				}
			}
			else
			{
				if (cache.ExistsNode(path))
				{
					cache.ValidateXPath(path);
					value.Set(cache.GetNodeTextCache());
				}
			}
		}

		/// <summary>
		/// index is raised by one before v is called between the "[" and "]/" pieces, so callers
		/// pass zero-based positions while the path uses one-based ones.
		/// </summary>
		protected internal void AppendIndexedParam(string path, int index, string name, TextBuffer2 value)
		{
			TextBuffer2 fullPath = new TextBuffer2();
			index++;
			fullPath.Set(path);
			fullPath.Append("[");
			fullPath.v(index);
			fullPath.Append("]/");
			fullPath.Append(name);
			AppendParamValue(fullPath.GetText(), value);
		}

		/// <summary>
		/// The parser is chosen by state.IsJson from the last reply. On the XML side the count
		/// comes from GetNodeIndex after ValidateXPath.
		/// </summary>
		protected internal int CountParams(string path)
		{
			int count;
			if (state.IsJson)
			{
				base.Transport.ValidatePath(path);
				count = base.Transport.GetSelectedCount();
			}
			else
			{
				cache.ValidateXPath(path);
				count = cache.GetNodeIndex();
			}
			return count;
		}

		protected internal int SendGetRequest()
		{
			return SendRequest("GET", true, true);
		}

		/// <summary>
		/// Passes a null URL, so ExecuteRequest falls back to the endpoint in SecondaryChannel.
		/// </summary>
		protected internal int SendRequest(string method, bool reset, bool sign)
		{
			return ExecuteRequest(method, reset, sign, (string)null);
		}

		/// <summary>
		/// Sends one request and loads its reply into the parser that matches its Content-Type.
		/// reset runs ResetRequest first, and sign appends "?" and has the signer add the signed
		/// query for the endpoint. url replaces the endpoint when it is non-null and passes
		/// AddSignedElementId.
		/// </summary>
		protected internal int ExecuteRequest(string method, bool reset, bool sign, string url)
		{
			// IsJson is cleared before sending and set again from the reply's Content-Type on both
			// the success and the error path.
			state.IsJson = false;
			if (reset)
			{
				ResetRequest();
			}
			// The parsers are cleared here even when reset is false, so a reply never mixes with
			// an earlier one.
			base.Transport.Reinitialize();
			base.Transport.SetBuildDom(true);
			cache.FinalizeParser();
			cache.SetBuildDom(true);
			try
			{
				TextBuffer2 requestUrl = new TextBuffer2();
				requestUrl.Append(url != null && ((SessionBase)this).AddSignedElementId(url) > 0 ? url : base.SecondaryChannel.GetText());
				if (sign)
				{
					requestUrl.Append("?");
					signer.SignRequest(base.SecondaryChannel.GetText(), requestUrl, method);
				}
				// A verb outside GET, POST, PUT, DELETE and HEAD sends nothing, and the code after
				// the try block still parses GetReceivedBytes.
				TextBuffer2 verb = new TextBuffer2();
				verb.Set(method);
				if (verb.dn("GET"))
				{
					DoGet(requestUrl.GetText());
				}
				else if (verb.dn("POST"))
				{
					DoPost(requestUrl.GetText());
				}
				else if (verb.dn("PUT"))
				{
					DoPut(requestUrl.GetText());
				}
				else if (verb.dn("DELETE"))
				{
					((ISoapClientEngine)this).DoDelete(requestUrl.GetText());
				}
				else if (verb.dn("HEAD"))
				{
					DoHead(requestUrl.GetText());
				}
			}
			catch (ConnectionException ex)
			{
				// Builds "code:text" from the error reply. For example, a reply whose
				// MessageChannel node reads "Throttled" and whose ReplyChannel node reads "Slow
				// down" gives "Throttled:Slow down".
				TextBuffer2 response = new TextBuffer2();
				TextBuffer2 message = new TextBuffer2();
				response.P(GetReceivedBytes());
				if (response.GetLength() != 0)
				{
					state.IsJson = IsJsonContent();
					if (state.IsJson)
					{
						base.Transport.WriteString(response.GetText());
						TextBuffer2 part = new TextBuffer2();
						AppendParamValue(base.MessageChannel.GetText(), part);
						if (part.GetLength() > 0)
						{
							message.Set(part.GetText());
							message.Append(':');
						}
						part.Reset();
						AppendParamValue(base.ReplyChannel.GetText(), part);
						message.Append(part.GetText());
					}
					else
					{
						cache.AppendXPath(response.GetText());
						if (cache.ExistsNode(base.MessageChannel.GetText()))
						{
							cache.ValidateXPath(base.MessageChannel.GetText());
							message.Set(cache.GetNodeTextCache());
							message.Append(':');
						}
						if (cache.ExistsNode(base.ReplyChannel.GetText()))
						{
							cache.ValidateXPath(base.ReplyChannel.GetText());
							message.Append(cache.GetNodeTextCache());
						}
					}
				}
				// The original exception is rethrown when the reply yields no text; otherwise the
				// built text is thrown with code 601.
				if (message.GetLength() == 0)
				{
					throw ex;
				}
				throw new ConnectionException(601, message.GetText());
			}
			state.IsJson = IsJsonContent();
			if (state.IsJson)
			{
				// The reply bytes are decoded as ASCII before parsing.
				base.Transport.WriteString(EncodingHelper.DecodeAsciiText(GetReceivedBytes()));
			}
			else
			{
				cache.AppendXPath(EncodingHelper.DecodeAsciiText(GetReceivedBytes()));
			}
			return 0;
		}

		/// <summary>
		/// Despite the name, the text is encoded and stored as the request body for the next send;
		/// ProcessRequest uses it this way before its PUT or dispatch.
		/// </summary>
		protected internal int ParseResponseText(string text)
		{
			SetRequestPostData(EncodingHelper.EncodePlatformText(text));
			return 0;
		}

		protected internal int ParseResponseStream(TextBuffer2 text)
		{
			SetRequestPostData(EncodingHelper.EncodePlatformText(text.GetText()));
			return 0;
		}

		/// <summary>
		/// The flag is set before the base abort, so the next CheckInterrupted call sees it.
		/// </summary>
		public override void Abort()
		{
			interrupted = true;
			base.Abort();
		}

		/// <summary>
		/// Consumes the flag once: it is cleared before the throw, so a second call passes unless
		/// Abort runs again.
		/// </summary>
		protected internal void CheckInterrupted()
		{
			if (interrupted)
			{
				interrupted = false;
				throw new ConnectionException(301, "Interrupted.");
			}
		}

		/// <summary>
		/// Sends url and returns the reply body decoded as ASCII. headers are applied first,
		/// whenever they are non-null.
		/// </summary>
		public virtual string ProcessRequest(string url, string requestData, string headers)
		{
			if (headers != null)
			{
				SetExtraHeaders(headers);
			}
			if (requestData != null && ((SessionBase)this).AddSignedElementId(requestData) > 0)
			{
				// When GetOnly is true this path throws, so a body is only accepted while GetOnly
				// is false.
				if (GetOnly)
				{
					throw new ConnectionException(601, "This component only supports GETs. You cannot use this method to PUT custom requests containing RequestData.");
				}
				// With a body, a non-empty HttpMethod that DispatchMethod recognizes decides the
				// verb; otherwise the request goes out as a PUT.
				ParseResponseText(requestData);
				if (!(HttpMethod.GetLength() != 0 && DispatchMethod(HttpMethod, url)))
				{
					DoPut(url);
				}
			}
			else
			{
				TextBuffer2 target = new TextBuffer2();
				target.Set(url);
				// Signing runs only when the URL has no "Signature=" and GetOnly is true; a
				// presigned URL or GetOnly false sends the URL as given.
				if (target.IndexOf("Signature=") == -1 && GetOnly)
				{
					if (SigningVersion.dn("4"))
					{
						return SendSignedV4(url);
					}
					return SendSignedV2(url);
				}
				// Without a body, a non-empty HttpMethod that DispatchMethod recognizes decides
				// the verb; otherwise the request goes out as a GET.
				if (!(HttpMethod.GetLength() != 0 && DispatchMethod(HttpMethod, url)))
				{
					DoGet(url);
				}
			}
			return EncodingHelper.DecodeAsciiText(GetReceivedBytes());
		}

		/// <summary>
		/// Version 2 route. AddSignatureParameters loads the fixed pairs, the text before the first
		/// "?" becomes the endpoint through IndexOfUrl, and each name=value pair of the query is
		/// added to the signer. SendGetRequest then resets, signs and sends.
		/// </summary>
		private string SendSignedV2(string url)
		{
			AddSignatureParameters();
			TextBuffer2 baseUrl = new TextBuffer2();
			TextBuffer2 query = new TextBuffer2();
			baseUrl.Set(url);
			query.Set(url);
			int queryStart = baseUrl.IndexOf("?");
			// Both buffers are trimmed only when a "?" exists.
			if (queryStart > -1)
			{
				query.db(queryStart + 1);
				baseUrl.H(0, queryStart);
			}
			QueryTokenizer pairs = new QueryTokenizer();
			IndexOfUrl(baseUrl.GetText());
			pairs.lK(query.GetText(), "&");
			while (pairs.v())
			{
				QueryTokenizer pair = new QueryTokenizer();
				pair.lK(pairs.r(), "=");
				string name = pair.D();
				string value = pair.D();
				// Pairs whose name or value gives an AddSignedElementId result of zero are
				// dropped.
				if (((SessionBase)this).AddSignedElementId(name) != 0 && ((SessionBase)this).AddSignedElementId(value) != 0)
				{
					signer.AddPair(name, value);
				}
			}
			SendGetRequest();
			return EncodingHelper.DecodeAsciiText(GetReceivedBytes());
		}

		/// <summary>
		/// Sends a signature version 4 GET. The query is split off the URL into state.ParameterNames and
		/// queryValues. Any text after the first "/" following "://" becomes the path, and what is
		/// left becomes the base URL.
		/// </summary>
		private string SendSignedV4(string url)
		{
			// Clears the query lists and the header lists and sets the verb and path back, so
			// nothing from an earlier call reaches the signature.
			ClearQueryState();
			ClearParams();
			SetHttpMethod("GET");
			SetPath("");
			TextBuffer2 baseUrl = new TextBuffer2();
			TextBuffer2 query = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			baseUrl.Set(url);
			int index = baseUrl.IndexOf("?");
			// A "?" that is the last character leaves the query empty.
			if (index > -1 && index + 1 < baseUrl.GetLength())
			{
				query.Set(baseUrl.bv(index + 1));
				baseUrl.H(0, index);
			}
			if (query.GetLength() > 0)
			{
				ParseQueryString(query.GetText());
			}
			index = baseUrl.IndexOf("://");
			if (index > 0)
			{
				int hostStart = index + 3;
				path.Set(baseUrl.bv(hostStart));
				index = path.IndexOf("/");
				if (index > 0 && index + 1 < path.GetLength())
				{
					path.db(index + 1);
					SetPath(path.GetText());
					baseUrl.H(0, hostStart + index + 1);
				}
			}
			IndexOfUrl(baseUrl.GetText());
			TextBuffer2 payload = new TextBuffer2();
			TextBuffer2 payloadHash = new TextBuffer2();
			TextBuffer2 versionHeader = new TextBuffer2();
			TextBuffer2 customHeaders = new TextBuffer2();
			versionHeader.Append("x-amz-");
			versionHeader.Append(GetServiceName());
			versionHeader.Append("-version");
			// The version header is added now, so the HasHeader check in ApplySigV4Headers later
			// skips adding it again.
			AddHeader(versionHeader.GetText(), GetApiVersion());
			// payload is never filled, so this is the hex SHA-256 of empty text, which is signed
			// and sent as x-amz-content-sha256.
			HashSha256(payload, payloadHash);
			AddHeader("x-amz-content-sha256", payloadHash.GetText());
			// The custom headers are read and then cleared through SetExtraHeaders(""), so they are sent once,
			// as signed headers, and not also as raw text.
			customHeaders.Set(GetExtraHeaders());
			SetExtraHeaders("");
			if (customHeaders.GetLength() > 0)
			{
				StringList names = new StringList();
				StringList values = new StringList();
				SplitHeaders(customHeaders.GetText(), names, values);
				for (int i = 0; i < names.S(); i++)
				{
					AddHeader(names.G(i), values.G(i));
				}
			}
			// Headers are signed before BuildQueryUrl sends the request, and signing also sorts
			// the query lists that BuildQueryUrl then writes out.
			ApplySigV4Headers(payloadHash.GetText());
			BuildQueryUrl();
			return EncodingHelper.DecodeAsciiText(GetReceivedBytes());
		}

		/// <summary>
		/// Keeps each pair whose name passes AddSignedElementId. Values are stored as received and
		/// not passed through EncodeValue, unlike those from AddStringParam.
		/// </summary>
		protected internal void ParseQueryString(string query)
		{
			QueryTokenizer pairs = new QueryTokenizer();
			pairs.lK(query, "&");
			while (pairs.v())
			{
				QueryTokenizer pair = new QueryTokenizer();
				pair.lK(pairs.r(), "=");
				string name = pair.D();
				string value = pair.D();
				if (((SessionBase)this).AddSignedElementId(name) != 0)
				{
					state.ParameterNames.q(name);
					queryValues.q(value);
				}
			}
		}

		/// <summary>
		/// Each line adds one name and one value. A line with no ':' is kept whole as both the name
		/// and the value.
		/// </summary>
		protected internal int SplitHeaders(string text, StringList names, StringList values)
		{
			StringList lines = new StringList();
			TextBuffer2 name = new TextBuffer2();
			TextBuffer2 value = new TextBuffer2();
			// SplitByDelimiter drops parts for which GetStringLength is not above zero, so blank
			// lines add no entries.
			SplitByDelimiter(text, SessionBase.NewLine, lines);
			for (int i = 0; i < lines.S(); i++)
			{
				name.Set(lines.G(i));
				value.Set(lines.G(i));
				int colon = name.dj(':');
				if (colon != -1)
				{
					name.H(0, colon);
					value.db(colon + 1);
					name.X();
					value.X();
				}
				names.q(name.GetText());
				values.q(value.GetText());
			}
			return 0;
		}

		/// <summary>
		/// output is emptied through w before filling, so earlier contents are lost.
		/// </summary>
		public static void SplitByDelimiter(string text, string delimiter, StringList output)
		{
			output.w();
			string[] parts = EncodingHelper.SplitTextDefault(text, delimiter);
			for (int i = 0; i < parts.Length; i++)
			{
				if (EncodeStream.GetStringLength<string>(parts[i], 427, 412) > 0)
				{
					output.q(parts[i]);
				}
			}
		}

		/// <summary>
		/// Despite the name, the reply body is reparsed as XML on every call, and the text at path
		/// is returned, or null when the node is absent.
		/// </summary>
		public string GetResponseHeader(string path)
		{
			cache.SetBuildDom(true);
			cache.AppendXPath(EncodingHelper.DecodeAsciiText(GetReceivedBytes()));
			if (cache.ExistsNode(path))
			{
				cache.ValidateXPath(path);
				return cache.GetNodeTextCache();
			}
			return null;
		}

		/// <summary>
		/// Returns false for any other verb, which lets ProcessRequest fall back to PUT or GET.
		/// </summary>
		public bool DispatchMethod(TextBuffer2 method, string url)
		{
			if (method.dn("DELETE"))
			{
				((ISoapClientEngine)this).DoDelete(url);
				return true;
			}
			if (method.dn("GET"))
			{
				DoGet(url);
				return true;
			}
			if (method.dn("HEAD"))
			{
				DoHead(url);
				return true;
			}
			if (method.dn("POST"))
			{
				DoPost(url);
				return true;
			}
			if (method.dn("PUT"))
			{
				DoPut(url);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each named option is read when IsValueRequest holds and written otherwise. Names not
		/// listed here go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			if (option.Is("TransferredData"))
			{
				if (option.IsValueRequest())
				{
					return EncodingHelper.DecodeAsciiText(GetReceivedBytes());
				}
				return "";
			}
			// A write to TransferredHeaders matches nothing below, so it falls through to
			// base.ApplyConfigProperty.
			if (option.Is("TransferredHeaders"))
			{
				if (option.IsValueRequest())
				{
					return GetResponseHeaderText();
				}
			}
			else if (option.Is("SignCustomRequest"))
			{
				if (option.IsValueRequest())
				{
					return GetOnly ? "True" : "False";
				}
				GetOnly = option.AsBool();
				return "";
			}
			else if (option.Is("APIVersion"))
			{
				if (option.IsValueRequest())
				{
					return base.PrimaryChannel.GetText();
				}
				base.PrimaryChannel.Set(option.AsString());
				return "";
			}
			else if (option.Is("SentHeaders"))
			{
				// The TransferredRequest check runs before the read/write test, so writes throw as
				// well.
				if (!GetTransferredRequest())
				{
					throw new ConnectionException(601, "You must set TransferredRequest to On first.");
				}
				if (option.IsValueRequest())
				{
					return EncodingHelper.DecodePlatformText(SentHeaders);
				}
				return "";
			}
			else if (option.Is("HTTPMethod"))
			{
				if (option.IsValueRequest())
				{
					return HttpMethod.GetText();
				}
				HttpMethod.Set(option.AsString());
				return "";
			}
			else if (option.Is("FullRequest"))
			{
				if (!GetTransferredRequest())
				{
					throw new ConnectionException(601, "You must set TransferredRequest to On first.");
				}
				if (option.IsValueRequest())
				{
					// Joins the sent header text with the sent body text.
					return PathAndCryptoSupport.JoinPaths<string, string>(EncodingHelper.DecodePlatformText(SentHeaders), EncodingHelper.DecodePlatformText(SentBody), 228, 195);
				}
				return "";
			}
			else if (option.Is("FullResponse"))
			{
				if (option.IsValueRequest())
				{
					// Status line, newline, header text, newline, body, in that order.
					string[] parts = new string[5];
					parts[0] = GetStatusLine();
					parts[1] = SessionBase.NewLine;
					parts[2] = GetResponseHeaderText();
					parts[3] = SessionBase.NewLine;
					parts[4] = EncodingHelper.DecodeAsciiText(GetReceivedBytes());
					return MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 224, 223);
				}
				return "";
			}
			else if (option.Is("URL"))
			{
				if (option.IsValueRequest())
				{
					return this.GetUrl();
				}
				IndexOfUrl(option.AsString());
				return "";
			}
			else if (option.Is("SignatureVersion"))
			{
				if (option.IsValueRequest())
				{
					return SigningVersion.GetText();
				}
				// This option is stored from AsRawText, while the others use AsString.
				SigningVersion.Set(option.AsRawText());
				return "";
			}
			else if (option.Is("Region"))
			{
				if (option.IsValueRequest())
				{
					return GetRegion();
				}
				this.SetRegion(option.AsString());
				return "";
			}
			return base.ApplyConfigProperty(option);
		}

		/// <summary>
		/// Returns the base SSL flag; SetSecure changes it.
		/// </summary>
		public bool IsConnected2()
		{
			return base.GetSslEnabled();
		}

		public string GetServiceName()
		{
			return state.ServiceName.GetText();
		}

		public string GetRegion()
		{
			return state.Region.GetText();
		}

		/// <summary>
		/// The version 4 path lives in ErrorChannel; ApplySigV4Headers and BuildQueryUrl read it
		/// here.
		/// </summary>
		public string GetPath()
		{
			return ErrorChannel.GetText();
		}

		/// <summary>
		/// The version 4 verb lives in CloseChannel, apart from HttpMethod.
		/// </summary>
		public string GetHttpMethod()
		{
			return base.CloseChannel.GetText();
		}

		/// <summary>
		/// The endpoint is rebuilt only when the flag actually changes.
		/// </summary>
		public void SetSecure(bool secure)
		{
			if (base.GetSslEnabled() != secure)
			{
				base.SetSslEnabled(secure);
				UpdateEndpoint();
			}
		}

		/// <summary>
		/// The stored text goes through z before the endpoint is rebuilt, so endpoint, version
		/// header and scope all use that form.
		/// </summary>
		public void SetServiceName(string value)
		{
			state.ServiceName.Set(value);
			state.ServiceName.z();
			UpdateEndpoint();
		}

		public void SetRegion(string value)
		{
			state.Region.Set(value);
			UpdateEndpoint();
		}

		public void SetPath(string value)
		{
			ErrorChannel.Set(value);
		}

		public void SetHttpMethod(string value)
		{
			base.CloseChannel.Set(value);
		}

		public void BuildQueryUrl()
		{
			TextBuffer2 url = new TextBuffer2();
			url.Append(this.GetUrl());
			url.Append(GetPath());
			if (state.ParameterNames.S() > 0)
			{
				url.Append("?");
				for (int i = 0; i < state.ParameterNames.S(); i++)
				{
					if (i > 0)
					{
						url.Append("&");
					}
					url.Append(state.ParameterNames.G(i));
					url.Append("=");
					url.Append(queryValues.G(i));
				}
			}
			ExecuteRequest(GetHttpMethod(), false, false, url.GetText());
		}

		/// <summary>
		/// A zero CompareOrdinal result against a stored header name counts as a match.
		/// </summary>
		private bool HasHeader(string name)
		{
			for (int i = 0; i < base.Requests.S(); i++)
			{
				if (((SessionBase)this).CompareOrdinal(base.Requests.G(i), name) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An absent Content-Type leaves contentType empty; the JSON test is bd("/json").
		/// </summary>
		private bool IsJsonContent()
		{
			TextBuffer2 contentType = new TextBuffer2();
			GetHeaderValue("Content-Type", contentType);
			return contentType.bd("/json");
		}

		private void UpdateEndpoint()
		{
			TextBuffer2 url = new TextBuffer2();
			url.Append(base.GetSslEnabled() ? "https://" : "http://");
			url.Append(state.ServiceName.GetText());
			url.Append(".");
			url.Append(state.Region.GetText());
			url.Append(".amazonaws.com/");
			IndexOfUrl(url.GetText());
		}

		protected internal void AppendHost(TextBuffer2 output)
		{
			TextBuffer2 url = new TextBuffer2();
			url.Set(this.GetUrl());
			int start = url.IndexOf("://");
			if (start > 0)
			{
				start += 3;
				int end = url.IndexOf("/", start);
				if (end < 0)
				{
					end = url.GetLength();
				}
				url.H(start, end);
				output.Append(url.GetText());
			}
			else
			{
				output.Append(url.GetText());
			}
		}

		/// <summary>
		/// Sorts the query names with their values by exchange sort, using CompareStrings2, and
		/// writes them as "name=value" joined by "&amp;", ending in a newline. The sorted order is
		/// written back into state.ParameterNames and queryValues, so the query list stays reordered after
		/// signing.
		/// </summary>
		private void AppendCanonicalQuery(TextBuffer2 output)
		{
			TextBuffer2 firstName = new TextBuffer2();
			TextBuffer2 secondName = new TextBuffer2();
			TextBuffer2 firstValue = new TextBuffer2();
			TextBuffer2 secondValue = new TextBuffer2();
			for (int i = 0; i < state.ParameterNames.S() - 1; i++)
			{
				for (int j = i + 1; j < state.ParameterNames.S(); j++)
				{
					firstName.Set(state.ParameterNames.G(i));
					firstValue.Set(queryValues.G(i));
					secondName.Set(state.ParameterNames.G(j));
					secondValue.Set(queryValues.G(j));
					// Names and values swap together, so each value stays with its name; after
					// pass i, slot i holds the least remaining name by CompareStrings2.
					if (RequestSigner.CompareStrings2(firstName.GetText(), secondName.GetText()) > 0)
					{
						state.ParameterNames.H(i, secondName.GetText());
						state.ParameterNames.H(j, firstName.GetText());
						queryValues.H(i, secondValue.GetText());
						queryValues.H(j, firstValue.GetText());
					}
				}
			}
			for (int i = 0; i < state.ParameterNames.S(); i++)
			{
				if (i > 0)
				{
					output.Append("&");
				}
				output.Append(state.ParameterNames.G(i));
				output.Append("=");
				output.Append(queryValues.G(i));
			}
			// The newline ends the query line of the canonical request.
			output.Append("\n");
		}

		/// <summary>
		/// Same exchange sort as the query, applied to the header copies built in ApplySigV4Headers
		/// and not to Requests and Batches.
		/// </summary>
		private void SortHeaders(StringList names, StringList values)
		{
			TextBuffer2 firstName = new TextBuffer2();
			TextBuffer2 secondName = new TextBuffer2();
			TextBuffer2 firstValue = new TextBuffer2();
			TextBuffer2 secondValue = new TextBuffer2();
			for (int i = 0; i < names.S() - 1; i++)
			{
				for (int j = i + 1; j < names.S(); j++)
				{
					firstName.Set(names.G(i));
					secondName.Set(names.G(j));
					firstValue.Set(values.G(i));
					secondValue.Set(values.G(j));
					if (RequestSigner.CompareStrings2(firstName.GetText(), secondName.GetText()) > 0)
					{
						names.H(i, secondName.GetText());
						names.H(j, firstName.GetText());
						values.H(i, secondValue.GetText());
						values.H(j, firstValue.GetText());
					}
				}
			}
		}

		/// <summary>
		/// Joins names with ";", so ["a","b"] gives "a;b".
		/// </summary>
		private void AppendSignedHeaders(TextBuffer2 output, StringList names)
		{
			for (int i = 0; i < names.S(); i++)
			{
				if (i > 0)
				{
					output.Append(";");
				}
				output.Append(names.G(i));
			}
		}

		/// <summary>
		/// Each header ends in "\n"; ApplySigV4Headers adds one more to leave a blank line after
		/// the block.
		/// </summary>
		private void AppendCanonicalHeaders(TextBuffer2 output, StringList names, StringList values)
		{
			for (int i = 0; i < names.S(); i++)
			{
				output.Append(names.G(i));
				output.Append(":");
				output.Append(values.G(i));
				output.Append("\n");
			}
		}

		protected internal void ClearQueryState()
		{
			state.ParameterNames.w();
			queryValues.w();
		}

		protected internal void ClearParams()
		{
			base.Requests.w();
			Batches.w();
		}

		/// <summary>
		/// The pair is skipped when value equals defaultValue; value 10 with default 0 is added,
		/// and 0 is not. The name is encoded and the value is added through y.
		/// </summary>
		protected internal void AddIntParam(string name, int value, int defaultValue)
		{
			if (value != defaultValue)
			{
				state.ParameterNames.q(EncodeValue(name));
				queryValues.y(value);
			}
		}

		/// <summary>
		/// Both name and value are encoded; the pair is skipped when CompareOrdinal returns 0
		/// against defaultValue.
		/// </summary>
		protected internal void AddStringParam(string name, string value, string defaultValue)
		{
			if (((SessionBase)this).CompareOrdinal(value, defaultValue) != 0)
			{
				state.ParameterNames.q(EncodeValue(name));
				queryValues.q(EncodeValue(value));
			}
		}

		/// <summary>
		/// No duplicate check, so adding the same name twice sends and signs it twice.
		/// </summary>
		protected internal void AddHeader(string name, string value)
		{
			base.Requests.q(name);
			Batches.q(value);
		}

		/// <summary>
		/// Adds query pairs for each item under prefix, numbered from 1. With nameOnly only the
		/// name is added; otherwise it adds a Name entry, a Value.StringValue or, for data type 2,
		/// a Value.BinaryValue entry, and a Value.DataType entry. Empty texts are skipped by the ""
		/// default.
		/// </summary>
		protected internal int AddMessageAttributes(string prefix, ElementList items, bool nameOnly)
		{
			for (int i = 0; i < items.GetCount(); i++)
			{
				FieldValue item = (FieldValue)items.GetItem(i);
				TextBuffer2 key = new TextBuffer2();
				int baseLength = -1;
				key.Set(prefix);
				key.Append(".");
				key.v(i + 1);
				if (!nameOnly)
				{
					key.Append(".");
					baseLength = key.GetLength();
					key.Append("Name");
				}
				AddStringParam(key.GetText(), item.GetName(), "");
				if (!nameOnly)
				{
					key.bt(baseLength);
					if (item.GetDataType() == 2)
					{
						key.Append("Value.BinaryValue");
					}
					else
					{
						key.Append("Value.StringValue");
					}
					AddStringParam(key.GetText(), item.GetValueText(), "");
					key.bt(baseLength);
					key.Append("Value.DataType");
					AddStringParam(key.GetText(), FieldValue.GetTypeName(item.GetDataType()), "");
				}
			}
			return 0;
		}

		/// <summary>
		/// Looks for "Name: " in the response header text and takes the text up to the next
		/// NewLine. value is left untouched when the header is missing, empty, or has no line break
		/// after it.
		/// </summary>
		protected internal void GetHeaderValue(string name, TextBuffer2 value)
		{
			TextBuffer2 prefix = new TextBuffer2();
			TextBuffer2 headers = new TextBuffer2();
			prefix.Set(name);
			prefix.Append(": ");
			headers.Set(GetResponseHeaderText());
			int start = headers.IndexOf(prefix.GetText());
			if (start >= 0)
			{
				start += prefix.GetLength();
				int end = headers.IndexOf(SessionBase.NewLine, start);
				if (end > start)
				{
					headers.H(start, end);
					value.Set(headers.GetText());
				}
			}
		}

		/// <summary>
		/// Adds Date, x-amz-date, the version header if missing, and an Authorization header built
		/// over the sorted headers plus host, the path, the sorted query and payloadHash. All but
		/// host land in Requests, so WriteAuthHeaders sends them.
		/// </summary>
		protected internal void ApplySigV4Headers(string payloadHash)
		{
			TextBuffer2 authorization = new TextBuffer2();
			TextBuffer2 date = new TextBuffer2();
			TextBuffer2 amzDate = new TextBuffer2();
			TextBuffer2 versionHeader = new TextBuffer2();
			TextBuffer2 signedHeaders = new TextBuffer2();
			TextBuffer2 host = new TextBuffer2();
			RequestSigner.SetAmzDate(date, amzDate);
			this.AddHeader("Date", date.GetText());
			this.AddHeader("x-amz-date", amzDate.GetText());
			versionHeader.Set("x-amz-");
			versionHeader.Append(GetServiceName());
			versionHeader.Append("-version");
			if (!HasHeader(versionHeader.GetText()))
			{
				this.AddHeader(versionHeader.GetText(), GetApiVersion());
			}
			StringList headerNames = new StringList();
			StringList headerValues = new StringList();
			TextBuffer2 headerName = new TextBuffer2();
			for (int i = 0; i < base.Requests.S(); i++)
			{
				headerName.Set(base.Requests.G(i));
				headerName.z();
				headerNames.q(headerName.GetText());
				headerValues.q(Batches.G(i));
			}
			AppendHost(host);
			// host is added only to the signing copy, taken from the endpoint by AppendHost.
			headerNames.q("host");
			headerValues.q(host.GetText());
			SortHeaders(headerNames, headerValues);
			AppendSignedHeaders(signedHeaders, headerNames);
			TextBuffer2 canonical = new TextBuffer2();
			TextBuffer2 path = new TextBuffer2();
			canonical.Append(GetHttpMethod());
			// The leading "/" is fixed here, so SetPath values carry no slash of their own.
			canonical.Append("\n/");
			path.Set(GetPath());
			path.NX("%2F", "/");
			canonical.Append(path.GetText());
			canonical.Append("\n");
			this.AppendCanonicalQuery(canonical);
			AppendCanonicalHeaders(canonical, headerNames, headerValues);
			canonical.Append("\n");
			canonical.Append(signedHeaders.GetText());
			canonical.Append("\n");
			canonical.Append(payloadHash);
			TextBuffer2 stringToSign = new TextBuffer2();
			stringToSign.Append("AWS4-HMAC-SHA256\n");
			stringToSign.Append(amzDate.GetText());
			stringToSign.Append("\n");
			TextBuffer2 scope = new TextBuffer2();
			TextBuffer2 day = new TextBuffer2();
			// The first eight characters of amzDate form the day part of the scope and the first
			// key step.
			day.Set(amzDate.GetText());
			day.H(0, 8);
			scope.Set(day.GetText());
			scope.Append("/");
			scope.Append(GetRegion());
			scope.Append("/");
			scope.Append(GetServiceName());
			scope.Append("/aws4_request");
			stringToSign.Append(scope.GetText());
			stringToSign.Append("\n");
			TextBuffer2 canonicalHash = new TextBuffer2();
			HashSha256(canonical, canonicalHash);
			stringToSign.Append(canonicalHash.GetText());
			TextBuffer2 key = new TextBuffer2();
			TextBuffer2 mac = new TextBuffer2();
			key.Append("AWS4");
			key.Append(GetSecretKey());
			// Key chain: HMAC of "AWS4" + secret with the day, then region, then service, then
			// "aws4_request"; each mac is loaded into key through k before the next step. The
			// final HMAC over stringToSign is the signature.
			ComputeHmac(key, day.GetText(), mac);
			key.k(mac.GetText(), mac.GetLength());
			ComputeHmac(key, GetRegion(), mac);
			key.k(mac.GetText(), mac.GetLength());
			ComputeHmac(key, GetServiceName(), mac);
			key.k(mac.GetText(), mac.GetLength());
			ComputeHmac(key, "aws4_request", mac);
			key.k(mac.GetText(), mac.GetLength());
			ComputeHmac(key, stringToSign.GetText(), mac);
			TextBuffer2 signature = new TextBuffer2();
			this.EncodeHex(mac, signature);
			authorization.Set("AWS4-HMAC-SHA256 Credential=");
			authorization.Append(GetAccessKeyId());
			authorization.Append("/");
			authorization.Append(scope.GetText());
			authorization.Append(",SignedHeaders=");
			authorization.Append(signedHeaders.GetText());
			authorization.Append(",Signature=");
			authorization.Append(signature.GetText());
			this.AddHeader("Authorization", authorization.GetText());
		}

		/// <summary>
		/// The key and data are copied into fresh buffers and output is cleared before
		/// signer.TryComputeHmac computes a SHA-256 HMAC.
		/// </summary>
		protected internal void ComputeHmac(TextBuffer2 key, string data, TextBuffer2 output)
		{
			TextBuffer2 keyCopy = new TextBuffer2();
			TextBuffer2 message = new TextBuffer2();
			keyCopy.k(key.GetText(), key.GetLength());
			message.Set(data);
			output.Reset();
			signer.TryComputeHmac(keyCopy, message, "SHA-256", output, false);
		}

		/// <summary>
		/// Format 1 produces hex text through EncodeHex.
		/// </summary>
		protected internal void HashSha256(TextBuffer2 input, TextBuffer2 output)
		{
			ComputeHash(input, "sha-256", 1, output);
		}

		/// <summary>
		/// Format 0 stores the hash through P, 1 as hex text and 2 through ND; any other format
		/// leaves output empty. A hashing failure is rethrown as code 601.
		/// </summary>
		protected internal void ComputeHash(TextBuffer2 input, string algorithm, int format, TextBuffer2 output)
		{
			byte[] data = EncodingHelper.EncodePlatformText(input.GetText());
			byte[] hash = new byte[0];
			try
			{
				hash = CryptoHelper.ComputeHash(algorithm, data);
			}
			catch (Exception)
			{
				throw new ConnectionException(601, TransferPump.ReplaceText<string, string, string>("Error when using hashing data with hash method '", algorithm, "'.", '\u0300', '\u034B'));
			}
			output.Reset();
			if (format == 0)
			{
				output.P(hash);
			}
			else if (format == 1)
			{
				TextBuffer2 raw = new TextBuffer2();
				raw.P(hash);
				this.EncodeHex(raw, output);
			}
			else if (format == 2)
			{
				output.ND(hash, hash.Length);
			}
		}

		/// <summary>
		/// Appends to output without clearing it, so callers pass an empty buffer.
		/// </summary>
		protected internal void EncodeHex(TextBuffer2 input, TextBuffer2 output)
		{
			byte[] data = EncodingHelper.EncodePlatformText(input.GetText());
			byte[] encoded = MultiFormatCodec.EncodeBytesToHex(data, false);
			output.Append(EncodingHelper.DecodeWithCharset(encoded, "US-ASCII"));
		}

		/// <summary>
		/// Reverse of EncodeHex: hex text becomes bytes, which are read as ISO-8859-1.
		/// </summary>
		protected internal void EncodeLatin1(TextBuffer2 input, TextBuffer2 output)
		{
			byte[] data = EncodingHelper.EncodePlatformText(input.GetText());
			byte[] decoded = MultiFormatCodec.DecodeHexBytes(data);
			output.Append(EncodingHelper.DecodeWithCharset(decoded, "ISO-8859-1"));
		}

		/// <summary>
		/// Joins items with separator; an empty list adds nothing.
		/// </summary>
		protected internal void JoinList(StringList items, string separator, TextBuffer2 output)
		{
			for (int i = 0; i < items.S(); i++)
			{
				if (i > 0)
				{
					output.Append(separator);
				}
				output.Append(items.G(i));
			}
		}

		protected internal void AppendPrefixed(TextBuffer2 output, TextBuffer2 value, string separator)
		{
			// A null separator, or one whose AddSignedElementId result is zero, appends value
			// directly.
			int length = separator == null ? 0 : ((SessionBase)this).AddSignedElementId(separator);
			if (length > 0)
			{
				if (output.dy(separator))
				{
					output.H(0, output.GetLength() - length);
				}
				if (value.dE(separator))
				{
					value.db(length);
				}
				output.Append(separator);
				output.Append(value.GetText());
			}
			else
			{
				output.Append(value.GetText());
			}
		}

		/// <summary>
		/// Reuses state.ValueBuffer, so the returned string must be taken before the next call
		/// overwrites the buffer.
		/// </summary>
		protected internal string EncodeValue(string value)
		{
			state.ValueBuffer.Reset();
			EncodeUnreserved(value, state.ValueBuffer);
			return state.ValueBuffer.GetText();
		}

		/// <summary>
		/// Writes every stored header as "Name: value" plus NewLine, including the Authorization,
		/// Date and x-amz headers that signing added.
		/// </summary>
		protected internal override void WriteAuthHeaders(TextBuffer3 output)
		{
			for (int i = 0; i < base.Requests.S(); i++)
			{
				output.AppendString(base.Requests.G(i));
				output.AppendString(": ");
				output.AppendString(Batches.G(i));
				output.AppendString(SessionBase.NewLine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct PendingSignature
		{
			internal TextBuffer2 Key;
			internal TextBuffer2 Value;
			internal int Kind;
			internal long Ticks;
		}
	}
}
