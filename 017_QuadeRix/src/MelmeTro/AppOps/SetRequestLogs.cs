namespace MelmeTro.AppOps
{
	using QuadeRix;

	/// <summary>
	/// The appSetRequestLogs operation; the include keyword keeps its state in the holder below.
	/// </summary>
	internal sealed partial class SetRequestLogs : DatabaseSchemaBuilder, MelmeTro.RSBOperation
	{
		/// <summary>Inserts one row in app_requests; the engine's access event gives no script and no time (now).</summary>
		public void Exec(MelmeTro.RSBContext cx)
		{
			// Before appWebStart the app has no data folder, so no log database: the entry is dropped.
			if (AppDataSettings.GetDbPath() == null) return;
			try
			{
				Initialize(cx);
				Database.ResetCommand();
				Database.AddTypedParameter("timestamp", (FlexibleDateTime.TryParse(cx.GetInput("timestamp")) ?? FlexibleDateTime.Now()).GetDateTime(), 5);
				Database.AddInputParameter("remoteip", FileUtils.DefaultIfEmpty(cx.GetInput("remoteip"), ""));
				Database.AddInputParameter("method", cx.GetInput("method"));
				Database.AddInputParameter("url", cx.GetInput("url"));
				Database.AddInputParameter("script", FileUtils.DefaultIfEmpty(cx.GetInput("script"), ""));
				Database.AddInputParameter("user", FileUtils.DefaultIfEmpty(cx.GetInput("user"), ""));
				Database.AddInputParameter("bytes", FileUtils.DefaultIfEmpty(cx.GetInput("bytes"), "0"));
				string user = ((DatabaseProvider) DbHelper.GetDbFactory(Database)).GetSettings().QuoteIdentifier("user");
				Database.ExecuteNonQueryOnly("INSERT INTO app_requests(timestamp, remoteip, method, url, script, " + user + ", bytes) VALUES(@timestamp, @remoteip, @method, @url, @script, @user, @bytes)");
			}
			catch (System.Exception ex)
			{
				throw new MelmeTro.RSBException("SetRequestLogs", ProtocolException.GetMessage(ex));
			}
			finally
			{
				Database.GetAutoCommit();
			}
		}

		public string Info()
		{
			return "<rsb:info desc='Sets the request log.'><input name='method' description='The HTTP method.' required='true'/><input name='url' description='The URL of the request.'/><input name='remoteip' description='The remote IP address from the request.' def=''/><input name='user' description='The user.' def=''/><input name='bytes' description='The size of the request.' def='0'/><input name='script' description='The remote script.' def=''/><input name='timestamp' description='The time when the request was handled.'/></rsb:info>";
		}

		/// <summary>Context is the include node, Label the language attribute, Table the parameters.</summary>
		internal struct RequestLogExecState
		{
			internal ObjectTable Table;
			internal string Label;
			internal XPathNode Context;
		}
	}
}
