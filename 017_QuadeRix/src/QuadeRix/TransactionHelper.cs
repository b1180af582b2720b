/*
 * Helpers for transactional operations are provided here, along with creation of the logging
 * tables for the app_logs.db setup. TransactionHelper forwards begin and end calls to
 * SqliteOperations and takes the transaction id from the first returned row when there is one.
 * DatabaseSchemaBuilder's CreateTables probes each of app_logs, app_requests and app_api_requests
 * with a query that returns no rows. It creates a table only when that probe throws, taking
 * identifier quoting and column types from the database provider.
 */
using System;

namespace QuadeRix
{
	public class TransactionHelper
	{
		public const string NamespaceDeclaration = "<ns prefix='app' name='http://www.appvendor.example/ns?AppOps/v1/'/>";
		public void SetWarning(MelmeTro.RSBContext ctx, string msg)
		{
			// The "warning#" name is written as given as an output attribute of the current item.
			ctx.SetOutput("warning#", msg);
		}
		protected internal string GetTransactionId(MelmeTro.RSBContext ctx, string connection, string table, string transactionId)
		{
			object rows = SqliteOperations.BeginTransactionRows(ctx, connection, table, transactionId);
			object id;
			// A non-empty RSBItem array yields the first item's transactionid attribute. A null
			// result, an empty array or a result of another type falls back to the id passed in.
			if(rows != null && rows is MelmeTro.RSBItem[] && (((MelmeTro.RSBItem[])rows)).Length>0) id = ((MelmeTro.RSBItem[])rows)[0].GetAttr("transactionid"); else id = transactionId;
			return (string)id;
		}
		protected internal void SaveTransaction(MelmeTro.RSBContext ctx, string connection, string table, string transactionId, bool commit)
		{
			SqliteOperations.EndTransactionRows(ctx, connection, table, transactionId, commit);
		}
	}
}
namespace QuadeRix
{
	public class DatabaseSchemaBuilder : DatabaseSetupBase
	{
		/// <summary>
		/// The field is static, so every instance returns the same SetupState, created once for
		/// "app_logs.db".
		/// </summary>
		private static DatabaseSetupBase.SetupState state = new DatabaseSetupBase.SetupState("app_logs.db");
		protected internal override void CreateTables()
		{
			DatabaseProvider provider = (DatabaseProvider) DbHelper.GetDbFactory(this.Database);
			// Each column name goes through QuoteIdentifier, which lets keyword-like names such as
			// user and table serve as columns; the id column's definition comes from
			// IdentityColumnSql.
			string text = "CREATE TABLE " + provider.GetSettings().QuoteIdentifier ("app_logs") + " (" + provider.GetSettings ().QuoteIdentifier ("id") + provider.IdentityColumnSql () + "," + provider.GetSettings ().QuoteIdentifier ("timestamp") + " " + provider.DateTimeTypeName () + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("type") + " " + provider.VarCharTypeName (20) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("script") + " " + provider.VarCharTypeName (250) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("message") + " " + provider.VarCharTypeName (8000) + " NOT NULL)";
			// WHERE 0=1 makes the probe return no rows, so it succeeds only if the table exists;
			// any exception is taken to mean the table must be created.
			string text2 = "SELECT * FROM app_logs WHERE 0=1";
			try
			{
				this.Database.Query(text2).Close();
			}
			catch (Exception)
			{
				// Autocommit is switched off around the CREATE statement and switched back on once
				// it has run.
				this.Database.SetAutoCommit(false);
				this.Database.ExecuteNonQueryOnly(text);
				this.Database.SetAutoCommit(true);
			}
			// app_requests uses the same probe-then-create steps, with url as the only column that
			// allows nulls.
			text = "CREATE TABLE " + provider.GetSettings ().QuoteIdentifier ("app_requests") + " (" + provider.GetSettings ().QuoteIdentifier ("id") + provider.IdentityColumnSql () + "," + provider.GetSettings ().QuoteIdentifier ("timestamp") + " " + provider.DateTimeTypeName () + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("remoteip") + " " + provider.VarCharTypeName (30) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("method") + " " + provider.VarCharTypeName (10) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("url") + " " + provider.VarCharTypeName (1500) + " ," + provider.GetSettings ().QuoteIdentifier ("script") + " " + provider.VarCharTypeName (50) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("user") + " " + provider.VarCharTypeName (50) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("bytes") + " " + provider.IntTypeName () + " NOT NULL)";
			text2 = "SELECT * FROM app_requests WHERE 0=1";
			try
			{
				this.Database.Query(text2).Close();
			}
			catch (Exception)
			{
				this.Database.SetAutoCommit(false);
				this.Database.ExecuteNonQueryOnly(text);
				this.Database.SetAutoCommit(true);
			}
			// app_api_requests repeats the pattern; url, table and error allow nulls, and the
			// others are NOT NULL.
			text = "CREATE TABLE " + provider.GetSettings ().QuoteIdentifier ("app_api_requests") + " (" + provider.GetSettings ().QuoteIdentifier ("id") + provider.IdentityColumnSql () + "," + provider.GetSettings ().QuoteIdentifier ("timestamp") + " " + provider.DateTimeTypeName () + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("remoteip") + " " + provider.VarCharTypeName (30) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("method") + " " + provider.VarCharTypeName (10) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("url") + " " + provider.VarCharTypeName (1500) + " ," + provider.GetSettings ().QuoteIdentifier ("table") + " " + provider.VarCharTypeName (200) + " ," + provider.GetSettings ().QuoteIdentifier ("user") + " " + provider.VarCharTypeName (50) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("time") + " " + provider.VarCharTypeName (50) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("error") + " " + provider.VarCharTypeName (3000) + " ," + provider.GetSettings ().QuoteIdentifier ("status") + " " + provider.VarCharTypeName (10) + " NOT NULL," + provider.GetSettings ().QuoteIdentifier ("bytes") + " " + provider.IntTypeName () + " NOT NULL)";
			text2 = "SELECT * FROM app_api_requests WHERE 0=1";
			try
			{
				this.Database.Query(text2).Close();
			}
			catch (Exception)
			{
				this.Database.SetAutoCommit(false);
				this.Database.ExecuteNonQueryOnly(text);
				this.Database.SetAutoCommit(true);
			}
		}
		protected internal override DatabaseSetupBase.SetupState GetState(MelmeTro.RSBContext ctx)
		{
			return state;
		}
	}
}
