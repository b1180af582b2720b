using System.Configuration;
using MelmeTro;

namespace MelmeTro
{
	/// <summary>
	///		Represents an import connector.
	/// </summary>
	public class Connector : ConfigurationElement
	{
		static private ConfigurationProperty _ns;
		static private ConfigurationProperty _lib;
		static private ConfigurationProperty _prefix;

		static private ConfigurationPropertyCollection _props;

		/// <summary>
		/// Property definitions are built once per type; "lib" is required and serves as the
		/// collection key, so two connectors with the same lib clash.
		/// </summary>
		static Connector()
		{
			_ns = new ConfigurationProperty("ns", typeof(string), null, ConfigurationPropertyOptions.None);

			_lib = new ConfigurationProperty("lib", typeof(string), null,
				ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);

			_prefix = new ConfigurationProperty("prefix", typeof(string), null, ConfigurationPropertyOptions.None);

			_props = new ConfigurationPropertyCollection();

			// Properties are registered in the order ns, lib, prefix.
			shared30l.DeflateEncoder.AddConfigProperty(_props, _ns, 29, 17);
			_props.Add(_lib);
			_props.Add(_prefix);
		}


		/// <summary>
		///		Get the namespace into which to import objects.
		/// </summary>
		[ConfigurationProperty("ns")]
		public string ns
		{
			get
			{
				// These getters return null when the attribute is missing, because no default
				// value is given.
				string retVal = (string) base["ns"];
				return retVal;
			}
		}

		/// <summary>
		///		Get the file from which to import objects.
		/// </summary>
		[ConfigurationProperty("lib", IsRequired=true)]
		public string lib
		{
			get
			{
				string retVal = (string) base["lib"];
				return retVal;
			}
		}

		/// <summary>
		///		Get the prefix under which connectors should be added.
		/// </summary>
		[ConfigurationProperty("prefix")]
		public string prefix
		{
			get
			{
				string retVal = (string) base["prefix"];
				return retVal;
			}
		}

		/// <summary>
		/// Replaces the reflection-based property list with the static collection built in the type
		/// constructor.
		/// </summary>
		protected override ConfigurationPropertyCollection Properties
		{
			get
			{
				ConfigurationPropertyCollection retVal = _props;
				return retVal;
			}
		}
	}



	/// <summary>
	///		Represents an <c>rsbimport</c> configuration section.
	/// </summary>
	public class RSBImport : ConfigurationSection
	{
		static private ConfigurationProperty _default;

		static private ConfigurationPropertyCollection _props;

		static RSBImport()
		{
			// The section needs a "rsbimports" child element, which is read as a
			// ConnectorCollection.
			_default = new ConfigurationProperty("rsbimports", typeof(ConnectorCollection), null,
				ConfigurationPropertyOptions.IsRequired);

			_props = new ConfigurationPropertyCollection();
			_props.Add(_default);
		}


		/// <summary>
		///		Get the <c>rsbimports</c> element representing the collection of imported
		///		objects.
		/// </summary>
		[ConfigurationProperty("rsbimport")]
		public ConnectorCollection RSBImports
		{
			get
			{
				// Indexed by the ConfigurationProperty object rather than by name, so the
				// "rsbimport" name in the attribute above plays no part in lookup.
				ConnectorCollection retVal = (ConnectorCollection) base[_default];
				return retVal;
			}
		}

		protected override ConfigurationPropertyCollection Properties
		{
			get
			{
				ConfigurationPropertyCollection retVal = _props;
				return retVal;
			}
		}
	}
}
