namespace EltaFen {
    using MelmeTro;
    using System.Net;

    /// <summary>
    /// Exposes the current request, response and context to scripts; each getter returns null when
    /// no HTTP context is active rather than throwing.
    /// </summary>
    internal sealed class HttpServiceHost : RSBHttpService {
        public object GetRequest() {
            HttpContextBase context = GetHttpContext();
            // Both the context and its session part are checked before use, so a context without
            // one yields null instead of failing.
            if (context is HttpContextBase && (context as HttpContextBase).qD() is SessionState)
                return (context as HttpContextBase).qD().Q();
            else
                return null;
        }

        public object GetResponse() {
            HttpContextBase context = GetHttpContext();
            // The response is read only when the reader part is present; otherwise scripts get
            // null.
            if (context is HttpContextBase &&(context as HttpContextBase).qj() is ReaderAdvancer)
                return (context as HttpContextBase).qj().t();
            else
                return null;
        }

        public object GetContext() {
            HttpContextBase context = GetHttpContext();
            if (context is HttpContextBase)
                return (context as HttpContextBase).Y();
            else
                return null;
        }

        /// <summary>
        /// Returns null when no session is active, which the public getters rely on for their null
        /// results.
        /// </summary>
        private HttpContextBase GetHttpContext() {
            if (SessionHost.W() != null)
                return (HttpContextBase)SessionHost.W();
            else
                return null;
        }

        public HttpServiceHost() : base() { }

        /// <summary>
        /// Host is cast to string; DNS failures surface as SocketException to the caller.
        /// </summary>
        internal static IPHostEntry ResolveHostEntry<T0>(T0 host, int key1, char key2) where T0 : class {
            return Dns.GetHostEntry((string)(object)host);
        }
    }
}
