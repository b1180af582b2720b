using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Provides an interface to the Web application that receives requests from the client and sends formatted responses 
    /// to their results.
    /// </summary>
    internal sealed class HttpServiceAccessor : RSBHttpService
    {
        /// <summary>
        /// Returns the HTTP Request received from the client.
        /// </summary>
        /// <returns>The request object that is being served.</returns>
        public object GetRequest()
        {
            ContextAdapter cwrapper = GetCurrentContext();
            if (cwrapper == null)
                return null;

            RequestWrapper request = cwrapper.CreateRequest() as RequestWrapper;
            if (request == null)
                return null;

            return request.GetRequest();
        }

        /// <summary>
        /// Returns the HTTP Response to the client from this request.
        /// </summary>
        /// <returns>The response object that is being served.</returns>
        public object GetResponse()
        {
            ContextAdapter cwrapper = GetCurrentContext();
            if (cwrapper == null)
                return null;

            ResponseWrapper response = cwrapper.CreateResponse() as ResponseWrapper;
            if (response == null)
                return null;

            return response.GetResponse();
        }

        /// <summary>
        /// Returns the current HTTP application context this request is using.
        /// </summary>
        /// <returns>The context object that is being served.</returns>
        public object GetContext()
        {
            ContextAdapter cwrapper = GetCurrentContext();
            if (cwrapper == null)
                return null;

            return cwrapper.GetContext();
        }

        ContextAdapter GetCurrentContext()
        {
            if (ContextFactory.CreateWrapper() == null)
                return null;

            return ContextFactory.CreateWrapper() as ContextAdapter;
        }

        internal static System.Web.HttpRequest GetRequest<T0>(T0 context, int key1, int key2) where T0 : class
        {
            return (context as System.Web.HttpContext).Request;
        }
    }
}
