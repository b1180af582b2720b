using MelmeTro;
using QuadeRix;

namespace MelmeTro.DbOps
{
	/// <summary>
	/// This operation issue a SQL statement that not return records, such UPDATE, DELETE.
	/// </summary>
	public class NonQuery : DbOperationBase, RSBOperation
	{
		/// <summary>
		/// Returns the information about this operation.
		/// </summary>
		public string Info()
		{
			string[] parts = new string[6];
			parts[0] = "<rsb:info desc='Executes a query against the database.'>";
			parts[1] = BuildDriverInputs("db", "", true, true, true);
			parts[2] = QueryInput;
			parts[3] = BuildNamespaceInput("db", "DbOps", "");
			parts[4] = BuildWildcardOutput("db", QueryOutputText);
			parts[5] = "</rsb:info>";
			return MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 154, 165) as string;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		public void Exec(RSBContext context)
		{
			QueryBase helper = new BusDbConnector(8);
			helper.SetConnectionInfo(GetProvider(context),
						GetConnectionString(context), GetUser(context), GetPassword(context));

			int rowsEffected = helper.ExecuteNonQuery(context, GetQuery(context));

			context.SetOutput("result", "Success");
			context.SetOutput("rowseffected", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(rowsEffected, "", 387, 398) as string);
			context.PushItem();
		}

		internal sealed class ParameterHolder
		{
			internal TextBuilder Source;
			internal ObjectTable Target;
		}
	}
}
