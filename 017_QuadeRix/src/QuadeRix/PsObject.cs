/*
 * Holds one parsed output item. It has a name, a value string kept in a ProviderInfo holder, and a
 * Hashtable of PsProperty entries keyed by each property's name.
 */
using System.Collections;

namespace QuadeRix
{
    internal sealed class PsObject
    {
        private string name;
        private Hashtable properties;
        private CDataMySqlProvider.ProviderInfo valueHolder;

        public PsObject()
        {
            valueHolder = new CDataMySqlProvider.ProviderInfo();
            name = "";
            valueHolder.Value = "";
            properties = new Hashtable();
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public string GetValue()
        {
            return valueHolder.Value;
        }

        public void SetValue(string value)
        {
            valueHolder.Value = value;
        }

        public void AddProperty(PsProperty property)
        {
            // Assigning through the indexer means a later property with the same name replaces the
            // earlier one instead of throwing.
            properties[property.GetName()] = property;
        }

        public PsProperty GetProperty(string propertyName)
        {
            // Returns null when the name is absent and when the stored entry is not a PsProperty.
            return properties[propertyName] as PsProperty;
        }

        public Hashtable GetProperties()
        {
            // Returns the live table rather than a copy, so changes made by the caller change this
            // item.
            return properties;
        }
    }
}
