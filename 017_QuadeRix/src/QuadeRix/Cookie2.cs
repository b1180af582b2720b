namespace QuadeRix {

    using System;
    using System.Collections;
    using System.IO;

    /// <summary>
    /// Web cookie keyed by name, domain and path, holding value, expiry, secure flag and whether it
    /// persists.
    /// </summary>
    internal sealed class Cookie2 : NodeBase2 {

        private bool persistent;
        private string f;

        private MelmeTro.pub.api_action_rst.ApiDocEntry attributes =
                    new MelmeTro.pub.api_action_rst.ApiDocEntry();

        /// <summary>
        /// The first pair of the parsed text gives name and value; expires, domain and path come
        /// from pairs by that key, and secure is true when a "secure" key is present at all. Text
        /// that yields no pairs gives null.
        /// </summary>
        public static Cookie2 Parse(string text) {
            System.Collections.ArrayList pairs = NameValuePair3.ParseList(text);
            UntypedList items = (UntypedList)(object)pairs;
            if (items.CountItems() > 0) {
                NameValuePair3 first =
                                (NameValuePair3)items.GetAt(0);
                object
                                    name =
                                        first.GetKey();
                string value = first.GetValue() as string;
                object expires = NameValuePair3.
                                            FindValue(items,
                                                "expires");
                object domain = NameValuePair3.FindValue(items,
                                                    "domain");
                object path = NameValuePair3.FindValue(items, "path");
                bool secure = NameValuePair3.ContainsKey(items,
                                                            "secure");
                // Parsed cookies are always created non-persistent, unlike the parameterless and
                // two-argument constructors.
                return
                                                            new Cookie2(  (string)name,  value,
                                                                (string)
    expires,  (string)
    domain,
                                                                    path as string,
                                                                    secure,  false);
            }
            return
                                                                    null;
        }

        /// <summary>
        /// Every text field defaults to an empty string rather than null, and the cookie is
        /// persistent.
        /// </summary>
        public Cookie2() : this("", "", "", "", "", false, true) {
        }

        public Cookie2(string name, string value) : this(name, value, "", "", "", false, true) {
        }

        public Cookie2(string name,
                    string value,
                    string expires,
                    string domain,
                    string path,
                    bool secure,
                    bool persistent) {
            // The name lives in the base node and expires, domain, path and secure in the
            // attributes entry, so the getters below read those same fields back.
            base.D = name;
            Cookie2
    cookie = this;
            this.
    f = value;
            cookie.attributes.dataType =
                                                                                                                                expires;
            cookie.attributes.name =
                                                                                                                                        domain;
            cookie.attributes.description =
                                                                                                                                                path;
            cookie.attributes.
    required = secure;
            cookie.persistent = persistent;
        }

        public string GetName() {
            return (string)base.D;
        }

        public string GetValue() {
            return (string)this.
    f;
        }

        public string GetExpires() {
            return this.attributes.
    dataType as string;
        }

        public string GetDomain() {
            return (string)this.attributes.name;
        }

        public string GetPath() {
            return (string)this.attributes.description;
        }

        public bool GetSecure() {
            return (bool)this.attributes.
    required;
        }

        public void SetName(string name) {
            base.
    D = name  ;
        }

        public void SetValue(string value) {
            this.
    f = value  ;
        }

        public bool IsPersistent() {
            return (bool)this.
    persistent;
        }

        /// <summary>
        /// A string argument is compared against the name alone; another cookie matches when name,
        /// domain and path all match, with value, expiry and secure ignored.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is string)
            return ConnectionFacade5.ValuesEqual<object, object>(base.D, obj, 277, 332);
            if (obj is Cookie2) {
                Cookie2 other = (Cookie2)obj;
                return TextHelper2.Matches<string, string>(base.D, other.D, 674, 661) &&
                            TextHelper2.Matches<string, string>(this.attributes.name, other.attributes.name, 391, 432) &&
                            TextHelper2.Matches<string, string>(this.attributes.description, other.attributes.description, 347, 364);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Stays on the base hash, so two cookies that Equals calls equal need not hash alike in a
        /// dictionary.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Rendered as name, "=", value, with no attributes.
        /// </summary>
        public override string ToString() {
            return TransferPump.ReplaceText<string, string, string>(base.D, "=", this.f, 'n', 'e') as string;
        }

        /// <summary>
        /// Shallow copy: the attributes entry is shared, so changing domain or path on the clone
        /// also changes the original.
        /// </summary>
        public override
                object Clone() {
            return
                                MemberwiseClone();
        }

        /// <summary>
        /// The key pair picks the part: XOR 0 the file extension (as FileUtils.ToStringOrEmpty and
        /// CertificateHelper read it), 1 the unescaped text, any other null.
        /// </summary>
        internal static string DecodeSegment<T0>(T0 text, char key, short check)
            where T0: class {
            switch (check ^ key) {
            case 0:
                return System.IO.Path.GetExtension((string)(object)text);
            case 1:
                return Uri.UnescapeDataString((string)(object)text);
            default:
                return null;
            }
        }
    }
}
