namespace QuadeRix
{
    internal sealed class CharHolder : UrlEncodedFormRequest
    {
        /// <summary>
        /// Shared static array, null until assigned.
        /// </summary>
        internal static char[] Chars;

        public CharHolder(object first, object second) : base(first, second)
        {
        }

        // The lists and settings HttpConnectionFacade reaches under these names: the cookies,
        // the named values, the form variables and the proxy.
        public System.Collections.ArrayList GetHeaders() { return fX(); }
        public System.Collections.ArrayList GetFormFields() { return fo(); }
        public ElementList GetCookies() { return GetFormVars(); }
        public ProxySettings2 GetAuthentication() { return UX(); }
    }
}
