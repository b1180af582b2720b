using System.Collections.Generic;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	/// <summary>
	/// The application settings the "_settings" item reads and writes (QuadeRix.SettingsItem): the
	/// rows of section 'Application' in app_settings, where trustedip lives too. GET and GETIFNEW
	/// push one item with every setting as "settings:name"; SET replaces the values of each
	/// settings:name input, DELETE removes the named settings.
	/// </summary>
	public class Settings : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Gets and sets the application settings.'>" +
				"<input name='action' description='GET, GETIFNEW, SET or DELETE.' default='GET'/>" +
				"<input name='settings:*' description='The settings to set or delete.'/>" +
				"<output name='settings:*' description='The application settings.'/>" +
				"</rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			string action = FileUtils.DefaultIfEmpty(ctx.GetInput("action"), "GET").ToUpper();
			IJobScheduler store = (IJobScheduler)DbHelper.CreateStore(ctx);
			store.Pause();
			try
			{
				if (action == "SET" || action == "DELETE")
				{
					List<string> done = new List<string>();
					foreach (string attr in ctx.GetInputItem().ListAttrs())
					{
						string name = attr.TrimEnd('#');
						if (!name.StartsWith("settings:") || done.Contains(name)) continue;
						done.Add(name);
						ListWrapper<ScriptParameter> key = new ListWrapper<ScriptParameter>();
						key.Add(new ScriptParameter("name", name.Substring(9)));
						store.ScheduleTask("DELETE FROM app_settings WHERE section='Application' AND name=@name", key);
						for (int i = 0; action == "SET" && i < ctx.GetInputCount(name); i++)
						{
							ListWrapper<ScriptParameter> row = new ListWrapper<ScriptParameter>();
							row.Add(new ScriptParameter("name", name.Substring(9)));
							row.Add(new ScriptParameter("value", ctx.GetInput(name, i)));
							store.ScheduleTask("INSERT INTO app_settings(section, name, value) VALUES('Application', @name, @value)", row);
						}
					}
					return;
				}
				DataResult rs = (DataResult)store.ScheduleJob("SELECT name, value FROM app_settings WHERE section='Application'", null);
				try
				{
					Dictionary<string, int> count = new Dictionary<string, int>();
					while (rs != null && rs.Read())
					{
						string name = "settings:" + rs.GetValue(0);
						count[name] = count.ContainsKey(name) ? count[name] + 1 : 0;
						ctx.SetOutput(name, "" + rs.GetValue(1), count[name]);
					}
				}
				finally
				{
					if (rs != null) rs.Close();
				}
				ctx.PushItem();
			}
			catch (System.Exception e)
			{
				throw new RSBException("Settings", ProtocolException.GetMessage(e));
			}
			finally
			{
				store.Resume();
			}
		}
	}
}
