/*
 * Starts a database transaction: Info describes the connection, timeout and transaction-id inputs,
 * and Exec builds a SqlDbCrud on the resolved connection, applies any timeout and registers the
 * transaction with the context under the given id.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using MelmeTro;
using DbOperations;

namespace MelmeTro.DbOps
{
	public class BeginTransaction : SqlDbBase, RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Start a the transaction.'>" +
			BuildAllConnectionInputs("db", "", true, true, true) + 
			"<input name=transactiontimeout desc='Timeout, in seconds, of this transaction. Zero (0) means no timeout. ' default='60'/>" + 
			"<input name=transactionid desc='The Id of the transaction.'/>" +
			"</rsb:info>";

			return info;
		}

		public void Exec(RSBContext ctx)
		{
			CrudExecutor dbOps = new SqlDbCrud(8);
			// The timeout is set only when that input is present; 60 is just GetIntValue's
			// fallback for it.
			dbOps.SetConnection(GetProviderOrDriver(ctx), GetConnection(ctx), GetUser(ctx), GetPassword(ctx));

			// If set by the RSB.
			if(!InputHelper.IsNull(ctx.GetInput("transactiontimeout")))
				dbOps.SetTransactionTimeout(InputHelper.GetIntValue(ctx.GetInput("transactiontimeout"), 60));

			// The transaction may have already been set.
			dbOps.SetTransaction(ctx, GetTransactionId(ctx));
		}
	}
}
