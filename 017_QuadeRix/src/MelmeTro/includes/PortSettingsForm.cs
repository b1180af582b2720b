using System.Text;
using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// The settings form of the port types that have no form of their own (ports.rst includes
	/// includes/[type]PortSettingsForm.rst for FTP, SFTP, SCP, X12, AS4, IDoc, S3 and ARIS too): each
	/// setting the port has, other than its id, type and folders, as a field, saved by a PUT to
	/// api/ports.rsd as the other settings forms are.
	/// </summary>
	internal class PortSettingsForm : HelpPageBase, IKeywordResolver
	{
		public PortSettingsForm() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			StringBuilder form = new StringBuilder(@"
<form class=""form-horizontal form-settings sync-changes"" id=""portSettings"" name=""portSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>
  <h4 class=""page-header"">Configuration</h4>
  [SaveChanges()]");
			ChannelInfo port = ctxi.LookupItem("port");
			System.Collections.Generic.SortedSet<string> names = new System.Collections.Generic.SortedSet<string>();
			foreach (object attr in port == null ? new UntypedList() : (UntypedList)port.FindChildList("*"))
				names.Add((string)attr);
			foreach (string name in names)
			{
				if (name == "portid" || name == "porttype" || name == "datadirectory" || name.EndsWith("folder") || name.StartsWith("_") || name.IndexOf(':') >= 0)
					continue;
				form.Append(Field(name));
			}
			form.Append(@"
</form>");
			PrintElement.WriteOutput(new PrintElement(form.ToString(), false, false), ctxi);
		}

		/// <summary>The field of the setting name.</summary>
		protected static string Field(string name)
		{
			return @"
  <div class=""form-group"">
    <label for=""" + name + @""" class=""col-sm-3 control-label"">" + name + @":</label>
    <div class=""col-sm-9"">
      <input type=""" + (name.Contains("password") ? "password" : "text") + @""" class=""form-control"" name=""" + name + @""" id=""" + name + @""" value=""[port." + name + @" | htmlencode]""/>
    </div>
  </div>";
		}

		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}

		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}

	internal sealed class ftpPortSettingsForm_rst : PortSettingsForm { }
	internal sealed class sftpPortSettingsForm_rst : PortSettingsForm { }
	internal sealed class scpPortSettingsForm_rst : PortSettingsForm { }
	internal sealed class x12PortSettingsForm_rst : PortSettingsForm { }
	internal sealed partial class as4PortSettingsForm_rst : PortSettingsForm { }
	internal sealed partial class idocPortSettingsForm_rst : PortSettingsForm { }
	internal sealed class s3PortSettingsForm_rst : PortSettingsForm { }
	internal sealed class arisPortSettingsForm_rst : PortSettingsForm { }

	/// <summary>
	/// The settings form of the database ports (SQLServer, MySQL, Oracle): databaseSettingsFormBegin.rst,
	/// the port's connection settings as fields, and databaseSettingsFormEnd.rst, which closes the form.
	/// </summary>
	internal class DatabaseSettingsForm : PortSettingsForm
	{
		private readonly string[] names;

		protected DatabaseSettingsForm(string names)
		{
			this.names = names.Split(' ');
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			IncludeHandler.ExecuteIncluded(new IncludeHandler("databaseSettingsFormBegin.rst", null, I()), ctxi);
			StringBuilder form = new StringBuilder();
			foreach (string name in names)
				form.Append(Field(name));
			PrintElement.WriteOutput(new PrintElement(form.ToString(), false, false), ctxi);
			IncludeHandler.ExecuteIncluded(new IncludeHandler("databaseSettingsFormEnd.rst", null, I()), ctxi);
		}
	}

	internal sealed class sqlserverPortSettingsForm_rst : DatabaseSettingsForm
	{
		public sqlserverPortSettingsForm_rst() : base("servername user password database") { }
	}

	internal sealed class oraclePortSettingsForm_rst : DatabaseSettingsForm
	{
		public oraclePortSettingsForm_rst() : base("connectiontype host port sid servername role user password") { }
	}
}
