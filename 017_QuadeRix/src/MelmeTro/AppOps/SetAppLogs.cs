namespace MelmeTro.AppOps
{
	using QuadeRix;

	/// <summary>
	/// The appSetAppLogs operation; the AS1 message sender keeps its run state in the holder below.
	/// </summary>
	internal sealed partial class SetAppLogs : DatabaseSchemaBuilder, MelmeTro.RSBOperation
	{
		/// <summary>Inserts one row in app_logs; the web application's error event gives no script.</summary>
		public void Exec(MelmeTro.RSBContext cx)
		{
			// Before appWebStart the app has no data folder, so no log database: the entry is dropped.
			if (AppDataSettings.GetDbPath() == null) return;
			try
			{
				Initialize(cx);
				Database.ResetCommand();
				Database.AddTypedParameter("timestamp", (FlexibleDateTime.TryParse(cx.GetInput("timestamp")) ?? FlexibleDateTime.Now()).GetDateTime(), 5);
				Database.AddInputParameter("type", cx.GetInput("type"));
				Database.AddInputParameter("script", FileUtils.DefaultIfEmpty(cx.GetInput("script"), ""));
				Database.AddInputParameter("message", cx.GetInput("message"));
				Database.ExecuteNonQueryOnly("INSERT INTO app_logs(timestamp, type, script, message) VALUES(@timestamp, @type, @script, @message)");
			}
			catch (System.Exception ex)
			{
				throw new MelmeTro.RSBException("SetAppLogs", ProtocolException.GetMessage(ex));
			}
			finally
			{
				Database.GetAutoCommit();
			}
		}

		public string Info()
		{
			return "<rsb:info desc='Sets the app log.'><input name='type' description='The type of log message.' required='true'/><input name='message' description='The message.' required='true'/><input name='script' description='The app causing the error.' def=''/><input name='timestamp' description='The time when the event occurred.'/></rsb:info>";
		}

		/// <summary>
		/// Provider receives the MDN over POP3 and Transaction sends the message over SMTP;
		/// Parameters is the owner that hears the sender's events. Text is the generated
		/// Message-ID, Buffer the message bytes, Name and Value the InSitu settings read by config.
		/// </summary>
		internal sealed class AppLogExecState
		{
			internal PgpHashProcessorBase Provider;
			internal FileStreamProcessorBase Transaction;
			internal ProtocolBase Parameters;
			internal string Text;
			internal byte[] Buffer;
			internal string Name;
			internal string Value;
		}
	}
}
