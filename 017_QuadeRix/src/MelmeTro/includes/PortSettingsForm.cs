using System.Text;
using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// The settings form of the port types that have no form of their own (ports.rst includes
	/// includes/[type]PortSettingsForm.rst for FTP, SFTP, SCP, X12, AS4 and IDoc too): each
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
			foreach (object attr in port == null ? new UntypedList() : (UntypedList)port.udV("*"))
				names.Add((string)attr);
			foreach (string name in names)
			{
				if (name == "portid" || name == "porttype" || name == "datadirectory" || name.EndsWith("folder") || name.StartsWith("_") || name.IndexOf(':') >= 0)
					continue;
				form.Append(@"
  <div class=""form-group"">
    <label for=""" + name + @""" class=""col-sm-3 control-label"">" + name + @":</label>
    <div class=""col-sm-9"">
      <input type=""" + (name.Contains("password") ? "password" : "text") + @""" class=""form-control"" name=""" + name + @""" id=""" + name + @""" value=""[port." + name + @" | htmlencode]""/>
    </div>
  </div>");
			}
			form.Append(@"
</form>");
			PrintElement.WriteOutput(new PrintElement(form.ToString(), false, false), ctxi);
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
}
