/*
 * Holds static option names and integer codes for connector code. Each string key is fetched by
 * numeric index from helper lookups, and the integer codes list the choices for SSL mode, firewall
 * type, proxy authentication scheme and proxy SSL. The Namespace overloads build a namespace
 * string from a connector, a prefix and a version. The two shorter overloads default the prefix to
 * the connector and the version to 1. The fields are static and not readonly, so they are set once
 * when the class is first used, and any code can reassign them later.
 */
namespace MelmeTro {
	namespace core {
		public class InfoConsts {
			/// <summary>
			/// The private constructor blocks instances, so all members are reached through the
			/// class.
			/// </summary>
			private InfoConsts() { 			}
			public static string Namespace(string connector) {
				// For example, Namespace("x") returns the same string as Namespace("x", "x", 1).
				return Namespace(connector, connector, 1);	}

			public static string Namespace(string connector, string prefix) {
				return Namespace(connector, prefix, 1);	}

			public static string Namespace(string connector, string prefix, int version) {
				// A seven-element array goes to a formatter helper. It alternates looked-up
				// fragments with the prefix, the connector and the version, and the int version is
				// boxed as an object.
				return MelmeTro.Formatters.captcha.Ⴅ(new object[] {MelmeTro.Formatters.isgreater.Ⴐ(767894109), prefix, MelmeTro.Formatters.isgreater.Ⴍ(1173734458), connector, MelmeTro.Formatters.year.Ⴐ(1810470134), version, MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564334)}, 968, 922);	}


			public static string NS_SSL = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564335);
			public static string OUT_SSL_ISSUER = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564241);
			public static string OUT_SSL_SUBJECT = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564246);
			/// <summary>
			/// OUT_SSL is built from OUT_SSL_ISSUER and OUT_SSL_SUBJECT. Static field initializers
			/// run in text order, so moving this line above those two would pass them as null.
			/// </summary>
			public static string OUT_SSL = MelmeTro.FeedFormatters.vemap.Ⴐ(OUT_SSL_ISSUER, OUT_SSL_SUBJECT, MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564247), 682, 732);

			public static string NS_META = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564332);
			public static string IN_SSL_MODE = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564333);
			public static string IN_FTP_TRANSFER_MODE = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564242);
			public static string IN_AMAZON_CREDENTIALS = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564243);
			public static string IN_HEADERS = MelmeTro.ItemFormatters.getnamespace.Ⴍ(1416564240);

			public static string OUT_LOG = MelmeTro.Formatters.dayofweek.Ⴍ(78309592);
			public static string OUT_ERROR = MelmeTro.Formatters.dayofweek.Ⴍ(78309591);
			public static string IN_SSL_CERT = MelmeTro.Formatters.dayofweek.Ⴍ(78309590);
			public static string IN_SHOW_SSL_STATUS = MelmeTro.Formatters.dayofweek.Ⴍ(78309589);
			public static string IN_SHOW_LOG = MelmeTro.Formatters.dayofweek.Ⴍ(78309588);
			public static string PARAM_SSL_CERT = MelmeTro.Formatters.dayofweek.Ⴍ(78309587);
			public static string IN_CHARSET = MelmeTro.Formatters.dayofweek.Ⴍ(78309586);
			public static string IN_LOGFILE = MelmeTro.Formatters.dayofweek.Ⴍ(78309585);
			public static string IN_TIMEOUT = MelmeTro.Formatters.dayofweek.Ⴍ(78309584);
			public static string IN_FIREWALL = MelmeTro.Formatters.dayofweek.Ⴍ(78309551);
			public static string IN_PROXY = MelmeTro.Formatters.dayofweek.Ⴍ(78309550);
			public static string PARAM_FIREWALLTYPE = MelmeTro.Formatters.dayofweek.Ⴍ(78309549);
			public static string PARAM_FIREWALLHOST = MelmeTro.Formatters.dayofweek.Ⴍ(78309548);
			public static string PARAM_FIREWALLPORT = MelmeTro.Formatters.dayofweek.Ⴍ(78309547);
			public static string PARAM_FIREWALLUSER = MelmeTro.Formatters.dayofweek.Ⴍ(78309546);
			public static string PARAM_FIREWALLPWD = MelmeTro.Formatters.dayofweek.Ⴍ(78309545);
			public static string PARAM_PROXYSERVER = MelmeTro.Formatters.dayofweek.Ⴍ(78309544);
			public static string PARAM_PROXYAUTO = MelmeTro.Formatters.dayofweek.Ⴍ(78309543);
			public static string PARAM_PROXYPORT = MelmeTro.Formatters.dayofweek.Ⴍ(78309542);
			public static string PARAM_PROXYUSER = MelmeTro.Formatters.dayofweek.Ⴍ(78309541);
			public static string PARAM_PROXYPWD = MelmeTro.Formatters.dayofweek.Ⴍ(78309540);
			public static string PARAM_PROXYSSLTYPE = MelmeTro.Formatters.dayofweek.Ⴍ(78309539);
			public static string PARAM_PROXYAUTHSCHEME = MelmeTro.Formatters.dayofweek.Ⴍ(78309538);
			public static string PARAM_PROXYAUTHTOKEN = MelmeTro.Formatters.dayofweek.Ⴍ(78309537);
			public static string PARAM_TIMEOUT = MelmeTro.Formatters.dayofweek.Ⴍ(78309536);
			public static string PARAM_TRANSFER_MODE = MelmeTro.Formatters.dayofweek.Ⴍ(78309567);
			/// <summary>
			/// SSL mode codes run from 0 to 3, with 0 as automatic.
			/// </summary>
			public static int SSL_MODE_AUTOMATIC = 0;
			public static int SSL_MODE_IMPLICIT = 1;
			public static int SSL_MODE_EXPLICIT = 2;
			public static int SSL_MODE_NONE = 3;
			public static int FIREWALL_NONE = 0;
			public static int FIREWALL_HTTP_TUNNEL = 1;
			public static int FIREWALL_SOCKS4 = 2;
			public static int FIREWALL_SOCKS5 = 3;
			/// <summary>
			/// The proxy auth scheme values are not in declaration order: basic 0, digest 1,
			/// proprietary 2, none 3 and NTLM 4.
			/// </summary>
			public static int PROXY_AUTH_SCHEME_BASIC = 0;
			public static int PROXY_AUTH_SCHEME_NONE = 3;
			public static int PROXY_AUTH_SCHEME_PROPRIETARY = 2;
			public static int PROXY_AUTH_SCHEME_NTLM = 4;
			public static int PROXY_AUTH_SCHEME_DIGEST = 1;
			public static int PROXY_SSL_AUTOMATIC = 0;
			public static int PROXY_SSL_ALWAYS = 1;
			public static int PROXY_SSL_NEVER = 2;
			public static int PROXY_SSL_TUNNEL = 3;
		}
	}
}
