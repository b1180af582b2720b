/*
 * Plain mutable holder for HTTP request options such as credentials, authorization scheme, timeout
 * and proxy settings, with no behavior of its own.
 */
using System.Drawing.Design;

namespace MelmeTro
{
	public class HttpClientSettings
	{
		public static int AUTHORIZATIONSCHEME_BASIC = 0;
		public static int AUTHORIZATIONSCHEME_DIGEST = 1;
		public static int AUTHORIZATIONSCHEME_NTLM = 2;

		/// <summary>
		/// The value -1 matches none of the three scheme constants above, which are 0, 1 and 2.
		/// </summary>
		public int auth = -1;
		public string otherHeaders = null;
		public string password = null;
		public string method = null;
		public string url = null;
		public string user = null;
		public string authtoken = null;

		public int timeout = 60;

		public string proxy_type = null;
		public string proxy_server = null;
		public string proxy_user = null;
		public string proxy_port = null;
		public string proxy_password = null;
		public string proxy_auto = null;
		public string proxy_authscheme = null;
		public string proxy_ssl = null;
	}
}
