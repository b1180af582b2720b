/*
 * Maps Connector elements from a configuration section by their lib value, with add, remove and
 * clear entries handled by the base collection.
 */
using System.Configuration;

namespace MelmeTro
{
	[ConfigurationCollection(typeof(Connector), CollectionType=ConfigurationElementCollectionType.AddRemoveClearMap)]
	public class ConnectorCollection : ConfigurationElementCollection
	{
		static ConfigurationPropertyCollection properties;
		
		static ConnectorCollection()
		{
			// Empty, so the collection itself declares no attributes; the set is shared by every
			// instance.
			properties=new ConfigurationPropertyCollection();
		}
		
		public ConnectorCollection() {}

		protected override ConfigurationPropertyCollection Properties
		{
			get { return properties; }
		}

		public override ConfigurationElementCollectionType CollectionType
		{
			get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
		}

		public Connector this[int index]
		{
			get {return (Connector)BaseGet(index);}
			
			set 
			{
				// Replaces the element in place: any existing one is removed before the new one is
				// inserted at the same index.
				if (BaseGet(index) != null) BaseRemoveAt(index);
				BaseAdd(index, value);
			}
		}

		public Connector this[string lib]
		{
			// Returns null when no element has this lib key.
			get {return (Connector)BaseGet(lib);}
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new Connector();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// The lib value is the key used for lookups and for matching remove entries.
			return (element as Connector).lib;
		}	
	}
}
