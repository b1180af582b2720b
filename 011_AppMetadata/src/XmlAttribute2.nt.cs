/*
 * Holds one XML attribute as local name, namespace URI, prefix and value. It can be compared with
 * a plain name string or with another attribute. String comparison goes through
 * MatchesQualifiedName. Attribute comparison checks only the namespace URI and the local name, so
 * the prefix and the value are ignored.
 */
namespace App.Metadata
{
    internal sealed class
    XmlAttribute2 : XmlNodeBase
    {
        internal string Name;

        internal string NamespaceUri;

        internal string Prefix;

        internal string Value;

        public
        XmlAttribute2(string name, string namespaceUri, string prefix, string value)
        {
            this.Name = name;
            this.NamespaceUri = namespaceUri;
            this.Prefix = prefix;
            this.Value = value;
        }

        public
        XmlAttribute2()
        {
            // Empty strings rather than nulls let Equals, ToString and MatchesQualifiedName call
            // string methods on every field.
            this.Name = "";
            this.NamespaceUri = "";
            this.Prefix = "";
            this.Value = "";
        }

        public string
        GetKey()
        {
            return Name;
        }

        public string
        GetPrefix()
        {
            return Prefix;
        }

        public string
        GetValue()
        {
            return Value;
        }

        public bool
        MatchesQualifiedName(string name)
        {
            // A colon after the first character means a qualified name, so "x:id" matches Prefix
            // "x" with Name "id"; a bare "id" matches on Name alone, whatever the prefix.
            if (name.IndexOf(':') > 0)
            {
                return name.Equals(this.Prefix + ':' + this.Name);
            }
            return name.Equals(this.Name);
        }

        public override bool
        Equals(object other)
        {
            if (other is string)
            {
                return MatchesQualifiedName((string)other);
            }
            else if (other is XmlAttribute2)
            {
                XmlAttribute2 attribute = (XmlAttribute2)other;
                return this.NamespaceUri.Equals(attribute.NamespaceUri) && this.Name.Equals(attribute.Name);
            }

            return base.Equals(other);
        }

        public override int
        GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string
        ToString()
        {
            CharBuffer builder = new CharBuffer();

            // The prefix and its colon are passed to the builder only when the prefix is
            // non-empty.
            if (this.Prefix.Length > 0)
            {
                builder.NG(this.Prefix + ':');
            }

            // A double quote after the first character switches to single quotes: the value a"b is
            // passed as 'a"b', while abc is passed as "abc".
            char quote = (this.Value.IndexOf('"') > 0) ? '\'' : '"';
            builder.NG(this.Name + '=' + quote + this.Value + quote);

            return builder.ca();
        }

        public override object
        Clone()
        {
            // MemberwiseClone makes a shallow copy; since every field is an immutable string, the
            // copy shares no state that can be changed.
            return MemberwiseClone();
        }
    }
}
