/*
 * Defines the app_transactions table and shared constants for its direction values, input schemas
 * and timestamp format. The table is created on the first Initialize through the base class.
 */
using System;
using MelmeTro;

namespace QuadeRix {
	public class TransactionTable : DatabaseSetupBase
	{
		public const string SendDirection = "Send";

		public const string ReceiveDirection = "Receive";
	
		public const string DirectionRequiredSchema = "<input name='direction' description='The direction of the file transaction.' values='Send,Receive' required='true'/>";
		public const string DirectionOptionalSchema = "<input name='direction' description='The direction of the file transaction.' values='Send,Receive'/>";

		/// <summary>
		/// The same pattern ReceiveMDN uses for the timestamp attribute of its log items.
		/// </summary>
		public const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";

		/// <summary>
		/// Column types and identifier quoting come from the connected database's provider, so the
		/// SQL text differs per dialect. The column names match the attributes ReceiveMDN sets on
		/// its log item.
		/// </summary>
		protected internal override void CreateTables() 
		{
			DatabaseProvider dx = DbHelper.GetDbFactory(Database);
			string tmpSql = "CREATE TABLE " + dx.GetSettings().QuoteIdentifier("app_transactions") + " (" +
				dx.GetSettings().QuoteIdentifier("id") + dx.IdentityColumnSql() + "," +
				dx.GetSettings().QuoteIdentifier("messageid") + " " + dx.VarCharTypeName(250) + "," +
				dx.GetSettings().QuoteIdentifier("direction") + " " + dx.VarCharTypeName(30) + "," +
				dx.GetSettings().QuoteIdentifier("portid") + " " + dx.VarCharTypeName(250) + "," +
				dx.GetSettings().QuoteIdentifier("status") + " " + dx.VarCharTypeName(30) + "," +
				dx.GetSettings().QuoteIdentifier("filename") + " " + dx.VarCharTypeName(500) + "," +
				dx.GetSettings().QuoteIdentifier("filepath") + " " + dx.VarCharTypeName(500) + "," +
				dx.GetSettings().QuoteIdentifier("filesize") + " " + dx.IntTypeName() + "," +
				dx.GetSettings().QuoteIdentifier("timestamp") + " " + dx.DateTimeTypeName() + "," +
				dx.GetSettings().QuoteIdentifier("etag") + " " + dx.VarCharTypeName(250) + ")";
			// The probe query returns no rows by design and only tests whether the table exists;
			// any exception is taken as a missing table and triggers the CREATE.
			try 
			{
				string sql = "SELECT * FROM app_transactions WHERE 0=1";
				Database.Query(sql).Close();				
			}
			catch (Exception ignoredException) 
			{
				Database.SetEnabled(false);
				Database.ExecuteNonQueryOnly(tmpSql);
				Database.SetEnabled(true);
			}
		}

		protected internal override SetupState GetState(RSBContext cx) 
		{
			return tableState;
		}

		/// <summary>
		/// Static, so every TransactionTable shares one SetupState, and the table check runs once
		/// for all instances.
		/// </summary>
		private static SetupState tableState = new SetupState("app_transactions.db");
	}
}
