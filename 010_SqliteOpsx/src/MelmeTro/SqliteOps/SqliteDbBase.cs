using System;
using System.Data.Common;
using MelmeTro;

namespace MelmeTro.SqliteOps {
	/// <summary>
	/// This is the base class that will be used to create the preferred operations 
	/// required to interact with Sqlite.  It provides some basic methods that will be 
	/// required to communicate with the most common Sqlite operations.
	/// </summary>
	public class SqliteDbBase : SqliteOpsx.DriverDescriptor {
		/// <summary>
		/// Default driver choice shared by every operation; each instance copies it into useNative
		/// and may override it per call.
		/// </summary>
		private static bool globalUseNative;

		/// <summary>
		/// Native is the default only when the System.Data.SQLite connection type can be resolved
		/// at load time; otherwise the managed driver is used.
		/// </summary>
		static SqliteDbBase() {
			globalUseNative = (SqliteOpsx.ReaderCursor.x("System.Data.SQLite.SQLiteConnection,System.Data.SQLite", 370, 371)==null)?false:true;
		}

		/// <summary>
		/// Maps a record type name to the numeric parameter type code; any name other than String,
		/// Integer, Double or Blob throws instead of falling back.
		/// </summary>
		protected internal override int ConvertParamType (int dbType, string typeName) {
			if (SqliteOpsx.KeywordComparer.EqualsIgnoreCase(typeName, "String")) {
				return 1;
			}
			if (SqliteOpsx.KeywordComparer.EqualsIgnoreCase(typeName, "Integer")) {
				return 2;
			}
			if (SqliteOpsx.KeywordComparer.EqualsIgnoreCase(typeName, "Double")) {
				return 3;
			}
			if (SqliteOpsx.KeywordComparer.EqualsIgnoreCase(typeName, "Blob")) {
				return 7;
			}
			else{
				throw new SqliteOpsx.SqliteUtilityException("SqliteOps doesn't support the '" + typeName + "' parameter type.");
			}
		}


		/// <summary>
		/// Builds the connection string for whichever driver this instance uses. A database file,
		/// when given, takes precedence over dburl. A native string uses "Data Source=" while a
		/// managed one uses "Version=3,uri=file:".
		/// </summary>
		protected internal string GetSqliteDbUrl(RSBContext ctx) {
			// Can be overridden by the "drivertype" input argument.
			CheckUseNative(ctx);

			// Database file.
			string dbFile = ctx.MapPath(GetDatabase(ctx));
			string dbUrl;
			
			// An empty mapped path is treated like no file, so the dburl input is tried next.
			if (dbFile != null && !dbFile.Equals("")) {
				if (IsUseNative()) {
					dbUrl = "Data Source=" + Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatingEventArgs.W(dbFile, 304, 316) + ";synchronous=normal;journal mode=WAL;";
				}
				else {
					dbUrl = "Version=3,uri=file:" + Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatingEventArgs.W(dbFile, 739, 751);
				}
				return dbUrl;
			}

			// Database URL.
			dbUrl = GetConnection(ctx);
			// Neither database nor dburl was supplied, so there is nothing to connect to.
			if (dbUrl == null) {
				throw new SqliteOpsx.SqliteUtilityException("Please provide database or dburl.");
			}

			// A dburl written in managed form is rewritten for the native driver, and synchronous
			// and WAL journal settings are appended only when absent so user values win.
			if (IsUseNative()) {
				if (dbUrl.StartsWith("Version=3,uri=file:")) {
					dbUrl = dbUrl.Replace("Version=3,uri=file:", "Data Source=");
				}
				if (!SqliteOpsx.GS.a(dbUrl, "synchronous", 688, 701)) {
					dbUrl += ";synchronous=normal;";
				}
				if (!dbUrl.Contains("journal mode")) {
					dbUrl += ";journal mode=WAL;";
				}
			}
			return dbUrl;
		}

		/// <summary>
		/// Appends the drivertype input to the standard connection inputs so every operation
		/// exposes the driver override.
		/// </summary>
		protected internal string GetCONNInfo (string dbName, string driverName, bool dburlRequired, bool hasLogin) {
			// Info of CONN and LOGIN pages.
			string attrs =  ConnectionInput(dbName, driverName, dburlRequired, hasLogin);

			// This is a special control attribute!
			attrs += "<input name=drivertype desc='The driver type of .NET operations.' values='Native,Managed,Either'/>";

			return attrs;
		}

		/// <summary>
		/// Must run before IsUseNative is read; any value other than Native or Managed (e.g.
		/// Either) keeps the default from the static check.
		/// </summary>
		protected internal void CheckUseNative (RSBContext ctx) {
			string druTy = SqliteOpsx.OptionalInput.AsText(ctx.GetInput("drivertype"));
			
			if (druTy.Equals(Const.DRIVER_TYPE_NATIVE)) {
				useNative = true;
			}
			else if (druTy.Equals(Const.DRIVER_TYPE_MANAGED)) {
				useNative = false;
			}
		}

		protected internal bool IsUseNative () {
			return this.useNative;
		}

		private bool useNative = globalUseNative;
	}
}
