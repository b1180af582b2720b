/*
 * Holds a cookie's name, value, expiry, domain, path, secure flag and enabled flag, and can build
 * a cookie from a header string parsed by HeaderAttribute. Parse sets enabled to false, while the
 * public constructors set it to true. Comparing with another Cookie uses name, domain and path.
 * Comparing with a string passes the name to TimerEntry.ObjectsEqual. Clone gives a memberwise
 * copy.
 */
using System;
using System.Text;
namespace shared30l
{
	internal sealed class Cookie : CertificateBase
	{
		private string domain;
		private string expires;
		private string name;
		private string path;
		private bool secure;
		private string value;
		private bool enabled;
		/// <summary>
		/// Returns null unless nU() on the parsed attributes is positive. The attribute taken from
		/// the list supplies the name and value. Expires, domain and path hold whatever
		/// GetValueByName returns for each name. Secure is true only when a "secure" attribute is
		/// present.
		/// </summary>
		public static Cookie Parse(string header)
		{
			StringList attributes = HeaderAttribute.ParseAttributes(header);
			if (attributes.nU() > 0)
			{
				HeaderAttribute first = (HeaderAttribute)attributes.y(0);
				string cookieName = first.GetName();
				string cookieValue = first.GetValue();
				string cookieExpires = HeaderAttribute.GetValueByName(attributes, "expires");
				string cookieDomain = HeaderAttribute.GetValueByName(attributes, "domain");
				string cookiePath = HeaderAttribute.GetValueByName(attributes, "path");
				bool cookieSecure = HeaderAttribute.ContainsName(attributes, "secure");
				return new Cookie(cookieName, cookieValue, cookieExpires, cookieDomain, cookiePath, cookieSecure, false);
			}
			return null;
		}
		/// <summary>
		/// Every string field starts as "", secure is false and enabled is true.
		/// </summary>
		public Cookie() : this("", "", "", "", "", false, true)
		{
		}
		public Cookie(string name, string value) : this(name, value, "", "", "", false, true)
		{
		}
		public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool enabled)
		{
			this.name = name;
			this.value = value;
			this.expires = expires;
			this.domain = domain;
			this.path = path;
			this.secure = secure;
			this.enabled = enabled;
		}
		public string Name()
		{
			string result = this.name;
			return result;
		}
		public string Value()
		{
			string result = this.value;
			return result;
		}
		public string Expires()
		{
			string result = this.expires;
			return result;
		}
		public string Domain()
		{
			string result = this.domain;
			return result;
		}
		public string Path()
		{
			string result = this.path;
			return result;
		}
		public bool Secure()
		{
			bool result = this.secure;
			return result;
		}
		public void SetName(string name)
		{
			this.name = name;
		}
		public void SetValue(string value)
		{
			this.value = value;
		}
		public bool IsEnabled()
		{
			bool result = this.enabled;
			return result;
		}
		/// <summary>
		/// Anything that is neither a string nor a Cookie falls back to the base class's Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				return TimerEntry.ObjectsEqual(this.name, obj, 30, 70);
			}
			if (obj is Cookie)
			{
				Cookie other = (Cookie)obj;
				// Expiry, value, secure and enabled take no part here, so two cookies differing
				// only in value count as equal.
				return StringChecks.p(this.name, other.name, 531, 624) && StringChecks.p(this.domain, other.domain, 794, 889) && StringChecks.p(this.path, other.path, 656, 755);
			}
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			// The hash comes from the name, so cookies equal by name, domain and path hash the same.
			int result = this.name == null ? 0 : this.name.GetHashCode();
			return result;
		}
		public override string ToString()
		{
			string result = RandomSource.JoinParts(this.name, "=", this.value, 27, 110);
			return result;
		}
		public override object Clone()
		{
			// Every field declared here is a string or a bool, so the shallow copy carries all of
			// this class's state.
			object result = base.MemberwiseClone();
			return result;
		}
		/// <summary>
		/// Encoding.GetEncoding throws ArgumentException for a name it does not recognise.
		/// </summary>
		internal static Encoding GetEncoding(string encodingName, int tokenA, int tokenB)
		{
			return Encoding.GetEncoding(encodingName);
		}
	}
}
