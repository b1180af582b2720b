/*
 * Shared helpers for the AppOps operations: writing a warning output and opening or closing a
 * database transaction through QuadeRix.SqliteOperations.
 */
using System;
using MelmeTro;


namespace MelmeTro.AppOps
{
	//
	// Tools
	//

	public class Base
	{
		public const String NS = "<ns prefix='app' name='http://www.ops.example/ns?AppOps/v1/'/>";

		//
		// Warning
		//
		public void Warning(RSBContext ctx, string warning)
		{
			ctx.SetOutput("warning#", warning);
		}

		//
		// Begin transaction
		//
		protected internal string BeginTransaction(RSBContext ctx, String provider, String connection, String transactionId)
		{
			RSBItem[] items = QuadeRix.SqliteOperations.BeginTransactionRows(ctx, provider, connection, transactionId);

			// Uses the transactionid attribute of the first returned row; when the call returns
			// null or no rows, the caller's transactionId is returned unchanged.
			if (items != null && items.Length > 0)
			{
				return items[0].GetAttr("transactionid");
			}

			return transactionId;
		}

		//
		// End Transaction
		//

		protected internal void EndTransaction(RSBContext ctx, String provider, String connection, String transactionId, bool isCommit)
		{
			QuadeRix.SqliteOperations.EndTransactionRows(ctx, provider, connection, transactionId, isCommit);
		}
	}
}
