/*
 * Builds and runs SQL text through a SqliteDatabase for a cache database whose tables hold text
 * columns. OpenDatabase resolves a directory to a cache.db file inside it. CreateTable, DropTable
 * and ExecuteSql run statements, and BuildInsert produces a parameterised insert whose @p1, @p2…
 * names match the ones SqliteDatabase binds in order. Table and column names pass through
 * QuoteName, while BuildSelect uses its arguments as given.
 */
namespace FormulaEngine
{
    using MelmeTro.oputils.sqlite;
    using System;

    internal sealed class SqlHelper
    {
        /// <summary>
        /// File name used when OpenDatabase is given a directory.
        /// </summary>
        private static string CacheFileName = "cache.db";
        /// <summary>
        /// SQLite's built-in catalogue table, which lists each table by name.
        /// </summary>
        private static string MasterTable = "sqlite_master";

        private SqlHelper()
        {
        }

        /// <summary>
        /// Returns a SqliteDatabase for path without opening it. When FileEntry2 reports path as a
        /// directory, a separator is added if missing and cache.db is appended, so "data" becomes
        /// "data" + separator + "cache.db". A null path is passed straight to the constructor.
        /// </summary>
        public static SqliteDatabase OpenDatabase(string path)
        {
            SqliteDatabase database;
            if ((path != null) && new FileEntry2(path).IsDirectory())
            {
                if (!path.EndsWith(FileEntry2.DirectorySeparatorString()))
                {
                    path += FileEntry2.DirectorySeparatorString();
                }
                path = path + SqlHelper.CacheFileName;
            }
            database = new SqliteDatabase(path);

            return database;
        }

        public static bool TableExists(SqliteDatabase database, string tableName)
        {
            string sql = BuildSelect(SqlHelper.MasterTable, "[name]=@p1");

            database.PrepareStatement(sql);
            database.AddParameter(tableName);
            database.ExecuteReader();
            bool exists = database.Next();

            return exists;
        }

         /// <summary>
         /// A null or empty condition yields "SELECT * FROM t;"; otherwise the result is "SELECT *
         /// FROM t WHERE cond;". Neither argument is quoted.
         /// </summary>
         public static string BuildSelect(string table, string condition)
         {
            string sql = "SELECT * FROM " + table;
            if ((condition != null) && !condition.Equals(""))
            {
                sql = sql + " WHERE " + condition;
            }
            sql = sql + ";";

            return sql;
        }

        public static void DropTable(SqliteDatabase database, string table)
        {
            // The table name is quoted here, as in CreateTable and BuildInsert.
            string sql = "DROP TABLE IF EXISTS " + QuoteName(table) + " ;";
            database.PrepareStatement(sql);
            database.ExecuteNonQuery();
        }

        /// <summary>
        /// Opens the connection first when it is closed, so callers can run statements right after
        /// OpenDatabase.
        /// </summary>
        public static void ExecuteSql(SqliteDatabase database, string sql)
        {
            bool isOpen = !database.IsClosed();
            if (!isOpen)
            {
                database.Open();
            }

            database.PrepareStatement(sql);
            database.ExecuteNonQuery();
        }

        /// <summary>
        /// Closes database and swallows any exception, so it can be called from cleanup paths even
        /// when the handle is null or already broken.
        /// </summary>
        public static void SafeClose(SqliteDatabase database)
        {
            try
            {
                if (database != null)
                {
                    database.Close();
                }
            }
            catch (Exception)
            { }
        }

        public static void ApplyPragmas(SqliteDatabase database)
        {
            if (database != null)
            {
                ExecuteSql(database, "PRAGMA journal_mode = OFF;");
                ExecuteSql(database, "PRAGMA synchronous = OFF;");
                ExecuteSql(database, "PRAGMA auto_vacuum = 1;");
                ExecuteSql(database, "PRAGMA count_changes = 0;");
            }
        }

        /// <summary>
        /// Creates table with every column typed TEXT; for example, columns a and b in table t give
        /// CREATE TABLE "t" ("a" TEXT,"b" TEXT);. A null or empty list does nothing.
        /// </summary>
        public static void CreateTable(SqliteDatabase database, ObjectList3 columns, string table)
        {
            TextBuilder builder;
            int index;
            string column;
            if ((columns != null) && (columns.CountItems() > 0))
            {
                builder = new TextBuilder();
                builder.Append("CREATE TABLE " + QuoteName(table) + " (");
                index = 0;
                while (index < columns.CountItems())
                {
                    column = (string) columns.GetItem(index);
                    if (index > 0)
                    {
                        builder.Append(",");
                    }
                    builder.Append(QuoteName(column) + " TEXT");
                    index++;
                }
                builder.Append(");");
                ExecuteSql(database, builder.Text());
            }
        }

        public static string BuildInsert(string table, ObjectList3 columns)
        {
            TextBuilder builder;
            int index;
            string column;
            int number;
            string sql;
            if ((columns != null) && (columns.CountItems() > 0))
            {
                builder = new TextBuilder();
                builder.Append("INSERT INTO " + QuoteName(table) + " (");
                index = 0;
                while (index < columns.CountItems())
                {
                    column = (string) columns.GetItem(index);
                    if (index > 0)
                    {
                        builder.Append(",");
                    }
                    builder.Append(QuoteName(column));
                    index++;
                }
                builder.Append(") VALUES (");
                number = 1;
                index = 0;
                while (index < columns.CountItems())
                {
                    if (index > 0)
                    {
                        builder.Append(",");
                    }
                    builder.Append("@p" + number++);
                    index++;
                }
                builder.Append(");");
                sql = builder.Text();
            }
            else
            {
                sql = null;
            }

            return sql;
        }

        /// <summary>
        /// Wraps name in double quotes and doubles any quote inside it, so my"col becomes
        /// "my""col". Null is treated as an empty name.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
