namespace shared30l
{
	/// <summary>
	/// Service that allows the user to
	/// access HTTP information from the RSB.  Currently allows the user to
	/// get the Request, Response, and HTTP Context objects created by
	/// the ASP .NET in which the RSB is configured.
	/// </summary>
	sealed class HttpContextProvider : MelmeTro.RSBHttpService
	{
		/// <summary>
		/// Returns null when there is no current web request context, for example outside ASP.NET.
		/// </summary>
		public object GetRequest() {
			WebRequestContext  context = GetRequestContext();

object  result;
HttpRequestWrapper  request;

 if( context == null )
 {
 result = null;
 }
 else
 {
 // The cast throws InvalidCastException if the channel is not an HttpRequestWrapper.
 request = (HttpRequestWrapper) context.GetChannel();

 if( request == null )
 {
 result = null;
 }
 else
 {
 result = request.GetRequest();
 }
 }

return result;	}

		public object GetResponse() {
			WebRequestContext  context = GetRequestContext();

object  result;
HttpResponseWrapper  response;

 if( context == null )
 {
 result = null;
 }
 else
 {
 response = (HttpResponseWrapper) context.GetMetadata();

 if( response == null )
 {
 result = null;
 }
 else
 {
 result = response.GetHttpResponse();
 }
 }

return result;	}

		public object GetContext() {
			WebRequestContext  context = GetRequestContext();

object  result;

 if( context == null )
 {
 result = null;
 }
 else
 {
 result = context.GetHttpContext();
 }

return result;
	}

		private WebRequestContext GetRequestContext() {
			WebRequestContext  context;

 // The factory is called twice, so the second call may return a different context than the one
 // that was null-checked.
 if( RequestContextFactory.CreateRequestContext() == null )
 {
 context = null;
 }
 else
 {
 context = (WebRequestContext) RequestContextFactory.CreateRequestContext();
 }

return context;
	}
	}
}
