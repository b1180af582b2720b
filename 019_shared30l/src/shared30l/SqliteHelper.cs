/*
 * Builds and runs SQL for SQLite tables whose columns are all TEXT and named after item
 * attributes, through thin wrappers over SqliteNative. Most wrappers check the native return code
 * against zero and throw an RSBException carrying the database handle's error text. A statement
 * from Query, QueryWhere, Prepare or InsertRow stays open until FinalizeStatement, and the handle
 * from OpenDatabase stays open until CloseDatabase. Table and column names are bracket-quoted and
 * literals single-quoted, with the quote character doubled in each case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelmeTro;

namespace shared30l
{
	internal sealed class SqliteHelper
	{
		private const string MasterTable = "sqlite_master";
		/// <summary>
		/// Any non-zero return code throws, using the handle the native call filled in to build the
		/// message.
		/// </summary>
		public static SqliteNative.SqliteDatabase OpenDatabase(string path)
		{
			SqliteNative.SqliteDatabase database = null;
			SqliteNative.SqliteDatabase result;
			bool ok = SqliteNative.Tm(path, ref database) == 0;
			if (!ok)
			{
				throw CreateException(database);
			}
			result = database;
			return result;
		}
		/// <summary>
		/// A null handle is a no-op, so cleanup code can call this without a check.
		/// </summary>
		public static void CloseDatabase(SqliteNative.SqliteDatabase database)
		{
			bool open = !(database == null);
			if (!open)
			{
				return;
			}
			bool ok = SqliteNative.Nm(database) == 0;
			if (!ok)
			{
				throw CreateException(database);
			}
		}
		public static void ConfigureConnection(SqliteNative.SqliteDatabase database)
		{
			bool open = !(database == null);
			if (!open)
			{
				return;
			}
			SqliteHelper.Execute(database, "PRAGMA journal_mode = OFF;");
			SqliteHelper.Execute(database, "PRAGMA synchronous = OFF;");
			SqliteHelper.Execute(database, "PRAGMA auto_vacuum = 1;");
			SqliteHelper.Execute(database, "PRAGMA count_changes = 0;");
		}
		/// <summary>
		/// Looks the name up in sqlite_master as a quoted literal, so it's becomes 'it''s'. The
		/// statement is finalized in finally even when the lookup throws. A failed finalize throws
		/// from there and replaces any earlier exception.
		/// </summary>
		public static bool TableExists(SqliteNative.SqliteDatabase database, string table)
		{
			SqliteNative.SqliteStatement statement = null;
			try
			{
				statement = SqliteHelper.QueryWhere(database, "sqlite_master", string.Format("[name]='{0}'", EscapeLiteral(table)));
				return SqliteNative.Gj(statement) == 100;
			}
			finally
			{
				bool noStatement = statement == null;
				if (!noStatement)
				{
					bool ok = SqliteNative.Gl(statement) == 0;
					if (!ok)
					{
						throw SqliteHelper.CreateException(database);
					}
				}
			}
		}
		/// <summary>
		/// Values bind to parameters 1, 2, 3… in list order. The two following calls each accept 0
		/// or 101; any other code throws a plain Exception rather than RSBException.
		/// </summary>
		public static void InsertCacheRows(SqliteNative.SqliteDatabase database, SqliteNative.SqliteStatement statement, List<string> values)
		{
			int index = 1;
			int code;
			bool ok;
			foreach (string value in values)
			{
				ok = SqliteNative.Kr(statement, index++, value, -1, (SqliteNative.SqliteBindDestructor)null) == 0;
				if (!ok)
				{
					throw new Exception("Unable to bind SQLite MetaData cache insert command.");
				}
			}
			code = SqliteNative.Gj(statement);
			ok = code == 0 || code == 101;
			if (!ok)
			{
				throw new Exception("Unable to execute SQLite MetaData cache insert command.");
			}
			code = SqliteNative.Gy(statement);
			ok = code == 0 || code == 101;
			if (!ok)
			{
				throw new Exception("Unable to execute SQLite MetaData cache insert command.");
			}
		}
		/// <summary>
		/// For names a then b on table t this runs CREATE TABLE [t] ([a] TEXT,[b] TEXT);. When
		/// columns is null or nU() is not positive, nothing runs and no error is raised.
		/// </summary>
		public static void CreateTable(SqliteNative.SqliteDatabase database, StringList columns, string table)
		{
			StringBuilder sql;
			int index;
			string column;
			bool hasColumns = columns != null && columns.nU() > 0;
			if (hasColumns)
			{
				sql = new StringBuilder();
				sql.AppendFormat("CREATE TABLE [{0}] (", EscapeIdentifier(table));
				index = 0;
				while (index < columns.nU())
				{
					column = (string)columns.N(index);
					if (index > 0)
					{
						sql.Append(",");
					}
					sql.AppendFormat("[{0}] TEXT", EscapeIdentifier(column));
					index++;
				}
				sql.Append(");");
				SqliteHelper.Execute(database, sql.ToString());
			}
		}
		/// <summary>
		/// IF EXISTS makes dropping a missing table a no-op rather than an error.
		/// </summary>
		public static void DropTable(SqliteNative.SqliteDatabase database, string table)
		{
			SqliteHelper.Execute(database, string.Format("DROP TABLE IF EXISTS [{0}];", EscapeIdentifier(table)));
		}
		public static SqliteNative.SqliteStatement Query(SqliteNative.SqliteDatabase database, string table)
		{
			SqliteNative.SqliteStatement statement = SqliteHelper.QueryWhere(database, table, null);
			return statement;
		}
		/// <summary>
		/// Table and where are pasted in as given, without brackets. Table t with where x='1' gives
		/// SELECT * FROM t WHERE x='1';.
		/// </summary>
		public static SqliteNative.SqliteStatement QueryWhere(SqliteNative.SqliteDatabase database, string table, string where)
		{
			SqliteNative.SqliteStatement statement = null;
			string tail = null;
			string sql = string.Format("SELECT * FROM {0}", table);
			bool noWhere = string.IsNullOrEmpty(where);
			if (!noWhere)
			{
				sql = sql + string.Format(" WHERE {0}", where);
			}
			sql += ";";
			bool ok = SqliteNative.hT(database, sql, -1, ref statement, ref tail) == 0;
			if (!ok)
			{
				throw SqliteHelper.CreateException(database);
			}
			return statement;
		}
		public static SqliteNative.SqliteStatement Prepare(SqliteNative.SqliteDatabase database, string sql)
		{
			SqliteNative.SqliteStatement statement = null;
			string tail = null;
			SqliteNative.SqliteStatement result;
			bool ok = SqliteNative.hT(database, sql, -1, ref statement, ref tail) == 0;
			if (!ok)
			{
				throw SqliteHelper.CreateException(database);
			}
			result = statement;
			return result;
		}
		/// <summary>
		/// Prepares without running an insert with one ? per column, for example INSERT INTO [t]
		/// ([a],[b]) VALUES (?,?);. Parameters are numbered from 1 in column order, as the bind
		/// helpers here expect. Returns null when columns is null or nU() is not positive.
		/// </summary>
		public static SqliteNative.SqliteStatement InsertRow(SqliteNative.SqliteDatabase database, string table, StringList columns)
		{
			bool hasColumns = columns != null && columns.nU() > 0;
			SqliteNative.SqliteStatement result;
			if (hasColumns)
			{
				SqliteNative.SqliteStatement statement = null;
				StringBuilder sql = new StringBuilder();
				sql.AppendFormat("INSERT INTO [{0}] (", EscapeIdentifier(table));
				int index = 0;
				while (index < columns.nU())
				{
					string column = (string)columns.N(index);
					if (index > 0)
					{
						sql.Append(",");
					}
					sql.AppendFormat("[{0}]", EscapeIdentifier(column));
					index++;
				}
				sql.Append(") VALUES (");
				index = 0;
				while (index < columns.nU())
				{
					if (index > 0)
					{
						sql.Append(",");
					}
					sql.Append("?");
					index++;
				}
				sql.Append(");");
				string tail = null;
				bool ok = SqliteNative.hT(database, sql.ToString(), -1, ref statement, ref tail) == 0;
				if (!ok)
				{
					throw SqliteHelper.CreateException(database);
				}
				result = statement;
			}
			else
			{
				result = null;
			}
			return result;
		}
		public static void Execute(SqliteNative.SqliteDatabase database, string sql)
		{
			bool ok = SqliteNative.ro(database, sql, 0, 0, 0) == 0;
			if (!ok)
			{
				throw SqliteHelper.CreateException(database);
			}
		}
		/// <summary>
		/// When no text comes back, a null info.fcp gives null and anything else gives "".
		/// </summary>
		public static string GetColumnText(SqliteNative.SqliteStatement statement, int column)
		{
			string text = SqliteNative.dj(statement, column);
			string result;
			if (text == null)
			{
				SqliteNative.SqliteColumnInfo info = SqliteNative.dp(statement, column);
				bool isNull = info.fcp == null;
				if (isNull)
				{
					result = null;
				}
				else
				{
					result = "";
				}
			}
			else
			{
				result = text;
			}
			return result;
		}
		public static void BindParameters(SqliteNative.SqliteStatement statement, ItemAttributes attributes, StringList columns)
		{
			SqliteHelper.BindValues(statement, attributes, columns, ",");
		}
		/// <summary>
		/// A column with at most one value binds GetAttr's result. A repeated column joins values 1
		/// to count with the separator, so values x and y under BindParameters bind "x,y".
		/// Parameter numbers are index + 1.
		/// </summary>
		public static void BindValues(SqliteNative.SqliteStatement statement, ItemAttributes attributes, StringList columns, string separator)
		{
			int index = 0;
			while (index < columns.nU())
			{
				string column = (string)columns.y(index);
				int count = attributes.CountAttr(column);
				string value = "";
				bool single = count <= 1;
				if (single)
				{
					value = attributes.GetAttr(column);
				}
				else
				{
					int position = 0;
					while (position < count)
					{
						if (position > 0)
						{
							value += separator;
						}
						value += attributes.GetAttrAt(column, position + 1);
						position++;
					}
				}
				SqliteNative.Kr(statement, index + 1, value, -1, (SqliteNative.SqliteBindDestructor)null);
				index++;
			}
		}
		public static StringList GetColumnNames(ItemAttributes attributes)
		{
			StringList names = SqliteHelper.GetDistinctColumns(attributes, true);
			return names;
		}
		/// <summary>
		/// With expand, a name with count above 1 yields the names name#1 to name#count, for
		/// example a#1, a#2, a#3 for three values. The index then moves past count positions before
		/// the next name is read. An exception for one name is swallowed and the scan moves on.
		/// </summary>
		public static StringList GetDistinctColumns(ItemAttributes attributes, bool expand)
		{
			StringList names = attributes.ListNames(null);
			int index = 0;
			while (expand && index < names.nU())
			{
				try
				{
					string name = (string)names.N(index);
					int count = attributes.CountAttr(name);
					bool repeated = count > 1;
					if (repeated)
					{
						names.C(index);
						int position = 1;
						while (position <= count)
						{
							names.m(string.Format("{0}#{1}", name, position), index);
							position++;
							index++;
						}
						index--;
					}
				}
				catch (Exception)
				{
				}
				index++;
			}
			StringList result = names;
			return result;
		}
		/// <summary>
		/// A null statement is a no-op. The error text comes from the database argument, so it
		/// should be the handle the statement came from.
		/// </summary>
		public static void FinalizeStatement(SqliteNative.SqliteDatabase database, SqliteNative.SqliteStatement statement)
		{
			bool noStatement = statement == null;
			if (!noStatement)
			{
				bool ok = SqliteNative.Gl(statement) == 0;
				if (!ok)
				{
					throw SqliteHelper.CreateException(database);
				}
			}
		}
		/// <summary>
		/// Doubles ']' so a name stays inside its brackets: "a]b" becomes [a]]b]. Null passes
		/// through, and string.Format renders it as empty.
		/// </summary>
		private static string EscapeIdentifier(string name)
		{
			return name == null ? null : name.Replace("]", "]]");
		}
		/// <summary>
		/// Doubles single quotes for use inside '…' literals: it's becomes it''s.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
		private static RSBException CreateException(SqliteNative.SqliteDatabase database)
		{
			RSBException exception = new RSBException("sqlite", SqliteNative.NN(database));
			return exception;
		}
	}
}
