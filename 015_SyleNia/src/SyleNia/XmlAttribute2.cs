using System;

namespace SyleNia
{
    /// <summary>
    /// A name/value pair with an optional prefix and a namespace.
    /// </summary>
    internal sealed class XmlAttribute2 : RequestState
    {
        internal string LocalName;
        internal string NamespaceUri;
        internal string Prefix;
        internal string Value;

        /// <summary>
        /// Initializes a new instance with the given values.
        /// </summary>
        public XmlAttribute2(string localName, string namespaceUri, string prefix, string value)
        {
            LocalName = localName;
            NamespaceUri = namespaceUri;
            Prefix = prefix;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance with empty values.
        /// </summary>
        public XmlAttribute2()
        {
            LocalName = "";
            NamespaceUri = "";
            Prefix = "";
            Value = "";
        }

        #region

        /// <summary>
        /// Returns the local name of this attribute.
        /// </summary>
        /// <returns>The local name.</returns>
        public string GetQuoteText()
        {
            return LocalName;
        }

        /// <summary>
        /// Returns the namespace of this attribute.
        /// </summary>
        /// <returns>The namespace.</returns>
        public string GetNamespaceUri()
        {
            return NamespaceUri as string;
        }

        /// <summary>
        /// Returns the prefix of this attribute.
        /// </summary>
        /// <returns>The prefix.</returns>
        public string GetPrefix()
        {
            return Prefix as string;
        }

        /// <summary>
        /// Returns the value of this attribute.
        /// </summary>
        /// <returns>The value.</returns>
        public string GetMajorVersion()
        {
            return Value as string;
        }

        /// <summary>
        /// Tests whether this attribute matches the supplied name, with or without prefix.
        /// </summary>
        /// <param name="myStr">The name to compare to this attribute.</param>
        /// <returns><i>Boolean</i></returns>
        public bool MatchesName(string myStr)
        {
            // A colon after the first character means myStr is treated as "prefix:local" and
            // compared against the full prefixed name. A colon at index 0, or no colon, falls back
            // to comparing the local name only.
            if (SerializerList.FindIndex<string>(myStr, ':', 517, 526) > 0)
                return OidMatcher.E<string, string>(myStr, WideKeyCipher.ConcatThree<string, string, string>(Prefix, ":", LocalName, 347, 'Ĕ'), 762, 667);
            else
                return myStr.Equals(LocalName);
        }

        /// <summary>
        /// Determines if two attributes are equal (same namespace and local name).
        /// </summary>
        /// <param name="val">The object to be compared.</param>
        /// <returns>true if the object is a matching name string, or an instance of <see cref="XmlAttribute2"/>
        /// with the same namespace and local name as this one.</returns>
        public override bool Equals(object val)
        {
               // A string is matched by name, with or without prefix. Another attribute is matched
               // on namespace and local name, so prefix and value are ignored.
               if (val is string)
                return MatchesName((string)val);
               else if (val is XmlAttribute2)
                return OidMatcher.E<string, string>(NamespaceUri, ((XmlAttribute2)val).NamespaceUri, 270, 367) && OidMatcher.E<string, string>(LocalName, ((XmlAttribute2)val).LocalName, 922, 1019);
               else
                return base.Equals(val);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Stays on the base hash even though Equals is overridden, so two attributes that are
            // equal can still hash differently.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>
        /// A String that represents the current Object.
        /// </returns>
        public override string ToString()
        {

            StringBuilderWrapper headerStr = new StringBuilderWrapper();

            // The "prefix:" part is written only when the prefix is non-empty.
            if (CharReader.GetStringLength<string>(Prefix, 432, 'Ǳ') > 0)
                headerStr.AppendString(DsaKeyBase.JoinStrings<string, string>(Prefix, ":", 446, 'Ɗ'));
            char delimiter;
            // If the value contains a double quote after its first character, it is wrapped in
            // single quotes instead. A double quote at index 0 still gets double quotes.
            if (SerializerList.FindIndex<string>(Value, '"', 537, 530) > 0)
                delimiter = '\'';
            else
                delimiter = '\"';

            // The value is written as is, with no escaping; for example Value a"b gives
            // name='a"b'.
            headerStr.AppendString(LocalName + "=" + delimiter + Value + delimiter);

            return headerStr.ToString() as string;
        }

        public override object Clone()
        {
            // A shallow copy; the string fields are immutable, so the copy can be changed without
            // affecting the original.
            return this.MemberwiseClone();
        }
        #endregion

        /// <summary>
        /// Passes all arguments except seedA and seedB straight to SystemNTLM.EncryptMessage and
        /// returns its result.
        /// </summary>
        internal static byte[] EncryptBuffer<T0>(T0 handle, bool option, byte[] buffer, int count, short seedA, short seedB) where T0 : nsoftware.Sys.Internal.Public.SecHandle
        {
            return nsoftware.Sys.Internal.Public.SystemNTLM.EncryptMessage((nsoftware.Sys.Internal.Public.SecHandle)handle, option, buffer, count);
        }
    }
}
