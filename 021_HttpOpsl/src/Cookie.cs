/*
 * Represents a cookie, either parsed from an attribute string or built directly, plus a simple
 * header name/value pair. Parse takes the first attribute as the cookie's name and value, and
 * looks up expires, domain, path and secure by attribute name. Several values are stored in
 * inherited or nested slots whose names differ from what they hold, so read them back through the
 * getters. Equality and hashing rest mostly on the cookie name.
 */
using System;
using System.Collections;

namespace HttpOpsl
{
	internal sealed class Cookie : EncodedValueBase
	{
		private string expires;

		private string path;

		private bool discard;

		/// <summary>
		/// pair holds the cookie name in its Value and the domain in its Name.
		/// </summary>
		private GoAwayFrame.HeaderPair pair;

		public static Cookie Parse(string text)
		{
			ArrayList attributes = HtmlAttribute.ParseAttributes(text);
			Cookie cookie;
			// When the text yields no attributes, Parse returns null, so callers must check for
			// it.
			if (((BracketList)(object)attributes).GetCount() > 0)
			{
				HtmlAttribute first = (HtmlAttribute)((BracketList)(object)attributes).ElementAt(0);
				string name = first.GetName();
				string value = first.GetValue();
				// The as string cast turns any non-string lookup result into null. A parsed cookie
				// gets discard false, while the other constructors default it to true.
				string expiresValue = HtmlAttribute.GetAttributeValue((BracketList)(object)attributes, "expires") as string;
				string domain = HtmlAttribute.GetAttributeValue((BracketList)(object)attributes, "domain") as string;
				string pathValue = HtmlAttribute.GetAttributeValue((BracketList)(object)attributes, "path") as string;
				bool secure = HtmlAttribute.ContainsAttribute((BracketList)(object)attributes, "secure");
				cookie = new Cookie(name, value, expiresValue, domain, pathValue, secure, false);
			}
			else
			{
				cookie = null;
			}
			return cookie;
		}

		public Cookie()
			: this("", "", "", "", "", false, true)
		{
		}

		public Cookie(string name, string value)
			: this(name, value, "", "", "", false, true)
		{
		}

		/// <summary>
		/// The name goes to pair.Value, the value to the inherited Name, the domain to pair.Name
		/// and secure to the inherited IsNull. GetName, GetVersionTag, GetOsMajorVersion and
		/// IsSecure read these slots back.
		/// </summary>
		public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool discard)
		{
			pair.Value = name;
			Name = value;
			this.expires = expires;
			pair.Name = domain;
			this.path = path;
			IsNull = secure;
			this.discard = discard;
		}

		public string GetName()
		{
			return pair.Value;
		}

		public string GetVersionTag()
		{
			return Name;
		}

		public string GetExpires()
		{
			return expires;
		}

		public string GetOsMajorVersion()
		{
			return pair.Name;
		}

		public string GetPath()
		{
			return path;
		}

		public bool IsSecure()
		{
			return IsNull;
		}

		public bool IsDiscard()
		{
			return discard;
		}

		/// <summary>
		/// A string argument is compared with the cookie name through SequenceCodec.CompareValues.
		/// Another Cookie matches by name, domain and path through CharsetComparer.y, and value,
		/// expires, secure and discard are ignored. Anything else falls to base.Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool result;
			if (!(obj is string))
			{
				if (!(obj is Cookie))
				{
					result = base.Equals(obj);
				}
				else
				{
					Cookie other = (Cookie)obj;
					result = (CharsetComparer.y<string, string>(pair.Value, other.pair.Value, 'ƻ', 504) && CharsetComparer.y<string, string>(pair.Name, other.pair.Name, 'Ω', 1002) && CharsetComparer.y<string, string>(path, other.path, 'Ή', 970));
				}
			}
			else
			{
				result = SequenceCodec.CompareValues<object, object>(pair.Value, obj, 910, 977);
			}
			return result;
		}

		/// <summary>
		/// A null name hashes to 0. Domain and path are left out, so cookies that differ only there
		/// get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash comes from the name, so two cookies that are Equal hash the same.
			int result = pair.Value == null ? 0 : pair.Value.GetHashCode();
			return result;
		}

		public override string ToString()
		{
			return NamespaceScopes.JoinStrings<string, string, string>(pair.Value, "=", Name, 596, 514) as string;
		}

		/// <summary>
		/// MemberwiseClone copies the fields shallowly. The string fields are immutable, so the
		/// copy cannot change the original's text through them.
		/// </summary>
		public override object Clone()
		{
			object copy = MemberwiseClone();
			return copy;
		}
	}

	internal sealed class HeaderField
	{
		private string value;

		private AlgorithmIdentifierEncoder.AlgorithmHolder holder;

		/// <summary>
		/// The name is kept in holder.Value and the value in its own field, both stored exactly as
		/// passed.
		/// </summary>
		public HeaderField(string name, string value)
		{
			holder = new AlgorithmIdentifierEncoder.AlgorithmHolder();
			holder.Value = "";
			this.value = "";
			holder.Value = name;
			this.value = value;
		}

		public string GetName()
		{
			return holder.Value;
		}

		public string GetValue()
		{
			return value;
		}
	}
}
