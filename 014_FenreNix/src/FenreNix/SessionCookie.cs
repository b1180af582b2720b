/*
 * Models one HTTP cookie with name, value, expiry, domain, path and secure and HttpOnly flags,
 * built directly or parsed from a header. Equality compares a string argument with the name, and
 * compares another cookie by name, domain and path, leaving value and flags out. The class also
 * carries key-gated wrappers for the runtime version and certificate store calls.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
	internal sealed class SessionCookie : NodeBase
	{
		internal sealed class CookieDetails
		{
			internal string Expires;

			internal string Path;
		}

		internal sealed class CookieLink
		{
			internal StreamAdapter source;
		}

		private string domain;

		private string cookieName;

		private bool secure;

		private string cookieValue;

		private bool httpOnly;

		/// <summary>
		/// Expiry and path live in this nested object, and Clone's memberwise copy shares it
		/// between the clone and the original.
		/// </summary>
		private CookieDetails details = new CookieDetails();

		/// <summary>
		/// The first parsed name/value pair becomes the cookie's name and value; expires, domain
		/// and path are looked up by attribute name, and secure is true when that attribute is
		/// present. An empty parse yields null, and parsed cookies are never marked HttpOnly.
		/// </summary>
		public static SessionCookie ParseCookie(string header)
		{
			TrackedArrayList list = (TrackedArrayList)NamedValue.ParseCookieHeader(header);
			if (list.CountItems() <= 0)
			{
				return null;
			}
			// These casts assume the parser returns a TrackedArrayList of NamedValue entries; any
			// other type throws InvalidCastException.
			NamedValue first = (NamedValue)list.ItemAt(0);
			string name = (string)first.GetName();
			string value = first.GetValue() as string;
			string expires = NamedValue.GetValueByName(list, "expires");
			string domain = NamedValue.GetValueByName(list, "domain");
			string path = NamedValue.GetValueByName(list, "path");
			bool secure = NamedValue.ContainsName(list, "secure");
			return new SessionCookie(name, value, expires, domain, path, secure, false);
		}

		/// <summary>
		/// Cookies built by hand default to HttpOnly true with empty strings elsewhere, unlike
		/// parsed ones.
		/// </summary>
		public SessionCookie()
			: this("", "", "", "", "", false, true)
		{
		}

		public SessionCookie(string name, string value)
			: this(name, value, "", "", "", false, true)
		{
		}

		public SessionCookie(string name, string value, string expires, string domain, string path, bool secure, bool httpOnly)
		{
			cookieName = name;
			cookieValue = value;
			details.Expires = expires;
			this.domain = domain;
			details.Path = path;
			this.secure = secure;
			this.httpOnly = httpOnly;
		}

		public string GetName()
		{
			return cookieName;
		}

		public string GetValue()
		{
			return cookieValue;
		}

		public string GetExpires()
		{
			return details.Expires;
		}

		public string GetDomain()
		{
			return domain;
		}

		public string GetPath()
		{
			return details.Path;
		}

		public bool IsSecure()
		{
			return secure;
		}

		public void SetName(string name)
		{
			cookieName = name;
		}

		public void SetValue(string value)
		{
			cookieValue = value;
		}

		public bool IsHttpOnly()
		{
			return httpOnly;
		}

		public override bool Equals(object d)
		{
			bool result;
			if (d is string)
			{
				result = EqualitySettings.AreEqual<object, object>(cookieName, d, 447, 'ǈ');
			}
			else if (d is SessionCookie)
			{
				SessionCookie other = (SessionCookie)d;
				result = StringMatcher.StringEquals<string, string>(cookieName, other.cookieName, 's', 'g') && StringMatcher.StringEquals<string, string>(domain, other.domain, 'ͳ', 'ͧ') && StringMatcher.StringEquals<string, string>(details.Path, other.details.Path, 'ǲ', 'Ǧ');
			}
			else
			{
				result = base.Equals(d);
			}
			return result;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return (string)RsaRawKey.ConcatStrings<string, string, string>(cookieName, "=", cookieValue, '̺', 801);
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Each wrapper below calls through only when keyA XOR keyB equals its constant; otherwise
		/// it returns a fallback: null, the given provider pointer, or false.
		/// </summary>
		internal static Version GetRuntimeVersion(int keyA, short keyB)
		{
			if ((keyB ^ keyA) - 61 != 0)
			{
				return null;
			}
			return Environment.Version;
		}

		internal static IntPtr OpenCertStore<_E0>(int provider, int encodingType, IntPtr cryptProvider, int flags, _E0 storeName, int keyA, short keyB) where _E0 : class
		{
			if ((keyB ^ keyA) - 27 != 0)
			{
				return cryptProvider;
			}
			return WinSSL.CertOpenStore(provider, encodingType, cryptProvider, flags, (string)(object)storeName);
		}

		internal static bool SetCertContextProperty(IntPtr context, uint propertyId, uint flags, char[] data, int keyA, short keyB)
		{
			if ((keyB ^ keyA) - 61 != 0)
			{
				return false;
			}
			return WinSSL.CertSetCertificateContextProperty(context, propertyId, flags, data);
		}
	}
}
