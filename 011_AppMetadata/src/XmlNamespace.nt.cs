/*
 * Holds a namespace binding as a URI and a prefix; GetKey gives the URI, which LookupNamespace
 * checks alongside the prefix. Comparing with a string tests it against the URI, and ToString
 * builds an attribute-style fragment.
 */
namespace App.Metadata
{
    internal sealed class
    XmlNamespace : XmlNodeBase
    {
        private string uri;

        private string prefix;

        public
        XmlNamespace()
        {
            this.uri = "";
            this.prefix = "";
        }

        public
        XmlNamespace(string uri, string prefix)
        {
            this.uri = uri;
            this.prefix = prefix;
        }

        public string
        GetKey()
        {
            return uri;
        }

        public string
        GetPrefix()
        {
            return prefix;
        }

        public override bool
        Equals(object other)
        {
            if (other is string)
            {
                string name = (string)other;
                if (name.IndexOf(':') > 0)
                {
                    // Putting the same prefix in front of both sides gives the same result as
                    // comparing name with uri directly.
                    return (this.prefix + ':' + name).Equals(this.prefix + ':' + this.uri);
                }

                return name.Equals(this.uri);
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
            builder.NG("");
            // The ':' and prefix part is left out when the prefix is "xmlns"; otherwise it comes
            // before the '=' and the quoted URI.
            if (!this.prefix.Equals("xmlns"))
            {
                builder.NG(':' + this.prefix);
            }

            builder.NG("=\"" + this.uri + '"');
            return builder.ca();
        }

        public override object
        Clone()
        {
            return MemberwiseClone();
        }
    }
}
