/*
 * Adapts the ASP.NET request context to the program's IFileAccessor, IFileInfoReader,
 * IDirectoryWriter and IPathListReader interfaces. ContextFactory returns a ContextAdapter only
 * when ContextProvider reports a current context, and the adapter captures that context once, in
 * its constructor. Each Create call on the adapter builds a new wrapper: RequestWrapper and
 * ResponseWrapper wrap a request and a response taken from the captured context, and
 * SessionWrapper2 wraps the context itself. RequestWrapper parses the query string once, at
 * construction, to remember keys written without '='. It then merges those keys into its parameter
 * lookups. Most reads go through static helper calls, and their results are cast with 'as', which
 * gives null on a type mismatch.
 */
using System;
using System.Web;

namespace QuadeRix
{
	//----------------------------------------------------------------------------
	internal static class ContextFactory
	{
		/// <summary>
		/// Returns an adapter only when a current context exists and the probe call below does not
		/// throw. Any exception from the probe is swallowed and the result is null, so callers must
		/// handle null.
		/// </summary>
		public static IFileAccessor CreateWrapper()
		{
			object wrapper = null;
			if (ContextProvider.GetCurrentContext('Ő', 'Ĵ') != null)
			{
				try
				{
					// The returned value is discarded. The call is made only to see whether it
					// throws for this context, before the adapter is built.
					HttpServiceAccessor.GetRequest<HttpContext>(ContextProvider.GetCurrentContext('ƞ', 'Ǻ'), 509, 384);
					wrapper = new ContextAdapter();
				}
				catch (Exception)
				{
				}
			}
			return wrapper as IFileAccessor;
		}
		//----------------------------------------------------------------------------
		public static IFileAccessor CreateWrapperIfAllowed()
		{
			object wrapper;
			// Unlike CreateWrapper, this only checks that a current context exists and does not
			// probe it. It can therefore return an adapter for a context on which CreateWrapper
			// would return null.
			if (ContextProvider.GetCurrentContext('Ì', '¨') != null)
			{
				wrapper = new ContextAdapter();
			}
			else
			{
				wrapper = null;
			}
			return (IFileAccessor)wrapper;
		}
	}
	//----------------------------------------------------------------------------
	internal sealed class ContextAdapter : IFileAccessor
	{
		/// <summary>
		/// Holds the context captured at construction. Every member reads this one, not whatever
		/// context is current when the member is called.
		/// </summary>
		private DnsTcpHandler.ContextHolder context;
		//----------------------------------------------------------------------------
		public ContextAdapter()
		{
			context = new DnsTcpHandler.ContextHolder();
			// The 'as' cast leaves Context null if the current object is not an HttpContext, and
			// members then pass that null on to the helpers.
			context.Context = ContextProvider.GetCurrentContext('ξ', 'Ϛ') as HttpContext;
		}

