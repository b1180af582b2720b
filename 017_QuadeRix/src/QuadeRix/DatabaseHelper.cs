/*
 * Builds SQLite statement text and runs it through a SqlDatabase, using the same cycle each time:
 * PrepareCommand, then AddParameter for @p1, @p2 and so on in order, then ExecuteQuery or
 * ExecuteNonQuery. Table and column names go inside square brackets with ] doubled, and every
 * created column is TEXT.
 */
using MelmeTro;
using System;
using System.Text;


namespace QuadeRix
{
	internal sealed class DatabaseHelper
	{
		private const string CacheFileName = "cache.db";

		private const string MasterTable = "sqlite_master";

		private DatabaseHelper()
		{
		}

		/// <summary>
		/// If path is non-null and IsDirectory() holds, FileInfoWrapper.d is added when missing, then
		/// cache.db; otherwise path is used unchanged.
		/// </summary>
		public static SqlDatabase Open(string path)
		{
			if (path != null && new FileInfoWrapper(path).IsDirectory())
			{
				if (!path.EndsWith(FileInfoWrapper.d))
				{
					path += FileInfoWrapper.d;
				}
				path += CacheFileName;
			}
			return new SqlDatabase(path);
		}

		/// <summary>
		/// HasRows reports whether sqlite_master has a row named tableName and leaves the reader on
		/// that row; unlike ExecuteStatement, this does not open the connection.
		/// </summary>
		public static bool TableExists(SqlDatabase database, string tableName)
		{
			string sql = DatabaseHelper.BuildSelect(DatabaseHelper.MasterTable, "[name]=@p1");
			database.PrepareCommand(sql);
			database.AddParameter(tableName);
			database.ExecuteQuery();
			return database.HasRows();
		}

		/// <summary>
		/// Neither argument is quoted here; a null or empty condition drops the WHERE clause, e.g.
		/// (t, null) gives SELECT * FROM t;
		/// </summary>
		public static string BuildSelect(string table, string condition)
		{
			string text = "SELECT * FROM " + table;
			if (condition != null && !condition.Equals(""))
			{
				text = text + " WHERE " + condition;
			}
			return text + ";";
		}

		public static void DropTable(SqlDatabase database, string tableName)
		{
			database.PrepareCommand("DROP TABLE IF EXISTS [" + EscapeName(tableName) + "] ;");
			database.ExecuteNonQuery();
		}

		/// <summary>
		/// Opens a closed connection first, so Initialize can run on a fresh SqlDatabase.
		/// </summary>
		public static void ExecuteStatement(SqlDatabase database, string sql)
		{
			if (database.IsClosed())
			{
				database.OpenConnection();
			}
			database.PrepareCommand(sql);
			database.ExecuteNonQuery();
		}

		public static void ExecuteWithParameters(SqlDatabase database, string sql, UntypedList values)
		{
			database.PrepareCommand(sql);
			for (int num = 0; num < values.CountItems(); num++)
			{
				database.AddParameter(values.PeekAt(num));
			}
			database.ExecuteNonQuery();
		}

		/// <summary>
		/// Accepts null and discards any exception thrown while releasing.
		/// </summary>
		public static void Close(SqlDatabase database)
		{
			try
			{
				if (database != null)
				{
					database.ReleaseResources();
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Initialize(SqlDatabase database)
		{
			if (database == null)
			{
				return;
			}
			// SQLite applies auto_vacuum only while a database has no tables, so this call needs
			// to come before CreateTable on a new file.
			DatabaseHelper.ExecuteStatement(database, "PRAGMA journal_mode = OFF;");
			DatabaseHelper.ExecuteStatement(database, "PRAGMA synchronous = OFF;");
			DatabaseHelper.ExecuteStatement(database, "PRAGMA auto_vacuum = 1;");
			DatabaseHelper.ExecuteStatement(database, "PRAGMA count_changes = 0;");
		}

		/// <summary>
		/// Null or empty columns create nothing; each entry must be a string or the cast throws.
		/// </summary>
		public static void CreateTable(SqlDatabase database, UntypedList columns, string tableName)
		{
			if (columns == null || columns.CountItems() <= 0)
			{
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("CREATE TABLE [" + EscapeName(tableName) + "] (");
			for (int num = 0; num < columns.CountItems(); num++)
			{
				string text = (string)columns.PeekAt(num);
				if (num > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("[" + EscapeName(text) + "] TEXT");
			}
			stringBuilder.Append(");");
			DatabaseHelper.ExecuteStatement(database, stringBuilder.ToString());
		}

		public static string BuildInsert(string tableName, UntypedList columns)
		{
			if (columns == null || columns.CountItems() <= 0)
			{
				return null;
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("INSERT INTO [" + EscapeName(tableName) + "] (");
			for (int num = 0; num < columns.CountItems(); num++)
			{
				string text = (string)columns.PeekAt(num);
				if (num > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("[" + EscapeName(text) + "]");
			}
			stringBuilder.Append(") VALUES (");
			int num2 = 1;
			for (int num = 0; num < columns.CountItems(); num++)
			{
				if (num > 0)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("@p" + num2++);
			}
			stringBuilder.Append(");");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// For example x]y becomes x]]y, so the name cannot end its bracket quote early; null stays
		/// null.
		/// </summary>
		private static string EscapeName(string name)
		{
			return name == null ? null : name.Replace("]", "]]");
		}
	}
}
