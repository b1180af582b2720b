/*
 * Finishes a transaction opened earlier: Exec binds a SqlDbCrud to the connection and transaction
 * id, chooses commit or rollback from the transactionaction input, and passes that choice to
 * CommitRollback.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using MelmeTro;
using DbOperations;

namespace MelmeTro.DbOps
{
	public class EndTransaction : SqlDbBase, RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Commit or rollback the transaction.'>" +
			BuildAllConnectionInputs("db", "", true, true, true) + 
			"<input name=transactionid desc='The Id of the transaction.'/>" +
			"<input name=transactionaction desc='The action of the transaction.' value='commit, rollback'/>" +
			"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			CrudExecutor dbOps = new SqlDbCrud(8);
			dbOps.SetConnection(GetProviderOrDriver(ctx), GetConnection(ctx), GetUser(ctx), GetPassword(ctx));
			dbOps.SetTransaction(GetTransactionId(ctx));
			
			// Commit is the default when no action is given; the action matches without regard to
			// case, so ROLLBACK works, and any other value throws before CommitRollback runs.
			bool commit = true;
			if(!InputHelper.IsNull(GetTransactionAction(ctx)))
			{
				string action = GetTransactionAction(ctx);
				if(NameMatcher.IsEqualNoCase(action, "commit"))
					commit = true;
				else if(NameMatcher.IsEqualNoCase(action, "rollback"))
					commit = false;
				else
					throw new DateFormatException("the value from transaction action is invalid.");
			}

			dbOps.CommitRollback(ctx, commit);

		}
	}
}
