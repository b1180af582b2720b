/*
 * Models a cookie whose name, domain, secure flag and httpOnly flag live in one ItemOptions
 * object, while value, expires and path are plain fields. Parse turns a parameter list into a
 * cookie by taking its first entry as name and value and looking up the expires, domain, path and
 * secure attributes by name. Accessors, Equals and Clone all read through the shared ItemOptions.
 */
using System.Collections;
using System.Security.Cryptography;

namespace QuadeRix {
	internal sealed class Cookie : EdiNodeBase {
		private string expires;
		private string value;
		private string path;

		/// <summary>
		/// Value holds the name, Label the domain, IsRequired the secure flag and IsDefault the
		/// httpOnly flag.
		/// </summary>
		private ReadOnlyItemException.ItemOptions options = new ReadOnlyItemException.ItemOptions();

		public static Cookie Parse(string c) {
			ArrayList arrayList = ParamEntry.ParseList(c);
			object result = null;
			// When the parsed list has no entries, result stays null and Parse returns null.
			if ((arrayList as ElementList).GetCount() > 0) {
				object obj = (ParamEntry)(arrayList as ElementList).GetAt(0);
				object obj2 = (obj as ParamEntry).GetName();
				object obj3 = (obj as ParamEntry).GetValue();
				object obj4 = ParamEntry.FindValue((ElementList)arrayList, "expires");
				object obj5 = ParamEntry.FindValue((ElementList)arrayList, "domain");
				object obj6 = ParamEntry.FindValue((ElementList)arrayList, "path");
				bool flag = ParamEntry.ContainsName(arrayList as ElementList, "secure");
				// Parsed cookies always get httpOnly false, while the other two constructors pass
				// true.
				result = new Cookie((string)obj2, (string)obj3, (string)obj4, (string)obj5, (string)obj6, flag, false);
			}
			return result as Cookie;
		}

		public Cookie()
			: this("", "", "", "", "", default(bool), true) {
		}

		public Cookie(string name, string value)
			: this(name, value, "", "", "", default(bool), true) {
		}

		public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool httpOnly) {
			this.options.Value = name;
			this.value = value;
			this.expires = expires;
			this.options.Label = domain;
			this.path = path;
			this.options.IsRequired = secure;
			this.options.IsDefault = httpOnly;
		}

		public string GetName() {
			return this.options.Value;
		}

		public string GetValue() {
			return this.value as string;
		}

		public string GetExpires() {
			return this.expires;
		}

		public string GetDomain() {
			return this.options.Label as string;
		}

		/// <summary>
		/// Returns the path.
		/// </summary>
		public string GetFrameworkLabel() {
			return this.path as string;
		}

		public bool GetSecure() {
			return this.options.IsRequired;
		}

		public void SetName(string name) {
			this.options.Value = name as string;
		}

		public void SetValue(string value) {
			this.value = value;
		}

		public bool IsHttpOnly() {
			return this.options.IsDefault;
		}

		public override bool Equals(object o) {
			if (o is string) {
				// Against a string, only the name is compared.
				return this.options.Value.Equals(o);
			}
			if (o is Cookie) {
				Cookie other = (Cookie)o;
				// The value and expires are not compared, so cookies that differ only in value are
				// equal.
				return this.options.Value.Equals((other as Cookie).options.Value) && this.options.Label.Equals((other as Cookie).options.Label) && this.path.Equals(other.path);
			}
			return base.Equals(o);
		}

		/// <summary>
		/// Hashing uses the name alone, so two cookies equal by name, domain and path hash the same.
		/// </summary>
		public override int GetHashCode() {
			return this.options.Value == null ? 0 : this.options.Value.GetHashCode();
		}

		public override string ToString() {
			return (this.options.Value + "=" + this.value) as string;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone gets its own copy of the ItemOptions instance.
		/// </summary>
		public override object Clone() {
			Cookie copy = (Cookie)MemberwiseClone();
			// Without a fresh instance, SetName on the clone would also rename the original.
			copy.options = new ReadOnlyItemException.ItemOptions();
			copy.options.Value = this.options.Value;
			copy.options.Label = this.options.Label;
			copy.options.IsRequired = this.options.IsRequired;
			copy.options.IsDefault = this.options.IsDefault;
			return copy;
		}
	}
}
