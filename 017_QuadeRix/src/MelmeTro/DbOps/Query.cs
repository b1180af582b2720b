/*
 * Runs a SQL statement for "db:Query". Exec configures a QueryBase helper from the context inputs,
 * binds the numbered parameters by index, optionally attaches a transaction, and then hands the
 * query to ExecuteAndOutput. Every setter and parameter call must run before ExecuteAndOutput for
 * it to take effect.
 */
using System;
using System.Data;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.DbOps
{
	/// <summary>
	/// A operation for "db:Query".
	/// </summary>
	public class Query : DbOperationBase, RSBOperation
	{
		/// <summary>
		/// Returns the information about this operation.
		/// </summary>
		public string Info()
		{
			string[] parts = new string[6];
			parts[0] = "<rsb:info desc='Executes a query against the database.'>";
			parts[1] = BuildDriverInputs("db", "", true, true, true);
			// The numbered paramname# and paramvalue# inputs pair up by index, and a maxrows of -1
			// returns all rows.
			parts[2] = "<input name=query desc='The SQL query string.' required=true/>" +
							"<input name=enforceparameterizedquery desc='Enforce the parameterized verification for the SQL statement.' " + "source='enforce_paramaterized_query_global'" + " />" +
							"<input name='fromrow' desc='Number of rows to skip from start.' required='false' default='0' />" +
							"<input name='maxrows' desc='Maximum number of rows to return from the database. Set to -1 to get all results.' required='false' default='-1' />" +
							"<input name='returnrows' desc='Indicates whether this SQL statement returns rows. For instance, SELECT queries or a stored proecedure can return rows, but an update will not. This attribute defaults to AUTO.' values='AUTO,YES,NO' default='AUTO' />" +
							"<input name='paramname#' desc='Parameter names in the SQL statement.' required='false' />" +
							"<input name='paramvalue#' desc='Parameter values in the SQL statement.' required='false' />" +
							"<input name=transactionid desc='The Id of the transaction.'/>";
			parts[3] = BuildNamespaceInput("db", "DbOps", "");
			parts[4] = BuildWildcardOutput("db", QueryOutputText);
			parts[5] = "</rsb:info>";
			return MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 613, 602) as string;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		public void Exec(RSBContext context)
		{
			QueryBase helper = new BusDbConnector(8);

			helper.SetConnectionInfo(GetProvider(context),
						GetConnectionString(context), GetUser(context), GetPassword(context));

			helper.SetTimestamp(GetFromRow(context));

			helper.SetStartRow(GetMaxRows(context));

			helper.SetCommandType(GetReturnRows(context));

			helper.SetOutputPath(GetBlobOutPath(context));

			System.Object names = GetParamNames(context);
			System.Object values = GetParamValues(context);

			// Mismatched counts throw before any parameter is bound; for example, two names and
			// one value fail here.
			if (((System.String[])names).Length != ((System.String[])values).Length)
				throw new BusException("The number of param name and values are not match.");

			// There may be fewer type codes than values.
			int[] indics = GetParamTypeCodes(context, 8);

			//iterate the values for each parameter
			for(int i=0;i<((System.String[])values).Length;i++)
			{
				//get name of this parameter
				System.String paramName = null;
				if (i < ((System.String[])names).Length)
					paramName = ((System.String[])names)[i];

				System.Object val = ((System.String[])values)[i];

				// With three values and two type codes, the first two values are converted with
				// ConvertValue and bound as typed parameters, while the third is bound as its raw
				// string.
				if (i < ((System.Int32[])indics).Length)	// matched name and value and type
				{
					int type = ((System.Int32[])indics)[i];
					helper.AddTypedParameter(paramName, helper.ConvertValue(context, (System.String)val, type), type);
				}
				else	// matched name and value only
					helper.AddInputParameter(paramName, val);
			}

			// A non-empty transaction id turns off auto-commit and attaches the id, so the
			// statement runs inside that transaction.
			if (!FileUtils.IsNullOrEmpty(GetTransactionId(context)))
			{
				helper.SetAutoCommit(false);
				helper.SetTransactionId(GetTransactionId(context));
			}

			helper.ExecuteAndOutput(context, GetQuery(context));
		}
	}
}
