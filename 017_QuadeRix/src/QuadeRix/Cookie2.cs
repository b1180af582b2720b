/*
 * Models an HTTP cookie by spreading its parts over inherited and borrowed storage: the name sits
 * in the base class's nodeName, the value in f, and expires, domain, path and secure in an
 * ApiDocEntry. Parse turns header text into a cookie through NameValuePair3's list helpers, while
 * the constructors fill the same fields directly and mark the result persistent. The getters and
 * setters read those same slots back, and equality is decided by name, domain and path.
 * DecodeSegment is a standalone text helper that picks either a path extension or an unescaped
 * form, depending on its key and check.
 */
namespace QuadeRix {

    using System;
    using System.Collections;
    using System.IO;

    internal sealed class Cookie2 : NodeBase2 {

        private bool persistent;
        private string f;

        /// <summary>
        /// Expires is kept in dataType, domain in name, path in description and secure in required,
        /// so the getters below must read these same slots.
        /// </summary>
        private MelmeTro.pub.api_action_rst.ApiDocEntry attributes =
                    new MelmeTro.pub.api_action_rst.ApiDocEntry();

        public static Cookie2 Parse(string text) {
            // Only the first pair gives the name and value; expires, domain, path and secure are
            // looked up by key across the whole list, first pair included, and with no pairs the
            // method returns null rather than an empty cookie.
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
                // Name, expires and domain are cast directly and throw if the found object is not
                // a string, while value and path use as and become null; the cookie is created
                // non-persistent, unlike with the public constructors.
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

        public Cookie2() : this("", "", "", "", "", false, true) {
        }

        public Cookie2(string name, string value) : this(name, value, "", "", "", false, true) {
        }

        /// <summary>
        /// Both shorter constructors chain here, passing empty strings, secure false and persistent
        /// true.
        /// </summary>
        public Cookie2(string name,
                    string value,
                    string expires,
                    string domain,
                    string path,
                    bool secure,
                    bool persistent) {
            base.nodeName = name;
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
            return (string)base.nodeName;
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
    nodeName = name  ;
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
        /// A string argument is compared against the name alone; another Cookie2 matches on name,
        /// domain and path, so value, expiry, secure and persistence play no part.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is string)
            return ConnectionFacade5.ValuesEqual<object, object>(base.nodeName, obj, 277, 332);
            if (obj is Cookie2) {
                Cookie2 other = (Cookie2)obj;
                return TextHelper2.Matches<string, string>(base.nodeName, other.nodeName, 674, 661) &&
                            TextHelper2.Matches<string, string>(this.attributes.name, other.attributes.name, 391, 432) &&
                            TextHelper2.Matches<string, string>(this.attributes.description, other.attributes.description, 347, 364);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override string ToString() {
            return TransferPump.ReplaceText<string, string, string>(base.nodeName, "=", this.f, 'n', 'e') as string;
        }

        /// <summary>
        /// MemberwiseClone copies the attributes reference, so a clone shares one ApiDocEntry with
        /// its source, while a name or value set later through SetName or SetValue stays separate.
        /// </summary>
        public override
                object Clone() {
            return
                                MemberwiseClone();
        }

        /// <summary>
        /// Equal key and check give the extension of the text (FileUtils.ToStringOrEmpty), a key
        /// one off the check its unescaped form, any other pair null. (The steps were taken from
        /// tables of constants that nothing fills.)
        /// </summary>
        internal static string DecodeSegment<T0>(T0 text, char key, short check)
            where T0: class {
            string segment = null;
            // Execution starts at 4, which falls to default and moves to 5, so the first real step
            // is the XOR test: with key 'a' (97), check 97 gives 0 and returns the extension,
            // check 96 gives 1 and returns the unescaped text, and check 98 gives 3 and returns
            // null.
            int state = 4;
            while (true) {
                switch (state) {
                case 0:
                    segment = System.IO.Path.GetExtension((string)(object)text);
                    state = 3;
                    break;
                case 1:
                    segment = null;
                    return segment;
                case 2:
                case 5:
                    switch (check ^ key) {
                    case 0:
                        state = 0;
                        break;
                    case 1:
                        state = 11;
                        break;
                    default:
                        state = 1;
                        break;
                    }
                    break;
                case 3:
                case 6:
                case 7:
                case 12:
                    return segment;
                case 8:
                case 9:
                    state = ByteTables.Lookup[200] - ByteTables.Lookup[400];
                    break;
                case 11:
                    segment = Uri.UnescapeDataString((string)(object)text);
                    return segment;
                default:
                    state = 5;
                    break;
                }
            }
        }
    }
}