		//----------------------------------------------------------------------------
		internal HttpContext GetContext()
		{
			return context.Context;
		}
		//----------------------------------------------------------------------------
		public string GetAuthenticationType()
		{
			object authenticationType = null;
			// Both the helper result and its Identity are checked for null, and the helper is
			// called again for each use. Null is returned if either one is missing.
			if ((CryptoServiceProxy.f<HttpContext>(context.Context, 569, 'ɣ') != null) && (CryptoServiceProxy.f<HttpContext>(context.Context, 569, 'ɣ').Identity != null))
			{
				authenticationType = CryptoServiceProxy.f<HttpContext>(context.Context, 569, 'ɣ').Identity.AuthenticationType;
			}
			return authenticationType as string;
		}
		//----------------------------------------------------------------------------
		public IFileInfoReader CreateRequest()
		{
			// A new RequestWrapper is built on each call, so its constructor's validation probe
			// and query parsing run again every time.
			object request = new RequestWrapper(HttpServiceAccessor.GetRequest<HttpContext>(context.Context, 575, 578));
			return (IFileInfoReader)request;
		}
		//----------------------------------------------------------------------------
		public IDirectoryWriter CreateResponse()
		{
			object response = new ResponseWrapper(ArchiveComponent2.e<HttpContext>(context.Context, 383, 372));
			return response as IDirectoryWriter;
		}
		//----------------------------------------------------------------------------
		public IPathListReader CreateSession()
		{
			// The session wrapper keeps the HttpContext itself rather than a session object, and
			// it looks the session up on every access.
			object session = new SessionWrapper2(context.Context);
			return (IPathListReader)session;
		}
		//----------------------------------------------------------------------------
		public string GetUserName()
		{
			object userName;
			// The null checks are the same as in GetAuthenticationType. Null is returned when
			// there is no such object or it has no Identity.
			if ((CryptoServiceProxy.f<HttpContext>(context.Context, 960, 'Κ') != null) && (CryptoServiceProxy.f<HttpContext>(context.Context, 315, 'š').Identity != null))
			{
				userName = CryptoServiceProxy.f<HttpContext>(context.Context, 807, 'ͽ').Identity.Name;
			}
			else
			{
				userName = null;
			}
			return userName as string;
		}
		//----------------------------------------------------------------------------
		public bool IsSecure()
		{
			bool isSecure = StructuralElement.u<HttpRequest>(HttpServiceAccessor.GetRequest<HttpContext>(context.Context, 437, 456), 148, 'Ù');
			return isSecure;
		}
		//----------------------------------------------------------------------------
		public bool IsInRole2(string a)
		{
			bool isInRole;
			// Only the outer object is null-checked here, not its Identity. When that object is
			// missing the answer is false rather than an exception.
			if (CryptoServiceProxy.f<HttpContext>(context.Context, 486, 'Ƽ') != null)
			{
				isInRole = CryptoServiceProxy.f<HttpContext>(context.Context, 589, 'ȗ').IsInRole(a);
			}
			else
			{
				isInRole = false;
			}
			return isInRole;
		}
		//----------------------------------------------------------------------------
		public string MapPath(string a)
		{
			// The path goes to the helper together with the HttpServerUtility taken from the
			// captured context. A result that is not a string becomes null.
			object path = MelmeTro.help.mft.pg_automationandintegrationenablingautomation_rst.I<string, HttpServerUtility>(MelmeTro.As4portOps.SendFile.i<HttpContext>(context.Context, 467, 509), a, 476, 431);
			return path as string;
		}
		//----------------------------------------------------------------------------
		internal sealed class ContextState
		{
			internal TimeZoneComponent primary;
			//----------------------------------------------------------------------------
			internal TimeZoneComponent secondary;
			//----------------------------------------------------------------------------
			internal ElementList mapping;
			//----------------------------------------------------------------------------
			internal string name;
			//----------------------------------------------------------------------------
			internal string title;
			//----------------------------------------------------------------------------
			internal string author;
			//----------------------------------------------------------------------------
			internal string source;
			//----------------------------------------------------------------------------
			internal int version;
			//----------------------------------------------------------------------------
			internal string url;
			//----------------------------------------------------------------------------
			internal string region;
			//----------------------------------------------------------------------------
			internal string token;
			//----------------------------------------------------------------------------
			internal string label;
			//----------------------------------------------------------------------------
			internal string summary;
			//----------------------------------------------------------------------------
			internal string code;
			//----------------------------------------------------------------------------
			internal int width;
			//----------------------------------------------------------------------------
			internal int height;
			//----------------------------------------------------------------------------
			internal ConnectionInfo3 left;
			//----------------------------------------------------------------------------
			internal ConnectionInfo3 right;
		}

		//----------------------------------------------------------------------------
		internal sealed class ContextHolder
		{
			internal CompressedDataPacket holder;
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime order and pack the two fields as it chooses. The struct
		/// therefore has no fixed memory layout and cannot be marshalled to native code.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct PositionInfo
		{
			internal int index;
			internal TextBuffer3 item;
		}
	}
	//----------------------------------------------------------------------------
	internal sealed class RequestWrapper : IFileInfoReader
	{
		/// <summary>The padding mode; the last two arguments are not used.</summary>
		internal static System.Security.Cryptography.PaddingMode GetPaddingMode<T0>(T0 algorithm, char check1, char check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.Padding;
		}

