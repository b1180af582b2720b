/*
 * Represents a cookie built from a Set-Cookie style header or from its parts. Parse splits the
 * header into name/value pairs, takes the first pair as the cookie's name and value, and looks up
 * expires, domain, path and the secure flag by attribute name. Name and value sit in the inherited
 * Reason and Origin fields, while expires, domain and secure are kept in a private ConfigEntry.
 */
#pragma warning disable

using System;

namespace EltaFen {
	using System;
	
	using System.Data;
	using System.Data.Common;
	
	using System.Management;

	internal sealed class Cookie : MessageBase {
		private string path;
		private bool isNew;

		public static Cookie Parse(string header){
			ObjectList pairs = NameValuePair2.ParseHeader(header) as ObjectList;
			// A header that yields no pairs produces a null cookie.
			if(pairs.t() <= 0){
				return null;
			}
			NameValuePair2 first = (NameValuePair2) pairs.v(0);
			object name = first.GetName();
			object value = first.GetValue();
			object expires = NameValuePair2.FindValue(pairs, "expires");
			object domain = NameValuePair2.FindValue(pairs, "domain");
			object cookiePath = NameValuePair2.FindValue(pairs, "path");
			bool secure = NameValuePair2.ContainsName(pairs, "secure");
			// Parsed cookies pass false for isNew, while the public shorthand constructors pass
			// true.
			return new Cookie(name as string, value as string, (string) expires, domain as string, cookiePath as string, secure, false);
		}
		public Cookie():this("", "", "", "", "", false, true){ }
		public Cookie(string name, string value):this(name, value, "", "", "", false, true){ }
		private SettingsStore.ConfigEntry entry = new SettingsStore.ConfigEntry();
		/// <summary>
		/// Expires is stored in entry.Value, domain in entry.Key and secure in entry.IsSet, and the
		/// getters below read them back from there.
		/// </summary>
		public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool isNew){
			Reason = name;
			this.Origin = value;
			entry.Value = expires;
			entry.Key = domain;
			this.path = path;
			entry.IsSet = secure;
			this.isNew = isNew;
		}
		public string GetName(){
			return Reason;
		}
		public string GetPlatform(){
			return this.Origin;
		}
		public string GetExpires(){
			return entry.Value;
		}
		public string GetDomain(){
			return entry.Key;
		}
		public string GetPath(){
			return path;
		}
		public bool IsSecure(){
			return entry.IsSet;
		}
		public void SetName(string name){
			Reason = name;
		}
		public void SetValue(string value){
			this.Origin = value;
		}
		public bool IsNew(){
			return isNew;
		}
		public override bool Equals(object obj){
			// A plain string argument is matched against the cookie name alone.
			if(obj is string){
				return RSBTemplatePanel.ObjectsEqual<object, object>(Reason, obj, 123, 23);
			}
			if(!(obj is Cookie)){
				return base.Equals(obj);
			}
			// Two cookies are equal when name, domain and path match, so value, expiry and the
			// secure flag do not matter.
			Cookie other = (Cookie) obj;
			return S3FileService.S3Location.StringEquals<string, string>(Reason, other.Reason, 282, 352)
				&& S3FileService.S3Location.StringEquals<string, string>(entry.Key, other.entry.Key, 514, 632)
				&& S3FileService.S3Location.StringEquals<string, string>(path, other.path, 685, 727);
		}
		/// <summary>
		/// Uses the name, so cookies that compare equal hash the same.
		/// </summary>
		public override int GetHashCode(){
			return Reason == null ? 0 : Reason.GetHashCode();
		}
		public override string ToString(){
			// Builds the name, "=" and the value into one text.
			return AttributeEncoder.JoinText<string, string, string>(Reason, "=", this.Origin, 'u', 35) as string;
		}
		public override object Clone(){
			// The copy is shallow, so it shares this cookie's ConfigEntry object, while SetName
			// and SetValue change only the copy's own fields.
			return this.MemberwiseClone();
		}
		/// <summary>
		/// Holder for a column name, a map of detectors keyed by string, and four flags.
		/// </summary>
		internal sealed class ColumnInfo {
			internal PropertyMap<string, ValueTypeDetector> Detectors;
			internal string Name;
			internal bool FirstFlag;
			internal bool SecondFlag;
			internal bool ThirdFlag;
			internal bool FourthFlag;
			internal ColumnInfo() {
			}
		}
	}
}
#pragma warning restore
