using System.Configuration;

namespace App.Archiving {
	/// <summary>
	/// Process-wide settings of the provider, read from the appSettings of the host program's
	/// configuration file; a missing setting reads as null.
	/// </summary>
	internal sealed class ConfigStore {

		public static readonly ConfigStore SettingsProvider = new ConfigStore();

		public string Get(string name)
		{
			return ConfigurationManager.AppSettings[name];
		}

		public string GetValue(string name)
		{
			return Get(name);
		}
	}
}