		/// <summary>
		/// Shared by all members: it holds the wrapped request and the Items list of query keys
		/// that appeared without an '=' sign.
		/// </summary>
		private MelmeTro.AppOps.Authenticate.RequestState state;
		//----------------------------------------------------------------------------
		private void CollectValuelessQueryKeys()
		{
			// The query text is read from a Uri value taken from the request. A 'as string' cast
			// gives null if the value is not a string.
			object query = MelmeTro.SoapportOps.ExecuteEndpoint.I<Uri>(XmlTree.u<HttpRequest>(state.Request, 'L', '\u001E'), 662, 681);
			// Returns early when the query is empty, which leaves Items empty.
			if (ReadOnlyItemException.ParseBool<string>(query as string, 63, 105))
			{
				return;
			}
			// Only the text from index 1 on is kept, so the first character is dropped before
			// splitting.
			query = OpmlReader.SliceFrom<string>(query as string, 1, 542, 528);
			string[] pairs = (string[])MelmeTro.RnifportOps.ReceiveFile.SplitString<string>((string)query, new char[]{
				'&'
			}, '\b', 43);
			// Example: for 'a&b=1&c' the pairs are 'a', 'b=1' and 'c'. 'a' and 'c' split into one
			// part each and are added, while 'b=1' splits into two parts and is skipped. 'k=' also
			// gives two parts, the second empty, so it is skipped too.
			for (int index = 0; index < pairs.Length; index++)
			{
				string[] parts = (string[])MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(pairs[index], new char[]{
					'='
				}, 'έ', 910);
				if (parts.Length == 1)
				{
					// Each key passes through DataCodec.TransformText before it is stored. Items
					// therefore holds the transformed text, and GetParameterValues compares the
					// requested name against that form.
					state.Items.Add(DataCodec.TransformText(3, parts[0]));
				}
			}
		}
		//----------------------------------------------------------------------------
		public RequestWrapper(HttpRequest request)
		{
			state = new MelmeTro.AppOps.Authenticate.RequestState();
			state.Request = request;
			try
			{
				// The count is discarded; what matters is that the collection is read. ASP.NET
				// raises HttpRequestValidationException when a validated request collection is
				// read, and catching it here keeps construction from failing.
				SolviTiaorBase.CountEntries<System.Collections.Specialized.NameObjectCollectionBase>(SearchFunction.i<HttpRequest>(state.Request, 710, 641), 792, 816);
			}
			catch (HttpRequestValidationException)
			{
			}
			// Items must exist before CollectValuelessQueryKeys runs, because that method adds to
			// it. Swapping these two lines would throw NullReferenceException.
			state.Items = new System.Collections.ArrayList();
			CollectValuelessQueryKeys();
		}
		//----------------------------------------------------------------------------
		internal HttpRequest GetRequest()
		{
			return state.Request;
		}
		//----------------------------------------------------------------------------
		public string GetRawUrl()
		{
			object rawUrl = DrawingPart.q<HttpRequest>(state.Request, 630, 559);
			return (string)rawUrl;
		}
		//----------------------------------------------------------------------------
		public string[] GetAllParameterNames()
		{
			// The array is sized up front as the valueless keys plus the counts of two request
			// collections, then filled in that same order. Duplicates are kept: with Items {'x'},
			// first keys {'a'} and second keys {'a','b'}, the result is {'x','a','a','b'}.
			int count = Pop3Connection.CountItems<System.Collections.ArrayList>(state.Items, 750, 'ʢ') + SolviTiaorBase.CountEntries<System.Collections.Specialized.NameObjectCollectionBase>(MetaQuery.q<HttpRequest>(state.Request, 132, 184), 882, 858) + SolviTiaorBase.CountEntries<System.Collections.Specialized.NameObjectCollectionBase>(SearchFunction.i<HttpRequest>(state.Request, 79, 8), 5, 45);
			string[] names = new string[count];
			int index = 0;
			object enumerator = MySqlKeys.GetItemEnumerator<System.Collections.ArrayList>(state.Items, 1, 81);
			try
			{
				while (((System.Collections.IEnumerator)enumerator).MoveNext())
				{
					names[index++] = (string)((System.Collections.IEnumerator)enumerator).Current;
				}
			}
			finally
			{
				System.IDisposable disposable = enumerator as System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			foreach (string key in (string[])PgpEncryptionProcessor.GetAllKeys<System.Collections.Specialized.NameValueCollection>(MetaQuery.q<HttpRequest>(state.Request, 502, 458), 'Ω', 982))
			{
				names[index++] = key;
			}
			foreach (string key in (string[])PgpEncryptionProcessor.GetAllKeys<System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 675, 740), 'ϯ', 912))
			{
				names[index++] = key;
			}
			return names;
		}
		//----------------------------------------------------------------------------
		public string GetParameter(string a)
		{
			// Returns the first value, or null when there is none. In the valueless-key branch the
			// empty-string marker is added first, so such a key yields '' even if the query also
			// gives it a value.
			string[] values = GetParameterValues(a);
			return (values != null && values.Length != 0) ? values[0] : null;
		}
		//----------------------------------------------------------------------------
		public string[] GetParameterValues(string a)
		{
			System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
			object result;
			// If the first collection has a value for the name, its values are returned on their
			// own. In that case the valueless keys and the query string are not consulted.
			if (CertificateStore4.GetNameValue<string, System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 634, 573), a, 531, 637) != null)
			{
				result = NameValueEncoder.GetNameValues<string, System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 202, 141), a, 685, 699);
			}
			else
			{
				// Otherwise the list is built from one empty string, if the name was seen without
				// '=', followed by every query-string value for it. For '?id=5&id=6' and name 'id'
				// this gives {'5','6'}. With no match at all the result is an empty array, not
				// null.
				if (NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(state.Items, a, '̼', 831))
				{
					values.Add("");
				}
				if (CertificateStore4.GetNameValue<string, System.Collections.Specialized.NameValueCollection>(MetaQuery.q<HttpRequest>(state.Request, 370, 334), a, 622, 512) != null)
				{
					values.AddRange(state.Request.QueryString.GetValues(a));
				}
				result = values.ToArray();
			}
			return (string[])result;
		}
		//----------------------------------------------------------------------------
		public string GetPathInfo()
		{
			object value = DeletedRecordsQuery.k<HttpRequest>(state.Request, '̍', '̡');
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string GetHttpMethod()
		{
			object value = MelmeTro.help.mft.pg_allops_rst.k<HttpRequest>(state.Request, 515, 'ɼ');
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string GetHostName()
		{
			object value = EdiHelpers.FormatAsString<object>(XmlTree.u<HttpRequest>(state.Request, 'ʶ', 'ˤ'), 'ɇ', 513);
			return value as string;
		}
		//----------------------------------------------------------------------------
		public int GetContentLength()
		{
			int length = AzureBlobFileService.V<HttpRequest>(state.Request, 378, 264);
			return length;
		}
		//----------------------------------------------------------------------------
		public string[] GetAcceptTypes()
		{
			object values = PgpEncryptionProcessor.GetAllKeys<System.Collections.Specialized.NameValueCollection>(MelmeTro.api.profile_rsd.GetHeaders<HttpRequest>(state.Request, 427, 395), 'Æ', 185);
			return (string[])values;
		}
		//----------------------------------------------------------------------------
		public string GetFormValue(string a)
		{
			object value = CertificateStore4.GetNameValue<string, System.Collections.Specialized.NameValueCollection>(MelmeTro.api.profile_rsd.GetHeaders<HttpRequest>(state.Request, 934, 902), a, 793, 887);
			return (string)value;
		}
		//----------------------------------------------------------------------------
		public string[] GetCookieNames()
		{
			// The array is sized from the cookie collection's count, then filled by enumerating
			// the same collection fetched again, so the two must agree in length.
			string[] names = new string[SolviTiaorBase.CountEntries<System.Collections.Specialized.NameObjectCollectionBase>(ZipWriterCore.y<HttpRequest>(state.Request, 537, 560), 554, 514)];
			int index = 0;
			object enumerator = MelmeTro.help.mft.pg_RSBcache_rst.Enumerate<System.Collections.Specialized.NameObjectCollectionBase>(ZipWriterCore.y<HttpRequest>(state.Request, 478, 503), '\u0011', 11);
			try
			{
				while (((System.Collections.IEnumerator)enumerator).MoveNext())
				{
					names[index++] = (string)((System.Collections.IEnumerator)enumerator).Current;
				}
			}
			finally
			{
				System.IDisposable disposable = enumerator as System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return names;
		}
		//----------------------------------------------------------------------------
		public string GetCookieValue(string a)
		{
			// Null when no cookie with that name is found. Otherwise the value is read from the
			// cookie through a helper.
			object cookie = VLookupFunction.x<System.Web.HttpCookieCollection, string>(ZipWriterCore.y<HttpRequest>(state.Request, 637, 596), a, 'ͬ', 828);
			object value;
			if ((System.Web.HttpCookie)cookie != null)
			{
				value = ValueItem.y<System.Web.HttpCookie>(cookie as System.Web.HttpCookie, 560, 'Ȗ');
			}
			else
			{
				value = null;
			}
			return (string)value;
		}
		//----------------------------------------------------------------------------
		public string GetUserHostAddress()
		{
			object value = state.Request.UserHostAddress;
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string GetFilePath()
		{
			object value = IdentityEncoder.i<HttpRequest>(state.Request, 997, 'Ϋ');
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string GetQueryString()
		{
			object value = SegmentList.GetContentType<HttpRequest>(state.Request, 423, 440);
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string[] GetFormKeys()
		{
			object values = PgpEncryptionProcessor.GetAllKeys<System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 707, 645), 'ƣ', 476);
			return (string[])values;
		}
		//----------------------------------------------------------------------------
		public string GetHeaderValue2(string a)
		{
			object value = CertificateStore4.GetNameValue<string, System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 145, 215), a, 920, 1014);
			return value as string;
		}
		//----------------------------------------------------------------------------
		public InputStream GetBrowser()
		{
			object stream = (InputStream)RequestCaster.GetInputStream<HttpRequest>(state.Request, 837, 885);
			return (InputStream)stream;
		}
		//----------------------------------------------------------------------------
		public string ReadBodyText()
		{
			System.Text.Encoding encoding = (System.Text.Encoding)(object)SolviTiaion4.N<HttpRequest>(state.Request, 'î', 150);
			// The reader leaves the request stream open: the request is read on after its body
			// (its length, for the access log).
			System.IO.Stream stream = (System.IO.Stream)(object)RequestCaster.GetInputStream<HttpRequest>(state.Request, 884, 836);
			// Passing true lets a byte-order mark in the body override the given encoding. 1024 is
			// the reader's buffer size.
			using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, encoding, true, 1024, true))
			{
				// Reading starts at the stream's current position. If the body was already partly
				// read, only the remainder is returned.
				object body = EdiListener.ReadTextToEnd<System.IO.TextReader>(reader, 2, 99);
				return body as string;
			}
		}
		//----------------------------------------------------------------------------
		public string GetApplicationPath()
		{
			object value = IdentityEncoder.i<HttpRequest>(state.Request, 609, 'Ȭ');
			return (string)value;
		}
		//----------------------------------------------------------------------------
		public string GetItem(string a)
		{
			object value = PgpHashProcessorBase.g<HttpRequest, string>(state.Request, a, 58, 102);
			return (string)value;
		}
		//----------------------------------------------------------------------------
		public string[] GetQueryKeys()
		{
			object values = PgpEncryptionProcessor.GetAllKeys<System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 921, 990), 'ȕ', 618);
			return values as string[];
		}
		//----------------------------------------------------------------------------
		public string GetQueryValue(string a)
		{
			object value = CertificateStore4.GetNameValue<string, System.Collections.Specialized.NameValueCollection>(MetaQuery.q<HttpRequest>(state.Request, 842, 886), a, 508, 402);
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string GetFormField(string a)
		{
			object value = CertificateStore4.GetNameValue<string, System.Collections.Specialized.NameValueCollection>(SearchFunction.i<HttpRequest>(state.Request, 767, 696), a, 787, 893);
			return value as string;
		}
		//----------------------------------------------------------------------------
		public string GetServerVariable(string name)
		{
			return SearchFunction.GetServerVariables<HttpRequest>(state.Request, 0, 0)[name];
		}
		//----------------------------------------------------------------------------
		public string[] GetServerVariableNames()
		{
			object values = PgpEncryptionProcessor.GetAllKeys<System.Collections.Specialized.NameValueCollection>(MetaQuery.q<HttpRequest>(state.Request, 265, 309), 'Ã', 188);
			return values as string[];
		}
		//----------------------------------------------------------------------------
		public string GetRequestPath()
		{
			object value = state.Request.PathInfo;
			return (string)value;
		}
		//----------------------------------------------------------------------------
		public string GetRequestUri()
		{
			object value = EdiHelpers.FormatAsString<object>(MetaQuery.q<HttpRequest>(state.Request, 734, 738), '¦', 224);
			return (string)value;
		}
		//----------------------------------------------------------------------------
		public bool IsLocal()
		{
			bool isLocal = StructuralElement.u<HttpRequest>(state.Request, 56, 'u');
			return isLocal;
		}
		//----------------------------------------------------------------------------
		public bool IsUserInRole(string a)
		{
			// Uses the context that is current on the calling thread at call time, not the request
			// this wrapper holds.
			bool isInRole = CryptoServiceProxy.f<HttpContext>(ContextProvider.GetCurrentContext('\u009A', 'þ'), 938, 'ϰ').IsInRole(a);
			return isInRole;
		}
		//----------------------------------------------------------------------------
		public void TransferTo(string a)
		{
			// Also uses the current context. Passing true to HttpServerUtility.Transfer keeps the
			// QueryString and Form collections for the target page.
			MelmeTro.As4portOps.SendFile.i<HttpContext>(ContextProvider.GetCurrentContext('ɥ', 'ȁ'), 757, 731).Transfer(a, true);
		}
		//----------------------------------------------------------------------------
		internal sealed class CipherState
		{
			internal uint[] keyWords;
			//----------------------------------------------------------------------------
			internal uint[] keyBuffer;
		}
	}
	//----------------------------------------------------------------------------
	internal sealed class ResponseWrapper : IDirectoryWriter
	{
		/// <summary>
		/// Holds the one HttpResponse passed to the constructor; every member acts on it.
		/// </summary>
		private MelmeTro.pub.api_singleton_rst.ResponseHolder holder;
		//----------------------------------------------------------------------------
		public ResponseWrapper(HttpResponse response)
		{
			holder = new MelmeTro.pub.api_singleton_rst.ResponseHolder();
			holder.Response = response;
		}
		//----------------------------------------------------------------------------
		internal HttpResponse GetResponse()
		{
			return holder.Response;
		}
		//----------------------------------------------------------------------------
		public void SetHeader(string name, string value)
		{
			AtanFunction.W<string, HttpResponse, string>(holder.Response, name, value, 776, '͡');
		}
		//----------------------------------------------------------------------------
		public void SetCookie(string name, string value)
		{
			MelmeTro.OftpportOps.SendEndResponse.D<HttpResponse, System.Web.HttpCookie>(holder.Response, new System.Web.HttpCookie(name, value), 112, 50);
		}
		//----------------------------------------------------------------------------
		public void Close()
		{
			Condition.i<HttpResponse>(holder.Response, '̞', 845);
		}
		//----------------------------------------------------------------------------
		public void SetStatus(int code, string description)
		{
			// The code is set before the description. In ASP.NET, assigning StatusCode resets
			// StatusDescription, so the reverse order could lose the description.
			SetStatusCode2(code);
			SetStatusDescription(description);
		}
		//----------------------------------------------------------------------------
		public bool IsClientConnected()
		{
			bool connected = HttpConnectorBase.N<HttpResponse>(holder.Response, 96, 103);
			return connected;
		}
		//----------------------------------------------------------------------------
		public void SetStatusCode2(int code)
		{
			As2Sender.SetStatusCode<HttpResponse>(holder.Response, code, 148, '\u008C');
		}
		//----------------------------------------------------------------------------
		public int GetStatusCode()
		{
			int code = MelmeTro.api.logs_rsd.n<HttpResponse>(holder.Response, 474, 504);
			return code;
		}
		//----------------------------------------------------------------------------
		public void SetStatusDescription(string description)
		{
			ObjectIdentifierValue.l<HttpResponse, string>(holder.Response, description, 730, 655);
		}
		//----------------------------------------------------------------------------
		public void WriteAndFlush(string text)
		{
			// After Flush the headers and buffered output have been sent. ASP.NET then rejects
			// later status, header or redirect changes on this response.
			CertificateChoice.s<HttpResponse, string>(holder.Response, text, false, 666, 690);
			holder.Response.Flush();
		}
		//----------------------------------------------------------------------------
		public void Redirect(string url)
		{
			try
			{
				MelmeTro.TimerOps.Start.G<HttpResponse, string>(holder.Response, url, 972, 935);
			}
			catch (System.Threading.ThreadAbortException e)
			{
				// Redirect ends the request with a thread abort, which the engine takes as a script
				// error, so ASP.NET never resets it: it would stay on the pool thread and abort the
				// thread's next work. It is reset here and goes on as the script's error.
				System.Threading.Thread.ResetAbort();
				// Only the abort's message is copied into the RSBException. Any exception other
				// than a thread abort passes through unchanged.
				throw new MelmeTro.RSBException("_response.redirect", e.Message);
			}
		}
		//----------------------------------------------------------------------------
		public void SetBuffering(bool buffer)
		{
			MelmeTro.AppOps.Authenticate.y<HttpResponse>(holder.Response, buffer, 638, 'Ȇ');
		}
		//----------------------------------------------------------------------------
		public string GetRedirectLocation()
		{
			object location = NumericValue.I<HttpResponse>(holder.Response, 424, 500);
			return location as string;
		}
		public bool GetBuffering()
		{
			return holder.Response.BufferOutput;
		}
		public void WriteFile(string path)
		{
			holder.Response.WriteFile(path);
		}

		/// <summary>
		/// Must run on the thread that entered the monitor on this same object, or Monitor.Exit
		/// throws SynchronizationLockException. A value-type argument would be boxed into a new
		/// object that no thread has entered.
		/// </summary>
		internal static void ReleaseLock<T0>(T0 lockObject, int key1, int key2)
		{
			System.Threading.Monitor.Exit(lockObject);
		}
	}
	internal sealed class SessionWrapper2 : IPathListReader
	{
		/// <summary>
		/// Keeps the HttpContext, not the session, so each member fetches the session anew and
		/// handles the case where there is none.
		/// </summary>
		private DnsTcpHandler.ContextHolder holder;
		//----------------------------------------------------------------------------
		public SessionWrapper2(HttpContext context)
		{
			holder = new DnsTcpHandler.ContextHolder();
			holder.Context = context;
		}
		//----------------------------------------------------------------------------
		public string[] GetValues()
		{
			// With no session the count is 0 and an empty array is returned. Otherwise each entry
			// is the index-th element of a helper result, converted to text, and that result is
			// fetched again on every pass of the loop.
			int count = TbsEncoder.f<HttpContext>(holder.Context, 581, 'ȝ') != null ? MelmeTro.OpenpgpportOps.ListPGPKey.q<System.Web.SessionState.HttpSessionState>(TbsEncoder.f<HttpContext>(holder.Context, 198, '\u009E'), 896, 899) : 0;
			string[] keys = new string[count];
			for (int index = 0; index < count; index++)
			{
				keys[index] = EdiHelpers.FormatAsString<object>(gI.d<System.Web.SessionState.HttpSessionState>(TbsEncoder.f<HttpContext>(holder.Context, 987, '\u0383'), 834, 824)[index], 'ϛ', 925);
			}
			return keys;
		}
		//----------------------------------------------------------------------------
		public string GetValue(string a)
		{
			object value = null;
			if (TbsEncoder.f<HttpContext>(holder.Context, 823, 'ͯ') != null)
			{
				value = ConnectionProxy3.d<System.Web.SessionState.HttpSessionState, string>(TbsEncoder.f<HttpContext>(holder.Context, 351, 'ć'), a, 932, 978);
			}
			// Null when there is no session or no stored value. Any other object is returned as
			// its ToString text, so a stored int 5 comes back as '5'.
			return value != null ? value.ToString() : null;
		}
		//----------------------------------------------------------------------------
		public void SetValue(string a, string b)
		{
			// Writes are dropped silently when there is no session. A value already stored under
			// the same name is replaced.
			if (TbsEncoder.f<HttpContext>(holder.Context, 76, '\u0014') != null)
			{
				TbsEncoder.f<HttpContext>(holder.Context, 483, 'ƻ')[a] = b;
			}
		}
	}
}
