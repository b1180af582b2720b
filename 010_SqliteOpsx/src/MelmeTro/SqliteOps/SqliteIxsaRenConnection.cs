/*
 * Connection for the Sqlite operations built on the managed SqliteConnection. Open builds a
 * connection string from the stored settings, opens it and sets the state to 1, and every command
 * it creates is a SqliteIxsaRenCommand bound to it.
 */
using System;
using Community.CsharpSqlite.SQLiteClient;

using SqliteOpsx;

namespace MelmeTro.SqliteOps
{
    class SqliteIxsaRenConnection : DbConnectionBase
    {	
		public override DbCommandBase CreateCommand() {
			return new SqliteIxsaRenCommand(this);
		}

		protected String BuildConnectionString()
		{
			String provider = GetProvider(), user = GetUserId(), pass = GetPassword(), db = GetDataSource();

			String connString = db;

			if(!string.IsNullOrEmpty(provider))
			{
				connString = "Provider=\"" + provider + "\";" + connString;
			}

            if (!string.IsNullOrEmpty(user))
            {
                connString = string.Format("{0};User ID={1};Password={2};", connString, user, pass);
            }

			// Example: provider P, user u, password x and source a.db give Provider="P";a.db;User
			// ID=u;Password=x;
			return connString;
		}

        public override void Open()
        {
            this.connection = new SqliteConnection();
            // Set the connection string
            this.connection.ConnectionString = this.BuildConnectionString();

            // Open the connection
            this.connection.Open();

            this.SetState(1);
        }
    }
}
