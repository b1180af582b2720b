/*
 * Prepares storage at web application start, then fires the WebStart feed. It loads the
 * application data settings, then makes sure the app_users table exists on the primary connection
 * and the app_scripts and app_settings tables exist on the default connection. Each table is
 * probed with a query that returns no rows and is created only when the probe throws. Failures on
 * the default connection and in the feed are logged, not thrown.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	/// <summary>
	/// Summary description for web start
	/// </summary>
	public class WebStart : TransactionHelper, RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Called when the Web application is started.'><ns prefix='app' name='http://www.vendor.example/ns?AppOps/v1/'/></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			AppDataSettings.InitializeAll(ctx);
			if (FileUtils.EqualsIgnoreCase("MelmeTro Connect" , "EvdeFen APIServer") && FileUtils.IsNullOrEmpty(AppDataSettings.GetUsersConnectionString()))
			{
				AppDataSettings.SetUsersConnectionString(DbHelper.BuildConnectionString(ctx, "app_users.db"));
				AppDataSettings.SetUsersProviderName(DbHelper.GetProviderName());
			}

			//
			// Create the application users table
			//
			object global143 = DbHelper.OpenPrimaryConnection();
			// Column types come from the connection's database provider, so the same schema maps
			// to each backend's varchar and integer type names; for instance, active becomes a
			// 10-character varchar.
			if (global143 is BusDbConnector)
			{
				object anon114 = DbHelper.GetDbFactory(global143 as BusDbConnector);
				string[] arr110 = new string[] {
					"CREATE TABLE ",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("app_users"),
					" (",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("username"),
					" ",
					((DatabaseProvider)anon114).VarCharTypeName(250),
					" NOT NULL,",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("method"),
					" ",
					((DatabaseProvider)anon114).VarCharTypeName(250),
					" NOT NULL,",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("authtoken"),
					" ",
					((DatabaseProvider)anon114).VarCharTypeName(250),
					" NOT NULL,",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("active"),
					" ",
					((DatabaseProvider)anon114).VarCharTypeName(10),
					",",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("maxrequest"),
					" ",
					((DatabaseProvider)anon114).IntTypeName(),
					",",
					((DatabaseProvider)anon114).GetSettings().QuoteIdentifier("maxconcurrent"),
					" ",
					((DatabaseProvider)anon114).IntTypeName(),
					")"
				};
				object anon145 = MelmeTro.ScpportOps.DownloadFile.JoinStrings(arr110, 517, 570);
				// The 0=1 filter returns no rows, so the query only tests whether the table
				// exists. Any exception is taken to mean it does not, and that triggers the
				// CREATE.
				object anon119 = "SELECT * FROM app_users WHERE 0=1";
				// This block has no outer catch. If the CREATE itself fails, the exception leaves
				// Exec and both the default-connection tables and the WebStart feed are skipped.
				try
				{
					(global143 as BusDbConnector).Query(anon119 as string).Close();
				}
				catch (Exception)
				{
					(global143 as BusDbConnector).SetEnabled(false);
					(global143 as BusDbConnector).ExecuteNonQueryOnly(anon145 as string);
					(global143 as BusDbConnector).SetEnabled(true);
				}
				finally
				{
					(global143 as BusDbConnector).GetAutoCommit();
				}
			}
			object obj22 = null;
			try
			{
				// Errors from opening this connection or creating its tables are caught below and
				// logged, unlike those on the primary connection.
				obj22 = DbHelper.OpenDefaultConnection();
				if (obj22 is BusDbConnector)
				{
					object anon117 = DbHelper.GetDbFactory(obj22 as BusDbConnector);
					// Scripts are stored in a 32767-character varchar next to a 255-character
					// name.
					object anon118 = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[11]
					{
						"CREATE TABLE ",
						((DatabaseProvider)anon117).GetSettings().QuoteIdentifier("app_scripts"),
						" (",
						((DatabaseProvider)anon117).GetSettings().QuoteIdentifier("name"),
						" ",
						((DatabaseProvider)anon117).VarCharTypeName(255),
						",",
						(anon117 as DatabaseProvider).GetSettings().QuoteIdentifier("script"),
						" ",
						(anon117 as DatabaseProvider).VarCharTypeName(32767),
						")"
					}, 100, 91);
					try
					{
						(obj22 as BusDbConnector).Query("SELECT * FROM app_scripts WHERE 0=1").Close();
					}
					catch (Exception)
					{
						(obj22 as BusDbConnector).SetEnabled(false);
						(obj22 as BusDbConnector).ExecuteNonQueryOnly(anon118 as string);
						(obj22 as BusDbConnector).SetEnabled(true);
					}

					// app_settings holds rows keyed by section and name, with values up to 2000
					// characters. These are the rows that UpdateAllowedIP, UpdateConnection and
					// the non-database AppUser path read and write.
					object anon2 = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[15]
					{
						"CREATE TABLE ",
						((DatabaseProvider)anon117).GetSettings().QuoteIdentifier("app_settings"),
						" (",
						((DatabaseProvider)anon117).GetSettings().QuoteIdentifier("section"),
						" ",
						((DatabaseProvider)anon117).VarCharTypeName(200),
						",",
						((DatabaseProvider)anon117).GetSettings().QuoteIdentifier("name"),
						" ",
						((DatabaseProvider)anon117).VarCharTypeName(200),
						",",
						((DatabaseProvider)anon117).GetSettings().QuoteIdentifier("value"),
						" ",
						((DatabaseProvider)anon117).VarCharTypeName(2000),
						")"
					}, 144, 175);
					try
					{
						(obj22 as BusDbConnector).Query("SELECT * FROM app_settings WHERE 0=1").Close();
					}
					catch (Exception)
					{
						(obj22 as BusDbConnector).SetEnabled(false);
						(obj22 as BusDbConnector).ExecuteNonQueryOnly(anon2 as string);
						(obj22 as BusDbConnector).SetEnabled(true);
					}
				}
			}
			catch (Exception ex)
			{
				var exception1 = ex;
				var exception2 = (RSBLogService)ctx.GetService("log.service");
				if ((RSBLogService)exception2 != null)
				{
					((RSBLogService)exception2).LogError((Exception)exception1);
				}
			}
			finally
			{
				// GetAutoCommit is wrapped in its own catch, so a failure here is logged instead
				// of replacing the outcome of the block above.
				if (obj22 as BusDbConnector != null)
				{
					try
					{
						(obj22 as BusDbConnector).GetAutoCommit();
					}
					catch (Exception ex)
					{
						var exception = ex;
						object obj23 = (RSBLogService)ctx.GetService("log.service");
						if ((RSBLogService)obj23 != null)
						{
							((RSBLogService)obj23).LogError((Exception)exception);
						}
					}
				}
			}

			// The feed call runs even when table setup on the default connection failed.
			try
			{
				object item = ctx.CreateItem();

				ctx.GetFeed(PathAndCryptoSupport.JoinPaths<string, string>(TransferEventsBase.EncodeValue<string>("Port", 'ȹ', 546), "WebStart", 964, 995), (RSBItem)item);
			}
			catch (Exception e)
			{
				Exception ex = e;
				object logger = (RSBLogService)ctx.GetService("log.service");
				if ((RSBLogService)logger != null)
				{
					((RSBLogService)logger).LogError((Exception)ex);
				}
			}
		}
	}
}
