using System;
using System.Collections;

namespace SyleNia
{
    /// <summary>
    /// A name made of an optional prefix and a local name, with a namespace
    /// and a list of attributes.
    /// </summary>
    internal sealed class PrefixedName
    {
        public string LocalName;
        public string Prefix;
        public string NamespaceUri;
        public bool IsDefault;

        /// <summary>
        /// Initializes a new instance with empty values.
        /// </summary>
        public PrefixedName() : this("", "", "")
        {
        }

        /// <summary>
        /// Attributes held by this name.
        /// </summary>
        public ObjectList Attributes = new ObjectList();

        /// <summary>
        /// Initializes a new instance with the given prefix, local name and namespace.
        /// </summary>
        public PrefixedName(string prefix, string localName, string namespaceUri)
        {
            LocalName = localName;
            NamespaceUri = namespaceUri;
            Prefix = prefix;
        }

        #region public methods

        /// <summary>
        /// Gets the name as "{prefix}:{localName}", or simply "{localName}" if there is no prefix.
        /// </summary>
        /// <returns><i>System.String</i> - the qualified name.</returns>
        public string GetQualifiedName()
        {
            // An empty prefix gives the bare local name, so a name with no prefix never gets a
            // leading colon.
            if (CharReader.GetStringLength<string>(Prefix, 295, 'Ŧ') > 0)
                return WideKeyCipher.ConcatThree<string, string, string>(Prefix, ":", LocalName, 988, 'Γ');
            else
                return LocalName;
        }

        /// <summary>
        /// Adds a new attribute with the specified name and value.
        /// </summary>
        /// <param name="name">Name of the attribute to add.</param>
        /// <param name="val">The value of the attribute to add.</param>
        /// <returns>The attribute that was added.</returns>
        public XmlAttribute AddAttribute(string name, string val)
        {
            // The constructor takes the value first and the name second, the reverse of this
            // method's parameters.
            XmlAttribute newParam = new XmlAttribute(val, name);
            // Appended at the end, so a name can be added more than once; FindAttribute resolves
            // such duplicates.
            Md5HmacKey.AppendToList<ArrayList, object>(Attributes, newParam, 290, 263);
            return newParam;
        }

        /// <summary>
        /// Gets an attribute by its name.
        /// </summary>
        /// <param name="name">Name of the attribute to get.</param>
        /// <returns>The attribute if one by that name exists, or <i>null</i> if it is not found.</returns>
        public XmlAttribute FindAttribute(string name)
        {
            // reverse iterate, last attribute wins
            for (int i = Attributes.GetCount() - 1; i >= 0; i--)
            {
                // Walking from the end means the most recently added attribute with a matching
                // name is returned.
                if (OidMatcher.E<string, string>(((XmlAttribute)Attributes.GetValue(i)).GetRuntimeName(), name, 780, 877))
                    return (XmlAttribute)Attributes.GetValue(i);
            }
            // Returned both when there are no attributes and when no name matches.
            return null;
        }
        #endregion


    }

}
