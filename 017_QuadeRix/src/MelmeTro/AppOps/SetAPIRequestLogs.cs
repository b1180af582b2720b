using System.Security.Cryptography;

namespace MelmeTro.AppOps {
	/// <summary>SetAPIRequestLogs, as far as its callers name it.</summary>
	public partial class SetAPIRequestLogs : QuadeRix.DatabaseSchemaBuilder, RSBOperation {

		/// <summary>Inserts the trace of one data-service request in app_api_requests; what the request never reached stays empty.</summary>
		public void Exec(RSBContext cx) {
			// Before appWebStart the app has no data folder, so no log database: the entry is dropped.
			if (QuadeRix.AppDataSettings.GetDbPath() == null) return;
			try {
				Initialize(cx);
				Database.ResetCommand();
				Database.AddTypedParameter("timestamp", (QuadeRix.FlexibleDateTime.TryParse(cx.GetInput("timestamp")) ?? QuadeRix.FlexibleDateTime.Now()).GetDateTime(), 5);
				foreach (string name in new[] { "remoteip", "method", "url", "table", "user", "time", "error", "status" })
					Database.AddInputParameter(name, QuadeRix.FileUtils.DefaultIfEmpty(cx.GetInput(name), ""));
				Database.AddInputParameter("bytes", QuadeRix.FileUtils.DefaultIfEmpty(cx.GetInput("bytes"), "0"));
				QuadeRix.IdentifierQuoter db = ((QuadeRix.DatabaseProvider) QuadeRix.DbHelper.GetDbFactory(Database)).GetSettings();
				Database.ExecuteNonQueryOnly("INSERT INTO app_api_requests(timestamp, remoteip, method, url, " + db.QuoteIdentifier("table") + ", " + db.QuoteIdentifier("user")
					+ ", time, error, status, bytes) VALUES(@timestamp, @remoteip, @method, @url, @table, @user, @time, @error, @status, @bytes)");
			} catch (System.Exception ex) {
				throw new RSBException("SetAPIRequestLogs", QuadeRix.ProtocolException.GetMessage(ex));
			} finally {
				Database.GetAutoCommit();
			}
		}

		public string Info() {
			return "<rsb:info desc='Sets the API request log.'><input name='status' description='The status of the request.' required='true'/><input name='method' description='The HTTP method.' def=''/><input name='url' description='The URL of the request.' def=''/><input name='table' description='The table requested.' def=''/><input name='remoteip' description='The remote IP address from the request.' def=''/><input name='user' description='The user.' def=''/><input name='bytes' description='The size of the request.' def='0'/><input name='time' description='The time taken.' def=''/><input name='error' description='The error.' def=''/><input name='timestamp' description='The time when the request was handled.'/></rsb:info>";
		}

		/// <summary>Sets the key size (Update.GetKeySize reads it back); the last two arguments are not used.</summary>
		internal static void ConfigureCipher<T0>(T0 algorithm, int size, char check1, int check2) where T0 : SymmetricAlgorithm {
			algorithm.KeySize = size;
		}
	}
}
