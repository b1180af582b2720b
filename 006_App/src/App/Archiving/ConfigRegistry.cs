/*
 * Keeps parsed ConnectionConfig entries keyed by their lowercased name, so every lookup is
 * case-insensitive. AddEntry builds an entry from its text. The getters return false, -1 or an
 * empty string when no entry of that name exists.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class ConfigRegistry
	{
		private ScriptMap<string, ConnectionConfig> entries = new ScriptMap<string, ConnectionConfig>();

		public void AddEntry(string text)
		{
			ConnectionConfig entry = new ConnectionConfig(text);
			this.entries.mR(entry.mz().ToLower(), entry);
		}

		public bool IsEnabled(string name)
		{
			// name must not be null, since it is lowercased before the lookup.
			ConnectionConfig entry = this.entries.mA(name.ToLower());
			bool result;
			bool found = entry != null;
			if (found)
			{
				result = entry.jj();
			}
			else
			{
				result = false;
			}
			return result;
		}

		public int GetTimeout(string name)
		{
			ConnectionConfig entry = this.entries.mA(name.ToLower());
			int result;
			bool found = entry != null;
			if (found)
			{
				result = entry.jK();
			}
			else
			{
				result = -1;
			}
			return result;
		}

		public string GetValue(string name)
		{
			ConnectionConfig entry = this.entries.mA(name.ToLower());
			string result;
			bool found = entry != null;
			if (found)
			{
				result = entry.jm();
			}
			else
			{
				result = "";
			}
			return result;
		}
	}
}
