/*
 * Defines a section type read through System.Configuration, whose 'rsbimports' property holds an
 * add/remove/clear map of entries. Each entry carries the attributes 'ns', 'prefix' and the
 * required key 'lib'. Each class builds its ConfigurationProperty objects once, in a static
 * constructor, and returns them from an overridden Properties; the configuration system uses these
 * to parse and validate the XML. The collection creates a NamespaceElement for each entry it reads
 * and keys it by Library, so key lookups and remove entries both match on 'lib'.
 */
using System.Configuration;

namespace QuadeRix
{
    //----------------------------------------------------------------------------
    public class NamespaceElement : ConfigurationElement
    {
        private static ConfigurationProperty namespaceProperty;
        private static ConfigurationProperty libraryProperty;
        private static ConfigurationProperty prefixProperty;

        /// <summary>
        /// The single collection returned by Properties for every instance. Because Properties is
        /// overridden, these ConfigurationProperty objects, not the attributes placed on the C#
        /// properties, describe what the element accepts.
        /// </summary>
        private static ConfigurationPropertyCollection properties;

        //----------------------------------------------------------------------------
        static NamespaceElement()
        {
            namespaceProperty = (new ConfigurationProperty("ns", typeof(string), null, ConfigurationPropertyOptions.None));
            // IsRequired makes a missing 'lib' a load error, and IsKey marks it as the attribute
            // that identifies the entry. All three defaults are null, so an absent 'ns' or
            // 'prefix' reads as null.
            libraryProperty = (new ConfigurationProperty("lib", typeof(string), null, ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey));
            prefixProperty = (new ConfigurationProperty("prefix", typeof(string), null, ConfigurationPropertyOptions.None));
            properties = (new ConfigurationPropertyCollection());
            ConnectionSettings5.h<ConfigurationPropertyCollection, ConfigurationProperty>(properties, namespaceProperty, 904, 903);
            ConnectionSettings5.h<ConfigurationPropertyCollection, ConfigurationProperty>(properties, libraryProperty, 996, 1003);
            properties.Add(prefixProperty);
        }

        //----------------------------------------------------------------------------
        [ConfigurationPropertyAttribute("ns")]
        //----------------------------------------------------------------------------
        public string Namespace
        {
            //----------------------------------------------------------------------------
            get
            {
                return (string)this["ns"];
            }
        }

        //----------------------------------------------------------------------------
        [ConfigurationPropertyAttribute("lib", IsRequired = true)]
        //----------------------------------------------------------------------------
        public string Library
        {
            //----------------------------------------------------------------------------
            get
            {
                return (string)this["lib"];
            }
        }

        //----------------------------------------------------------------------------
        [ConfigurationPropertyAttribute("prefix")]
        //----------------------------------------------------------------------------
        public string Prefix
        {
            //----------------------------------------------------------------------------
            get
            {
                return (string)this["prefix"];
            }
        }

        //----------------------------------------------------------------------------
        protected override ConfigurationPropertyCollection Properties
        {
            //----------------------------------------------------------------------------
            get
            {
                return properties;
            }
        }
    }



    //----------------------------------------------------------------------------
    [ConfigurationCollection(typeof(NamespaceElement),
     CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    //----------------------------------------------------------------------------
    public class NamespaceElementCollection : ConfigurationElementCollection
    {
        private static ConfigurationPropertyCollection properties;

        //----------------------------------------------------------------------------
        static NamespaceElementCollection()
        {
            // Left empty, so the collection element has no attributes of its own, only its child
            // entries.
            properties = (new ConfigurationPropertyCollection());
        }

        //----------------------------------------------------------------------------
        protected override ConfigurationPropertyCollection Properties
        {
            //----------------------------------------------------------------------------
            get
            {
                return properties;
            }
        }

        //----------------------------------------------------------------------------
        public override ConfigurationElementCollectionType CollectionType
        {
            //----------------------------------------------------------------------------
            get
            {
                // AddRemoveClearMap means the XML uses add, remove and clear children. A remove or
                // clear also drops entries inherited from a parent configuration file.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        //----------------------------------------------------------------------------
        public NamespaceElement this[int index]
        {
            //----------------------------------------------------------------------------
            get
            {
                return (NamespaceElement)base.BaseGet(index);
            }
            //----------------------------------------------------------------------------
            set
            {
                // Setting an index replaces the entry at that position: any existing entry is
                // removed first, then the new one is added at the same index.
                if (base.BaseGet(index) != null)
                {
                    base.BaseRemoveAt(index);
                }
                base.BaseAdd(index, value);
            }
        }

        //----------------------------------------------------------------------------
        public NamespaceElement GetByKey(string key)
        {
            // Looks the entry up by its 'lib' value, which GetElementKey supplies, and returns
            // null when no entry has that key.
            return (NamespaceElement)base.BaseGet(key);
        }

        //----------------------------------------------------------------------------
        protected override ConfigurationElement CreateNewElement()
        {
            object element;
            // The configuration system calls this for each entry it reads, so every item in the
            // collection is a NamespaceElement.
            element = new NamespaceElement();
            return element as ConfigurationElement;
        }

        //----------------------------------------------------------------------------
        protected override object GetElementKey(ConfigurationElement element)
        {
            object key;
            // The key is Library, so two entries with the same 'lib' value are treated as the same
            // entry.
            key = ((element as NamespaceElement).Library);
            return key;
        }
    }

    //----------------------------------------------------------------------------
    public class RsbImportsSection : ConfigurationSection
    {
        private static ConfigurationProperty rsbImportsProperty;

        private static ConfigurationPropertyCollection properties;

        //----------------------------------------------------------------------------
        static RsbImportsSection()
        {
            // Marked IsRequired, typed as NamespaceElementCollection and given no default value.
            rsbImportsProperty = (new ConfigurationProperty("rsbimports", typeof(NamespaceElementCollection), 
            null, ConfigurationPropertyOptions.IsRequired));
            properties = (new ConfigurationPropertyCollection());
            ConnectionSettings5.h<ConfigurationPropertyCollection, ConfigurationProperty>(properties, rsbImportsProperty, 145, 158);
        }

        //----------------------------------------------------------------------------
        protected override ConfigurationPropertyCollection Properties
        {
            //----------------------------------------------------------------------------
            get
            {
                return properties;
            }
        }

        //----------------------------------------------------------------------------
        [ConfigurationPropertyAttribute("rsbimport")]
        //----------------------------------------------------------------------------
        public NamespaceElementCollection RsbImports
        {
            //----------------------------------------------------------------------------
            get
            {
                // Reads through the ConfigurationProperty object rather than by name, so the value
                // comes from the 'rsbimports' property built in the static constructor.
                return (NamespaceElementCollection)this[rsbImportsProperty];
            }
        }
    }
}
