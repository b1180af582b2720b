using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// The security tab of the profile page: the API users with their auth tokens, from
	/// src/users.rsd, and the IP addresses allowed to call the API, from src/allowedIPs.rsd, each
	/// with a form that adds one.
	/// </summary>
	internal sealed class api_security_rst : HelpPageBase, IKeywordResolver
	{
		private static ItemCallback userRowCallback;
		private static ItemCallback addressRowCallback;

		public api_security_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<h4>API Users</h4>
<table class=""table table-striped"" id=""apiUsersTable"">
  <thead><tr><th>User</th><th>Auth Token</th><th>Privileges</th><th>Active</th></tr></thead>
  <tbody>", false, false), ctxi);
			RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetUsers", null, "user", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, userRowCallback ?? (userRowCallback = new ItemCallback(WriteUserRow)), null, null, null), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"
  </tbody>
</table>
<form class=""form-inline form-settings"" id=""addApiUserForm"" name=""addApiUserForm"" role=""form"" action=""src/users.rsd"" method=""POST"" autocomplete=""off"" data-success-message=""The user was added."">
  <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
  <input type=""hidden"" name=""Active"" value=""True""/>
  <input type=""text"" class=""form-control"" name=""User"" placeholder=""User"" required/>
  <select class=""form-control"" name=""Privileges"" multiple>
    <option value=""GET"" selected>GET</option>
    <option value=""POST"">POST</option>
    <option value=""PUT"">PUT</option>
    <option value=""DELETE"">DELETE</option>
  </select>
  <button type=""submit"" class=""btn btn-primary"">Add User</button>
</form>

<h4>Allowed IP Addresses</h4>
<table class=""table table-striped"" id=""allowedIPsTable"">
  <thead><tr><th>IP Address</th></tr></thead>
  <tbody>", false, false), ctxi);
			RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAllowedIPs", null, "ip", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, addressRowCallback ?? (addressRowCallback = new ItemCallback(WriteAddressRow)), null, null, null), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"
  </tbody>
</table>
<form class=""form-inline form-settings"" id=""addAllowedIPForm"" name=""addAllowedIPForm"" role=""form"" action=""src/allowedIPs.rsd"" method=""POST"" autocomplete=""off"" data-success-message=""The address was added."">
  <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
  <input type=""text"" class=""form-control"" name=""IPAddress"" placeholder=""IP Address"" required/>
  <button type=""submit"" class=""btn btn-primary"">Add Address</button>
</form>
", false, false), ctxi);
		}

		private static void WriteUserRow(ScriptContext ctxi_1)
		{
			PrintElement.WriteOutput(new PrintElement(@"
    <tr><td>[user.username | htmlencode]</td><td>[user.authtoken | htmlencode]</td><td>[user.method | htmlencode]</td><td>[user.active | htmlencode]</td></tr>", false, false), ctxi_1);
		}

		private static void WriteAddressRow(ScriptContext ctxi_1)
		{
			PrintElement.WriteOutput(new PrintElement(@"
    <tr><td>[ip.ipaddress | htmlencode]</td></tr>", false, false), ctxi_1);
		}

		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}

		public void ExecRSB(ScriptContext ctxi)
		{
			ApplyContext(this, ctxi);
		}
		/// <summary>Sets whether a control sizes itself to its content; the last two arguments are not used.</summary>
		internal static void h<T0>(T0 control, bool autoSize, char key1, char key2) where T0 : System.Windows.Forms.Control { control.AutoSize = autoSize; }
	}
}
