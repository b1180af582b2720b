/*
 * Adapts the ASP.NET HttpContext to the feed interfaces. WebRequestContext keeps the context it
 * finds at construction and builds wrappers over its request, its response and its session. It
 * also answers identity and role queries through the object that MakeDir.n returns.
 * HttpRequestWrapper parses the raw query once, when it is constructed, to keep keys that have no
 * '='. It merges those keys with the names from two request collections. HttpResponseWrapper
 * forwards header, cookie, status, redirect, buffering and file output calls to the response.
 * SessionStateWrapper reads and writes session items and tolerates a missing session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;

namespace shared30l
{
	#pragma warning disable 1591

	/// <summary>
	/// Every wrapper it returns is built on the context captured at construction, not on whatever
	/// context is current when the call is made.
	/// </summary>
	internal sealed class WebRequestContext : IFeedNode
	{
		private HttpContext m_context = null;

		public WebRequestContext()
		{
			// Construct only while a request is in progress; the RequestContextFactory methods
			// check this first.
			m_context = Test.GetHttpContext(923, 937);
		}

		internal HttpContext GetHttpContext()
		{
			HttpContext retVal = m_context;
			return retVal;
		}

		public string GetTitle()
		{
			string retVal;
			// Like GetDescription, this returns null when there is no user or no identity.
			if(MakeDir.n(m_context, 299, 301) != null && MakeDir.n(m_context, 299, 301).Identity != null)
				retVal = MakeDir.n(m_context, 299, 301).Identity.AuthenticationType;
			else
				retVal = null;
			return retVal;
		}

		/// <summary>
		/// Each call makes a new wrapper, so the query's bare keys are parsed again every time.
		/// </summary>
		public IAttributeSet GetChannel()
		{
			IAttributeSet retVal = new HttpRequestWrapper(VerifyScript.GetHttpRequest(m_context, 4, 37));
			return retVal;
		}

		public IAttributeEditor GetMetadata()
		{
			IAttributeEditor retVal = new HttpResponseWrapper(ResponseOf(m_context, 142, 190));
			return retVal;
		}

		public ITextSource GetImages()
		{
			ITextSource retVal = new SessionStateWrapper(m_context);
			return retVal;
		}

		/// <summary>
		/// Returns Identity.Name when both the MakeDir.n result and its Identity are non-null, and
		/// null otherwise.
		/// </summary>
		public string GetDescription()
		{
			string retVal;
			if(MakeDir.n(m_context, 298, 300) != null && MakeDir.n(m_context, 264, 270).Identity != null)
				retVal = MakeDir.n(m_context, 46, 40).Identity.Name;
			else
				retVal = null;
			return retVal;
		}

		public bool IsEnabled()
		{
			bool retVal = AssemblyOperationFinder.M(VerifyScript.GetHttpRequest(m_context, 996, 965), 824, 875);
			return retVal;
		}

		/// <summary>
		/// When MakeDir.n yields null, the role check gives false rather than an exception.
		/// </summary>
		public bool HasAttribute(string role)
		{
			bool retVal;
			if(MakeDir.n(m_context, 309, 307) != null)
				retVal = MakeDir.n(m_context, 268, 266).IsInRole(role);
			else
				retVal = false;
			return retVal;
		}

		/// <summary>
		/// The result comes from Get.MapPath applied to the context's server object and the given
		/// path.
		/// </summary>
		public string GetAttribute(string path)
		{
			string retVal = Get.MapPath(SymmetricCrypto.GetServer(m_context, 939, 914), path, 343, 299);
			return retVal;
		}

		internal static HttpResponse ResponseOf(HttpContext context, int b, int o)
		{
			return context.Response;
		}

		/// <summary>
		/// Index is the zero-based position of the capture in the searched string.
		/// </summary>
		internal static int GetCaptureIndex(Capture capture, int b, int o)
		{
			return capture.Index;
		}
	}



	/// <summary>
	/// m_bareKeys holds the query keys that have no '=' sign. It is filled once in the constructor
	/// and later merged into GetPairs results.
	/// </summary>
	internal sealed class HttpRequestWrapper : IAttributeSet
	{
		private HttpRequest m_request = null;
		private ArrayList m_bareKeys;

		public HttpRequestWrapper(HttpRequest request)
		{
			m_request = request;
			m_bareKeys = new ArrayList();
			this.LoadBareKeys();
		}

		/// <summary>
		/// Example: for a query "?a=1&amp;flag", the text from index 1 is "a=1&amp;flag". That
		/// splits on '&amp;' into "a=1" and "flag", and only "flag" stays as one part when split on
		/// '='. So only "flag" is passed through ArraySlicer.r and stored.
		/// </summary>
		private void LoadBareKeys()
		{
			string query = RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(NamespaceDeclaration2.GetRequestUrl(m_request, 923, 968), 932, 938);
			// An empty query leaves m_bareKeys empty.
			if(NullableText.IsEmptyText(query, 53, 83) == true)
				return;

			query = CryptoPlatformHelpers.GetSubstring(query, 1, 299, 277);
			string[] pairs = ListOperations.SplitText(query, new char[] { '&' }, 4, 1);
			foreach (string pair in pairs)
			{
				string[] bits = ListOperations.SplitText(pair, new char[] { '=' }, 142, 139);
				if(bits.Length == 1)
					m_bareKeys.Add(ArraySlicer.r(3, bits[0]));
			}
		}

		internal HttpRequest GetRequest()
		{
			HttpRequest retVal = m_request;
			return retVal;
		}

		public string GetName()
		{
			string retVal = SymmetricCrypto.GetRequestInfo(m_request, 996, 993);
			return retVal;
		}

		/// <summary>
		/// The array is sized from three counts and then filled in the same order: bare keys, then
		/// the query-string keys, then the keys of the RequestUtils.v collection. Example: 1 bare
		/// key, 2 query keys and 3 others give a 6-slot array.
		/// </summary>
		public string[] GetPairs()
		{
			int totalLen = TryElement.CountItems(m_bareKeys, 135, 180);
			totalLen += AzureFileService.GetCount(IncludeNode.GetQueryString(m_request, 309, 338), 458, 491);
			totalLen += AzureFileService.GetCount(RequestUtils.v(m_request, 999, 906), 343, 374);
			string[] allVals = new string[totalLen];
			int writeIndex = 0;

			IEnumerator keys = Asn1BigInteger.GetListEnumerator(m_bareKeys, 242, 162);
			while (keys.MoveNext())
			{
				string qs = (string)keys.Current;
				allVals[writeIndex++] = qs;
			}

			string[] qsVals = DsaKeyBase.GetKeyNames(IncludeNode.GetQueryString(m_request, 347, 316), 62, 93);
			foreach (string qsVal in qsVals)
				allVals[writeIndex++] = qsVal;

			qsVals = DsaKeyBase.GetKeyNames(RequestUtils.v(m_request, 465, 444), 851, 816);
			foreach (string qsVal in qsVals)
				allVals[writeIndex++] = qsVal;

			return allVals;
		}

		/// <summary>
		/// When the RequestUtils.v collection has no value for name, a bare key gives "" here. A
		/// name found nowhere gives null.
		/// </summary>
		public string GetFirstValue(string name)
		{
			string[] vals = this.GetPairs(name);
			string retVal;
			if(vals == null || vals.Length < 1)
				retVal = null;
			else
				retVal = vals[0];
			return retVal;
		}

		/// <summary>
		/// If the RequestUtils.v collection holds name, only its values are returned. Otherwise a
		/// bare key adds one empty string ahead of the query-string values. An absent name then
		/// yields an empty array, not null.
		/// </summary>
		public string[] GetPairs(string name)
		{
			List<string> allVals = new List<string>();
			string[] retVal;
			if(Filter.GetValue(RequestUtils.v(m_request, 847, 802), name, 271, 308) != null)
				retVal = SessionHelpers.GetValues(RequestUtils.v(m_request, 606, 563), name, 861, 853);
			else
			{
				if(CertInfoSequence.ContainsItem(m_bareKeys, name, 707, 733) == true)
					allVals.Add("");
				if(Filter.GetValue(IncludeNode.GetQueryString(m_request, 741, 642), name, 295, 284) != null)
					allVals.AddRange(m_request.QueryString.GetValues(name));
				retVal = allVals.ToArray();
			}
			return retVal;
		}

		public string GetDisplay()
		{
			string retVal = SymmetricCrypto.GetRequestInfo(m_request, 38, 32);
			return retVal;
		}

		public string GetValue()
		{
			string retVal = KeyedDigestContent.GetRequestField(m_request, 320, 287);
			return retVal;
		}

		public string GetDefault()
		{
			string retVal = KeyedDigestContent.ToText(NamespaceDeclaration2.GetRequestUrl(m_request, 201, 154), 839, 768);
			return retVal;
		}

		public int GetCount()
		{
			int retVal = RestrictDirective.GetContentLength(m_request, 574, 628);
			return retVal;
		}

		public string[] GetValues()
		{
			string[] retVal = DsaKeyBase.GetKeyNames(SocketForwarder.SelectRequestValues(m_request, 471, 483), 839, 804);
			return retVal;
		}

		public string GetText(string name)
		{
			string retVal = Filter.GetValue(SocketForwarder.SelectRequestValues(m_request, 873, 861), name, 748, 727);
			return retVal;
		}

		public string[] GetKeys()
		{
			// Sized from the cookie count, then filled from the enumerator that
			// AddressListHelper.x returns; each element is cast to string.
			string[] retVal = new string[AzureFileService.GetCount(StringTokenizer.GetCookies(m_request, 335, 351), 636, 605)];
			int i = 0;
			IEnumerator cookies = AddressListHelper.x(StringTokenizer.GetCookies(m_request, 947, 931), 57, 98);
			while (cookies.MoveNext())
			{
				retVal[i++] = (string)cookies.Current;
			}
			return retVal;
		}

		/// <summary>
		/// Returns null when no cookie with that name is found; otherwise returns what Move.h gives
		/// for the cookie.
		/// </summary>
		public string GetValue(string name)
		{
			HttpCookie c = MakeDir.Y(StringTokenizer.GetCookies(m_request, 223, 207), name, 725, 698);
			string retVal;
			if(c != null)
				retVal = Move.h(c, 82, 40);
			else
				retVal = null;
			return retVal;
		}

		public string GetLocalName()
		{
			string retVal = RSBTemplatePanel.ArgArrayTypeConverter.GetUriPart(NamespaceDeclaration2.GetRequestUrl(m_request, 14, 93), 33, 44);
			return retVal;
		}

		public string GetPrefix()
		{
			string retVal = Global.r(m_request, 172, 188);
			return retVal;
		}

		public string[] GetChildNames()
		{
			string[] retVal = DsaKeyBase.GetKeyNames(SocketForwarder.SelectRequestValues(m_request, 675, 662), 159, 252);
			return retVal;
		}

		public string GetFlag(string name)
		{
			string retVal = Filter.GetValue(SocketForwarder.SelectRequestValues(m_request, 189, 136), name, 547, 536);
			return retVal;
		}

		/// <summary>
		/// Decodes the input stream with the request's content encoding. Both using blocks dispose
		/// the reader and the stream once RSBLinkButton.Y has returned.
		/// </summary>
		public string GetText()
		{
			Encoding cs = RsaPrivateKeySpec.ContentEncodingOf(m_request, 11, 116);
			using (Stream inp = UriInfo.GetInputStream(m_request, 225, 192))
			using (StreamReader rdr = new StreamReader(inp, cs))
			{
				return RSBLinkButton.Y(rdr, 783, 834);
			}
		}

		public string GetNamespace()
		{
			string retVal = KeyedDigestContent.GetRequestField(m_request, 361, 265);
			return retVal;
		}

		public string GetList(string name)
		{
			string retVal = OutputBuffer.Y(m_request, name, 243, 146);
			return retVal;
		}

		public string[] GetFlags()
		{
			string[] retVal = DsaKeyBase.GetKeyNames(RequestUtils.v(m_request, 934, 971), 907, 1000);
			return retVal;
		}

		public string GetSource(string name)
		{
			string retVal = Filter.GetValue(IncludeNode.GetQueryString(m_request, 1002, 909), name, 114, 73);
			return retVal;
		}

		public string GetTarget(string name)
		{
			string retVal = Filter.GetValue(RequestUtils.v(m_request, 625, 540), name, 808, 787);
			return retVal;
		}

		public string[] GetList()
		{
			string[] retVal = DsaKeyBase.GetKeyNames(IncludeNode.GetQueryString(m_request, 634, 541), 492, 399);
			return retVal;
		}

		public string GetSource()
		{
			string retVal = KeyedDigestContent.GetRequestField(m_request, 806, 839);
			return retVal;
		}

		public string GetTarget()
		{
			string retVal = KeyedDigestContent.ToText(IncludeNode.GetQueryString(m_request, 105, 14), 916, 979);
			return retVal;
		}

		public bool HasChildren()
		{
			bool retVal = AssemblyOperationFinder.M(m_request, 201, 154);
			return retVal;
		}

		/// <summary>
		/// DateTime is immutable, so the ref argument is left unchanged and only the returned value
		/// carries the added milliseconds.
		/// </summary>
		internal static DateTime AddMillisecondsTo(ref DateTime time, double milliseconds, int h, int o)
		{
			return time.AddMilliseconds(milliseconds);
		}

		internal static void ConnectSocket(Socket socket, EndPoint endPoint, int h, int o)
		{
			socket.Connect(endPoint);
		}

		internal static void StartThread(Thread thread, int b, int h)
		{
			thread.Start();
		}
	}



	/// <summary>
	/// Each member makes a single call on the wrapped response, except SetAt, which makes two.
	/// </summary>
	internal sealed class HttpResponseWrapper : IAttributeEditor
	{
		private HttpResponse m_response = null;

		public HttpResponseWrapper(HttpResponse response)
		{
			m_response = response;
		}

		internal HttpResponse GetHttpResponse()
		{
			HttpResponse retVal = m_response;
			return retVal;
		}

		public void SetAttribute(string name, string value)
		{
			ItemFilter.AddResponseHeader(m_response, name, value, 259, 305);
		}

		public void AddAttribute(string name, string value)
		{
			Adler32Checksum.AddCookie(m_response, new HttpCookie(name, value), 836, 810);
		}

		public void Clear()
		{
			CacheWriteStream.EndResponse(m_response, 863, 860);
		}

		/// <summary>
		/// Sets the code first and the description second. RemoveAt passes the code to
		/// TryElement.SetStatusCode, and Remove passes the description to
		/// PatternFilter.SetStatusDescription.
		/// </summary>
		public void SetAt(int code, string description)
		{
			this.RemoveAt(code);
			this.Remove(description);
		}

		public bool IsEmpty()
		{
			bool retVal = ReportHelpers.IsBufferOutput(m_response, 686, 649);
			return retVal;
		}

		public void RemoveAt(int code)
		{
			TryElement.SetStatusCode(m_response, code, 581, 608);
		}

		public void Remove(string description)
		{
			PatternFilter.SetStatusDescription(m_response, description, 89, 110);
		}

		public void SetName(string value)
		{
			KeyEntry2.RedirectTo(m_response, value, true, 671, 747);
		}

		public void SetValue(string value)
		{
			TargetInfoBlock.WriteFileResponse(m_response, value, 905, 1006);
		}

		public void SetFlag(bool buffer)
		{
			SocketResponseWriter.SetBufferOutput(m_response, buffer, 933, 1001);
		}

		public string GetName()
		{
			string retVal = TargetInfoBlock.GetRedirectLocation(m_response, 222, 145);
			return retVal;
		}

		/// <summary>
		/// Directory.GetFiles searches only the top directory and returns full paths. It throws
		/// DirectoryNotFoundException when path does not exist.
		/// </summary>
		internal static string[] GetFiles(string path, string searchPattern, int h, int o)
		{
			return Directory.GetFiles(path, searchPattern);
		}
	}



	/// <summary>
	/// Every member looks the session up again through ItemFilter.GetSession. When that returns
	/// null, each one returns empty or null, or does nothing.
	/// </summary>
	internal sealed class SessionStateWrapper : ITextSource
	{
		private HttpContext m_context = null;

		public SessionStateWrapper(HttpContext context)
		{
			m_context = context;
		}

		/// <summary>
		/// With no session the count stays 0 and the result is an empty array. Otherwise there is
		/// one entry per session key, each converted by KeyedDigestContent.ToText.
		/// </summary>
		public string[] GetNames()
		{
			int count = 0;
			if(ItemFilter.GetSession(m_context, 259, 305) != null)
				count = AuthenticatedFeedCall.SessionItemCount(ItemFilter.GetSession(m_context, 66, 112), 116, 28);

			string[] retVal = new string[count];
			for(int i = 0; i < count; i++)
			{
				retVal[i] = KeyedDigestContent.ToText(Diff.GetSessionKeys(ItemFilter.GetSession(m_context, 590, 636), 465, 473)[i], 312, 383);
			}
			return retVal;
		}

		/// <summary>
		/// A stored non-string value comes back through ToString. A null value, a missing key or a
		/// missing session gives null.
		/// </summary>
		public string GetTextValue(string name)
		{
			object val = null;
			if(ItemFilter.GetSession(m_context, 686, 668) != null)
				val = RuntimeHelpers2.GetSessionValue(ItemFilter.GetSession(m_context, 581, 631), name, 932, 900);

			return (val != null) ? val.ToString() : null;
		}

		/// <summary>
		/// Writes are dropped without error when there is no session.
		/// </summary>
		public void SetText(string name, string value)
		{
			if(ItemFilter.GetSession(m_context, 671, 685) != null)
				ItemFilter.GetSession(m_context, 400, 418)[name] = value;
		}
	}



	#pragma warning restore 1591

}
