/*
 * Deletes rows from a SQLite table. Info assembles the operation's description from shared input
 * fragments, and Exec configures a SQLite data command with connection details, table, columns and
 * condition before executing it.
 */
using System.Web;

using MelmeTro;
using SFTPConnector10X;

namespace MelmeTro.SqliteOps {
	public class DeleteRow : SqliteDbBase, RSBOperation {
		public string Info() {
			return INFO_DELETE_ROW
				+ INFO_STD
				+ InputElement(InfoKeys.TableName, InfoKeys.TableNameDesc, false, false)
				+ INFO_ON
				+ INFO_IN
				+ INFO_DELIMITERS_LEFT
				+ INFO_DELIMITERS_RIGHT
				+ ConditionInput(InfoKeys.StringType, InfoKeys.WhereClauseDesc, "")
				+ OptionInput(InfoKeys.StringType, CONDITION_END_DESC, CONDITION_END_DEFAULT)
				+ OptionInput(InfoKeys.StringType, ESC_CLAUSE_DESC, ESC_CLAUSE_DEFAULT)
				+ INFO_END;
		}

		public void Exec(RSBContext ctx) {
			string dburl = GetSqliteDbUrl(ctx);
			// The same 4 is passed to the command and to GetCondition, so changing one without the
			// other would pair a command with a condition built for a different kind.
			DataCommand dc = new SqliteDataCommand(4);
			dc.Init(GetProvider(ctx), dburl, GetUser(ctx), GetPassword(ctx));
			dc.SetTable(GetTable(ctx));
			dc.SetColumns(GetColumns(ctx));
			dc.SetCondition(GetOn(ctx), GetCondition(4, ctx));
			dc.Execute(ctx, GetOutput(ctx));
		}
	}
}
