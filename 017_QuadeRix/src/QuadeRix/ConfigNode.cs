/*
 * Holds one configuration entry (a value with an optional scope prefix, a tag and an enabled flag)
 * and a list of child attributes that can be added and then found again by name.
 */
using System;
using Microsoft.Win32.SafeHandles;
namespace QuadeRix {
    sealed class ConfigNode
    {
        public string Value;
        public string Scope;
        public string Tag;
        public bool IsEnabled;

        /// <summary>
        /// Passes empty strings, so BuildQualifiedName on a default node returns just the empty
        /// Value with no colon.
        /// </summary>
        public ConfigNode() : this("", "", "") { }

        public ElementList Children = new ElementList();

        /// <summary>
        /// The parameters map out of order: parentname becomes Scope, tablename becomes Value and
        /// subclas becomes Tag.
        /// </summary>
        public ConfigNode(string parentname, string tablename, string subclas)
        {
            Value = tablename;
            Tag = subclas;
            Scope = parentname;
        }

        public string BuildQualifiedName()
        {
            // A colon joins Scope and Value only when Scope is non-empty. For example, Scope "db"
            // and Value "users" give "db:users", while an empty Scope gives "users".
            return ((Scope.Length > 0) ? Scope + ":" + Value : Value) as string;
        }

        public XmlAttribute AddChild(string name, string FullName)
        {
            // The XmlAttribute constructor takes FullName first and name second, the reverse of
            // this method's parameter order.
            XmlAttribute attribute = new XmlAttribute(FullName, name);
            Children.Add(attribute);
            return attribute;
        }

        public XmlAttribute FindChild(string name)
        {
            // The search runs from the newest child back to the oldest, so when duplicate names
            // exist the last one added wins. The match ignores case, and the method returns null
            // when no child matches.
            for (int index = Children.GetCount() - 1; index >= 0; index--)
            {
                XmlAttribute attribute = (XmlAttribute)Children.GetItem(index);
                if (attribute.GetName().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return attribute;
            }
            return null;
        }
    }
}
