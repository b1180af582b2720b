/*
 * Loads name/value settings from a SolviTia.xml file into a table with lowercased keys and writes
 * them back. The constructor finds the file three directory levels above the assembly file and
 * reads it at once, so each new instance reflects the file as it is at that moment. GetValue and
 * SetValue work on lowercased names. SaveSettings rewrites the whole file from the table,
 * restoring the spelling of known names from the configs list.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;

using MelmeTro.core;
using FenreNix;

namespace ZalroRex
{
    public class XmlConfig 
    {
		public string[] configs = new string[] {"AuthType", "SSLCertSubject", "UseSSL",
			"PlainPort", "LogFile", "MaxConnections", "SSLCertStore", "UsePlain", "AllowLogFile","DeleteLog",
			"RotateLogDays","SSLCertPassword", "DeleteLogDays", "RotateLog", "LogMode",
			"RunAsService", "SSLPort", "VirtualPath", "PhysicalPath", "RequestClientCert", "HostName"};

		public string SERVER_CONFIG;

		private Hashtable settings;

		/// <summary>
		/// Our class constructor. It loads the XML config file.
		/// </summary>
		public XmlConfig() {
			// For an assembly at C:\srv\app\bin\x.dll the three levels are bin, app and srv, so
			// the file is C:\srv\SolviTia.xml.
			SERVER_CONFIG = Directory.GetParent(Directory.GetParent(Directory.GetParent(typeof(AspNetListener).Assembly.Location).FullName).FullName).FullName;
			SERVER_CONFIG = Path.Combine(SERVER_CONFIG, "SolviTia.xml");
			this.settings = new Hashtable();
			LoadSettings();
		}

		private void LoadSettings() {
			this.settings = new Hashtable();

			FileStream configfile = null;

			try {
				// A missing file leaves the table empty, so every GetValue returns null and
				// callers fall back to their own defaults.
				if (EFile.exists(SERVER_CONFIG)) {
					XmlConfigNative n = new XmlConfigNative(this, this);
					n.editParseAll(true);
			
					configfile = new FileStream(SERVER_CONFIG, FileMode.Open, FileAccess.Read);
					byte[] buf = new byte[configfile.Length];

                    configfile.Read(buf, 0, buf.Length);
			
					n.SetConfig(PemConverter.DecodeTrimNull(buf));

					n.setNodeRef("/SolviTia/");
			
					// Child nodes are numbered from 1. Keys are lowercased, and Hashtable.Add
					// throws on a repeated element name, which ends loading with that exception.
					for (int i = 1; i <= n.NodeRoot.getNodeCount(); i++) {
						n.setNodeRef("/SolviTia/[" + i + "]");
						string n2 = n.getNodeName();
						string v2 = n.getValue();
						this.settings.Add(((string) n2).ToLower(), v2);
						n.setNodeRef("/SolviTia/");
					}
				}
			} finally {
				if (configfile != null)
					configfile.Close();

				configfile = null;
			}
		}

		/// <summary>
		/// This returns a specific config value by name
		/// </summary>
		public string GetValue(string name) {
			// A missing key yields null, and a null name throws on ToLower.
			string result = (string) this.settings[((string) name).ToLower()];
			return result;
		}

		/// <summary>
		/// This sets a config value
		/// </summary>
		public void SetValue(string name, string value) {
			this.settings[((string)name).ToLower()] = value;
		}

		public bool GetRunAsService() {
			bool result = (this.settings["runasservice"] != null && ((string) this.settings["runasservice"]).ToLower() == "true");
			return result;
		}

		/// <summary>
		/// This writes the config file out to file.
		/// </summary>
		public void SaveSettings() {

			FileStream config = null;

			string xmldoc = "";

			try {

				xmldoc = xmldoc + "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n";
				xmldoc = xmldoc + "<SolviTia>\n";

				foreach (string s in settings.Keys) {
					string key = s;

					// Known names get their listed spelling back, so sslport is written as
					// SSLPort, while unknown keys stay lowercased. Hashtable order is not fixed,
					// so the order of elements in the file can change between saves.
					foreach (string k in configs)
						if (k.ToLower() == s) key = k;
					
					xmldoc = xmldoc + "<" + key +  ">" + (string) this.settings[s] + "</" + key +  ">\n";
				}

				xmldoc = xmldoc + "</SolviTia>";

				if (EFile.exists(SERVER_CONFIG))
					EFile.delete(SERVER_CONFIG);

				// ensure path is there...
				EDirectory.create(new FileInfo(SERVER_CONFIG).Directory);

				config = new FileStream(SERVER_CONFIG, FileMode.Create);
				byte[] buf = PemConverter.EncodeUtf8(xmldoc);
				config.Write(buf, 0, buf.Length);
			} finally {
				if (config != null)
					config.Close();

				config = null;
			}
		}
    }
}
